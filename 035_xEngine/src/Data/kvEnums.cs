/*
 * Shared enumerations. kvPersistent numbers the reference-data caches from 0 in declaration order
 * and adds aliases equal to earlier members, so one cache can be named either way. kvDeviceType
 * and kvPriority also carry aliases. The last two enums hold a single member each.
 */
namespace xEngine.Framework
{
    /// <summary>
    /// The reference-data caches. BuildPersistent registers each reloader under its DbEntryTypes_ name;
    /// the models broadcast a change under their short name, which is the same value.
    /// </summary>
    public enum kvPersistent
    {
        /// <summary>
        /// Values follow declaration order: DbEntryTypes_System is 0, DbEntryTypes_Params 1, and so
        /// on. Inserting a member in the middle shifts every later value and its aliases.
        /// </summary>
        DbEntryTypes_System,
        DbEntryTypes_Params,
        DbEntryTypes_Facility,
        DbEntryTypes_CommonLab,
        DbEntryTypes_Icd,
        DbEntryTypes_FaxReceipent,
        DbEntryTypes_Container,
        DbEntryTypes_SampleType,
        DbEntryTypes_Client,
        DbEntryTypes_ResultStrings,
        DbEntryTypes_OETest,
        DbEntrTypes_Test,
        DbEntryTypes_Panel,
        DbEntryTypes_Location,
        DbEntryTypes_Physician,
        DbEntryTypes_Device,
        DbEntryTypes_ReportPrinter,
        DbEntryTypes_LabelPrinter,
        DbEntryTypes_FaxPrinter,
        DbEntryTypes_Host,
        DbEntryTypes_EmailServer,
        DbEntryTypes_Email,
        DbEntrTypes_Instrument,
        DbEntryTypes_User,
        DbEntryTypes_PrintOrder,
        DbEntryTypes_Workstation,
        DbEntryTypes_VisitType,
        DbEntryTypes_UserStation,
        DbEntryTypes_SpecimenValidity,
        DbEntryTypes_ResultFlag,
        DbEntryTypes_Relationships,
        DbEntryTypes_Reflex,
        DbEntryTypes_RaceSpecies,
        DbEntryTypes_DrugOrder,
        DbEntryTypes_PainManagement,
        DbEntryTypes_Medication,
        DbEntryTypes_DrugFamily,
        DbEntryTypes_PmParms,
        DbEntryTypes_LabelScript,
        DbEntryTypes_InterpComment,
        DbEntryTypes_BillingType,
        DbEntryTypes_Defaults,
        DbEntryTypes_Group,
        DbEntryTypes_InsuranceCompany,
        DbEntryTypes_Menu,
        DbEntryTypes_FeeSchedule,
        DbEntryTypes_QcMaterial,
        DbEntryTypes_QcDef,
        DbEntryTypes_QcMap,
        DbEntryTypes_QcWestgard,
        /// <summary>
        /// PortalClient is 50, the last numbered member, and it has no alias.
        /// </summary>
        PortalClient,

        /// <summary>
        /// Each alias takes the value of the member it names, so ModelSysParam and
        /// DbEntryTypes_System are both 0. Parsing either name gives the same value, but converting
        /// the value to text may return either name.
        /// </summary>
        ModelSysParam = DbEntryTypes_System,
        ICD = DbEntryTypes_Icd,
        FAXRECIPENT = DbEntryTypes_FaxReceipent,
        Container = DbEntryTypes_Container,
        SampleTYpe = DbEntryTypes_SampleType,
        OETest = DbEntryTypes_OETest,
        /// <summary>
        /// Test shares its value, 11, with DbEntrTypes_Test.
        /// </summary>
        Test = DbEntrTypes_Test,
        Panels = DbEntryTypes_Panel,
        Locations = DbEntryTypes_Location,
        Physician = DbEntryTypes_Physician,
        ksvcReportPrinters = DbEntryTypes_ReportPrinter,
        LabelPrinter = DbEntryTypes_LabelPrinter,
        FaxPrinter = DbEntryTypes_FaxPrinter,
        HOST = DbEntryTypes_Host,
        EmailServer = DbEntryTypes_EmailServer,
        /// <summary>
        /// Instrument shares its value, 22, with DbEntrTypes_Instrument.
        /// </summary>
        Instrument = DbEntrTypes_Instrument,
        Users = DbEntryTypes_User,
        PrintOrder = DbEntryTypes_PrintOrder,
        Workstation = DbEntryTypes_Workstation,
        UserStation = DbEntryTypes_UserStation,
        ModelSpecimenValidity = DbEntryTypes_SpecimenValidity,
        reflex = DbEntryTypes_Reflex,
        race = DbEntryTypes_RaceSpecies,
        PainManagement = DbEntryTypes_PainManagement,
        Medication = DbEntryTypes_Medication,
        PMParams = DbEntryTypes_PmParms,
        LabelScriptDtos = DbEntryTypes_LabelScript,
        InterpCommentDtos = DbEntryTypes_InterpComment,
        BillingType = DbEntryTypes_BillingType,
        GROUP = DbEntryTypes_Group,
        Insurance = DbEntryTypes_InsuranceCompany,
        MenuRules = DbEntryTypes_Menu,
        QcMaterial = DbEntryTypes_QcMaterial,
        QcDef = DbEntryTypes_QcDef,
        QcMap = DbEntryTypes_QcMap,
        qcwestgard = DbEntryTypes_QcWestgard
    }

    /// <summary>
    /// The kind of a device row (devices.dev_type); each kind has its own child table.
    /// </summary>
    public enum kvDeviceType
    {
        /// <summary>
        /// Kinds count from 0 in order: Fax is 4, HL7 5, Billing 10, ADT 11 and wrkGroup 18, so
        /// HOST_IMUTIL, HOST_BILLING and HOST_ADT below are 5, 10 and 11.
        /// </summary>
        device,
        instrument,
        reportPrinter,
        labelPrinter,
        Fax,
        HL7,
        HL7HostInOrders,
        HL7HostInADT,
        HL7HostOutResults,
        HL7HostOutCharges,
        Billing,
        ADT,
        xPortal,
        referenceLab,
        deviceComPort,
        deviceNetWork,
        InputDevice,
        EMAILDEVICE,
        wrkGroup,
        // The output hosts under the names the data server's output code uses: results, billing
        // and ADT, the kinds OutputHelper renders HL7 for.
        HOST_IMUTIL = HL7,
        HOST_BILLING = Billing,
        HOST_ADT = ADT
    }

    /// <summary>
    /// Priority of a queued output (faxque.fax_priority).
    /// </summary>
    public enum kvPriority
    {
        /// <summary>
        /// Lowest is 0 and High is 3.
        /// </summary>
        Lowest,
        Low,
        Medium,
        High,
        /// <summary>
        /// pNORMAL is an alias with the same value as Medium, 2.
        /// </summary>
        pNORMAL = Medium
    }

    /// <summary>
    /// The single member Ok is 0, which is also the enum's default value.
    /// </summary>
    public enum kvCommandCode
    {
        Ok
    }

    /// <summary>
    /// SendResultsOnlyIfOrigin is 0, so a default kvHostAttributes equals it.
    /// </summary>
    public enum kvHostAttributes
    {
        SendResultsOnlyIfOrigin
    }
}
