/*
 * Carries one row of nullable host and rsid values, a code that is empty by default, a nullable
 * order value and a status.
 */
namespace peldaBex
{
    public class hxResultDto
    {
        public int? hxr_host { get; set; }
        public int? hxr_rsid { get; set; }
        public string hxr_code { get; set; } = string.Empty;
        public int? hxr_order { get; set; }
        public eStatus Status { get; set; }
    }
}
