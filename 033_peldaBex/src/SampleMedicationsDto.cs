/*
 * Holds one medication linked to a sample: the link row's ids and hours, the joined medication's
 * name, class and flag, and a save status.
 */
namespace peldaBex
{
    public class SampleMedicationsDto
    {
        public int? sd_idx { get; set; } // PK
        public int? sd_sid { get; set; }
        public int? sd_mid { get; set; }
        public int? sd_hrs { get; set; }
        public string pmed_name { get; set; } = string.Empty;
        public int? pmed_class { get; set; }
        public bool pmed_all { get; set; }
        public eStatus Status { get; set; }
    }
}
