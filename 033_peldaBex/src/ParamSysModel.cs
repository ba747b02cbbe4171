/*
 * Loads the paramsys table into ParamSysDto objects, keeps them in a static list shared across the
 * process, and writes new or changed entries back. ReadPersistent queries the table sorted by type
 * and key, fills a ParamSysModel through the Init extension, and replaces Persistent with the
 * result. InsertOrUpdate inserts the entries marked New and updates those marked Dirty, moves each
 * one written into Persistent, then broadcasts a params change. Both methods report failure
 * through the static Status instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using MySqlClient;
using System;
using System.Data;
using System.Windows.Forms;
using xEngine.Framework;

namespace peldaBex
{
    public static class ParamSysModelExtensions
    {
        /// <summary>
        /// Appends one dto per row to lDto and points Dto at it, so after the loop Dto is the last
        /// row read. An empty table leaves Dto and lDto unchanged, and rows are added after
        /// anything lDto already holds.
        /// </summary>
        public static void Init( this ParamSysModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // The facility lookup uses the row's facility id and runs before the dto is built,
                // so its result can be copied in below.
                FacilityDto dto = FacilityModel.FromId(dr.ToInt("facility", true));
                model_.Dto = new ParamSysDto()
                {
                    Idx = dr.ToInt("idx", true),
                    sType = dr.ToDbString("type"),
                    sKey = dr.ToDbString("key"),
                    sValue = dr.ToDbString("value"),
                    sReport = dr.ToDbString("report"),
                    sDescription = dr.ToDbString("description"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    facility = dr.ToInt("facility", true),
                    Status = eStatus.Existing,
                };
                // When the lookup returns null, the three facility fields keep their empty-string
                // defaults.
                if (dto != null )
                {
                    model_.Dto.FacilityName = dto.fname;
                    model_.Dto.FacilityCity = dto.fcity;
                    model_.Dto.FacilityState = dto.fstate;
                }
                model_.lDto.Add(model_.Dto);
            }
        }
    }

    public class ParamSysDto
    {
        public int? Idx { get; set; }
        public int? facility { get; set; }
        public string sType { get; set; } = string.Empty;
        public string sKey { get; set; } = string.Empty;
        public string sValue { get; set; } = string.Empty;
        public string sReport { get; set; } = string.Empty;
        public string sDescription { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }
        public string FacilityName { get; set; } = string.Empty;
        public string FacilityCity { get; set; } = string.Empty;
        public string FacilityState { get; set; } = string.Empty;

        public ParamSysDto()
        {

        }
        /// <summary>
        /// Copies from the argument, not from this instance, which is why callers write p.Clone(p).
        /// Status is not copied, so the copy holds the default value of eStatus.
        /// </summary>
        public ParamSysDto Clone(ParamSysDto other)
        {
            ParamSysDto dto = new ParamSysDto()
            {
                Idx = other.Idx,
                sType = other.sType,
                sKey = other.sKey,
                sValue = other.sValue,
                sReport = other.sReport,
                sDescription = other.sDescription,
                lastmodified = other.lastmodified,
                facility = other.facility,
                FacilityCity = other.FacilityCity,
                FacilityName = other.FacilityName,
                FacilityState = other.FacilityState
            };
            return dto;
        }
    }

    public class ParamSysDictList
    {
        public xParamDictionary dict { get; set; }
        public String type { get; set; }
    }

    public class eLookupParms
    {
        public const String locationby = "locationby";
        public const String physicianby = "physicianby";
        public eLookupParms()
        {

        }
    }

    /// <summary>
    /// Cache of the paramsys table.
    /// </summary>
    public class ParamSysModel
    {
        /// <summary>
        /// Shared cache: ReadPersistent replaces the whole list, and InsertOrUpdate adds or swaps
        /// single entries in place.
        /// </summary>
        public static List<ParamSysDto> Persistent = new List<ParamSysDto>();
        /// <summary>
        /// Reset at the start of each database method, so it describes only the most recent call.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        public ParamSysDto Dto { get; set; }
        public List<ParamSysDto> lDto { get; set; } = new List<ParamSysDto>();

        public static List<ParamSysDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    ParamSysModel model = new ParamSysModel();
                    // The sort by type and then key sets the order of Persistent. Later inserts
                    // are appended to the end.
                    model.Init(dbSQL.DtQuery("Select * From paramsys Order By `type`, `key`"));
                    // ToList makes Persistent a new list, separate from the model's lDto.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ParamSysModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ParamSysModel-Persistent, " + e.Message;
                // On failure Persistent keeps its previous contents, and the caller gets an empty
                // list.
                return new List<ParamSysDto>();
            }
        }

        public static List<ParamSysDto> Clone(List<ParamSysDto> other_)
        {
            return other_.Select(p => p.Clone(p)).ToList();
        }

        /// <summary>
        /// Inserts the New entries and updates the Dirty ones; each one written is put in the cache.
        /// </summary>
        public static void InsertOrUpdate(List<ParamSysDto> ldto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    foreach (ParamSysDto dto in ldto_)
                    {
                        // SetQuery adds the same parameter names for every entry, so values left
                        // over from the previous statement are cleared first.
                        proxy.ClearParameters();
                        switch (dto.Status)
                        {
                            case eStatus.New:
                                dto.lastmodified = DateTime.Now;
                                // The return value of Insert becomes Idx. Only a value above zero
                                // marks the entry Existing and caches it. Otherwise it stays New
                                // but keeps the timestamp just set.
                                dto.Idx = proxy.Insert(SetQuery(dto, proxy, "Insert Into paramsys ", true));
                                if (dto.Idx > 0)
                                {
                                    dto.Status = eStatus.Existing;
                                    Persistent.Add(dto);
                                }
                                break;
                            case eStatus.Dirty:
                                dto.lastmodified = DateTime.Now;
                                if (proxy.Update(SetQuery(dto, proxy, "Update paramsys ", false)))
                                {
                                    dto.Status = eStatus.Existing;
                                    // Removing by Idx before adding leaves one cached entry per
                                    // Idx, and that entry is the caller's own object. Entries with
                                    // any other status are skipped.
                                    Persistent.RemoveAll(p => p.Idx == dto.Idx);
                                    Persistent.Add(dto);
                                }
                                break;
                        }
                    }
                    // Runs after the loop even if nothing was written. An exception skips it, and
                    // any entries written before the exception stay in the database and the cache.
                    PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_Params);
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ParamSysModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ParamSysModel-InsertOrUpdate, " + e.Message;
            }
        }

        /// <summary>
        /// Builds one SET clause for both statements. For example, an insert yields "Insert Into
        /// paramsys  Set `type` = …" with seven columns. An update adds a Where on idx, so only the
        /// row matching the dto's Idx changes. Each value goes through SetAndAdd under a fixed
        /// name, and the text it returns follows the column name.
        /// </summary>
        private static string SetQuery(ParamSysDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set `type` = " + dbSQL.SetAndAdd("@Type", Dto_.sType, dbSQL);
            sQuery += " ,`key` = " + dbSQL.SetAndAdd("@Key", Dto_.sKey, dbSQL);
            sQuery += " ,`value` = " + dbSQL.SetAndAdd("@Value", Dto_.sValue, dbSQL);
            sQuery += " ,report = " + dbSQL.SetAndAdd("@Report", Dto_.sReport, dbSQL);
            sQuery += " ,description = " + dbSQL.SetAndAdd("@Description", Dto_.sDescription, dbSQL);
            sQuery += " ,facility = " + dbSQL.SetAndAdd("@Facility", Dto_.facility, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL);
            if (!fNew)
            {
                sQuery += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.Idx, dbSQL);
            }
            return sQuery;
        }
    }
}
