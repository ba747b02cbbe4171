/*
 * Keeps an in-memory cache of drugstatic rows and writes changes back to that table.
 * ReadPersistent fetches rows changed since a stored watermark, turns each into a DrugsDto through
 * the Init extension, merges them with the cached entries and publishes the result as the static
 * Persistent list. FromId and FromRid search that list. InsertOrUpdate picks an insert, update or
 * delete from the DTO's Status, builds the statement with SetQuery, then edits Persistent through
 * the private helpers, each of which ends in a PainManagement broadcast. Reset clears the
 * watermark and the cache so the next read reloads every row.
 */
namespace peldaBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.ComponentModel.DataAnnotations;
    using xEngine.Framework;

    /// <summary>
    /// One drugstatic row plus data looked up at load time; the scalar properties mirror columns of
    /// the same names, and sdrug_idx is the key that cache lookups, updates and deletes match on.
    /// </summary>
    public class DrugsDto
    {
        public int? sdrug_idx { get; set; }
        public int? sdrug_rsid { get; set; }
        public string sdrug_detectionwin { get; set; }
        public string sdrug_noana_rx { get; set; }
        public string sdrug_norx_ana { get; set; }
        public int? sdrug_drgf_idx { get; set; }
        public bool sdrug_isparent { get; set; }
        public int? sdrug_hrs { get; set; }
        public int? sdrug_dectrnglow { get; set; }
        public int? sdrug_dectrnghigh { get; set; }
        public int? sdrug_order { get; set; }
        public DateTime lastmodified { get; set; }
        /// <summary>
        /// DrugOrder and analyte are filled by Init from DrugOrderModel and ResultsModel using this
        /// row's sdrug_idx and sdrug_rsid; SetQuery never writes them back.
        /// </summary>
        public List<DrugOrderDto> DrugOrder { get; set; }
        public eStatus Status { get; set; }
        public ResultsDto analyte { get; set; }
        public List<CutOffDto> cutoffList = new List<CutOffDto>();
    }
    public class CutOffDto
    {
        public int? cutoff_dsrug_idx { get; set; }
        public int? cutoff_st_idx { get; set; }
        public decimal? cutoff_value { get; set; }
        public eStatus Status { get; set; }
    }
    public static class PainManagementModelExtensions
    {
        /// <summary>
        /// Appends one DrugsDto per row to model_.lDto without clearing it first. The joined
        /// rs_code and rs_name columns are not read here.
        /// </summary>
        public static void Init(this PainManagementModel model_, DataTable dt_)
        {
            foreach (DataRow drd in dt_.Rows)
            {
                model_.lDto.Add(new DrugsDto()
                {
                    sdrug_idx = drd.ToInt("sdrug_idx"),
                    sdrug_rsid = drd.ToInt("sdrug_rsid"),
                    sdrug_detectionwin = drd.ToDbString("sdrug_detectionwin"),
                    sdrug_noana_rx = drd.ToDbString("sdrug_noana_rx"),
                    sdrug_norx_ana = drd.ToDbString("sdrug_norx_ana"),
                    sdrug_drgf_idx = drd.ToInt("sdrug_drgf_idx"),
                    sdrug_isparent = drd.ToBool("sdrug_isparent"),
                    sdrug_hrs = drd.ToInt("sdrug_hrs"),
                    sdrug_dectrnglow = drd.ToInt("sdrug_dectrnglow"),
                    sdrug_dectrnghigh = drd.ToInt("sdrug_dectrnghigh"),
                    sdrug_order = drd.ToInt("sdrug_order"),
                    lastmodified = drd.ToDbDateTime("lastmodified"),
                    DrugOrder = DrugOrderModel.FromMetabolite(drd.ToInt("sdrug_idx"), false),
                    analyte = ResultsModel.FromId(drd.ToInt("sdrug_rsid"), false)
                });

            }
        }

    }
    /// <summary>
    /// All cache state and database access are static; an instance only carries the lDto list that
    /// ReadPersistent uses as a working copy while merging.
    /// </summary>
    public class PainManagementModel
    {
        /// <summary>
        /// With the watermark back at DateTime.MinValue, the next ReadPersistent filter matches
        /// every row, and the empty cache leaves nothing old to merge with.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        public DrugsDto Dto { get; set; }
        public List<DrugsDto> lDto = new List<DrugsDto>();
        /// <summary>
        /// Watermark for incremental reads: the largest lastmodified seen in the last non-empty
        /// refresh, or the current time if all those rows had NULL lastmodified.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;

        /// <summary>
        /// ReadPersistent replaces this list object on each non-empty refresh, while the private
        /// helpers edit it in place.
        /// </summary>
        public static List<DrugsDto> Persistent = new List<DrugsDto>();

        /// <summary>
        /// Replaced at the start of each ReadPersistent or InsertOrUpdate call, so it only
        /// describes the most recent call.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Returns the live cache after merging in changed rows; when the query returns nothing,
        /// Persistent is returned untouched.
        /// </summary>
        public static List<DrugsDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    PainManagementModel model = new PainManagementModel();
                    // The merge works on a copy, so Persistent stays intact if the query or Init
                    // throws partway through.
                    if (Persistent.Count > 0)
                        model.lDto = Persistent.ToList();

                    // The filter uses >=, so rows stamped exactly at the watermark come back on
                    // the next call, and rows with NULL lastmodified come back every time. For
                    // example, if the newest row read has lastmodified T, the next call asks for
                    // rows at or after T and gets that row again.
                    var dt = dbSQL.DtQuery($@"SELECT rs.rs_code, rs.rs_name,
                    ds.*
                    FROM drugstatic ds
                    LEFT JOIN resultstatic rs ON rs.rs_id = ds.sdrug_rsid
    				Where (ds.lastmodified Is NULL OR ds.lastmodified >= '{DbLastModified.ToMySqlDateTimeString()}')
                    ORDER BY ds.sdrug_idx ");
                    if (dt.Rows.Count > 0)
                    {
                        // DataTable.Compute skips nulls in MAX, so it yields DBNull only when
                        // every returned row has NULL lastmodified; the current time then becomes
                        // the watermark.
                        var maxModified = (dt.Compute("MAX(lastmodified)", null));
                        DbLastModified = maxModified == DBNull.Value ? DateTime.Now : (DateTime)maxModified;
                        // Init appends, so cached copies of refetched rows are dropped first.
                        foreach (DataRow drd in dt.Rows)
                        {
                            int? idx = drd.ToInt("sdrug_idx");
                            model.lDto.RemoveAll(d => d.sdrug_idx == idx);
                        }
                        // Refetched rows are appended after the surviving cached entries, in
                        // sdrug_idx order, so a changed drug moves to the end of the list.
                        model.Init(dt);
                        // A new list object is published; callers still holding a list returned
                        // earlier keep the old one.
                        Persistent = model.lDto.ToList();
                    }
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PainManagementModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PainManagementModel-Persistent, " + e.Message;
                // On failure the caller gets a new empty list rather than the cache, and
                // Persistent keeps its previous contents.
                return new List<DrugsDto>();
            }

        }

        /// <summary>
        /// Refreshes first only when fRead is true; returns the first cached DTO whose sdrug_idx
        /// equals Id_, or null when none matches.
        /// </summary>
        public static DrugsDto FromId(int? Id_, bool fRead = false)
        {
            if (fRead)
                ReadPersistent();
            return Persistent.Find(d => d.sdrug_idx == Id_);
        }
        /// <summary>
        /// Searches the cache without a refresh; when several drugs share an sdrug_rsid, the first
        /// in list order wins.
        /// </summary>
        public static DrugsDto FromRid(int? Rid_)
        {
            return Persistent.Find(d => d.sdrug_rsid == Rid_);
        }

        /// <summary>
        /// Returns sdrug_idx after applying the pending change; for a new row this is the value
        /// Insert returned. A Status of Existing matches no case, so nothing is written and the
        /// current id comes back. An exception yields null.
        /// </summary>
        public static int? InsertOrUpdate(DrugsDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    // Stamped before SetQuery builds the statement, so the database row and the
                    // cached DTO carry the same timestamp.
                    dto_.lastmodified = DateTime.Now;
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.sdrug_idx = dbSQL.Insert(SetQuery(dto_, dbSQL, @"Insert Into drugstatic ", true));
                            // Only a positive returned id marks the DTO Existing.
                            if (dto_.sdrug_idx > 0)
                            {
                                dto_.Status = eStatus.Existing;
                            }
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            // The cache is changed only when Update reports success.
                            if (dbSQL.Update(SetQuery(dto_, dbSQL, "Update drugstatic ", false)))
                            {
                                dto_.Status = eStatus.Existing;
                                UpdatePersistent(dto_);
                            }
                            break;
                        case eStatus.Delete:
                            if (dbSQL.Delete($"Delete From drugstatic Where sdrug_idx = " + dbSQL.SetAndAdd("@IDX", dto_.sdrug_idx, dbSQL)))
                            {
                                DeletePersistent(dto_);

                            }
                            break;
                    }
                    return dto_.sdrug_idx;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PainManagementModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PainManagementModel-InsertOrUpdate, " + e.Message;
                return default(int?);
            }
        }
        /// <summary>
        /// Builds the column assignments shared by insert and update in MySQL's SET form, passing
        /// every value through SetAndAdd rather than into the SQL text. sdrug_idx is never
        /// assigned; only an update gets the WHERE on it.
        /// </summary>
        private static string SetQuery(DrugsDto Dto, MySqlClient.MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += $@" Set sdrug_rsid = " + dbSQL.SetAndAdd("@Rsid", Dto.sdrug_rsid, dbSQL);
            sQuery += $@",sdrug_detectionwin = " + dbSQL.SetAndAdd("@DectWin", Dto.sdrug_detectionwin, dbSQL);
            sQuery += $@",sdrug_noana_rx = " + dbSQL.SetAndAdd("@NoAna", Dto.sdrug_noana_rx, dbSQL);
            sQuery += $@",sdrug_norx_ana = " + dbSQL.SetAndAdd("@NoRs", Dto.sdrug_norx_ana, dbSQL);
            sQuery += $@",sdrug_drgf_idx = " + dbSQL.SetAndAdd("@FamIdx", Dto.sdrug_drgf_idx, dbSQL);
            sQuery += $@",sdrug_dectrnglow = " + dbSQL.SetAndAdd("@DWlow", Dto.sdrug_dectrnglow, dbSQL);
            sQuery += $@",sdrug_dectrnghigh = " + dbSQL.SetAndAdd("@DWhigh", Dto.sdrug_dectrnghigh, dbSQL);
            sQuery += $@",sdrug_isparent = " + dbSQL.SetAndAdd("@Parent", Dto.sdrug_isparent, dbSQL);
            sQuery += $@",sdrug_hrs = " + dbSQL.SetAndAdd("@Hrs", Dto.sdrug_hrs, dbSQL);
            sQuery += $@",sdrug_order = " + dbSQL.SetAndAdd("@Order", Dto.sdrug_order, dbSQL);
            sQuery += $@",lastmodified = " + dbSQL.SetAndAdd("@lastmodified", Dto.lastmodified, dbSQL);
            if (!fNew)
            {
                sQuery += $@" Where sdrug_idx = " + dbSQL.SetAndAdd("@IDX", Dto.sdrug_idx, dbSQL);
            }
            return sQuery;
        }
        private static void AddPersistent(DrugsDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PainManagement);
        }
        private static void DeletePersistent(DrugsDto dto_)
        {
            // List.Remove compares with Equals, which DrugsDto does not override, so this removes
            // the very same instance.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PainManagement);
        }
        private static void UpdatePersistent(DrugsDto dto_)
        {
            // Removing and then re-adding moves the DTO to the end of the cache. Only
            // AddPersistent broadcasts, so one update sends one broadcast.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        public static PainManagementModel Create()
        {
            return new PainManagementModel();
        }
    }
}
