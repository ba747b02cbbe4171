/*
 * Loads every row of the sysparms table into an in-memory list, serves lookups by key string, and
 * writes inserts and updates back to the table. A shared instance is exposed through Instance,
 * created lazily under a lock. Each construction and each refreshParms runs initializeDefaults,
 * which replaces the cached list and then applies the DateFormat and TimeFormat rows to the shared
 * GlobalData date format. The SYS constants and their properties hold the key strings callers pass
 * to getParms. writeParms reloads the cache after inserting, while updateParms leaves it unchanged
 * until refreshParms is called.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Class for setting up basic system parameters.
    /// </summary>
    public class SysParms
    {
        /// <summary>
        /// Lazily created shared instance, handed out by Instance.
        /// </summary>
        private static SysParms instance;
        //Read the parameters once.
        private sysParms sysParmList = new sysParms();
        #region System Constants
        /// <summary>
        /// Lock object for Instance, so two threads cannot both see instance as null and each
        /// build, and load, their own copy.
        /// </summary>
        private static object syncroot = new Object();
        //Common
        private readonly string SYSPRINTER = "Printer";
        /// <summary>
        /// Key of the row whose sys_string becomes GlobalData's short date pattern in
        /// initializeDefaults.
        /// </summary>
        private readonly string SYSDATEFORMAT = "DateFormat";
        /// <summary>
        /// Key of the row whose sys_string, "AM/PM" or "24 hour", selects the short time pattern.
        /// </summary>
        private readonly string SYSTIMEFORMAT = "TimeFormat";
        private readonly string SYSLOGO = "Logo";
        private readonly string SYSUPDATECHECK = "UpdateCheck";
        private readonly string SYSBACKUPCHECK = "BackupCheck";
        //Settings
        private readonly string SYSDEFAULTPO = "DefaultPO";
        private readonly string SYSCOLLECTALL = "CollectAll";
        private readonly string SYSREQUIREDFIELD = "Required";
        private readonly string SYSSELECTEDFIELD = "Selected";
        //Reporting secreens and data
        private readonly string SYSREPORTOPTIONS = "ReportOption";
        private readonly string SYSUSEVISIT = "UseVisit";
        private readonly string SYSUSEPM = "UsePM";
        private readonly string SYSUSEREFRNG = "UseRefRng";
        private readonly string SYSREPORTCRITICALFLAGS = "CriticalFlag";
        private readonly string SYSREPORTABNORMALFLAGS = "AbnormalFlag";
        private readonly string SYSBASEFOOTER = "BaseFooter";
        private readonly string SYSBASEINCLUDE = "BaseInc";
        private readonly string SYSTHFOOTER = "ThFooter";
        private readonly string SYSTHINCLUDE = "ThInc";
        private readonly string SYSDRUGFOOTER = "DrugFooter";
        private readonly string SYSDRUGINCLUDE = "DrugInc";
        private readonly string SYSSENDTFOOTER = "SendFooter";
        private readonly string SYSSIGNATUREFOOTER = "SigFooter";
        private readonly string SYSSIGNATUREINCLUDE = "SigInc";
        private readonly string SYSBASEREPORT = "BaseReport";
        private readonly string SYSUSEMEDCARRYFORWARD = "MedForward";
        private readonly string SYSREPORTSCREENFLAGS = "ScreenFlags";
        private readonly string SYSREPORTPRACTICE = "PracticeAddr";
        private readonly string SYSREPORTREVIEW = "ReportReview";

        /// <summary>
        /// Unlike the readonly keys above, these four are public mutable fields; changing one
        /// changes what the matching property returns and what any lookup using it finds.
        /// </summary>
        public String SYSRESREQUIRED = "ResRequired";
        public String SYSREQUIREMED = "MedRequired";
        public String SYSSCREENCONSISTENCY = "ScrConsist";
        public String SYSSUMMARYALWAYS = "PmAlways";
        #endregion System Constants
        #region Variables
        /// <summary>
        /// Logger and global data are both shared singletons, and initializeDefaults writes into
        /// globalData.DateTimeFormat.
        /// </summary>
        xLogger logger = xLogger.Instance;
        GlobalData globalData = GlobalData.Instance;
        #endregion Variables
        #region Constructor
        /// <summary>
        /// The constructor is public, so new SysParms() builds an independent copy that queries the
        /// database itself; Instance returns the shared one.
        /// </summary>
        public SysParms()
        {
            // Loading happens here, so every construction, including the first access to Instance,
            // performs a database read.
            initializeDefaults();
        }
        #endregion Constructor
        /// <summary>
        /// Return a reference to this object
        /// </summary>
        public static SysParms Instance
        {
            get
            {
                lock (syncroot)
                {
                    // Checked inside the lock, so the first caller builds the instance and later
                    // callers reuse it.
                    if (instance == null)
                        instance = new SysParms();
                    return instance;
                }
            }
        }
        #region Properties
        /// <summary>
        /// Each property returns a key name; the setters are empty, so assignments are silently
        /// ignored.
        /// </summary>
        public string SYSprinter { get { return SYSPRINTER; } set { } }
        public string SYSdateformat { get { return SYSDATEFORMAT; } set { } }
        public string SYStimeformat { get { return SYSTIMEFORMAT; } set { } }
        public string SYSlogo { get { return SYSLOGO; } set { } }
        public string SYSupdateCheck { get { return SYSUPDATECHECK; } set { } }
        public string SYSBackupCheck { get { return SYSBACKUPCHECK; } set { } }
        public string SYSDefaultPO { get { return SYSDEFAULTPO; } set { } }
        public string SYSCollectAll { get { return SYSCOLLECTALL; } set { } }
        public string SYSRequired { get { return SYSREQUIREDFIELD; } set { } }
        public string SYSSelected { get { return SYSSELECTEDFIELD; } set { } }
        public string SYSReportOptions { get { return SYSREPORTOPTIONS; } set { } }
        public string SYSUseVisit { get { return SYSUSEVISIT; } set { } }
        public string SYSUsePM { get { return SYSUSEPM; } set { } }
        public string SYSUseRefRng { get { return SYSUSEREFRNG; } set { } }
        public string SYSReportCriticalFlags { get { return SYSREPORTCRITICALFLAGS; } set { } }
        public string SysReportAbnormalFlags { get { return SYSREPORTABNORMALFLAGS; } set { } }
        public string SysReportScreenFlags { get { return SYSREPORTSCREENFLAGS; } set { } }
        public string SysBaseFooter { get { return SYSBASEFOOTER; } set { } }
        public string SysDrugFooter { get { return SYSDRUGFOOTER; } set { } }
        public string SysSignatureFooter { get { return SYSSIGNATUREFOOTER; } set { } }
        public string SysThFooter { get { return SYSTHFOOTER; } set { } }
        public string SysSendFooter { get { return SYSSENDTFOOTER; } set { } }
        public string SysBaseReport { get { return SYSBASEREPORT; } set { } }
        public string SysBaseInclude { get { return SYSBASEINCLUDE; } set { } }
        public string SysDrugInclude { get { return SYSDRUGINCLUDE; } set { } }
        public string SysThIncluder { get { return SYSTHINCLUDE; } set { } }
        public string SysSignatureInclude { get { return SYSSIGNATUREINCLUDE; } set { } }
        public string SysMedCarryForward { get { return SYSUSEMEDCARRYFORWARD; } set { } }
        public string SysReportPractice { get { return SYSREPORTPRACTICE; } set { } }
        public string SysReportReview { get { return SYSREPORTREVIEW; } set { } }

        /// <summary>
        /// These return the public fields above, so their values follow any change made to those
        /// fields.
        /// </summary>
        public string SysResRequired { get { return SYSRESREQUIRED; } set { } }
        public string SysRequireMed { get { return SYSREQUIREMED; } set { } }
        public string SysScreenConsistency { get { return SYSSCREENCONSISTENCY; } set { } }
        public string SysPmAlways { get { return SYSSUMMARYALWAYS;  } set { } }
        #endregion Properties
        #region Methods / Public
        /// <summary>
        /// Refresh the system parameters.
        /// </summary>
        public void refreshParms()
        {
            //Depreciate the current parameters
            initializeDefaults();
        }
        /// <summary>
        /// Return a selected Parameter
        /// </summary>
        /// <param name="key">Parameter to read</param>
        /// <returns>Parameter selected</returns>
        public Parms getParms(String key)
        {
            // Exact, case-sensitive match on sys_key against the cached list; a change written to
            // the database shows up here only after refreshParms.
            return sysParmList.sysparms.Find(p => p.sys_key.Get() == key);
        }
        /// <summary>
        /// Write new Parameter information to the database
        /// </summary>
        /// <param name="p">Parmaeters to write</param>
        public void writeParms(Parms p)
        {
            // Inserts p as a new sysparms row, then reloads the whole cache.
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                // With no id, setParmQuery adds no WHERE, giving "Insert Into sysparms Set
                // sys_key = @Key, sys_bool= @Bool, ... sys_type= @Type"; sys_id is not written.
                string query = "Insert Into sysparms Set ";
                query = setParmQuery(query, null);
                setParmParameters(p, dbSQL);
                // The result of NonQuery is ignored, and the refresh after the finally block runs
                // whether or not the insert succeeded.
                dbSQL.NonQuery(query);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "sysParms-writeParms", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            //'Refresh the system parameters
            refreshParms();
        }

        /// <summary>
        /// Update existing Parameter information to the database
        /// </summary>
        /// <param name="p">Parmaeters to write</param>
        public void updateParms(Parms p)
        {
            // Overwrites all value columns of the row whose sys_id equals p's, without reloading
            // the cache.
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string query = "Update sysparms set ";
                // The nullable sys_id is passed as the id. When it has no value, no WHERE is
                // appended and the UPDATE applies to every row of the table.
                query = setParmQuery(query, p.sys_id.Get());
                setParmParameters(p, dbSQL);
                dbSQL.NonQuery(query);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "sysParms-readParms", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }
        #endregion Methods
        #region Methods / Private
        /// <summary>
        /// Initialize the default parameters or settings.
        /// </summary>
        private void initializeDefaults()
        {
            // Reads the whole table, rebuilds the cache, then applies the date and time formats.
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "SELECT * FROM sysparms";
                DataTable dt = dbSQL.dtQuery(query);

                // If the query fails before this line, sysParmList stays empty on the first load,
                // or keeps its old rows on a refresh.
                sysParmList = new sysParms();
                // Every column of every row is copied, and each container's Set receives the raw
                // cell object.
                foreach (DataRow row in dt.Rows)
                {
                    Parms sit = new Parms();
                    sit.sys_id.Set(row["sys_id"]);
                    sit.sys_bool.Set(row["sys_bool"]);
                    sit.sys_decimal.Set(row["sys_decimal"]);
                    sit.sys_field.Set(row["sys_field"]);
                    sit.sys_int.Set(row["sys_int"]);
                    sit.sys_key.Set(row["sys_key"]);
                    sit.sys_string.Set(row["sys_string"]);
                    sit.sys_type.Set(row["sys_type"]);
                    sysParmList.sysparms.Add(sit);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "sysParms-readParms", e.Message.ToString());
                // Returning here skips the format setup below; the finally block still disconnects
                // first.
                return;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            // Expects a DateFormat row to exist, because the lookup result is used without a null
            // check; its sys_string becomes the short date pattern.
            Parms p = getParms(SYSDATEFORMAT);
            globalData.DateTimeFormat.ShortDatePattern = p.sys_string.Get();

            p = getParms(SYSTIMEFORMAT);
            // "AM/PM" selects "hh:mm tt", a 12-hour clock with the AM/PM designator, and "24 hour"
            // selects "HH:mm"; any other value leaves the current short time pattern unchanged.
            switch (p.sys_string.Get())
            {
                case ("AM/PM"):
                    globalData.DateTimeFormat.ShortTimePattern = "hh:mm tt";
                    break;
                case ("24 hour"):
                    globalData.DateTimeFormat.ShortTimePattern = "HH:mm";
                    break;
            }
        }
        /// <summary>
        /// Set a query up to write/update new information to the system parameters table.
        /// </summary>
        /// <param name="query">Query under construction</param>
        /// <param name="id"></param>
        /// <returns></returns>
        private String setParmQuery(String query, int? id)
        {
            // Appends one "column= @Param," pair per step. An id of 7 adds " Where sys_id=7" at
            // the end, written into the text rather than bound as a parameter.
            query = String.Format("{0} sys_key = @Key,", query);
            query = String.Format("{0} sys_bool= @Bool,", query);
            query = String.Format("{0} sys_decimal= @Decimal,", query);
            query = String.Format("{0} sys_field= @Field,", query);
            query = String.Format("{0} sys_int= @Int,", query);
            query = String.Format("{0} sys_string= @String,", query);
            query = String.Format("{0} sys_type= @Type", query);
            if (id.HasValue)
                query = String.Format("{0} Where sys_id={1}", query, id);
            return query;
        }
        /// <summary>
        /// Set parameters settings for query.
        /// </summary>
        /// <param name="p">Parameter line</param>
        /// <param name="dbSQL">Database session</param>
        private void setParmParameters(Parms p, MySQLHelper dbSQL)
        {
            // Binds the seven values named in setParmQuery; sys_id is not bound because it is
            // formatted into the query text.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Key", p.sys_key.Get());
            dbSQL.command.Parameters.AddWithValue("@Bool", p.sys_bool.Get());
            dbSQL.command.Parameters.AddWithValue("@Decimal", p.sys_decimal.Get());
            dbSQL.command.Parameters.AddWithValue("@Field", p.sys_field.Get());
            dbSQL.command.Parameters.AddWithValue("@Int", p.sys_int.Get());
            dbSQL.command.Parameters.AddWithValue("@String", p.sys_string.Get());
            dbSQL.command.Parameters.AddWithValue("@Type", p.sys_type.Get());
        }
        /// <summary>
        /// Clear the database object of all parameters.
        /// </summary>
        /// <param name="dbSQL"></param>
        private void clearParameters(MySQLHelper dbSQL)
        {
            // Count is captured before the loop because each RemoveAt(0) shrinks the collection;
            // removing index 0 that many times empties it.
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
#endregion Methods
    }

    /// <summary>
    /// SysParm can take on any value and
    /// be stored in any field.
    /// </summary>
    public class Parms
    {
        /// <summary>
        /// Row key; updateParms targets it, and inserts leave it to the table.
        /// </summary>
        public NullableInt32Container sys_id = new NullableInt32Container();      //primary key
        /// <summary>
        /// Each value type has its own container; initializeDefaults reads only sys_string, for the
        /// two format keys.
        /// </summary>
        public BoolConverter sys_bool = new BoolConverter();     //True/false type
        public DecimalContainer sys_decimal = new DecimalContainer();  //Decimal type
        public NullableInt32Container sys_int = new NullableInt32Container();      //Int type
        public StringContainer sys_string = new StringContainer();  //String type
        public StringContainer sys_field = new StringContainer();   //File path
        /// <summary>
        /// Compared by getParms with exact string equality; the SYS constants hold the values
        /// callers look up.
        /// </summary>
        public StringContainer sys_key = new StringContainer();     //Key for each parm.. a unique string.
        public NullableInt32Container sys_type = new NullableInt32Container();
    }

    /// <summary>
    /// Collection class of Parms
    /// </summary>
    public class sysParms
    {
        /// <summary>
        /// List of Parm class.
        /// </summary>
        public ABList<Parms> sysparms = new ABList<Parms>();
    }
}
