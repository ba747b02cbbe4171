/*
 * Carries one row pairing nullable host and doctor ids with a code, empty by default, plus a
 * status.
 */
namespace peldaBex
{
    public class hxDoctorDto
    {
        public int? hxd_host { get; set; }
        public int? hxd_docid { get; set; }
        public string hxd_code { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }
}
