/*
 * Maps rows of the paramsys table for Dapper.Contrib, with idx as the key Update uses to locate
 * the row.
 */
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("paramsys")]
    public class Sysparams
    {
        [Key]
        public int idx { get; set; }
        public string type { get; set; }
        public string key { get; set; }
        public string value { get; set; }
        public string report { get; set; }
        public string description { get; set; }
    }
}
