/*
 * Shared enumerations and constant holders used across the application: report and output kinds,
 * result flag codes, bit masks for output and file options, workstation settings, record edit
 * states, and HL7 segment field positions. It holds no methods or state. Other code compares
 * against or combines these values, so each constant's value matters wherever it is stored, parsed
 * or sent, not just its name.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

namespace peldaBex
{
    /// <summary>
    /// Members take implicit values counting up from None = 0, ending at SampleCollection = 29, so
    /// inserting a member anywhere but the end renumbers every later member and changes any value
    /// already stored as an integer.
    /// </summary>
    public enum ReportDataType
    {
        None,
        Logo,
        Signature,
        SampleReport,
        CumReport,
        BillingReport,
        DailyLog,
        Incomplete,
        AbnormalbyDoc,
        AbnormalByLoc,
        TestTally,
        QCCond,
        QCTab,
        QCGraph,
        QCBoth,
        SampReportNew,
        TestList,
        Worklist_Sample,
        Worklist_QCSample,
        Worklist_Results,
        Worklist_QCResults,
        ComboReport,
        DrugReport,
        PainManagement,
        ComboSamplePM,
        ResultList,
        Relationship,
        MetaboliteSummary,
        ParentBy,
        SampleCollection
    }
    public enum UserStatus
    {
        New,
        Existing
    }
    public enum QACommentType
    {
        Result,
        Run
    }
    public enum eEmailStatus
    {
        None,
        Queued,
        Error,
        Complete
    }
    public enum eEventType
    {
        All,
        Backup
    }
    /// <summary>
    /// Result flags are short string codes rather than an enum. Being const, each value is copied
    /// into the code that uses it at compile time, so changing one means rebuilding every assembly
    /// that references it.
    /// </summary>
    public static class ResultFlags
    {
        public const string RFnone = "N";
        public const string RFH = "H";
        public const string RFL = "L";
        public const string RFCH = "CH";
        public const string RFCL = "CL";
        public const string RFInst = "I";
        /// <summary>
        /// RFAbn and Cabnormal below share the value "A", so a string comparison cannot tell them
        /// apart, and a switch cannot use both as separate case labels.
        /// </summary>
        public const string RFAbn = "A";
        public const string Ccritical = "C";
        public const string Cabnormal = "A";
    }
    public enum ResultTypes
    {
        None,
        Numeric,
        Alpha,
        Calculated,
        Text,
        Pdf,
        Tiff,
        Jpg,
        Bmp,
        Dicom,
        Drugs,
        Threshold
    }
    public enum RReportType
    {
        None,
        Interim,
        Final,
        InterimInquiry,
        FinalInquiry,
        InterimReview,
        FinalReview,
        BatchFinal,
        BatchInterim
    }
    public enum eRoReportTech
    {
        None,
        Test,
        Result
    }
    public enum StatusState
    {
        clear,
        Warning,
        Error,
        Processing
    }
    public enum OutType
    {
        none,
        Interim,
        Final,
        Ammended
    }
    public enum ServiceStatus
    {
        none,
        Running,
        Pending,
        Stopped
    }
    /// <summary>
    /// Plain int masks, each a single distinct bit, meant to be combined with bitwise OR and tested
    /// with AND. For example, xFinal | xSamp | xFaxCover gives 0x00806, and (mask &amp; xSamp) != 0
    /// tests one option. Because this is not an enum, the compiler does not stop these being mixed
    /// with unrelated integers.
    /// </summary>
    public static class xOutPutFlags
    {
        public const int xiIterim                 = 0x00001;
        public const int xFinal                   = 0x00002;
        public const int xSamp                    = 0x00004;
        public const int xCum                     = 0x00008;
        public const int xAll                     = 0x00010;
        public const int xOrderingPhysician       = 0x00020;
        public const int xPrimaryPhysician        = 0x00040;
        public const int xCopyToPhysician         = 0x00080;
        public const int xDrawLocation            = 0x00100;
        public const int xPatientLocation         = 0x00200;
        public const int xResultsToOrderOnly      = 0x00400;
        public const int xFaxCover                = 0x00800;
        public const int xFaxLogo                 = 0x01000;
    }
    public enum eInconsistentReason
    {
        None,
        Notall,
        LessThanLow,
        GreaterThanHigh
    }

    public enum MessageStatus
    {
        New,
        Process,
        Complete
    }

    public enum eSection
    {
        None,
        Consistent,
        Inconsistent
    }

    /// <summary>
    /// Each named option after None holds its own bit, so any set can be combined. For example,
    /// Final | PhysicianFolder | Accession is 0x0122, and ToString prints "Final, PhysicianFolder,
    /// Accession". None is zero, so HasFlag(eFileIo.None) is true for every value.
    /// </summary>
    [Flags]
    public enum eFileIo
    {
        None = 0,
        Interim = 0x0001,
        Final = 0x0002,
        Sample = 0x0004,
        Cum = 0x0008,
        LocationFolder = 0x0010,
        PhysicianFolder = 0x0020,
        PatientName = 0x0040,
        Mrn = 0x0080,
        Accession = 0x0100,
        Auto = 0x0200,
        All = 0x0400
    }

    public enum eScriptType
    {
        None,
        Reflex,
        Calculation,
        Label,
        Interp
    }

    public enum WorkstationType
    {
        None,
        TestBased,
        RunBased,
        Generic,
    }

    public enum WorkstationStatus
    {
        None,
        Up,
        Down,
        Obsolete
    }

    public enum WorkstationDownloadType
    {
        None,
        Query,
        Auto,
        Manual,
    }

    public enum WorkstationRefBy
    {
        None,
        Accession,
        Container,
        TrayCup,
        Sequence,
        Worklist,
    }

    /// <summary>
    /// Values are distinct powers of two but the enum lacks [Flags]. An OR such as Sample |
    /// DrugScreen still yields 5, yet ToString shows "5" rather than member names.
    /// </summary>
    public enum eBaseReportType
    {
        Sample           = 1,
        PMReport         = 2,
        DrugScreen       = 4,
        DrugSummary      = 8
    }

    public enum eCustomRpt
    {
        Sample,
        Screen,
        Pm,
        SampleTrend,
        PmTrend,
        Management,
        /// <summary>
        /// Management is 5 by implicit numbering, so the explicit 6 keeps the values contiguous
        /// from 0 to 6.
        /// </summary>
        FaxCover = 6
    }

    public enum OutRptType
    {
        None,
        sample,
        Cum
    }

    /// <summary>
    /// HL7 common segment field definitions
    /// </summary>

    public enum eHL7PID
    {
        None = 0,
        f01_SetID = 1,
        f02_PlacerID = 2,
        f03_xLabID = 3,
        f05_PatientName = 5,
        f06_MothersMaidenName = 6,
        f07_DOB = 7,
        f08_Sex = 8,
        f10_Race = 10,
        f11_Address = 11,
        f13_HomePhone = 13,
        f14_WorkPhone = 14,
        f18_AccountNo = 18,
        f19_SSN = 19
    }

    /// <summary>
    /// Members give field positions within the MSH segment. Parsing must use the integer value
    /// rather than the number in the member name, because the two do not always agree.
    /// </summary>
    public enum eHL7MSH
    {
        None = 0,
        f01_Encoding = 1,
        f02_SendingApplication = 2,
        f03_SendingFacility = 3,
        f04_ReceivingApplication = 4,
        f05_ReceivingFacility = 5,
        f05_MessageTimeStamp = 6,
        f08_MessageType = 8,
        f09_ControlID = 9,
        f10_ProcessingID = 10,
        f11_Version = 11,
        f14_AcceptACK = 14,
        f15_ApplicationACK = 15
    }

    public enum eHL7ORC
    {
        None = 0,
        f01_PrderControl = 1,
        f02_PlacerOrderNo = 2,
        f03_xLabOrderNo = 3,
        f12_AttendingDoc = 12
    }

    /// <summary>
    /// Only the OBR fields this code names are listed. The values run from 1 to 45 with gaps, so
    /// the enum cannot be used as a dense array index.
    /// </summary>
    public enum eHL7OBR
    {
        None = 0,
        f01_SetID = 1,
        f02_PlacerOrder = 2,
        f03_xLabOrder = 3,
        f04_Test = 4,
        f05_Priority = 5,
        f06_OrderTimeStamp = 6,
        f07_CollectedTimeStamp = 7,
        f10_CollectionTech = 10,
        f11_ActionCode = 11,
        f14_ReceivedTimeStamp = 14,
        f15_SpecimenSource = 15,
        f16_OrderingDoc = 16,
        f22_ReportedTimeStamp = 22,
        f25_ResultStatus = 25,
        f26_ParentIsolate = 26,
        f27_Quantity = 27,
        f28_CopyTo = 28,
        f29_ParentExam = 29,
        f31_Diagnosis = 31,
        f37_NumExpectedContainers = 37,
        f45_BillingModifiers = 45
    }

    public enum eHL7OBX
    {
        None = 0,
        f01_SetID = 1,
        f02_ValueType = 2,
        F03_ResultCode = 3,
        F04_IsolateNo = 4,
        f05_Value = 5,
        f06_Units = 6,
        f06_RefRange = 7,
        f08_Flags = 8,
        f11_Status = 11,
        f14_ResultTimeStamp = 14,
        f15_ProducerID = 15,
        f16_AcceptingTech = 16
    }

    public enum eHL7NTE
    {
        None = 0,
        f01_SetID = 1,
        f03_Comment = 3,
    }

    public enum eHL7PV1
    {
        None = 0,
        f01_SetID = 1,
        f02_Class = 2,
        f03_Location = 3,
        f07_AttendingDoc = 7,
        f08_ReferringDoc = 8,
        f09_ConsultingDoc = 9,
        f17_AdmittingDoc = 17,
        f19_VisitNumber = 19,
        f44_AdmitDate = 44
    }

    public enum eHL7GT1
    {
        None = 0,
        f01_SetID = 1,
        f03_GuarName = 3,
        f05_GuarAddress = 5,
        f06_GuarHomePhone = 6,
        f07_GuarWorkPhone = 7,
        f11_GuarRelationship = 11,
        f12_GuarSSN = 12
    }

    public enum eHL7IN1
    {
        None = 0,
        f01_SetID = 1,
        f02_PlanID = 2,
        f03_CompanyID = 3,
        f04_CompanyName = 4,
        f05_CompanyAddress = 5,
        f07_CompanyPhone = 7,
        f08_GroupNo = 8,
        f07_GroupName = 9,
        f15_PlanType = 15,
        f16_InsuredName = 16,
        f17_Relationship = 17,
        f31_WorkmansComp = 31,
        f36_PolicyNo = 36
    }

    /// <summary>
    /// This is the only HL7 enum numbered implicitly. It still lines up with field positions,
    /// f01_SetID = 1 through f04_DiagnosisDesc = 4, because None takes 0; inserting a member before
    /// them would shift every index.
    /// </summary>
    public enum eHL7DG1
    {
        None,
        f01_SetID,
        f02_TypeCode,
        f03_DiagnosisCode,
        f04_DiagnosisDesc
    }

    public enum eHL7ZPS
    {
        None = 0,
        f02_DeviceCode = 2,
        f03_DeviceName = 3,
        f04_DeviceAddress = 4
    }

    public enum eQcmExpiredState
    {
        All,
        Expired,
        NotExpired
    }

    /// <summary>
    /// Record edit states. New, Add, Dirty, Delete and Existing are 0 through 4 in declaration
    /// order.
    /// </summary>
    public enum eStatus
    {
        New,
        Add,
        Dirty,
        Delete,
        Existing
    }

    public enum RaceType {
        Race,
        Species
    }

}
