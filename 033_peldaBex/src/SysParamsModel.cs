/*
 * Keeps an in-memory cache of the sysparms table and serves parameter lookups from it.
 * ReadPersistent loads rows changed since the last read into the static Persistent list and then
 * applies the date and time patterns. BuildFacilityPersistent, or the two-argument GetParam,
 * narrows that cache into FacilityPersistent, which the one-argument GetParam, the Param* getters
 * and AddOrUpdate read. Writes go through InsertOrUpdate, which issues a parameterised INSERT or
 * UPDATE according to DTO status, then patches Persistent and broadcasts the change. All state is
 * static, so every caller shares one cache, one watermark and one Status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Key strings; SetDateTimeFormat compares SYSDATEFORMAT and SYSTIMEFORMAT against a row's
    /// sys_field, not its sys_key.
    /// </summary>
    public class eSysParamKeys
    {
        public const string SYSPRINTER = "Printer";
        public const string SYSDATEFORMAT = "DateFormat";
        public const string SYSTIMEFORMAT = "TimeFormat";
        public const string SYSLOGO = "Logo";
        public const string SYSUPDATECHECK = "UpdateCheck";
        public const string SYSBACKUPCHECK = "BackupCheck";
        public const string SYSDEFAULTPO = "DefaultPO";
        public const string SYSCOLLECTALL = "CollectAll";
        public const string SYSREQUIREDFIELD = "Required";
        public const string SYSSELECTEDFIELD = "Selected";
        public const string SYSREPORTOPTIONS = "ReportOption";
        public const string SYSUSEVISIT = "UseVisit";
        public const string SYSUSEPM = "UsePM";
        public const string SYSUSEREFRNG = "UseRefRng";
        public const string SYSREPORTCRITICALFLAGS = "CriticalFlag";
        public const string SYSREPORTABNORMALFLAGS = "AbnormalFlag";
        public const string SYSBASEFOOTER = "BaseFooter";
        public const string SYSBASEINCLUDE = "BaseInc";
        public const string SYSTHFOOTER = "ThFooter";
        public const string SYSTHINCLUDE = "ThInc";
        public const string SYSDRUGFOOTER = "DrugFooter";
        public const string SYSDRUGINCLUDE = "DrugInc";
        public const string SYSSENDTFOOTER = "SendFooter";
        public const string SYSSIGNATUREFOOTER = "SigFooter";
        public const string SYSSIGNATUREINCLUDE = "SigInc";
        public const string SYSBASEREPORT = "BaseReport";
        public const string SYSUSEMEDCARRYFORWARD = "MedForward";
        public const string SYSREPORTSCREENFLAGS = "ScreenFlags";
        public const string SYSREPORTPRACTICE = "PracticeAddr";
        public const string SYSREPORTREVIEW = "ReportReview";
    }

    /// <summary>
    /// One sysparms row. The Facility* strings are filled from FacilityModel on load, and SetQuery
    /// writes neither them nor lastmodified back to the table.
    /// </summary>
    public class SysParamDto
    {
        public int? sys_id { get; set; }
        public string sys_string { get; set; } = string.Empty;
        public string sys_field { get; set; } = string.Empty;
        public string sys_key { get; set; } = string.Empty;
        public int? sys_type { get; set; }
        public int? facility { get; set; }
        public bool sys_bool { get; set; }
        public decimal? sys_decimal { get; set; }
        public int? sys_int { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;

        public string FacilityName { get; set; } = string.Empty;
        public string FacilityCity { get; set; } = string.Empty;
        public string FacilityState { get; set; } = string.Empty;

        /// <summary>
        /// New and Dirty trigger an INSERT or UPDATE in InsertOrUpdate; rows loaded by Init are
        /// Existing and are skipped.
        /// </summary>
        public eStatus Status { get; set; }

        /// <summary>
        /// Copies from the argument, not from this instance, so callers pass the same object twice,
        /// as in d.Clone(d). Status is not copied, so the copy carries eStatus's default value.
        /// </summary>
        public SysParamDto Clone(SysParamDto other)
        {
            return new SysParamDto()
            {
                sys_bool = other.sys_bool,
                sys_decimal = other.sys_decimal,
                sys_int = other.sys_int,
                sys_id = other.sys_id,
                sys_field = other.sys_field,
                sys_key = other.sys_key,
                sys_string = other.sys_string,
                sys_type = other.sys_type,
                facility = other.facility,
                lastmodified = other.lastmodified,
                FacilityCity = other.FacilityCity,
                FacilityName = other.FacilityName,
                FacilityState = other.FacilityState
            };
        }
    }

    public static class SysParamsModelExtensions
    {
        /// <summary>
        /// Appends one DTO per row to lDto and leaves Dto pointing at the last row built; an empty
        /// table changes nothing. Each row is marked Existing, so a later InsertOrUpdate skips it
        /// until it is marked Dirty.
        /// </summary>
        public static void Init(this SysParamsModel model_, DataTable dt_)
        {
            foreach (DataRow r in dt_.Rows)
            {
                // The facility lookup can return null, in which case the three Facility* strings
                // keep their empty defaults.
                FacilityDto f = FacilityModel.FromId(r.ToInt("facility"));
                model_.Dto = new SysParamDto()
                {
                    sys_id = r.ToInt("sys_id"),
                    sys_bool = r.ToBool("sys_bool"),
                    sys_decimal = r.ToDecimal("sys_decimal"),
                    sys_int = r.ToInt("sys_int"),
                    sys_string = r.ToDbString("sys_string"),
                    sys_field = r.ToDbString("sys_field"),
                    sys_key = r.ToDbString("sys_key"),
                    sys_type = r.ToInt("sys_type"),
                    lastmodified = r.DbToDateTime("lastmodified"),
                    facility = r.ToInt("facility"),
                    Status = eStatus.Existing
                };
                if (f != null)
                {
                    model_.Dto.FacilityName = f.fname;
                    model_.Dto.FacilityCity = f.fcity;
                    model_.Dto.FacilityState = f.fstate;
                }
                model_.lDto.Add(model_.Dto);
            }
        }
    }

    public class SysParamsModel
    {
        public SysParamDto Dto { get; set; }
        public List<SysParamDto> lDto { get; set; } = new List<SysParamDto>();

        /// <summary>
        /// Result of the last ReadPersistent or single-DTO InsertOrUpdate; each replaces it with a
        /// new instance on entry, so an error stays visible only until the next such call.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Watermark for incremental reads: ReadPersistent fetches only rows whose lastmodified is
        /// null or at or after this value, then advances it to the newest lastmodified it saw.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        public static DateTimeFormatInfo DateTimeFormat = new DateTimeFormatInfo();

        /// <summary>
        /// Whole-table cache shared by all callers; ReadPersistent replaces the list object rather
        /// than mutating it, so references taken before a read go stale.
        /// </summary>
        public static List<SysParamDto> Persistent = new List<SysParamDto>();
        /// <summary>
        /// Per-facility view of Persistent used by the one-argument lookups; it stays empty until
        /// BuildFacilityPersistent runs.
        /// </summary>
        public static List<SysParamDto> FacilityPersistent = new List<SysParamDto>();

        /// <summary>
        /// Each getter returns a fixed key string equal to the matching eSysParamKeys constant; the
        /// empty setter discards any assigned value.
        /// </summary>
        public static string SYSprinter { get { return "Printer"; } set { } }
        public static string SYSdateformat { get { return "DateFormat"; } set { } }
        public static string SYStimeformat { get { return "TimeFormat"; } set { } }
        public static string SYSlogo { get { return "Logo"; } set { } }
        public static string SYSupdateCheck { get { return "UpdateCheck"; } set { } }
        public static string SYSBackupCheck { get { return "BackupCheck"; } set { } }
        public static string SYSDefaultPO { get { return "DefaultPO"; } set { } }
        public static string SYSCollectAll { get { return "CollectAll"; } set { } }
        public static string SYSRequired { get { return "Required"; } set { } }
        public static string SYSSelected { get { return "Selected"; } set { } }
        public static string SYSReportOptions { get { return "ReportOption"; } set { } }
        public static string SYSUseVisit { get { return "UseVisit"; } set { } }
        public static string SYSUsePM { get { return "UsePM"; } set { } }
        public static string SYSUseRefRng { get { return "UseRefRng"; } set { } }
        public static string SYSReportCriticalFlags { get { return "CriticalFlag"; } set { } }
        public static string SysReportAbnormalFlags { get { return "AbnormalFlag"; } set { } }
        public static string SysReportScreenFlags { get { return "ScreenFlags"; } set { } }
        public static string SysBaseFooter { get { return "BaseFooter"; } set { } }
        public static string SysDrugFooter { get { return "DrugFooter"; } set { } }
        public static string SysSignatureFooter { get { return "SigFooter"; } set { } }
        public static string SysThFooter { get { return "ThFooter"; } set { } }
        public static string SysSendFooter { get { return "SendFooter"; } set { } }
        public static string SysBaseReport { get { return "BaseReport"; } set { } }
        public static string SysBaseInclude { get { return "BaseInc"; } set { } }
        public static string SysDrugInclude { get { return "DrugInc"; } set { } }
        public static string SysThIncluder { get { return "ThInc"; } set { } }
        public static string SysSignatureInclude { get { return "SigInc"; } set { } }
        public static string SysMedCarryForward { get { return "MedForward"; } set { } }
        public static string SysReportPractice { get { return "PracticeAddr"; } set { } }

        public static string SysReportReview { get { return "ReportReview"; } set { } } 

        #region Static Methods

        /// <summary>
        /// Drops the cache and rewinds the watermark so the next ReadPersistent fetches every row
        /// again; FacilityPersistent is left as it was.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        /// <summary>
        /// Builds a new list of per-element copies made through SysParamDto.Clone, so edits to the
        /// copies do not reach the originals; each copy's Status is reset as in Clone.
        /// </summary>
        public static List<SysParamDto> Clone(List<SysParamDto> other_)
        {
            List<SysParamDto> clone = new List<SysParamDto>();
            foreach(SysParamDto d in other_)
            {
                clone.Add(d.Clone(d));
            }

            return clone;
        }

        /// <summary>
        /// Incremental refresh: starts from a copy of the cache, fetches changed rows, drops cached
        /// entries that share a sys_id with a fetched row, appends the fetched rows and stores the
        /// result as the new Persistent. Example: the cache holds ids 1, 2 and 3, and the query
        /// returns 2 and 4, giving 1, 3, 2, 4 with row 2 refreshed. On any exception it logs, sets
        /// Status to Error and returns an empty list without replacing Persistent.
        /// </summary>
        public static List<SysParamDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    SysParamsModel model = new SysParamsModel();
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }

                    DataTable dt = proxy.DtQuery("SELECT * FROM sysparms " +
                            "Where (lastmodified Is NULL OR lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')");
                    if(dt.Rows.Count > 0)
                    {
                        // MAX skips nulls, so it yields DBNull only when every fetched row has a
                        // null lastmodified; the watermark then falls back to the local clock.
                        object max = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = (max == DBNull.Value) ? DateTime.Now : (DateTime)max;

                        // Because the filter uses >=, rows stamped exactly at the watermark come
                        // back on every read; removing cached entries by sys_id before Init
                        // appends keeps one entry per id.
                        var readIds = new HashSet<int?>(dt.Rows.Cast<DataRow>().Select(r => r.ToInt("sys_id")));
                        model.lDto.RemoveAll(p => readIds.Contains(p.sys_id));
                        model.Init(dt);
                    }
                    Persistent = model.lDto.ToList();
                    // Patterns are reapplied after every successful read, even when no rows
                    // changed.
                    SetDateTimeFormat();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SysParamsModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SysParamsModel-Persistent, " + e.Message;
                return new List<SysParamDto>();
            }
        }

        /// <summary>
        /// Fallback set: refills FacilityPersistent with copies of the rows whose facility is -3,
        /// discarding the previous view. Because these are clones, edits to them do not reach
        /// Persistent.
        /// </summary>
        private static List<SysParamDto> ReadDefault()
        {
            FacilityPersistent.Clear();
            SysParamsModel m = new SysParamsModel();
            m.lDto = Persistent.FindAll(p => p.facility == -3);
            foreach (SysParamDto d in m.lDto)
            {
                FacilityPersistent.Add(d.Clone(d));
            }
            return FacilityPersistent;
        }

        /// <summary>
        /// A null facility, or one with no rows in Persistent, falls back to the -3 rows. Otherwise
        /// FacilityPersistent becomes a new list holding the same DTO objects as Persistent, so
        /// changing a returned DTO changes the cached one too. It reads only Persistent, so it
        /// reflects whatever ReadPersistent last loaded.
        /// </summary>
        public static void BuildFacilityPersistent(int? facility)
        {
            if (facility == null)
            {
                ReadDefault();
                return;
            }
            FacilityPersistent = Persistent.FindAll(p => p.facility == facility);

            if(FacilityPersistent.Count == 0)
            {
                ReadDefault();
            }
        }


        #endregion
        #region GetValue
        //
        // Get the item based on the key provided
        //
        public static SysParamDto GetParam(string key_, int? facility_)
        {

            // Rebuilds the facility view on every call, so this overload also changes what the
            // one-argument lookups see afterwards.
            BuildFacilityPersistent(facility_);
            return FacilityPersistent.Find(p => p.sys_key == key_);

        }

        /// <summary>
        /// Searches only the facility view left by the last BuildFacilityPersistent; it returns
        /// null if the key is absent or no view has been built. With duplicate keys the first match
        /// wins.
        /// </summary>
        public static SysParamDto GetParam(string key_)
        {

            return FacilityPersistent.Find(p => p.sys_key == key_);
        }

        /// <summary>
        /// Like ParamInt and ParamBool, reads the current facility view and maps a missing key to
        /// an empty value: an empty string, 0 or false.
        /// </summary>
        public static string ParamString(string key_)
        {
            SysParamDto d = GetParam(key_);
            if (d == null)
            {
                return string.Empty;
            }
            return d.sys_string;
        }

        public static int ParamInt(string key_)
        {
            SysParamDto d = GetParam(key_);
            if (d == null)
            {
                return 0;
            }
            return d.sys_int.Value;
        }

        public static bool ParamBool(string key_)
        {
            SysParamDto d = GetParam(key_);
            if (d == null)
            {
                return false;
            }
            return d.sys_bool;
        }
        #endregion

        #region InsertOrUpdate

        /// <summary>
        /// Saves a batch over one connection. A New row gets the id returned by the insert and,
        /// when that id is positive, becomes Existing and joins Persistent. A Dirty row becomes
        /// Existing and replaces its cached copy once the update succeeds; other statuses are
        /// skipped. An exception ends the whole batch at that row and is only logged, without
        /// touching Status.
        /// </summary>
        public static void InsertOrUpdate(List<SysParamDto> ldto_)
        {
            try
            {
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    int cnt = ldto_.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        SysParamDto Dto = ldto_[i];
                        // SetQuery registers named parameters on the proxy through SetAndAdd, and
                        // the same names recur for every row, so they are cleared first to keep
                        // one row's values out of the next statement.
                        proxy.ClearParameters();
                        switch (Dto.Status)
                        {
                            case eStatus.New:
                                Dto.sys_id = proxy.Insert(SetQuery(Dto, proxy, "INSERT INTO sysparms ", true));
                                if (Dto.sys_id > 0)
                                {
                                    Dto.Status = eStatus.Existing;
                                    AddPersistent(Dto);
                                }
                                break;
                            case eStatus.Dirty:
                                if (proxy.Update(SetQuery(Dto, proxy, "UPDATE sysparms ", false)))
                                {
                                    Dto.Status = eStatus.Existing;
                                    UpdatePersistent(Dto);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ParamSysModel-Persistent", e.Message);
            }
        }

        /// <summary>
        /// Single-row save with the same status dispatch as the batch overload, but it resets
        /// Status on entry and records any exception in it. A New row whose returned id is negative
        /// keeps status New and is not cached.
        /// </summary>
        public static void InsertOrUpdate(SysParamDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.sys_id = proxy.Insert(SetQuery(dto_, proxy, "Insert Into sysparms ", true));
                            if (dto_.sys_id < 0)
                            {
                                return;
                            }
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            if (proxy.Update(SetQuery(dto_, proxy, "Update sysparms ", false)))
                            {
                                UpdatePersistent(dto_);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SysParamsModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SysParamsModel-InsertOrUpdate, " + e.Message;
            }
        }

        /// <summary>
        /// Sets one typed value on the parameter with this key in the current facility view, then
        /// saves it. A missing key creates a new DTO carrying only the key and the value; an
        /// existing one is marked Dirty so it is updated. The runtime type must match exactly:
        /// AddOrUpdate(key, true) sets sys_bool, while a long or a double throws before any
        /// database call.
        /// </summary>
        public static void AddOrUpdate(string key, object value)
        {
            SysParamDto d = GetParam(key);
            if (d == null)
            {
                d = new SysParamDto();
                d.sys_key = key;
            }
            else
            {
                d.Status = eStatus.Dirty;
            }

            if (value.GetType() == typeof(string))
            {
                d.sys_string = (string)value;
            }
            else if (value.GetType() == typeof(int))
            {
                d.sys_int = (int)value;
            }
            else if (value.GetType() == typeof(bool))
            {
                d.sys_bool = (bool)value;
            }
            else if (value.GetType() == typeof(decimal))
            {
                d.sys_decimal = (decimal)value;
            }
            else
            {
                throw new System.Exception("Invalid value type");
            }

            InsertOrUpdate(d);

        }

        public static SysParamsModel Create()
        {
            return new SysParamsModel();
        }

        /// <summary>
        /// Applies stored formats to QSEnv.DateTimeFormat and to this class's DateTimeFormat,
        /// matching rows on sys_field. A missing date row gives MM/dd/yyyy and a missing time row
        /// gives hh:mm.
        /// </summary>
        private static void SetDateTimeFormat()
        {
            SysParamDto d = Persistent.Find(s => s.sys_field == eSysParamKeys.SYSDATEFORMAT);

            if (d == null)
            {
                QSEnv.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";
                SysParamsModel.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";
            }
            else
            {
                QSEnv.DateTimeFormat.ShortDatePattern = d.sys_string;
            }
            SysParamDto t = Persistent.Find(s => s.sys_field == eSysParamKeys.SYSTIMEFORMAT);
            if (t == null)
            {
                QSEnv.DateTimeFormat.ShortTimePattern = "hh:mm";
                SysParamsModel.DateTimeFormat.ShortTimePattern = "hh:mm";
            }
            else
            {
                // Only the two recognised values change the time pattern; any other stored text
                // leaves the previous patterns in place. For example, "24 hour" gives HH:mm, so a
                // time of 14:05 prints as 14:05 rather than 02:05.
                switch (t.sys_string)
                {
                    case "AM/PM":
                        QSEnv.DateTimeFormat.ShortTimePattern = "hh:mm tt";
                        SysParamsModel.DateTimeFormat.ShortTimePattern = "hh:mm tt";
                        break;
                    case "24 hour":
                        QSEnv.DateTimeFormat.ShortTimePattern = "HH:mm";
                        SysParamsModel.DateTimeFormat.ShortTimePattern = "HH:mm";
                        break;
                }
            }
        }

        #endregion
        #region Database Access Methods

        /// <summary>
        /// Builds MySQL's INSERT ... SET or UPDATE ... SET form, appending one column assignment
        /// per field with its value bound through SetAndAdd under a fixed parameter name. Only
        /// updates get a WHERE clause on sys_id.
        /// </summary>
        static string SetQuery(SysParamDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set sys_bool = " + dbSQL.SetAndAdd("@Bool", Dto.sys_bool, dbSQL);
            sQuery += " ,sys_decimal = " + dbSQL.SetAndAdd("@Decimel", Dto.sys_decimal, dbSQL);
            sQuery += " ,sys_field = " + dbSQL.SetAndAdd("@Field", Dto.sys_field, dbSQL);
            sQuery += " ,sys_int = " + dbSQL.SetAndAdd("@Int", Dto.sys_int, dbSQL);
            sQuery += " ,sys_string = " + dbSQL.SetAndAdd("@String", Dto.sys_string, dbSQL);
            sQuery += " ,sys_type = " + dbSQL.SetAndAdd("@Type", Dto.sys_type, dbSQL);
            sQuery += " ,sys_key = " + dbSQL.SetAndAdd("@Key", Dto.sys_key, dbSQL);
            sQuery += " ,facility = " + dbSQL.SetAndAdd("@Facility", Dto.facility, dbSQL);

            if (!fNew)
            {
                sQuery += " Where sys_id=" + dbSQL.SetAndAdd("@IDX", Dto.sys_id, dbSQL) + " ";
            }

            return sQuery;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each add, and each update through UpdatePersistent, is announced through
        /// PersistentBroadcast under kvPersistent.ModelSysParam.
        /// </summary>
        private static void AddPersistent(SysParamDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.ModelSysParam);
        }

        /// <summary>
        /// Removes by reference only, so a different object with the same sys_id stays cached.
        /// </summary>
        private static void DeletePersistent(SysParamDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.ModelSysParam);
        }

        /// <summary>
        /// Removes by reference or by matching sys_id so the cache keeps one entry per id, then
        /// re-adds the DTO at the end and broadcasts through AddPersistent.
        /// </summary>
        private static void UpdatePersistent(SysParamDto dto_)
        {
            Persistent.RemoveAll(p => p == dto_ || p.sys_id == dto_.sys_id);
            AddPersistent(dto_);
        }

        #endregion
    }
}
