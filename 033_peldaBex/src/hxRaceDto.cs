/*
 * Carries one row of nullable idx, host and raceid values with a code, empty by default, plus a
 * status.
 */
namespace peldaBex
{
    public class hxRaceDto
    {
        public int? idx { get; set; }
        public int? host { get; set; }
        public int? raceid { get; set; }
        public string code { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }
}
