/*
 * Maps a medications row; Idx is the generated key and Status is never written.
 */
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("medications")]
    public class WebPortalMedication
    {
        [Key]
        public int Idx { get; set; }

        // Map Field
        public string Name { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eStatus Status { get; set; }
    }
}
