/*
 * Holds one rule record as value containers, one per field, plus a status flag and two plain
 * strings. Each container is created by its field initializer, so none is null after construction,
 * while parent and child start as null. The constructor marks the record as eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class HL7Rules
    {
        public eStatus status;
        /// <summary>
        /// These are plain strings, not containers, so they stay null until assigned and have no
        /// Get or Set call.
        /// </summary>
        public string parent;
        public string child;
        /// <summary>
        /// The class declares no property wrappers, so callers read and write these containers
        /// directly.
        /// </summary>
        public NullableInt32Container rowid = new NullableInt32Container();
        public StringContainer hl7_ruleid = new StringContainer();
        public NullableInt32Container hl7_host = new NullableInt32Container();
        public StringContainer hl7_command = new StringContainer();
        public StringContainer hl7_from_seg = new StringContainer();
        public StringContainer hl7_from_field = new StringContainer();
        public StringContainer hl7_from_len = new StringContainer();
        public StringContainer hl7_from_start = new StringContainer();
        public StringContainer hl7_from_end = new StringContainer();
        public StringContainer hl7_operator = new StringContainer();
        public StringContainer hl7_value = new StringContainer();
        public StringContainer hl7_iftrue = new StringContainer();
        public StringContainer hl7_iffalse = new StringContainer();
        public StringContainer hl7_ifthen = new StringContainer();
        public StringContainer hl7_to_seg = new StringContainer();
        public StringContainer hl7_to_field = new StringContainer();
        public StringContainer hl7_justify = new StringContainer();
        public StringContainer hl7_to_len = new StringContainer();
        public StringContainer hl7_to_start = new StringContainer();
        public StringContainer hl7_to_end = new StringContainer();
        public StringContainer hl7_to_fill = new StringContainer();
        public BoolConverter hl7_parent = new BoolConverter();

        public HL7Rules()
        {
            status = eStatus.New;
        }
    }
}
