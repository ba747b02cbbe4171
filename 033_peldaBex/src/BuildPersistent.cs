/*
 * Loads every lookup cache at startup and records how to reload each one later. ReadAllPersistent
 * calls each model's static ReadPersistent in a fixed sequence, each finishing before the next
 * begins. After most of them it stores that same method in m_ModelDict under its kvPersistent key.
 * Code that learns a kind of entry has changed can look up the key and invoke the delegate to
 * refresh just that cache. For ClientModel and CommonLabModel a repeat call fetches only rows
 * changed since the previous read, and a database error gives an empty list instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using static QSEnv;
using xEngine.Framework;
using xEngine.Connector.ClientSocket;

namespace peldaBex
{
    public class BuildPersistent
    {
        /// <summary>
        /// Runs without error only once per process, because Dictionary.Add throws
        /// ArgumentException for a key already present. A second call would reread the first model
        /// and then stop at the first Add. The reads are not wrapped here, so an exception escaping
        /// from any model's ReadPersistent stops every later model from loading and being
        /// registered.
        /// </summary>
        public static void ReadAllPersistent()
        {
            SysParamsModel.ReadPersistent();
            // The method group is stored, not the list it returned. A List<T> return converts to
            // Func<object> because delegate return types are covariant for reference types.
            // Invoking the entry later therefore runs a fresh read and hands back the updated list
            // typed as object.
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_System , SysParamsModel.ReadPersistent);
            ParamSysModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Params , ParamSysModel.ReadPersistent);
            // ResultTypeModel is loaded here but gets no entry in m_ModelDict, so no key reaches
            // it for a later refresh.
            ResultTypeModel.ReadPersistent();
            FacilityModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Facility , FacilityModel.ReadPersistent);
            CommonLabModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_CommonLab , CommonLabModel.ReadPersistent);
            IcdModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Icd , IcdModel.ReadPersistent);
            FaxReceipentModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_FaxReceipent , FaxReceipentModel.ReadPersistent);
            ContainerModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Container , ContainerModel.ReadPersistent);
            SampleTypeModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_SampleType , SampleTypeModel.ReadPersistent);
            ClientModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Client , ClientModel.ReadPersistent);
            ResultsModel.ReadPersistent();
            // The ResultStrings key is mapped to ResultsModel.ReadPersistent, so a refresh for this
            // kind reloads the results cache.
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_ResultStrings , ResultsModel.ReadPersistent);
            OETestModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_OETest , OETestModel.ReadPersistent);
            TestModel.ReadPersistent();
            // The key members DbEntrTypes_Test and DbEntrTypes_Instrument are spelled this way and
            // must be looked up under exactly these names.
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntrTypes_Test  , TestModel.ReadPersistent);
            PanelModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Panel , PanelModel.ReadPersistent);
            LocationModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Location , LocationModel.ReadPersistent);
            PhysicianModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Physician , PhysicianModel.ReadPersistent);
            DeviceModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Device , DeviceModel.ReadPersistent);
            ReportPrinterModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_ReportPrinter, ReportPrinterModel.ReadPersistent);
            LabelPrinterModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_LabelPrinter, LabelPrinterModel.ReadPersistent);
            FaxPrinterModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_FaxPrinter, FaxPrinterModel.ReadPersistent);
            HostModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Host, HostModel.ReadPersistent);
            EmailServerModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_EmailServer, EmailServerModel.ReadPersistent);
            EmailModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Email, EmailModel.ReadPersistent);
            InstrumentModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntrTypes_Instrument , InstrumentModel.ReadPersistent);
            UserModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_User , UserModel.ReadPersistent);
            PrintOrderModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_PrintOrder , PrintOrderModel.ReadPersistent);
            WorkstationModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Workstation , WorkstationModel.ReadPersistent);
            VisitTypeModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_VisitType , VisitTypeModel.ReadPersistent);
            UserStationModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_UserStation , UserStationModel.ReadPersistent);
            SpecimenValidityModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_SpecimenValidity , SpecimenValidityModel.ReadPersistent);
            ResultFlagModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_ResultFlag, ResultFlagModel.ReadPersistent);
            RelationshipModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Relationships , RelationshipModel.ReadPersistent);
            ReflexModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Reflex , ReflexModel.ReadPersistent);
            RaceSpeciesModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_RaceSpecies , RaceSpeciesModel.ReadPersistent);
            DrugOrderModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_DrugOrder , DrugOrderModel.ReadPersistent);
            PainManagementModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_PainManagement , PainManagementModel.ReadPersistent);
            MedicationModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Medication , MedicationModel.ReadPersistent);
            DrugFamilyModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_DrugFamily , DrugFamilyModel.ReadPersistent);
            PmParmsModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_PmParms , PmParmsModel.ReadPersistent);
            LabelScriptModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_LabelScript , LabelScriptModel.ReadPersistent);
            InterpCommentModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_InterpComment , InterpCommentModel.ReadPersistent);
            BillingTypeModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_BillingType , BillingTypeModel.ReadPersistent);
            DefaultsModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Defaults , DefaultsModel.ReadPersistent);
            GroupModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Group , GroupModel.ReadPersistent);
            InsuranceCompanyModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_InsuranceCompany , InsuranceCompanyModel.ReadPersistent);
            MenuModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_Menu , MenuModel.ReadPersistent);
            FeeScheduleModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_FeeSchedule , FeeScheduleModel.ReadPersistent);
            QcMaterialModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_QcMaterial , QcMaterialModel.ReadPersistent);
            QcDefModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_QcDef , QcDefModel.ReadPersistent);
            QcMapModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_QcMap , QcMapModel.ReadPersistent);
            // WestgardModel, like ResultTypeModel, is read once with no dictionary entry; only
            // QcWestgardModel is registered, under the QcWestgard key.
            WestgardModel.ReadPersistent();
            QcWestgardModel.ReadPersistent();
            BuildPersistent.m_ModelDict.Add(kvPersistent.DbEntryTypes_QcWestgard, QcWestgardModel.ReadPersistent);

        }

        /// <summary>
        /// Maps each kind of persisted entry to the ReadPersistent of the model that caches it, and
        /// is filled only by ReadAllPersistent. The indexer throws KeyNotFoundException for a key
        /// never added, so a caller unsure whether a kind is registered needs TryGetValue.
        /// </summary>
        public static Dictionary<kvPersistent, Func<object>> m_ModelDict = new Dictionary<kvPersistent, Func<object>>();
    }
}
