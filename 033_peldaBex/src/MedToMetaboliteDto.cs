/*
 * Links one medication id (med) to one metabolite id (met).
 */
namespace peldaBex
{
    public class MedToMetaboliteDto
    {
        public int? med { get; set; }
        public int? met { get; set; }
        public eStatus Status { get; set; }
    }
}
