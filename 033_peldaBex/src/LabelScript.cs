/*
 * Plain data holder pairing a named script with its idx.
 */
namespace peldaBex
{ 
    public class LabelScript
    {
        public int idx { get; set; }
        public string name { get; set; }
        public string script { get; set; }
    }
}
