/*
 * Maps a row of the icd table through Dapper.Contrib, with Idx as the generated key and Status
 * kept out of writes.
 */
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("icd")]
    public class WebPortalIcd
    {
        [Key]
        public int Idx { get; set; }

        // Map Field
        public string Code { get; set; }

        // Map Field
        public string Description { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eStatus Status { get; set; }
    }
}
