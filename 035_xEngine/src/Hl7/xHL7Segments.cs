/*
 * Segment classes of the HL7 model, arranged as a tree rooted at the MSH header. Each class names
 * its segment id and exposes its fields as fNN_ properties. The base Render in xHL7Segment formats
 * those fields by reflection and writes one line ending in a carriage return. It then renders the
 * segments returned by Children() in order, so the message text is a depth-first walk of the tree.
 * List and segment properties such as NTE or PV1 have no fNN_ prefix, so they never appear as
 * fields and reach the output only through Children().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace xEngine.Framework
{
    /// <summary>
    /// MSH, the message header; the patients of the message follow it.
    /// </summary>
    public class xHL7Header : xHL7Segment
    {
        public xHL7Header(xHL7Storage storage_) : base(storage_)
        {
            // The four designators are created here so they are never null; the other composite
            // properties in this file start as null and then render as empty fields.
            f03_SendingApplication = new xHL7HierarchicDesignator(storage_);
            f04_SendingFacility = new xHL7HierarchicDesignator(storage_);
            f05_ReceivingApplication = new xHL7HierarchicDesignator(storage_);
            f06_ReceivingFacility = new xHL7HierarchicDesignator(storage_);
        }

        protected override string SegmentId { get { return "MSH"; } }

        public xHL7HierarchicDesignator f03_SendingApplication { get; set; }
        public xHL7HierarchicDesignator f04_SendingFacility { get; set; }
        public xHL7HierarchicDesignator f05_ReceivingApplication { get; set; }
        public xHL7HierarchicDesignator f06_ReceivingFacility { get; set; }
        /// <summary>
        /// Formatted with DateTimeFormat, without the offset; left at its default, it equals
        /// DateTimeOffset.MinValue and renders empty.
        /// </summary>
        public DateTimeOffset f07_Timestamp { get; set; }
        /// <summary>
        /// A value such as ORU^R01 keeps its '^', since Escape leaves component delimiters alone,
        /// so it forms two components.
        /// </summary>
        public string f09_MessageType { get; set; }
        public string f10_MessageControlId { get; set; }
        public string f11_ProcessingId { get; set; }
        public string f12_VersionId { get; set; }
        public string f15_AcceptAckType { get; set; }
        public string f16_ApplicationAckType { get; set; }

        /// <summary>
        /// RenderHeader calls Render on each entry without the null check the base Render makes, so
        /// a null entry here throws a NullReferenceException.
        /// </summary>
        public List<xHL7Patient> Patients { get; } = new List<xHL7Patient>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            return Patients;
        }

        /// <summary>
        /// MSH-1 is the field delimiter itself and MSH-2 the other four delimiters.
        /// </summary>
        internal override void Render(StringBuilder sb_)
        {
            // With the default delimiters this writes MSH|^~\&| followed by fields 3 onward; the
            // header declares no f01 or f02, so the first two positions are empty and RenderHeader
            // skips them.
            RenderHeader(sb_, Storage.ComponentDelimiter, Storage.RepeatDelimiter, Storage.EscapeDelimiter, Storage.SubComponentDelimiter);
        }
    }

    /// <summary>
    /// PID, a patient; below it its comments, visit, insurances, guarantor, orders, financial
    /// transactions and performing sites.
    /// </summary>
    public class xHL7Patient : xHL7Segment
    {
        public xHL7Patient(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "PID"; } }

        /// <summary>
        /// An int field always renders, as 0 when never set, because Format converts it with the
        /// invariant culture; unset strings and time stamps render empty instead.
        /// </summary>
        public int f01_SequenceNr { get; set; }
        public string f02_PatientIdExternal { get; set; }
        public string f03_PatientIdInternal { get; set; }
        public xHL7PatientInfo f05_Patient { get; set; }
        public xHL7PatientInfo f06_MothersMaiden { get; set; }
        public DateTimeOffset f07_DOB { get; set; }
        public string f08_sex { get; set; }
        public xHL7RaceInfo f10_Race { get; set; }
        public xHL7AddressInfo f11_Address { get; set; }
        public xHL7PhoneInfo f13_HomePhone { get; set; }
        public xHL7PhoneInfo f14_WorkPhone { get; set; }
        public string f18_AccountNo { get; set; }
        public string f19_SSN { get; set; }

        public List<xHL7Comment> NTE { get; } = new List<xHL7Comment>();
        public xHL7Visit PV1 { get; set; }
        public List<xHL7Insurance> INX { get; } = new List<xHL7Insurance>();
        public xHL7Guarantor GTX { get; set; }
        public List<xHL7CommonOrderSegment> ORC { get; } = new List<xHL7CommonOrderSegment>();
        public List<xHL7FinancialTransaction> FT1 { get; } = new List<xHL7FinancialTransaction>();
        public List<xHL7ZPS> ZPS { get; } = new List<xHL7ZPS>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            // Output below the PID line: comments, the visit with its diagnoses, insurances, the
            // guarantor, and orders, each with its requests, diagnoses, results, comments and
            // files. Transactions and sites come last. PV1 and GTX are wrapped in one-element
            // arrays and may be null, in which case Render skips them.
            return NTE.Cast<xHL7Segment>().Concat(new xHL7Segment[] { PV1 }).Concat(INX).Concat(new xHL7Segment[] { GTX })
                .Concat(ORC).Concat(FT1).Concat(ZPS);
        }
    }

    /// <summary>
    /// PV1, the visit, with its diagnoses.
    /// </summary>
    public class xHL7Visit : xHL7Segment
    {
        public xHL7Visit(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "PV1"; } }

        public int f01_SequenceNr { get; set; }
        public xHL7LocationInfo f03_PatientLocation { get; set; }
        public xHL7PhysicianInfo f07_AttendingDoc { get; set; }
        public xHL7PhysicianInfo f08_ReferringDoc { get; set; }
        public string f19_VisitId { get; set; }
        public string f20_FinancialClass { get; set; }
        /// <summary>
        /// Field 44 is the highest number here, so Positions builds 44 places; when this time stamp
        /// is unset it renders empty and the trailing trim cuts the line back to the last set
        /// field.
        /// </summary>
        public DateTimeOffset f44_AdmitTimeStamp { get; set; }

        public List<xHL7DG1> DG1 { get; } = new List<xHL7DG1>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            // Each diagnosis line follows the PV1 line directly.
            return DG1;
        }
    }

    /// <summary>
    /// NTE, a comment.
    /// </summary>
    public class xHL7Comment : xHL7Segment
    {
        public xHL7Comment(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "NTE"; } }

        public int f01_SequenceNr { get; set; }
        public string f02_CommentSource { get; set; }
        public string f03_CommentText { get; set; }
    }

    /// <summary>
    /// IN1, an insurance.
    /// </summary>
    public class xHL7Insurance : xHL7Segment
    {
        public xHL7Insurance(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "IN1"; } }

        public int f01_SequenceNr { get; set; }
        public string f03_CarrierCode { get; set; }
        public string f04_CompanyName { get; set; }
        public xHL7AddressInfo f05_CompanyAddress { get; set; }
        public xHL7PhoneInfo f07_Phone { get; set; }
        public string f08_GroupNumber { get; set; }
        public string f15_PlanType { get; set; }
        public xHL7PatientInfo f16_Insured { get; set; }
        public xHL7RelationshipInfo f17_Relationship { get; set; }
        /// <summary>
        /// Field 36 makes Positions build 36 places, so the line carries long runs of empty fields
        /// between the set ones.
        /// </summary>
        public string f36_PolicyNo { get; set; }
    }

    /// <summary>
    /// GT1, the guarantor.
    /// </summary>
    public class xHL7Guarantor : xHL7Segment
    {
        public xHL7Guarantor(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "GT1"; } }

        /// <summary>
        /// With no f01 or f02, the line starts GT1||| and the name lands in field 3.
        /// </summary>
        public xHL7PatientInfo f03_GuarName { get; set; }
        public xHL7AddressInfo f05_GuarAddress { get; set; }
        public xHL7RelationshipInfo f11_GuarRelationship { get; set; }
    }

    /// <summary>
    /// ORC, a common order, with its observation requests.
    /// </summary>
    public class xHL7CommonOrderSegment : xHL7Segment
    {
        public xHL7CommonOrderSegment(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "ORC"; } }

        /// <summary>
        /// Field 1 has no property, so the line begins ORC|| followed by the placer number.
        /// </summary>
        public string f02_PlacerOrderNumber { get; set; }
        public string f03_FillerOrderNumber { get; set; }
        /// <summary>
        /// DateTime.MinValue, the default, renders empty; any other value is formatted with
        /// DateTimeFormat.
        /// </summary>
        public DateTime f09_TransactionDateTime { get; set; }
        public xHL7PhysicianInfo f12_OrderingProvider { get; set; }
        public xHL7LocationInfo f13_EntersLocation { get; set; }

        public List<xHL7ObservationRequest> OBR { get; } = new List<xHL7ObservationRequest>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            return OBR;
        }
    }

    /// <summary>
    /// OBR, an observation request, with its diagnoses and results.
    /// </summary>
    public class xHL7ObservationRequest : xHL7Segment
    {
        public xHL7ObservationRequest(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "OBR"; } }

        public int f01_SequenceNr { get; set; }
        public string f02_PlacerOrderNumber { get; set; }
        public string f03_FillerOrderNumber { get; set; }
        public xHL7TestInfo f04_TestId { get; set; }
        public DateTime f06_RequestedTimeStamp { get; set; }
        public DateTime f07_CollectedTimeStamp { get; set; }
        public xHL7PhysicianInfo f10_CollectorIndentifier { get; set; }
        public DateTime f14_ReceivedTimeStamp { get; set; }
        public xHL7PhysicianInfo f16_OrderingProvider { get; set; }
        public string f19_Fasting { get; set; }
        public string f20_Filler1 { get; set; }
        public DateTime f22_ResultsReported { get; set; }
        public string f24_DiagnosticServiceId { get; set; }
        public string f25_ResultStatus { get; set; }

        public List<xHL7DG1> DG1 { get; } = new List<xHL7DG1>();
        public List<xHL7Result> OBX { get; } = new List<xHL7Result>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            // Diagnoses are written before results, and each result is followed by its own
            // comments and file pieces.
            return DG1.Cast<xHL7Segment>().Concat(OBX);
        }
    }

    /// <summary>
    /// OBX, a result, with its comments and embedded files.
    /// </summary>
    public class xHL7Result : xHL7Segment
    {
        public xHL7Result(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "OBX"; } }

        public int f01_SequenceNr { get; set; }
        public string f02_ValueType { get; set; }
        public xHL7TestInfo f03_TestIds { get; set; }
        public string f05_ResultValues { get; set; }
        public xHL7UnitsInfo f06_Units { get; set; }
        public string f07_ReferenceRanges { get; set; }
        /// <summary>
        /// Each entry becomes one repetition: H and C render as H~C with the default repeat
        /// delimiter, and a null list renders empty.
        /// </summary>
        public List<string> f08_ResultAbnormal { get; set; }
        public string f11_ResultStatus { get; set; }
        public DateTime f14_ObservationTimestamp { get; set; }
        public xHL7ProducerInfo f15_ProducerId { get; set; }
        public xHL7PhysicianInfo f16_ObserverId { get; set; }

        public List<xHL7Comment> NTE { get; } = new List<xHL7Comment>();
        public List<xHL7ZEF> ZEF { get; } = new List<xHL7ZEF>();

        protected override IEnumerable<xHL7Segment> Children()
        {
            return NTE.Cast<xHL7Segment>().Concat(ZEF);
        }
    }

    /// <summary>
    /// DG1, a diagnosis.
    /// </summary>
    public class xHL7DG1 : xHL7Segment
    {
        public xHL7DG1(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "DG1"; } }

        public int f01_SequenceNr { get; set; }
        /// <summary>
        /// Field 2 has no property, so a diagnosis renders as DG1|1||CODE^DESC.
        /// </summary>
        public xHL7DG1Info f03_coding { get; set; }
    }

    /// <summary>
    /// FT1, a financial transaction.
    /// </summary>
    public class xHL7FinancialTransaction : xHL7Segment
    {
        public xHL7FinancialTransaction(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "FT1"; } }

        public int f01_SequenceNr { get; set; }
        public DateTimeOffset f04_TransactionDate { get; set; }
        public xHL7TestInfo f07_TransactionCode { get; set; }
    }

    /// <summary>
    /// ZPS, the performing site.
    /// </summary>
    public class xHL7ZPS : xHL7Segment
    {
        public xHL7ZPS(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "ZPS"; } }

        public int f01_SequenceNr { get; set; }
        public string f02_FacilityMnemonic { get; set; }
        public string f03_FacilityName { get; set; }
        public xHL7AddressInfo f04_FacilityAddress { get; set; }
        /// <summary>
        /// A plain string, unlike the xHL7PhoneInfo fields of PID and IN1, so it is escaped as a
        /// single value.
        /// </summary>
        public string f05_FacilityPhone { get; set; }
        public xHL7DirectorInfo f07_Director { get; set; }
        public string f08_FacilityMneminic { get; set; }
        public string f09_CliaNumber { get; set; }
    }

    /// <summary>
    /// ZEF, one piece of an embedded file (Base64).
    /// </summary>
    public class xHL7ZEF : xHL7Segment
    {
        public xHL7ZEF(xHL7Storage storage_) : base(storage_)
        {
        }

        protected override string SegmentId { get { return "ZEF"; } }

        public int f01_SequenceNr { get; set; }
        /// <summary>
        /// Format matches byte[] before its general IEnumerable case, so the content becomes one
        /// Base64 string rather than one repetition per byte; null renders empty.
        /// </summary>
        public byte[] f02_EmbeddedFile { get; set; }
    }
}
