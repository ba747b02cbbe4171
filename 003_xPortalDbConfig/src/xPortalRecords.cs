/*
 * Each class maps a table to sqlite-net through its attributes. Each public property becomes a
 * column of the same name. AutoIncrement keys are numbered by SQLite on insert. The two classes
 * without a Table attribute, xInfo and SampleToReview, are only shapes for query results.
 * sqlite-net fills them by matching each result column to the property with the same name. The
 * requisition classes at the end add no columns. They take their base row's properties, key
 * attributes included, and so give the same layout a separate table.
 */
namespace xPortalDbConfig
{
    using System;
    using SQLite;

    // Rows of the xPortal client's SQLite database (xPortal.db), one class per table, with the
    // columns that xPortalConfig reads and writes.

    [Table("info")]
    public class xPortalInfo
    {
        /// <summary>
        /// No property here carries PrimaryKey, so the mapping gives info no key, and nothing in it
        /// stops two rows from sharing a name.
        /// </summary>
        public string name { get; set; }
        public string value { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// The value column of a query on info or param.
    /// </summary>
    public class xInfo
    {
        /// <summary>
        /// The only column filled is the one named value, so a query read into this class must
        /// select that column under that name or alias it to value.
        /// </summary>
        public string value { get; set; }
    }

    /// <summary>
    /// Like info, param has no key attribute; nothing here makes module_name and name unique
    /// together.
    /// </summary>
    [Table("param")]
    public class xportalparam
    {
        public string module_name { get; set; }
        public string name { get; set; }
        public string value { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// None of these columns is a key. ClientInfo, further down, takes the same columns for the
    /// ClientReqInfo table.
    /// </summary>
    [Table("ClientInfo")]
    public class xPortalClientInfo
    {
        public string clientId { get; set; }
        public string clientname { get; set; }
        public string clientaddr1 { get; set; }
        public string clientaddr2 { get; set; }
        public string clientcity { get; set; }
        public string clientstate { get; set; }
        public string clientzip { get; set; }
    }

    [Table("devices")]
    public class xdevices
    {
        /// <summary>
        /// Because of AutoIncrement, sqlite-net leaves device_id out of an insert, and SQLite
        /// numbers the new row. sqlite-net then sets the new id on the inserted object, so the
        /// caller can leave it at 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int device_id { get; set; }
        /// <summary>
        /// sqlite-net stores Guid properties as text and parses them back on read.
        /// </summary>
        public Guid device_uid { get; set; }
        public Guid device_parent_uid { get; set; }
        public string device_name { get; set; }
        public string device_description { get; set; }
        public int device_type { get; set; }
    }

    [Table("user")]
    public class xPortaluser
    {
        [PrimaryKey, AutoIncrement]
        public int user_id { get; set; }
        /// <summary>
        /// SQLite has no boolean type, so enabled is stored as an integer, 0 or 1.
        /// </summary>
        public bool enabled { get; set; }
        public string user_code { get; set; }
        public string user_fname { get; set; }
        public string user_lname { get; set; }
        public string fullname { get; set; }
        public string login { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// A physician; physician_id is the laboratory's id, set by the caller.
    /// </summary>
    [Table("physicians")]
    public class xportalphysicians
    {
        /// <summary>
        /// This key has no AutoIncrement, so an insert keeps whatever id the object holds. An
        /// insert with an id that is already present fails on the key, and a row never given an id
        /// is stored as 0.
        /// </summary>
        [PrimaryKey]
        public int physician_id { get; set; }
        public bool enabled { get; set; }
        public string physician_code { get; set; }
        public string physician_upin { get; set; }
        public string physician_fname { get; set; }
        public string physician_lname { get; set; }
        public string physician_mname { get; set; }
    }

    [Table("patient")]
    public class xPortalpatient
    {
        [PrimaryKey, AutoIncrement]
        public int patient_id { get; set; }
        public string patient_mrn { get; set; }
        public string patient_ssn { get; set; }
        public DateTime patient_dob { get; set; }
        public string patient_sex { get; set; }
        public string patient_maiden { get; set; }
        public string patient_lname { get; set; }
        public string patient_fname { get; set; }
        public string patient_initial { get; set; }
        public string storage { get; set; }
    }

    [Table("visit")]
    public class xPortalVisit
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public string visitId { get; set; }
        /// <summary>
        /// No foreign key is declared. Whether patientId matches a patient row rests on the code
        /// that writes it.
        /// </summary>
        public int patientId { get; set; }
        public DateTime admitDateTime { get; set; }
    }

    [Table("visitInsurance")]
    public class xPortalVisitInsurance
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public int visit { get; set; }
    }

    [Table("billingtype")]
    public class xPortalBillingType
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public string code { get; set; }
        public string desc { get; set; }
    }

    [Table("relationships")]
    public class xRelationships
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public string code { get; set; }
    }

    [Table("sample")]
    public class xPortalSample
    {
        [PrimaryKey, AutoIncrement]
        public int sid { get; set; }
        public int Visit_id { get; set; }
        public int Patient_id { get; set; }
        public string Placer { get; set; }
        public string status { get; set; }
        public DateTime dtcollected { get; set; }
        public DateTime dtordered { get; set; }
        /// <summary>
        /// A byte array is stored as a BLOB column. A null array is stored as NULL.
        /// </summary>
        public byte[] report { get; set; }
    }

    [Table("Orders")]
    public class xPortalOrders
    {
        [PrimaryKey, AutoIncrement]
        public int order_id { get; set; }
        public int sample_sid { get; set; }
        public int test { get; set; }
        public DateTime collected_timestamp { get; set; }
        public DateTime reported_timestamp { get; set; }
        public string status { get; set; }
    }

    [Table("results")]
    public class xPortalResult
    {
        [PrimaryKey, AutoIncrement]
        public int rid { get; set; }
        public int orderid { get; set; }
        public DateTime timestamp { get; set; }
        public DateTime received_timestamp { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string flag { get; set; }
        public string reference_range { get; set; }
        public string value { get; set; }
    }

    [Table("medications")]
    public class xMedications
    {
        [PrimaryKey, AutoIncrement]
        public int med_id { get; set; }
        public string med_name { get; set; }
    }

    [Table("sample_meds")]
    public class xSampleMeds
    {
        [PrimaryKey, AutoIncrement]
        public int smed_idx { get; set; }
        public int smed_sample_id { get; set; }
        public int smed_med { get; set; }
        public int smed_hrs { get; set; }
    }

    [Table("icd")]
    public class xPortalIcd
    {
        [PrimaryKey, AutoIncrement]
        public int icd_idx { get; set; }
        public string icd_code { get; set; }
        public string icd_desc { get; set; }
    }

    [Table("order_icd")]
    public class xPortalOrderIcd
    {
        [PrimaryKey, AutoIncrement]
        public int order_icd_idx { get; set; }
        public int order_icd_oid { get; set; }
        public int order_icd_icd { get; set; }
    }

    [Table("races")]
    public class xRace
    {
        [PrimaryKey, AutoIncrement]
        public int sr_idx { get; set; }
        public string sr_code { get; set; }
        public string sr_desc { get; set; }
        public int sr_type { get; set; }
    }

    [Table("insurance")]
    public class xPortalInsurance
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public string name { get; set; }
    }

    [Table("dsqueue")]
    public class xDsQueue
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public string status { get; set; }
        public DateTime statusDateTime { get; set; }
    }

    /// <summary>
    /// A field of the order screen: its default and whether it must be filled, one row per tag.
    /// </summary>
    [Table("requiredfields")]
    public class Requiredfields
    {
        /// <summary>
        /// ftag is a text key compared as SQLite compares text by default, byte for byte. "Name"
        /// and "name" are therefore two separate rows, and inserting a tag that is already present
        /// fails.
        /// </summary>
        [PrimaryKey]
        public string ftag { get; set; }
        public string fdefault { get; set; }
        public bool frequired { get; set; }
    }

    /// <summary>
    /// A sample with its patient, order status and test, as listed for review or collection.
    /// </summary>
    public class SampleToReview
    {
        /// <summary>
        /// Both sample and Orders have a column called status. A query read into this class has to
        /// alias the sample's status as samplestatus, or only one of the two values can be filled.
        /// </summary>
        public string patient_lname { get; set; }
        public string patient_fname { get; set; }
        public string patient_initial { get; set; }
        public string patient_sex { get; set; }
        public DateTime patient_dob { get; set; }
        public string Patient_mrn { get; set; }
        public string Placer { get; set; }
        public byte[] report { get; set; }
        public string samplestatus { get; set; }
        public int sid { get; set; }
        public DateTime dtcollected { get; set; }
        public DateTime reported_timestamp { get; set; }
        public string status { get; set; }
        public string ts_name { get; set; }
    }

    [Table("outlog")]
    public class xPortaloutlog
    {
        [PrimaryKey, AutoIncrement]
        public int log_id { get; set; }
        public DateTime timestamp { get; set; }
        /// <summary>
        /// Both ids are Guids stored as text, as in devices. The mapping does not tie them to
        /// device or message rows.
        /// </summary>
        public Guid log_device_Uid { get; set; }
        public Guid log_msg_Uid { get; set; }
        public string log_status { get; set; }
        public string log_description { get; set; }
        /// <summary>
        /// log_blob is a BLOB, like report in sample, and is kept as given.
        /// </summary>
        public byte[] log_blob { get; set; }
    }

    [Table("menu")]
    public class xmenu
    {
        [PrimaryKey, AutoIncrement]
        public int menu_id { get; set; }
        public bool enabled { get; set; }
        public int ordinal { get; set; }
        public string menu_name { get; set; }
        public string menu_control_name { get; set; }
        public int menu_parent { get; set; }
        public string menu_type { get; set; }
    }

    [Table("systests")]
    public class xPortalSysTests
    {
        [PrimaryKey, AutoIncrement]
        public int ts_id { get; set; }
        public int ts_order { get; set; }
        public string ts_name { get; set; }
        public string ts_code { get; set; }
        public string ts_container { get; set; }
        public string ts_instructions { get; set; }
    }

    [Table("LabelScript")]
    public class LabelScript
    {
        [PrimaryKey, AutoIncrement]
        public int idx { get; set; }
        public string name { get; set; }
        public string script { get; set; }
    }

    // The requisition being printed: a copy of its client, patient, visit, sample, tests,
    // guarantor and insurances, each in a table of its own that ClearReqInfo empties.

    [Table("ClientReqInfo")]
    public class ClientInfo : xPortalClientInfo { }

    /// <summary>
    /// PatientInfo inherits patient_id with PrimaryKey and AutoIncrement. An insert of a copied
    /// patient therefore drops patient_id, and the PatientInfo table numbers the row itself. The
    /// copy's id can differ from the patient row it came from, for example 1 in PatientInfo for
    /// patient 57.
    /// </summary>
    [Table("PatientInfo")]
    public class PatientInfo : xPortalpatient { }

    /// <summary>
    /// The same holds for visits: idx is renumbered in Visitinfo, while visitId and patientId keep
    /// whatever values were copied in.
    /// </summary>
    [Table("Visitinfo")]
    public class VisitInfo : xPortalVisit { }

    /// <summary>
    /// sid is renumbered in SampleInfo. Visit_id and Patient_id still hold the ids of the source
    /// tables, not ids in the PatientInfo or Visitinfo copies.
    /// </summary>
    [Table("SampleInfo")]
    public class SampleInfo : xPortalSample { }

    /// <summary>
    /// Each test copied into TestInfo gets a new ts_id. ts_order, ts_name, ts_code and the other
    /// text columns are stored as given.
    /// </summary>
    [Table("TestInfo")]
    public class xTestInfo : xPortalSysTests { }

    /// <summary>
    /// Guarantor, Primary and Secondary all take xPortalVisitInsurance's two columns, idx and
    /// visit. The three roles differ only by the table their rows go to.
    /// </summary>
    [Table("GuarantorInfo")]
    public class Guarantor : xPortalVisitInsurance { }

    [Table("PrimaryInfo")]
    public class Primary : xPortalVisitInsurance { }

    [Table("SecondaryInfo")]
    public class Secondary : xPortalVisitInsurance { }
}
