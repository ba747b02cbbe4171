/*
 * Pairs an Instrument with a LABLESCRIPT in one holder.
 */
namespace peldaBex
{
    public class LabelsToPrint
    {
        public Instrument oInstrument;
        public LABLESCRIPT oLabelScript;
    }
}
