/*
 * Builds an ASTM E1394 message as a tree of records that render themselves as text. xAstmStorage
 * holds the delimiters and the header, and names the header and the terminator as its top-level
 * records. The header's children are its patients and each patient's children are its orders. A
 * record renders as one line ended by a carriage return, with the record type and a sequence
 * number filled in, followed by its children. Component classes carry the parts of single fields,
 * such as the patient name, physician and test id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace xEngine.Framework
{
    /// <summary>
    /// An ASTM E1394 message for an instrument: the header record with the patients, their orders,
    /// and the terminator record. Delimiters are the ASTM ones: field |, repeat \, component ^,
    /// escape &amp;.
    /// </summary>
    public class xAstmStorage : xDelimitedMessage
    {
        public xAstmStorage()
        {
            RepeatDelimiter = '\\';
            EscapeDelimiter = '&';
            SubComponentDelimiter = '\0';
            // The header is created once with the storage and cannot be replaced; the terminator
            // has no default.
            Header = new xAstmHeader(this);
        }

        public xAstmHeader Header { get; }
        public xAstmTerminator Terminator { get; set; }

        protected override IEnumerable<xHL7Segment> Records()
        {
            // Top-level order is fixed: header first, terminator last.
            return new xHL7Segment[] { Header, Terminator };
        }
    }

    /// <summary>
    /// An ASTM record: field 1 is the record type, field 2 the sequence number.
    /// </summary>
    public abstract class xAstmRecord : xHL7Segment
    {
        /// <summary>
        /// Each record keeps the storage it was built with and reads its delimiters from it.
        /// </summary>
        protected xAstmRecord(xDelimitedMessage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// The sequence number written when the record has no f02_SequenceNr of its own.
        /// </summary>
        internal int DefaultSequence { get; set; } = 1;

        /// <summary>
        /// Slot 0 is always the record type. Slot 1 takes DefaultSequence only when empty, so a
        /// sequence the record sets itself wins. With | as field delimiter, values {"", "", "X",
        /// "", ""} for a patient with default 2 render as "P|2|X" followed by a carriage return.
        /// </summary>
        internal override void Render(StringBuilder sb_)
        {
            string[] values = Positions();
            if (values.Length < 2)
                Array.Resize(ref values, 2);
            values[0] = SegmentId;
            if (string.IsNullOrEmpty(values[1]))
                values[1] = DefaultSequence.ToString();
            // TrimEnd drops only trailing delimiters, so empty fields between filled ones keep
            // their places.
            sb_.Append(string.Join(Storage.FieldDelimiter.ToString(), values).TrimEnd(Storage.FieldDelimiter)).Append('\r');
            // Children render after their parent's line and before the next sibling, depth first.
            foreach (xHL7Segment child in Children())
                child.Render(sb_);
        }
    }

    public class xAstmHeader : xAstmRecord
    {
        public xAstmHeader(xAstmStorage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "H"; } }

        public List<string> f05_SenderId { get; } = new List<string>();
        public string f12_ProcessingID { get; set; }
        public DateTime f14_Timestamp { get; set; }

        public List<xAstmPatient> Patients { get; } = new List<xAstmPatient>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            // Patients are numbered 1, 2, 3 in list order each time this runs, so reordering the
            // list renumbers them.
            for (int i = 0; i < Patients.Count; i++)
                Patients[i].DefaultSequence = i + 1;
            return Patients;
        }

        /// <summary>
        /// H-2 holds the repeat, component and escape delimiters.
        /// </summary>
        internal override void Render(StringBuilder sb_)
        {
            // This does not call the base Render, so the sequence default and child rendering of
            // xAstmRecord.Render do not run here.
            RenderHeader(sb_, Storage.RepeatDelimiter, Storage.ComponentDelimiter, Storage.EscapeDelimiter);
        }
    }

    public class xAstmPatient : xAstmRecord
    {
        public xAstmPatient(xAstmStorage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "P"; } }

        public string f03_PracticeId { get; set; }
        public string f04_LabId { get; set; }
        public xAstmPatientInfo f06_Patient { get; set; }
        public DateTime f08_DOB;
        public string f09_Sex { get; set; }
        public List<xAstmPhysicianInfo> f14_Physicians { get; } = new List<xAstmPhysicianInfo>();
        public string f26_Location { get; set; }
        public string f36x_PatientType { get; set; }

        public List<xAstmOrder> Orders { get; } = new List<xAstmOrder>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            // Orders are not renumbered, so each keeps DefaultSequence 1 unless its own sequence
            // field fills slot 1.
            return Orders;
        }
    }

    public class xAstmOrder : xAstmRecord
    {
        public xAstmOrder(xAstmStorage storage_) : base(storage_)
        {
            // Every order gets its own specimen descriptor, and the read-only property means it
            // cannot be replaced.
            f16_SpecimenDescriptor = new xAstmSpecimenDescriptor(storage_);
        }

        protected override string SegmentId { get { return "O"; } }

        public int f02_SequenceNr { get; set; }
        public List<string> f03_SpecimenIds { get; } = new List<string>();
        public List<xAstmTestInfo> f05_TestIds { get; } = new List<xAstmTestInfo>();
        public List<string> f06_Priorities { get; } = new List<string>();
        public DateTime f07_RequestedOrderedTimestamp { get; set; }
        public DateTime f08_SpecimenCollectionTimestamp { get; set; }
        public string f12_ActionCode { get; set; }
        public xAstmSpecimenDescriptor f16_SpecimenDescriptor { get; }
        public string f26_RecordType { get; set; }
    }

    public class xAstmTerminator : xAstmRecord
    {
        public xAstmTerminator(xAstmStorage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "L"; } }

        public int f02_SequenceNr { get; set; }
    }

    public class xAstmPatientInfo : xHL7Component
    {
        public xAstmPatientInfo(xAstmStorage storage_) : base(storage_)
        {
        }

        public string c01_LastName { get; set; }
        public string c02_FirstName { get; set; }
        public string c03_Initial { get; set; }
    }

    public class xAstmPhysicianInfo : xHL7Component
    {
        public xAstmPhysicianInfo(xAstmStorage storage_) : base(storage_)
        {
        }

        public string c01_ID { get; set; }
        public string c02_LastName { get; set; }
        public string c03_FirstName { get; set; }
        public string c04_Initial { get; set; }
    }

    /// <summary>
    /// A universal test id; the instrument's test code is its fourth component.
    /// </summary>
    public class xAstmTestInfo : xHL7Component
    {
        public xAstmTestInfo(xAstmStorage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Only the fourth component is set; the first three stay unset.
        /// </summary>
        public string c04_TestCode { get; set; }
    }

    public class xAstmSpecimenDescriptor : xHL7Component
    {
        public xAstmSpecimenDescriptor(xAstmStorage storage_) : base(storage_)
        {
        }

        public string c01_SpecimenType { get; set; }
    }
}
