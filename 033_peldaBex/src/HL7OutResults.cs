namespace peldaBex
{
    /// <summary>
    /// The tests of an HL7 results message.
    /// </summary>
    public class HL7OutTests
    {
    }

    /// <summary>
    /// One result as an HL7 OBX carries it: value type (NM or ST), the displayed value, units,
    /// reference range and abnormal flag.
    /// </summary>
    public class HL7OutResults
    {
        public string valuetype;
        public string observation;
        public string units;
        public string referenceRange;
        public string flag;
    }
}
