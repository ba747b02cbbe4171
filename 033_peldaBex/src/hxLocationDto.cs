/*
 * Carries one row of nullable idx, host and locid values with a code, empty by default, plus a
 * status.
 */
namespace peldaBex
{
    public class hxLocationDto
    {
        public int? idx { get; set; }
        public int? host { get; set; }
        public int? locid { get; set; }
        public string code { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }
}
