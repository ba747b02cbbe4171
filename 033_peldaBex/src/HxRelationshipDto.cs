/*
 * Carries one row pairing nullable host and id values with a code, empty by default, plus a
 * status.
 */
namespace peldaBex
{
    public class HxRelationshipDto
    {
        public int? hxrel_host { get; set; }
        public int? hxrel_relid { get; set; }
        public string hxrel_code { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }
}
