/*
 * Wraps one SQLite database file as a single process-wide object. OpenInstance builds the one
 * xPortalConfig. Its constructor resolves the path, checks that the file exists and loads the Info
 * table into memory, and Instance then hands that object out. Every data method opens its own
 * SQLiteConnection in a using block, runs one or a few statements and disposes it before
 * returning, so the only state kept between calls is the path, the logger and the loaded Info.
 * Most tables get the same calls: list reads, single-row reads that return null (or -1) when
 * nothing matches, and InsertOrUpdate methods that look a row up by a chosen column and then
 * insert or update. A few methods rebuild tables, trim the outlog or assemble an IN filter at run
 * time, and the class also gives its logger a name, a folder and a level read from the param
 * table.
 */
namespace xPortalDbConfig
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.IO;
    using System.Collections.Concurrent;
    using xEngine.Framework;
    using xEngine.Framework.SQLite;

    /// <summary>
    /// Implements IProvideLoggerContext so the Logger made in the constructor can ask this object
    /// for its caller name, log directory and maximum level. The constructor is protected, so
    /// outside code gets an instance only through OpenInstance.
    /// </summary>
    public class xPortalConfig : IProvideLoggerContext
    {
        /// <summary>
        /// Guards both the read of instance in Instance and the check-then-create in OpenInstance,
        /// so two threads calling OpenInstance together cannot both see null and build two objects.
        /// </summary>
        private static object syncRoot = new object();

        protected ILogger m_log;

        /// <summary>
        /// Absolute path fixed once in the constructor. Every method opens a fresh connection on
        /// it, so it is the only link between the calls and the file.
        /// </summary>
        protected string m_dbPath;

        /// <summary>
        /// Assigned only by OpenInstance and never cleared in this class, so once it is set, every
        /// later OpenInstance throws for the life of the process.
        /// </summary>
        private static xPortalConfig instance = null;

        protected xPortalConfig(string dbPath)
        {
            // The logger is created before ReadDb because ReadDb writes to it. On first
            // construction isInitialized is still false here, so MaxLogLevel answers Info without
            // opening the database.
            this.m_log = new Logger(this);

            // Path.GetFullPath resolves a relative dbPath against the current directory at this
            // moment, so a later change of working directory does not move the database. An empty
            // or invalid path throws here, before any file access.
            this.m_dbPath = Path.GetFullPath(dbPath);

            // If ReadDb throws, the exception leaves the constructor, so OpenInstance never
            // assigns instance and can be called again after the file is put in place.
            ReadDb();
        }

        /// <summary>
        /// Static and set true only at the end of a successful ReadDb. MaxLogLevel checks it to
        /// decide whether it may query the file. It is separate from the instance method
        /// IsInitialized(module, param), which reads a flag row.
        /// </summary>
        public static bool isInitialized { get; private set; }

        ///<summary>
        /// Get the static instance of the configuration.
        ///</summary>
        public static xPortalConfig Instance
        {
            get
            {
                // The lock keeps this read ordered with OpenInstance. OpenInstance must have
                // succeeded first, or this throws.
                lock (syncRoot)
                {
                    if (instance == null)
                        throw (new System.Exception("Must call Config.OpenInstance() first"));
                    return instance;
                }
            }
        }

        ///<summary>
        /// Open the Configuration database
        /// </summary>
        public static xPortalConfig OpenInstance(string dbPath)
        {
            lock (syncRoot)
            {
                // Only one open is allowed: a second call throws even with the same path, and
                // nothing in this class resets instance.
                if (instance != null)
                    throw (new System.Exception("Config DB instance already created"));

                instance = new xPortalConfig(dbPath);

                return instance;
            }
        }
        /// <summary>
        /// Parameters field
        /// </summary>
        public xParamDictionary Info { get; private set; }

        /// <summary>
        /// Derived from the stored full path on each read, so it is the folder that holds the
        /// database file, not the working directory.
        /// </summary>
        public string DatabaseDir { get { return Path.GetDirectoryName(m_dbPath); } }

        /// <summary>
        /// Returns the absolute path produced by GetFullPath, not the string passed to
        /// OpenInstance.
        /// </summary>
        public string DataBasePath { get { return m_dbPath; } }


        /// <summary>
        /// Loads the Info table into the Info property. The constructor is its only caller.
        /// </summary>
        private void ReadDb()
        {
            // The file must already exist. The full path is written only to the log, and the
            // thrown message just points there.
            if (!File.Exists(m_dbPath))
            {
                if (m_log != null) m_log.Error("Configuration database doesn't exist in " + m_dbPath);
                throw new System.Exception("Unable to find configuration database, see log for more information");
            }
            if (m_log != null)
            {
                m_log.Info("Found configuration database in " + m_dbPath);
                m_log.Info("Reading Parameters");
            }
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The returned value is not used further in this method.
                int threadsafe = conn.SQLiteThreadSafe();

                // Each xPortalInfo row becomes one entry keyed by name. Enumerable.ToDictionary
                // throws if two rows share a name, which aborts construction. Info is a snapshot:
                // later writes through updateInfoGuid, updatexPortalModel or
                // InsertOrReplaceInfoParam change the table but not this dictionary.
                Info = new xParamDictionary(conn.Table<xPortalInfo>().ToDictionary(key => key.name,
                                                    val => val.value));
            }
            // Set only after Info is filled, so a throw while reading leaves it false.
            isInitialized = true;
        }

        /// <summary>
        /// Modifies the UID of this system
        /// </summary>
        public void updateInfoGuid(System.Guid guid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // A plain UPDATE on the row named xPortal_Uid. If that row is missing, no row
                // changes and no error is raised, and Info keeps its old value either way.
                conn.Execute("Update Info set value = ? Where name = ?", guid, "xPortal_Uid");
            }
        }

        public void updatexPortalModel(string model_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Same pattern for the xPortal_Model row: an absent row means nothing is written,
                // and the in-memory Info is not refreshed.
                conn.Execute("Update Info set value = ? Where name = ?", model_, "xPortal_Model");
            }
        }

        public void InsertOrReplaceInfoParam(xPortalInfo info_, bool fValue = true)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                List<xPortalInfo> read;

                if (fValue)
                {
                    read = conn.Query<xPortalInfo>(@"Select *
                        From info 
                        Where name = ? ", info_.name);
                }
                else
                {
                    read = conn.Query<xPortalInfo>(@"Select *
                        From info 
                        Where name = ? ", info_.name);
                }
                // When no row with that name exists, the whole object is inserted. Otherwise only
                // the value column of the matching rows changes, so the other fields of info_ are
                // not written on update.
                if (read.Count == 0)
                {
                    conn.Insert(info_);
                }
                else
                {
                    conn.Execute(@"Update info 
                            set value = ? 
                            Where name = ? ",
                            info_.value, info_.name);
                }
            }
        }
        public xParamDictionary ReadParams(string module_name_)
        {
            Dictionary<string, string> dict = null;

            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Keeps only the param rows of module_name_ and maps name to value. It uses
                // ToDictionaryLastDuplicateWins with m_log rather than the plain ToDictionary used
                // for Info in ReadDb.
                dict = conn.Table<xportalparam>().Where(itm => itm.module_name == module_name_).ToDictionaryLastDuplicateWins(m_log, key => key.name,
                                                                    val => val.value);
            }
            // Wrapped in an xParamDictionary like Info, so module settings and system info reach
            // callers as the same type.
            xParamDictionary xparams = new xParamDictionary(dict);

            return xparams;
        }

        public bool IsInitialized(string module_name, string param_name)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Rows are matched on the pair (module_name, name), the same key
                // InsertOrReplaceParam writes with.
                var read = conn.Query<xportalparam>(@"Select *
                        From param as p1
                        Where p1.module_name = ? And p1.name = ?", module_name, param_name);
                // Gives true only when the first matching row's value is "true" in any letter
                // case. "TRUE" gives true, "1" or "yes" give false, and no row gives false. A row
                // whose value is null makes ToLower throw.
                if (read.Count == 0) return false;
                if (read[0].value.ToLower() == "true") return true;
                return false;
            }
        }

        /// <summary>
        /// Insert or Update a parameter associated with a specific module
        /// </summary>
        public void InsertOrReplaceParams(xParamDictionary params_, string module_)
        {
            // Treats the set as a Dictionary<string,string>. Each pair becomes one param row
            // tagged with module_, so the same key under another module is a separate row.
            foreach (KeyValuePair<string, string> p in params_ as Dictionary<string, string>)
            {
                xportalparam param = new xportalparam();

                param.module_name = module_;
                param.name = p.Key;
                param.value = p.Value;

                using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
                {
                    // InsertOrReplaceParam opens its own connection and writes each pair by
                    // itself. A failure part-way through leaves the earlier pairs stored.
                    InsertOrReplaceParam(param);
                }
            }
        }

        public void InsertOrReplaceParam(xportalparam param_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Matches on (module_name, name). Zero matches inserts; any match updates value on
                // every row with that pair.
                var dict = conn.Query<xportalparam>(@"Select *
                        From param as p1
                        Where p1.module_name = ? And p1.name = ?", param_.module_name, param_.name);
                if (dict.Count == 0)
                {
                    // The positional INSERT has no column list, so the values fill the param
                    // table's columns in their stored order: module_name, name, value, then a
                    // fourth column set to NULL. The table must have exactly four columns in that
                    // order for this statement to succeed.
                    conn.Execute(@"Insert Into param 
                            values (?,?,?,?)",
                            param_.module_name, param_.name, param_.value, null);
                }
                else
                {
                    // Only value changes on update; the module and name stay as the lookup found
                    // them.
                    conn.Execute(@"Update param 
                            set value = ? 
                            Where module_name = ? And name = ?",
                            param_.value, param_.module_name, param_.name);
                }
            }
        }

        public List<xdevices> ReadDevices()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Reads every device with the six listed columns. Any field of xdevices outside
                // this list is not filled from the row.
                var read = conn.Query<xdevices>(@"select
                            m1.device_id,
                            m1.device_uid,
                            m1.device_parent_uid,
                            m1.device_name,
                            m1.device_description,
                            m1.device_type
                       from
                            devices as m1;");

                return read;
            }
        }

        public List<xdevices> ReadDevices(int type_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Same columns, limited to rows whose device_type equals type_. An unknown type
                // gives an empty list, not null.
                var read = conn.Query<xdevices>(@"select
                            m1.device_id,
                            m1.device_uid,
                            m1.device_parent_uid,
                            m1.device_name,
                            m1.device_description,
                            m1.device_type
                       from
                            devices as m1
                        where
                            device_type = ?;", type_);

                return read;
            }
        }

        public xdevices ReadDevice(System.Guid uid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looks up by device_uid and returns the first match, or null when there is none.
                // The int overload does the same on device_id, so the argument type picks the
                // column.
                var read = conn.Query<xdevices>(@"select
                            m1.device_id,
                            m1.device_uid,
                            m1.device_parent_uid,
                            m1.device_name,
                            m1.device_description,
                            m1.device_type
                       from
                            devices as m1
                        where
                            m1.device_uid = ?;", uid_);

                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xdevices ReadDevice(int id_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                var read = conn.Query<xdevices>(@"select
                            m1.device_id,
                            m1.device_uid,
                            m1.device_parent_uid,
                            m1.device_name,
                            m1.device_description,
                            m1.device_type
                       from
                            devices as m1
                        where
                            m1.device_id = ?;", id_);

                if (read.Count == 0) return null;
                return read[0];
            }

        }
        /// <summary>
        /// Insert a new device
        /// </summary>
        public Int32 InsertDevice(xdevices device_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // No lookup is done first, so inserting the same device twice adds two rows unless
                // the table's own constraints refuse it. The result is whatever conn.Insert
                // returns.
                return conn.Insert(device_);
            }

        }

        public List<xPortaluser> ReadUsers()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // All users, enabled or not. Filtering on the enabled column is left to the
                // caller.
                var read = conn.Query<xPortaluser>(@"select 
                        user_id,
                        enabled,
                        user_code,
                        user_fname,
                        user_lname,
                        fullname,
                        login,
                        password
                    from 
                        user;");
                return read;
            }
        }

        public xPortaluser ReadUser(int uid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // uid_ is compared with user_id, the numeric column. Returns the first match or
                // null.
                var read = conn.Query<xPortaluser>(@"select 
                        user_id,
                        enabled,
                        user_code,
                        user_fname,
                        user_lname,
                        fullname,
                        login,
                        password
                    from 
                        user
                    Where 
                        user_id=?;", uid_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<xPortaluser> ReadUsers(string login_, string password_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Both arguments are bound as parameters and compared with SQLite's exact =, so
                // the password argument must be in the same form as the stored column. The result
                // is a list: empty when nothing matches, and it can hold several users if rows
                // share the pair.
                var read = conn.Query<xPortaluser>(@"select 
                        m1.user_id,
                        m1.enabled,
                        m1.user_code,
                        m1.user_fname,
                        m1.user_lname,
                        m1.fullname,
                        m1.login,
                        m1.password
                    from 
                        user as m1
                    where
                        m1.login = ? and
                        m1.password = ?;", login_, password_);
                return read;
            }
        }

        public Int32 InsertUser(xPortaluser user)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Inserts without checking for an existing login.
                return conn.Insert(user);
            }
        }

        public void UpdateUser(xPortaluser user)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Only the object is passed, so conn.Update decides from the object itself which
                // row to change; no key column is given here.
                conn.Update(user);
            }
        }

        public List<xportalphysicians> ReadPhysicians(bool enabled_ = false)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                String query = @"select
                            physician_id,
                            enabled,
                            physician_code,
                            physician_upin,
                            physician_fname,
                            physician_lname,
                            physician_mname
                        from
                            physicians";
                // With the default false every physician is returned. true adds a filter to rows
                // whose enabled is exactly 1, so any other stored value is left out. The WHERE is
                // appended before ORDER BY so the clauses stay in valid order.
                if (enabled_)
                {
                    query += " Where enabled = 1 ";
                }


                // Both branches end sorted by last name.
                query += " Order By physician_lname;";

                var read = conn.Query<xportalphysicians>(query);
                return read;
            }
        }

        public xportalphysicians ReadPhysician(Int32 id, bool fEnabled = true)
        {
            List<xportalphysicians> read = new List<xportalphysicians>();

            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Unlike ReadPhysicians, this defaults to true, so a disabled physician reads as
                // null unless fEnabled is false.
                if (fEnabled)
                {
                    read = conn.Query<xportalphysicians>(@"select
                            physician_id,
                            enabled,
                            physician_code,
                            physician_upin,
                            physician_fname,
                            physician_lname,
                            physician_mname
                        from
                            physicians
                        where physician_id = ? And enabled = 1;", id);
                }
                else
                {
                    read = conn.Query<xportalphysicians>(@"select
                            physician_id,
                            enabled,
                            physician_code,
                            physician_upin,
                            physician_fname,
                            physician_lname,
                            physician_mname
                        from
                            physicians
                        where physician_id = ?;", id);
                }
                // Returns the first row of whichever query ran, or null.
                if (read.Count > 0) return read[0];

                return null;
            }
        }

        public xportalphysicians ReadPhysician(String upin_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {

                // Looked up by physician_upin with no enabled filter. Returns the first match or
                // null.
                var read = conn.Query<xportalphysicians>(@"select
                            physician_id,
                            enabled,
                            physician_code,
                            physician_upin,
                            physician_fname,
                            physician_lname,
                            physician_mname
                        from
                            physicians
                        where physician_upin = ?;", upin_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public Int32 InsertPhysician(xportalphysicians physician_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                return conn.Insert(physician_);
            }

        }

        public void UpdatePhysician(xportalphysicians physician_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // An explicit UPDATE keyed on physician_id that rewrites these six columns from
                // the object. Columns not listed keep their stored values, and an id with no row
                // changes nothing without an error.
                conn.Execute(@"Update physicians
                        Set enabled = ?,
                        physician_code = ?,
                        physician_upin = ?,
                        physician_fname = ?,
                        physician_lname = ?,
                        physician_mname = ?
                        Where physician_id = ?",
                    physician_.enabled,
                    physician_.physician_code,
                    physician_.physician_upin,
                    physician_.physician_fname,
                    physician_.physician_lname,
                    physician_.physician_mname,
                    physician_.physician_id);

            }
        }

        public void InsertOrUpdatePhysicians(xportalphysicians physician_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // physician_id decides the path: an unseen id inserts, an existing one goes to
                // conn.Update with the whole object, not through the hand-written UPDATE in
                // UpdatePhysician.
                var read = conn.Query<xportalphysicians>(@"Select *
                        From physicians 
                        Where physician_id = ? ", physician_.physician_id);
                if (read.Count == 0)
                {
                    conn.Insert(physician_);
                }
                else
                {
                    conn.Update(physician_);
                }
            }
        }

        public Int32 CountPatients()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // count(*) through ExecuteScalar; an empty table gives 0.
                Int32 read = conn.ExecuteScalar<Int32>(@"select
                            count(*)
                        from
                            patient;");
                return read;
            }
        }

        public List<xPortalpatient> ReadPatients()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every column of every patient with no limit. The paged overload caps the row
                // count.
                var read = conn.Query<xPortalpatient>(@"select *
                        from
                            patient;");
                return read;
            }
        }

        public List<xPortalpatient> ReadPatients(String lname)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // lname is used as a prefix: "Sm" becomes the pattern "Sm%", matching last names
                // that start with it. SQLite LIKE ignores ASCII letter case by default, and any %
                // or _ inside lname also act as wildcards. A null or empty lname gives "%", which
                // matches every row with a non-null last name.
                var read = conn.Query<xPortalpatient>(@"select * From patient Where patient_lname like ?", lname + "%");
                return read;
            }
        }

        public List<xPortalpatient> ReadPatients(Int32 limit_, Int32 start_ = 0)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // start_ is compared with patient_id, not used as an OFFSET. start_ 100 with
                // limit_ 20 asks for at most 20 rows among those with patient_id 100 or above.
                // Arguments are bound start_ first, then limit_, to match the two placeholders.
                var read = conn.Query<xPortalpatient>(@"select
                            patient_id,
                            patient_mrn,
                            patient_ssn,
                            patient_dob,
                            patient_sex,
                            patient_maiden,
                            patient_lname,
                            patient_fname,
                            patient_initial,
                            storage
                        from
                            patient
                        where
                            patient_id >= ?
                        limit ?
                            ;", start_, limit_);
                return read;
            }
        }

        public Int32 InsertPatient(xPortalpatient patient_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Plain insert with no MRN check. InsertOrUpdatePatient is the call that looks the
                // MRN up first.
                return conn.Insert(patient_);
            }
        }

        public xPortalpatient ReadPatient(String mrn_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on patient_mrn. Returns the first row or null. ReadPatientByIdx does
                // the same on patient_id.
                var read = conn.Query<xPortalpatient>(@"select * from patient where patient_mrn = ?;",
                    mrn_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xPortalpatient ReadPatientByIdx(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                var read = conn.Query<xPortalpatient>(@"select * from patient where patient_id = ?;",
                    idx_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public void UpdatePatient(xPortalpatient patient_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Like UpdateUser, the row to change is chosen by conn.Update from the object
                // alone.
                conn.Update(patient_);
            }
        }

        public void InsertOrUpdatePatient(xPortalpatient patient_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The MRN decides between insert and update. When a row exists, conn.Update
                // receives only the object, not the MRN used for the lookup. The other
                // InsertOrUpdate methods below follow this same pattern with their own lookup
                // columns.
                var read = conn.Query<xPortalpatient>(@"Select *
                        From patient 
                        Where patient_mrn = ? ", patient_.patient_mrn);
                if (read.Count == 0)
                {
                    conn.Insert(patient_);
                }
                else
                {
                    conn.Update(patient_);
                }
            }
        }
        public xPortalVisit ReadVisit(String visitid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Matches visitId. The Int32 overload reads by patientId and returns a list, so
                // ReadVisit("12") and ReadVisit(12) search different columns.
                var read = conn.Query<xPortalVisit>(@"select *
                    from visit
                    where visitId =?", visitid_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xPortalVisit ReadVisitByIdx(Int32 idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Uses the idx column, which is separate from the visitId matched by
                // ReadVisit(String).
                var read = conn.Query<xPortalVisit>(@"select *
                    from visit
                    where idx =?", idx_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<xPortalVisit> ReadVisit(Int32 pid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // All visits of one patient, newest admitDateTime first. Gives an empty list when
                // the patient has none.
                var read = conn.Query<xPortalVisit>(@"select *
                    from visit
                    where patientId =?
                    Order By admitDateTime DESC", pid_);
                return read;
            }
        }

        public void InsertOrUpdateVisit(xPortalVisit visit_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // visitId is the lookup key here, as the MRN is for patients.
                var read = conn.Query<xPortalVisit>(@"Select *
                        From visit 
                        Where visitId = ? ", visit_.visitId);
                if (read.Count == 0)
                {
                    conn.Insert(visit_);
                }
                else
                {
                    conn.Update(visit_);
                }
            }
        }

        public xPortalVisitInsurance ReadVisitInsurance(Int32 visit_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Only the first insurance row for a visit is returned.
                // InsertOrUpdateVisitInsurance also keys on visit, so together they keep one
                // insurance record per visit.
                var read = conn.Query<xPortalVisitInsurance>(@"select * from visitInsurance where visit =?", visit_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public void InsertOrUpdateVisitInsurance(xPortalVisitInsurance vins_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                var read = conn.Query<xPortalVisitInsurance>(@"Select *
                        From visitInsurance 
                        Where visit = ? ", vins_.visit);
                if (read.Count == 0)
                {
                    conn.Insert(vins_);
                }
                else
                {
                    conn.Update(vins_);
                }
            }
        }


        public List<xPortalBillingType> ReadBillingTypes()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every billing type, unordered and unfiltered.
                var read = conn.Query<xPortalBillingType>(@"select *
                    from billingtype");
                return read;
            }
        }

        public xPortalBillingType ReadBillingType(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by idx. Returns the full row, or null.
                var read = conn.Query<xPortalBillingType>(@"select *
                    from billingtype
                    where idx=?", idx_);
                if (read.Count > 0) return read[0];
                return null;
            }
        }

        public Int32 ReadBillingType(String code_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Returns the matched row's idx rather than the row, and -1 when the code is
                // absent. The int overload goes the other way, from idx to the full row or null.
                var read = conn.Query<xPortalBillingType>(@"select *
                    from billingtype
                    where code=?", code_);
                if (read.Count > 0) return read[0].idx;
                return -1;
            }
        }

        public void InsertOrUpdateBillingType(xPortalBillingType billtype_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The code column is the lookup key.
                var read = conn.Query<xPortalBillingType>(@"Select *
                        From billingtype 
                        Where code = ? ", billtype_.code);
                if (read.Count == 0)
                {
                    conn.Insert(billtype_);
                }
                else
                {
                    conn.Update(billtype_);
                }
            }
        }

        public List<xRelationships> ReadRelationships()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every relationship row.
                var read = conn.Query<xRelationships>(@"select *
                    from relationships");
                return read;
            }
        }

        public xRelationships ReadRelationship(Int32 idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by idx. Returns the first row or null.
                var read = conn.Query<xRelationships>(@"select *
                    from relationships
                    where idx=?", idx_);
                if (read.Count > 0) return read[0];
                return null;
            }
        }

        public xRelationships ReadRelationship(String code_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by code. Returns the first row or null.
                var read = conn.Query<xRelationships>(@"select *
                    from relationships
                    where code=?", code_);
                if (read.Count > 0) return read[0];
                return null;
            }
        }
        public void InsertOrUpdateRelationship(xRelationships relationship_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The code column is the lookup key, as in ReadRelationship(String).
                var read = conn.Query<xRelationships>(@"Select *
                        From relationships 
                        Where code = ? ", relationship_.code);
                if (read.Count == 0)
                {
                    conn.Insert(relationship_);
                }
                else
                {
                    conn.Update(relationship_);
                }
            }
        }

        public xPortalSample ReadSampleByVisit(int vid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // First sample linked to the visit, or null.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where Visit_id=?", vid_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xPortalSample ReadSampleByPid(int pid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Only the first sample of the patient. ReadSamples and ReadAllSampledByPid return
                // all of them.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where Patient_id=?", pid);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<xPortalSample> ReadAllSampledByPid(int pid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Same query as ReadSamples, but an empty result becomes null here, while
                // ReadSamples returns an empty list. Callers of this one must check for null.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where Patient_id=?", pid);
                if (read.Count == 0) return null;
                return read;
            }
        }

        public xPortalSample ReadSampleByPlacer(String placerId_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on Placer. Returns the first row or null.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where Placer=?", placerId_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xPortalSample ReadSampleBySid(int sid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by sid, the value that orders and sample_meds refer to.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where sid=?", sid_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<xPortalSample> ReadSamples(int pid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where Patient_id=?", pid);
                return read;
            }
        }

        public String ReadLastSampleOrderDate()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Takes the single sample with the latest dtordered.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    Order By dtordered DESC
                    Limit 1 ");
                // With no samples at all, this fixed string is returned instead of a date.
                if (read.Count == 0) return "170101";
                // Formats the date as yyMMdd: two-digit year, month and day with no separators.
                return read[0].dtordered.ToString("yyMMdd");
            }
        }

        public List<xPortalSample> ReadSamplesByStatus(string status_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on status. Returns an empty list when none match.
                var read = conn.Query<xPortalSample>(@"select *
                    from sample
                    where status=?", status_);
                return read;
            }
        }

        public void InsertOrUpdateSample(xPortalSample sample_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Placer is the lookup key. SQLite column names ignore case, so placer here and
                // Placer in other queries name the same column.
                var read = conn.Query<xPortalSample>(@"Select *
                        from sample
                        where placer = ?", sample_.Placer);
                if (read.Count == 0)
                    conn.Insert(sample_);
                else
                    conn.Update(sample_);
            }
        }


        public void InsertOrder(xPortalOrders order_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Inserts without checking for an existing (sample_sid, test) pair.
                // InsertOrUpdateOrder does that check.
                conn.Insert(order_);
            }
        }

        public List<xPortalOrders> ReadOrders(Int32 sid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Orders of one sample, earliest collected_timestamp first.
                var read = conn.Query<xPortalOrders>(@"select *
                        from
                        Orders
                        where sample_sid=?
                        order by
                        collected_timestamp;", sid);

                return read;
            }
        }
        public xPortalOrders ReadOrder(int sid, int testid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Matches the pair (sample_sid, test). Returns the first row or null.
                var read = conn.Query<xPortalOrders>(@"select *
                        from
                        Orders
                        where sample_sid=?
                        and test=? ;", sid, testid);

                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public void DeleteOrder(xPortalOrders order_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The row removed is chosen from the object passed in. Results that refer to this
                // order are not deleted here.
                conn.Delete(order_);
            }
        }

        public Int32 CountOrders(int sid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Number of orders whose sample_sid equals sid; 0 when there are none.
                Int32 count = conn.ExecuteScalar<Int32>(@"select Count(*) from orders Where sample_sid = ?;", sid);

                return count;
            }

        }

        public void InsertOrUpdateOrder(xPortalOrders order_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Orders are keyed on the pair (sample_sid, test), the same pair ReadOrder reads
                // by.
                var read = conn.Query<xPortalOrders>(@"Select *
                        from orders
                        where sample_sid=? and test =?", order_.sample_sid, order_.test);
                if (read.Count == 0)
                    conn.Insert(order_);
                else
                    conn.Update(order_);
            }
        }

        public void InsertResult(xPortalResult result_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Plain insert with no lookup first.
                conn.Insert(result_);
            }
        }

        public List<xPortalResult> ReadResults(Int32 oid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Results of one order, matched on orderid, with only the listed columns filled.
                var read = conn.Query<xPortalResult>(@"select
                        rid,
                        orderid,
                        received_timestamp,
                        code,
                        name,
                        flag,
                        reference_range,
                        value
                    from
                        results
                    where orderid=?
                    order by
                        timestamp;", oid);

                return read;
            }
        }

        public void DeleteResult(xPortalResult result_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Removes the row identified by the object itself.
                conn.Delete(result_);
            }
        }

        public Int32 CountResults(int oid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Number of results whose orderid equals oid.
                Int32 count = conn.ExecuteScalar<Int32>(@"select Count(*) from results Where orderid = ?;", oid);

                return count;
            }

        }

        public List<xMedications> ReadMedications()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every medication, with only med_id and med_name selected.
                var read = conn.Query<xMedications>(@"select
                        med_id,
                        med_name
                    from medications;");
                return read;
            }
        }

        public xMedications ReadMedication(int medid_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by med_id. Returns the first row or null.
                var read = conn.Query<xMedications>(@"select
                        med_id,
                        med_name
                    from medications
                    where med_id=?;", medid_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<xSampleMeds> ReadSampleMeds(int sid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Medication links for one sample. Each row pairs smed_sample_id with smed_med and
                // an smed_hrs value. Names are resolved through ReadMedication.
                var read = conn.Query<xSampleMeds>(@"select
                        smed_idx,
                        smed_sample_id,
                        smed_med,
                        smed_hrs
                    from sample_meds
                    where smed_sample_id = ?", sid);
                return read;
            }
        }

        public void InsertOrUpdateMedications(xMedications med_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Medications are matched by med_name. SQLite table names ignore case, so
                // Medications here and medications elsewhere are the same table.
                var read = conn.Query<xMedications>(@"Select *
                        From Medications 
                        Where med_name = ?", med_.med_name);
                if (read.Count == 0)
                {
                    conn.Insert(med_);
                }
                else
                {
                    conn.Update(med_);
                }
            }
        }

        public void InsertOrUpdateSampleMedications(xSampleMeds meds_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Keyed on the pair (sample, medication), so each medication appears once per
                // sample.
                var read = conn.Query<xSampleMeds>(@"Select *
                        From sample_meds 
                        Where smed_sample_id = ? and smed_med=?", meds_.smed_sample_id, meds_.smed_med);
                if (read.Count == 0)
                {
                    conn.Insert(meds_);
                }
                else
                {
                    conn.Update(meds_);
                }
            }
        }

        public List<xPortalIcd> ReadIcd()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // All ICD rows sorted by icd_code as text.
                var read = conn.Query<xPortalIcd>(@"select
                        icd_idx,
                        icd_code,
                        icd_desc
                    from icd
                    Order By icd_code");
                return read;
            }
        }

        public List<xPortalOrderIcd> ReadOrderIcd(int oid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Link rows between an order and ICD entries, matched on order_icd_oid.
                var read = conn.Query<xPortalOrderIcd>(@"select
                        order_icd_idx,
                        order_icd_oid,
                        order_icd_icd
                    from order_icd
                    where order_icd_oid=?", oid);
                return read;
            }
        }

        public xPortalIcd ReadIcd(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by icd_idx. The String overload matches icd_code instead.
                var read = conn.Query<xPortalIcd>(@"select
                        icd_idx,
                        icd_code,
                        icd_desc
                    from icd
                    where icd_idx=? ", idx_);
                if (read.Count == 0) return null;
                return read[0];
            }

        }

        public xPortalIcd ReadIcd(String code_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on icd_code. Returns the first row or null.
                var read = conn.Query<xPortalIcd>(@"select
                        icd_idx,
                        icd_code,
                        icd_desc
                    from icd
                    where icd_code=?", code_);
                if (read.Count == 0) return null;
                return read[0];
            }

        }

        public void InsertOrUpdateOrderIcd(xPortalOrderIcd icd_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Keyed on the pair (order, ICD), so one code is linked once per order.
                var read = conn.Query<xPortalOrderIcd>(@"Select *
                        from order_icd
                        where order_icd_oid=? and order_icd_icd =?", icd_.order_icd_oid, icd_.order_icd_icd);
                if (read.Count == 0)
                    conn.Insert(icd_);
                else
                    conn.Update(icd_);
            }
        }

        public void InsertOrUpdateIcd(xPortalIcd icd_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // icd_code is the lookup key.
                var read = conn.Query<xPortalIcd>(@"Select *
                        from icd
                        where icd_code=?", icd_.icd_code);
                if (read.Count == 0)
                    conn.Insert(icd_);
                else
                    conn.Update(icd_);
            }
        }

        public xRace ReadRace(String code_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Returns only the first row for the code. Because InsertOrUpdateRace keys on code
                // and description together, one code can hold several rows, and this returns just
                // one of them.
                var read = conn.Query<xRace>(@"select
                        sr_idx,
                        sr_code,
                        sr_desc,
                        sr_type
                    from races
                    where sr_code=?;", code_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xRace ReadRace(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by sr_idx. Returns the first row or null.
                var read = conn.Query<xRace>(@"select
                        sr_idx,
                        sr_code,
                        sr_desc,
                        sr_type
                    from races
                    where sr_idx=?;", idx_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<xRace> ReadRaces()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every race row, unordered.
                var read = conn.Query<xRace>(@"select
                        sr_idx,
                        sr_code,
                        sr_desc,
                        sr_type
                    from races");
                return read;
            }
        }

        public void InsertOrUpdateRace(xRace race_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The key is the pair (sr_code, sr_desc). A known code with a new description
                // inserts a new row.
                var read = conn.Query<xRace>(@"select * from races where sr_code=? and sr_desc=?;", race_.sr_code, race_.sr_desc);
                if (read.Count == 0)
                    conn.Insert(race_);
                else
                    conn.Update(race_);
            }
        }

        public xPortalClientInfo ReadClientInfo()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The first ClientInfo row, or null when the table is empty.
                var read = conn.Query<xPortalClientInfo>(@"select * from ClientInfo;");
                if (read.Count == 0) return null;
                return read[0];

            }
        }
        public void InsertClientInfo(xPortalClientInfo client_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Inserts without checking, so repeated calls add rows while ReadClientInfo
                // returns only the first.
                conn.Insert(client_);

            }
        }

        public List<xPortalInsurance> ReadInsurance()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every insurance row, sorted by name.
                var read = conn.Query<xPortalInsurance>(@"select * from insurance order by name");
                return read;
            }
        }

        public xPortalInsurance ReadInsurance(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by idx. Returns the first row or null.
                var read = conn.Query<xPortalInsurance>(@"select * from insurance where idx =?", idx_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xPortalInsurance ReadInsurance(String name_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on name. Returns the first row or null.
                var read = conn.Query<xPortalInsurance>(@"select * from insurance where name =?", name_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public void InsertOrUpdateInsurance(xPortalInsurance ins_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // idx is the lookup key, so an object whose idx is not yet in the table inserts.
                var read = conn.Query<xPortalInsurance>(@"Select *
                        From insurance 
                        Where idx = ? ", ins_.idx);
                if (read.Count == 0)
                {
                    conn.Insert(ins_);
                }
                else
                {
                    conn.Update(ins_);
                }
            }
        }
        public List<xDsQueue> ReadDsQueue()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The whole queue, oldest statusDateTime first.
                var read = conn.Query<xDsQueue>(@"select * from dsqueue order by statusDateTime");
                return read;
            }
        }

        public xDsQueue ReadDsQueue(String status_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The oldest entry with this status, so repeated calls return the same row until
                // InsertOrUpdateDsQueue changes its status. Gives null when none has that status.
                var read = conn.Query<xDsQueue>(@"select * from dsqueue where status =?  order by statusDateTime ASC", status_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xDsQueue ReadDsQueue(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by idx. Returns the first row or null.
                var read = conn.Query<xDsQueue>(@"select * from dsqueue where idx =?  order by statusDateTime ASC", idx_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public void InsertOrUpdateDsQueue(xDsQueue que_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // idx is the lookup key.
                var read = conn.Query<xDsQueue>(@"select * from dsqueue where idx=?;", que_.idx);
                if (read.Count == 0)
                    conn.Insert(que_);
                else
                    conn.Update(que_);
            }
        }

        public List<Requiredfields> ReadRequiredFields()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every requiredfields row.
                var read = conn.Query<Requiredfields>(@"select *
                    from requiredfields");
                return read;
            }
        }

        public void DropRequiredFields()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Drops requiredfields and recreates it from the Requiredfields mapping. Every
                // stored row is lost and the table comes back empty.
                conn.Execute("Drop Table If Exists requiredfields");
                conn.CreateTable<Requiredfields>();
            }
        }

        public void InsertOrUpdateRequiredFields(Requiredfields requiredfields_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // ftag is the lookup key. Only the row count of this query is used to choose
                // insert or update.
                var read = conn.Query<xRelationships>(@"Select *
                        From requiredfields 
                        Where ftag = ? ", requiredfields_.ftag);
                if (read.Count == 0)
                {
                    conn.Insert(requiredfields_);
                }
                else
                {
                    conn.Update(requiredfields_);
                }
            }
        }
        public List<SampleToReview> ReadSamplesToReview(String[] status_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // One row per sample, joined to its patient, its orders and each order's system
                // test name. The left joins keep samples with no patient or orders; their patient
                // or order columns then come back null. The sample's status is renamed
                // samplestatus so it does not collide with the order's status.
                String stmt = @"Select m2.patient_lname, m2.patient_fname,
                            m2.patient_initial, m2.patient_sex, m2.patient_dob, m2.Patient_mrn,
                        m1.Placer, m1.report,m1.status as samplestatus, m1.sid,
                        m3.reported_timestamp, m3.status,
                        m4.ts_name
                        from sample as m1
                        left join patient as m2 on m2.patient_id = m1.Patient_id
                        left join Orders as m3 on m3.sample_sid = m1.sid
                        left join systests as m4 on m4.ts_id = m3.test";

                String filter = String.Empty;
                List<object> args = new List<object>();
                // Builds one placeholder per status. {"A", "B"} gives "IN (?,?" and two arguments,
                // and the ')' added below completes " Where m1.status IN (?,?)". A null entry is
                // bound as an empty string, an empty array adds no Where and returns every sample,
                // and a null array throws in the foreach.
                foreach (String s in status_)
                {
                    if (filter == String.Empty)
                        filter = "IN (?";
                    else
                        filter += ",?";
                    args.Add(s ?? String.Empty);
                }
                if (filter != String.Empty)
                {
                    stmt += " Where m1.status " + filter + ")";
                }

                // GROUP BY m1.sid collapses a sample's order rows into one row. SQLite then takes
                // the order and test columns from one of the grouped rows, so the status,
                // reported_timestamp and ts_name shown belong to a single order whose choice is
                // not specified.
                stmt += " Group By m1.sid";

                // The arguments are passed in the same order as the placeholders were added.
                var read = conn.Query<SampleToReview>(stmt, args.ToArray());

                return read;
            }
        }

        public List<SampleToReview> ReadSamplesToCollect(String[] status_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Same joins and status filter as ReadSamplesToReview, but selects dtcollected
                // instead of report.
                String stmt = @"Select m2.patient_lname, m2.patient_fname,
                            m2.patient_initial, m2.patient_sex, m2.patient_dob, m2.Patient_mrn,
                        m1.Placer, m1.status as samplestatus, m1.sid, m1.dtcollected,
                        m3.reported_timestamp, m3.status,
                        m4.ts_name
                        from sample as m1
                        left join patient as m2 on m2.patient_id = m1.Patient_id
                        left join Orders as m3 on m3.sample_sid = m1.sid
                        left join systests as m4 on m4.ts_id = m3.test";

                String filter = String.Empty;
                List<object> args = new List<object>();
                foreach (String s in status_)
                {
                    if (filter == String.Empty)
                        filter = "IN (?";
                    else
                        filter += ",?";
                    args.Add(s ?? String.Empty);
                }
                if (filter != String.Empty)
                {
                    stmt += " Where m1.status " + filter + ")";
                }

                // ORDER BY must follow GROUP BY, so these two appends keep that order. Samples
                // come out earliest collection first.
                stmt += " Group By m1.sid";
                stmt += " Order By m1.dtcollected";

                var read = conn.Query<SampleToReview>(stmt, args.ToArray());

                return read;
            }
        }

        public xPortaloutlog ReadOutputLog(System.Guid msg_uid)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // The earliest entry by timestamp for the message uid, with log_blob, or null when
                // none exists.
                var read = conn.Query<xPortaloutlog>(@"select
                        log_id,
                        timestamp,
                        log_device_Uid,
                        log_msg_Uid,
                        log_status,
                        log_description,
                        log_blob
                    from
                        outlog
                    where
                        log_msg_Uid = ?
                    order by
                        timestamp;", msg_uid);
                if (read.Count < 1) return null;
                return read[0];
            }
        }

        public List<xPortaloutlog> ReadOutputLog()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every log row, newest first, blobs included.
                var read = conn.Query<xPortaloutlog>(@"select
                        log_id,
                        timestamp,
                        log_device_Uid,
                        log_msg_uid,
                        log_status,
                        log_description,
                        log_blob
                    from
                        outlog
                    order by
                        timestamp DESC;");
                return read;
            }
        }

        private void RemoveOldestOutputLog(int count_)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
                {
                    Int32 count = conn.ExecuteScalar<int>("Select Count(*) From outlog;");

                    // Trims only when the table holds more than count_ rows. With 105 rows and
                    // count_ 100, the subquery's LIMIT is 105 - 100 = 5, so the five earliest
                    // timestamps are picked and rows carrying those timestamps are deleted.
                    if (count > count_)
                    {
                        conn.Execute(@"delete from outlog
                            where 
                                timestamp IN (
                                                select 
                                                    timestamp 
                                                from 
                                                    outlog 
                                                order by timestamp ASC LIMIT
                                                        (Select count(*) -? from outlog)
                                                )", count_);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged as a warning and not rethrown, so InsertOutputLog still
                // goes on to insert.
                m_log.Warning("Unable to Delete record: " + m_dbPath + ": " + ex.Message);
            }
        }

        public void PurgeOutLog(System.DateTime timestamp_)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
                {
                    // Deletes every entry at or before timestamp_, inclusive.
                    conn.Execute(@"delete from outlog
                        where
                            timestamp <= ?", timestamp_);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are written to the log and not rethrown, so the call returns normally
                // either way.
                m_log.Error("Exception deleting Output Log");
                m_log.Error(ex.Message);
            }
        }

        public void InsertOutputLog(xPortaloutlog outlog_, int max_)
        {
            // Trimming runs before the insert, so the table is cut to max_ and then grows by one.
            // With max_ 100 and 100 stored rows, nothing is deleted and the table ends at 101.
            RemoveOldestOutputLog(max_);

            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                conn.Insert(outlog_);
            }
        }

        public void DeleteOutputLog(xPortaloutlog outlog_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Removes the row identified by the object itself.
                conn.Delete(outlog_);
            }
        }

        public void UpdateOutputLog(xPortaloutlog outlog_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Updates the row identified by the object itself.
                conn.Update(outlog_);
            }
        }

        public List<xmenu> ReadMenus(int parent_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Direct children of parent_ sorted by ordinal, disabled ones included, since
                // enabled is selected but not filtered.
                var read = conn.Query<xmenu>(@"Select
                            menu_id,
                            enabled,
                            ordinal,
                            menu_name,
                            menu_control_name,
                            menu_parent,
                            menu_type
                        from
                            menu
                        where
                            menu_parent = ?
                        order by
                            ordinal;", parent_);
                return read;
            }
        }
        public List<xmenu> ReadMenues()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every menu row, with no order and no parent filter.
                var read = conn.Query<xmenu>(@"Select * From menu;");
                return read;
            }
        }

        public void InsertOrUpdateMenu(xmenu menu_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // menu_name is the lookup key, so two menus with one name count as the same entry.
                var read = conn.Query<xmenu>(@"Select 
                            * 
                        From menu
                        Where menu_name = ?;", menu_.menu_name);
                if (read.Count == 0)
                    conn.Insert(menu_);
                else
                    conn.Update(menu_);
            }
        }

        public List<xPortalSysTests> ReadSysTests()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every system test, sorted by ts_order.
                var read = conn.Query<xPortalSysTests>(@"Select
                        ts_id,
                        ts_order,
                        ts_name,
                        ts_code,
                        ts_container,
                        ts_instructions
                    From
                        systests
                    order by ts_order;");
                return read;
            }
        }

        public xPortalSysTests ReadSysTest(String code_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on ts_code. Returns the first row or null.
                var read = conn.Query<xPortalSysTests>(@"Select
                        ts_id,
                        ts_order,
                        ts_name,
                        ts_code,
                        ts_container,
                        ts_instructions
                    From
                        systests
                    Where
                        ts_code = ? ;", code_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public xPortalSysTests ReadSysTest(int idx_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Looked up by ts_id, the value Orders.test refers to in the sample queries.
                var read = conn.Query<xPortalSysTests>(@"Select
                        ts_id,
                        ts_order,
                        ts_name,
                        ts_code,
                        ts_container,
                        ts_instructions
                    From
                        systests
                    Where
                        ts_id = ? ;", idx_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public void InsertOrUpdateSysTest(xPortalSysTests test)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // ts_code is the lookup key.
                var read = conn.Query<xPortalSysTests>(@"Select *
                        From systests 
                        Where ts_code = ? ", test.ts_code);
                if (read.Count == 0)
                {
                    conn.Insert(test);
                }
                else
                {
                    conn.Update(test);
                }
            }
        }

        /// <summary>
        /// Drops any existing requisition information
        /// </summary>
        public void ClearReqInfo()
        {
            // Drops eight tables and then creates tables from the eight mapped types, so every
            // requisition row is lost and the tables start empty.
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                conn.Execute("Drop Table If Exists ClientReqInfo");
                conn.Execute("Drop Table If Exists PatientInfo");
                conn.Execute("Drop Table If Exists Visitinfo");
                conn.Execute("Drop Table If Exists SampleInfo");
                conn.Execute("Drop Table If Exists TestInfo");
                conn.Execute("Drop Table If Exists GuarantorInfo");
                conn.Execute("Drop Table If Exists PrimaryInfo");
                conn.Execute("Drop Table If Exists SecondaryInfo");

                conn.CreateTable<ClientInfo>();
                conn.CreateTable<PatientInfo>();
                conn.CreateTable<VisitInfo>();
                conn.CreateTable<SampleInfo>();
                conn.CreateTable<xTestInfo>();
                conn.CreateTable<Guarantor>();
                conn.CreateTable<Primary>();
                conn.CreateTable<Secondary>();
            }
        }

        public void Insert(Object oclass_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Dispatch compares exact runtime types, so a subclass of one of these types
                // matches none of the branches and nothing is written. Any other type is also
                // ignored without error, and a null argument throws on GetType.
                if (oclass_.GetType() == typeof(ClientInfo))
                {
                    // CreateTable is called before each insert, so Insert can be the first call to
                    // touch these tables. The same pair repeats in every branch below.
                    conn.CreateTable<ClientInfo>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(PatientInfo))
                {
                    conn.CreateTable<PatientInfo>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(VisitInfo))
                {
                    conn.CreateTable<VisitInfo>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(SampleInfo))
                {
                    conn.CreateTable<SampleInfo>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(xTestInfo))
                {
                    conn.CreateTable<xTestInfo>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(Guarantor))
                {
                    conn.CreateTable<Guarantor>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(Primary))
                {
                    conn.CreateTable<Primary>();
                    conn.Insert(oclass_);
                }
                else if (oclass_.GetType() == typeof(Secondary))
                {
                    conn.CreateTable<Secondary>();
                    conn.Insert(oclass_);
                }
            }
        }

        public LabelScript ReadLabel(string name_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Exact match on name. Returns the first row or null.
                var read = conn.Query<LabelScript>(@"select * from LabelScript where name =?", name_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        public List<LabelScript> ReadLabels()
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // Every label script.
                var read = conn.Query<LabelScript>(@"select * from LabelScript");
                return read;
            }
        }

        public void InsertOrUpdateLabelScript(LabelScript script_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                // name is the lookup key. Only the row count of this query is used to choose
                // insert or update.
                var read = conn.Query<xPortalSysTests>(@"Select *
                        From LabelScript 
                        Where name = ? ", script_.name);
                if (read.Count == 0)
                {
                    conn.Insert(script_);
                }
                else
                {
                    conn.Update(script_);
                }
            }
        }

        /// <summary>
        /// Explicit interface members, reached only through IProvideLoggerContext. The name and
        /// folder are fixed strings, not read from the database.
        /// </summary>
        string IProvideLoggerContext.CallerName => "xPortalConfigDB";

        string IProvideLoggerContext.LogDirectory => "xPortal";

        LL IProvideLoggerContext.MaxLogLevel
        {
            get
            {
                // Until ReadDb has succeeded, no query is attempted and the level is Info, since
                // the file may not have been checked yet.
                if (!isInitialized)
                    return (LL.Info);

                // Opens a connection on every read of this property, so the level follows changes
                // to the system/log_level row without reopening the instance.
                using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
                {
                    var ok = conn.Query<xInfo>(@"select value from param where module_name = 'system' and name = 'log_level'");
                    // The stored text must parse as an LL member name or number. This
                    // Enum.TryParse overload is case-sensitive, so a value in another case, an
                    // unknown name or a missing row all fall back to Info.
                    if (ok.Count > 0 && Enum.TryParse(ok[0].value, out LL result))
                        return result;
                }
                return (LL.Info);
            }
        }
    }
}
