/*
 * Maps a row of xportalrequired that holds settings tied to a client uid, such as a description, a
 * default, and required and visible flags. idx is the key and Status is never written.
 */
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("xportalrequired")]
    public class xPortalRequired
    {
        [Key]
        public int idx { get; set; }

        public string clientUid { get; set; }
        public string field_description { get; set; }
        public string fdto { get; set; }
        public string ftag { get; set; }
        public string fdefault { get; set; }
        public bool frequired { get; set; }
        public bool fvisible { get; set; }
        public string fid{ get; set; }

        [Write(false)]
        public eStatus Status { get; set; }
    }
}
