/*
 * Holds one executable or library's version details as text, which xPropertyHelper fills and pads
 * for display.
 */
namespace peldaBex
{
    public class xFileProperties
    {
        public string filename { get; set; }        
        public string fileDesc { get; set; }
        public string type { get; set; }
        public string fileVersion { get; set; }
        public string productName { get; set; }
        public string productVersion { get; set; }
        public string copyright { get; set; }
        public string size { get; set; }
        /// <summary>
        /// Stored as already formatted text rather than as a date value.
        /// </summary>
        public string dateModified { get; set; }

        
        public xFileProperties() { }
    }
}
