/*
 * Links one panel to a sample, holding the panel's dto and a save status.
 */
namespace peldaBex
{
    public class SamplePanelDto
    {
        public int? xpan_id { get; set; }
        public int? xpan_sid { get; set; }
        public PanelDto panel { get; set; }        
        public eStatus Status { get; set; }
    }
}
