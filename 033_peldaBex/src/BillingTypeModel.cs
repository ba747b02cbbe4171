/*
 * Keeps billing types from the billingtype table in a static cache, Persistent, that lookups and
 * combo boxes read from. ReadPersistent fills it and on later calls fetches only rows whose
 * lastmodified is at or after the highest value seen so far, merging them by bt_id. InsertOrUpdate
 * writes edited DTOs according to their Status and mirrors each change into the cache,
 * broadcasting it through PersistentBroadcast. Placeholder DTOs with negative ids stand in for
 * select, new, default, none and all choices in lists, and database failures are logged and
 * recorded in the static Status instead of being thrown.
 */
using xEngine.Framework;
using xWidgets;
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace peldaBex
{
    /// <summary>
    /// Row of billingtype plus an edit Status that decides what InsertOrUpdate does with it.
    /// </summary>
    public class BillingTypeDto
    {
        public int? bt_id { get; set; }
        public string bt_code { get; set; } = string.Empty;
        public string bt_description { get; set; } = string.Empty;

        public DateTime lastmodified { get; set; } = DateTime.Now;

        /// <summary>
        /// Shared placeholder instances with fixed negative ids; a negative id returned by an
        /// insert counts as failure, so saved rows never take these values. Their codes come from
        /// ModelBs.FromType.
        /// </summary>
        public static BillingTypeDto Select = new BillingTypeDto { bt_id = -2, bt_code = ModelBs.FromType(eBsAdditions.Select), bt_description = "Select Billing Type"};
        public static BillingTypeDto New = new BillingTypeDto { bt_id = -1, bt_code = ModelBs.FromType(eBsAdditions.New), bt_description = "New Billing Type" };
        public static BillingTypeDto Default = new BillingTypeDto { bt_id = -3, bt_code = ModelBs.FromType(eBsAdditions.Default), bt_description = "Default Billing Type" };
        public static BillingTypeDto None = new BillingTypeDto { bt_id = -4, bt_code = ModelBs.FromType(eBsAdditions.None), bt_description = "" };
        public static BillingTypeDto All = new BillingTypeDto { bt_id = -5, bt_code = ModelBs.FromType(eBsAdditions.All), bt_description = "All" };
        public eStatus Status { get; set; }
    }

    public static class BillingTypeModelExtensions
    {
        /// <summary>
        /// Appends each row as an Existing DTO, so saving it again writes nothing until its Status
        /// is changed.
        /// </summary>
        public static void Init(this BillingTypeModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new BillingTypeDto
                {
                    bt_id = dr.ToInt("bt_id", true),
                    bt_code = dr.ToDbString("bt_code"),
                    bt_description = dr.ToDbString("bt_description"),
                    lastmodified = dr.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }
    //BillingType is just a wrapper around a list of BillingTypeDtos
    public class BillingTypeModel
    {
        public BillingTypeDto Dto { get; set; }
        /// <summary>
        /// Working list that ReadPersistent merges into before copying it to Persistent.
        /// </summary>
        public List<BillingTypeDto> lDto = new List<BillingTypeDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Highest lastmodified seen by ReadPersistent; MinValue means the next read fetches every
        /// row and ignores the cached ones.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Read by FromCode, FromDataRow, MakeCbOptions and ToDataTable; ReadPersistent replaces
        /// the list object, while the save paths change it in place.
        /// </summary>
        public static List<BillingTypeDto> Persistent = new List<BillingTypeDto>();

        public static BillingTypeModel Create() => new BillingTypeModel();

        /// <summary>
        /// Forces the next ReadPersistent to reload the whole table.
        /// </summary>
        public static void Reset() => DbLastModified = DateTime.MinValue;

        /// <summary>
        /// Runs the given query and wraps its rows, which need the billingtype column names,
        /// without touching the cache.
        /// </summary>
        public static BillingTypeModel FromQuery(MySqlClientProxy dbSQL_, string query_)
        {
            BillingTypeModel model = new BillingTypeModel();
            DataTable dt = dbSQL_.DtQuery(query_);
            model.Init(dt);
            return model;
        }

        /// <summary>
        /// Exact, case-sensitive code match in the cache only; null when absent or before the first
        /// ReadPersistent.
        /// </summary>
        public static BillingTypeDto FromCode(string code_) => Persistent.Find(l => l.bt_code == code_);

        /// <summary>
        /// Refreshes and returns the cache. After a read whose newest row has lastmodified T, the
        /// next call asks only for rows at or after T and rows with no lastmodified; each returned
        /// row replaces the cached entry with the same bt_id, and new entries are appended after
        /// the kept ones rather than placed in bt_code order.
        /// </summary>
        public static List<BillingTypeDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    BillingTypeModel model = new BillingTypeModel();
                    // Initialize result with all Persistent (possibly none), so only new records are fetched
                    if (Persistent.Count > 0 && DbLastModified != DateTime.MinValue) model.lDto = Persistent.ToList();
                    // The comparison is >=, so rows at the mark are fetched again. Earlier copies
                    // of fetched rows are removed before Init adds them.
                    string qQuery = @"Select * from billingtype
                                    Where lastModified IS NULL OR
                                    lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "' Order By bt_code";

                    DataTable dt = dbSQL.DtQuery(qQuery);
                    if (dt.Rows.Count > 0)
                    {
                        object o = dt.Compute("MAX(lastmodified)", null);
                        // When every fetched row has a null lastmodified, MAX gives DBNull and the
                        // mark becomes the local clock time instead.
                        DbLastModified = o == System.DBNull.Value ? DateTime.Now : (DateTime)o;
                        model.lDto.RemoveAll(p => dt.Rows.Cast<DataRow>().Any(r => r.ToInt("bt_id", true) == p.bt_id));
                        model.Init(dt);
                    }
                    // A fresh list is assigned, so callers keep whatever list they got from an
                    // earlier call.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, $"{nameof(BillingTypeModel)}-ReadPersistent", exception.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = $"{nameof(BillingTypeModel)}- ReadPersistent, {exception.Message}";
                // On failure the cache is left as it was and the caller gets an empty list.
                return new List<BillingTypeDto>();
            }
        }
        /// <summary>
        /// Matches the row's bt_id against the cache, giving null when absent.
        /// </summary>
        public static BillingTypeDto FromDataRow(DataRow dr) => Persistent.Find(p => p.bt_id == dr.ToInt("bt_id", true));


        /// <summary>
        /// Builds combo-box settings over the cache: value bt_id, shown bt_description, drop-down
        /// columns code and description. Without opts the Select placeholder is the only extra
        /// entry; with opts those entries are passed instead and their ids collected into Opts.
        /// Non-empty column and display arguments replace the defaults.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<BillingTypeDto> opts = null)
        {
            ExCb rc = new ExCb
            {
                DisplayMember = "bt_description",
                ValueMember = "bt_id",
                DropDownColumns = "bt_code,bt_description",
                DropDownColumnsHeaders = "Code\r\nDescription",
                FacilityCol = string.Empty,
                FacilityId = null
            };

            if (opts == null)
            {
                rc.Opts = new List<int> { BillingTypeDto.Select.bt_id.Value };
                rc.Bs = ModelBs.MakeBs<BillingTypeDto>(Persistent, new List<BillingTypeDto> { BillingTypeDto.Select });
            }
            else
            {
                List<int> opts_ = new List<int>();
                foreach (BillingTypeDto dto in opts) opts_.Add(dto.bt_id.Value);
                rc.Opts = opts_;
                rc.Bs = ModelBs.MakeBs<BillingTypeDto>(Persistent, opts);
            }

            if (!string.IsNullOrEmpty(DisplayMember)) rc.DisplayMember = DisplayMember;
            if (!string.IsNullOrEmpty(DropDownColumns)) rc.DropDownColumns = DropDownColumns;
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders)) rc.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return rc;
        }

        /// <summary>
        /// Saves one DTO by its Status: New is stamped with the current time and inserted, a
        /// negative returned id counting as failure; Dirty is stamped and updated by bt_id; Delete
        /// removes the row by bt_id. Any other Status writes nothing and still returns true. After
        /// an insert or update the DTO becomes Existing and the cache is changed to match; a
        /// deleted DTO only leaves the cache.
        /// </summary>
        public static bool InsertOrUpdate(BillingTypeDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.lastmodified = DateTime.Now;
                            dto_.bt_id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into billingtype ", true));
                            if (dto_.bt_id < 0) throw new Exception($"Failed to Insert: {dto_.bt_code}");
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update billingtype ", false))) throw new Exception($"Failed to Update: {dto_.bt_code}");
                            dto_.Status = eStatus.Existing;
                            UpdatePersistent(dto_);
                            break;
                        case eStatus.Delete:
                            if (!dbSQL.Delete(String.Format("Delete From billingtype Where bt_id = {0}", dto_.bt_id))) throw new Exception($"Failed to Delete: {dto_.bt_code}");
                            DeletePersistent(dto_);
                            break;
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, $"{nameof(BillingTypeModel)}-InsertOrUpdate", exception.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = $"{nameof(BillingTypeModel)}-InsertOrUpdate, {exception.Message}";
                return false;
            }
        }

        /// <summary>
        /// Same handling for each DTO on one connection. The first failure stops the loop and
        /// returns false; entries before it are already written and cached, those after it are
        /// untouched.
        /// </summary>
        public static bool InsertOrUpdate(List<BillingTypeDto> ldto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {

                    foreach (BillingTypeDto dto_ in ldto_)
                    {
                        switch (dto_.Status)
                        {
                            case eStatus.New:
                                dto_.lastmodified = DateTime.Now;
                                dto_.bt_id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into billingtype ", true));
                                if (dto_.bt_id < 0) throw new Exception($"Failed to Insert: {dto_.bt_code}");
                                dto_.Status = eStatus.Existing;
                                AddPersistent(dto_);
                                break;
                            case eStatus.Dirty:
                                dto_.lastmodified = DateTime.Now;
                                if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update billingtype ", false))) throw new Exception($"Failed to Update: {dto_.bt_code}");
                                dto_.Status = eStatus.Existing;
                                UpdatePersistent(dto_);
                                break;
                            case eStatus.Delete:
                                if (!dbSQL.Delete(String.Format("Delete From billingtype Where bt_id = {0}", dto_.bt_id))) throw new Exception($"Failed to Delete: {dto_.bt_code}");
                                DeletePersistent(dto_);
                                break;
                        }
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, $"{nameof(BillingTypeModel)}-InsertOrUpdateAll", exception.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = $"{nameof(BillingTypeModel)}-InsertOrUpdateAll, {exception.Message}";
                return false;
            }
        }

        public static DataTable ToDataTable(string name = "") => Persistent.ToDataTable(name);

        /// <summary>
        /// Appends the Set clause for bt_code, bt_description and lastmodified, each value passed
        /// through dbSQL.SetAndAdd under its own parameter name; for an update fNew is false and a
        /// Where on bt_id is added.
        /// </summary>
        private static string SetQuery(BillingTypeDto Dto_, MySqlClientProxy dbSQL, string qString_, bool fNew)
        {
            qString_ += $" Set bt_code = {dbSQL.SetAndAdd("@Code", Dto_.bt_code, dbSQL)}";
            qString_ += $" ,bt_description =  {dbSQL.SetAndAdd("@Desc", Dto_.bt_description, dbSQL)}";
            qString_ += $" ,lastmodified =  {dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL)}";
            
            if (!fNew) qString_ += $" Where bt_id = {dbSQL.SetAndAdd("@IDX", Dto_.bt_id, dbSQL)}";
            
            return qString_;
        }

        /// <summary>
        /// Keeps the whole cache ordered by bt_code after each addition, then notifies listeners of
        /// the BillingType cache.
        /// </summary>
        private static void AddPersistent(BillingTypeDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort((x, y) => x.bt_code.CompareTo(y.bt_code));
            PersistentBroadcast.Broadcast(kvPersistent.BillingType);
        }

        /// <summary>
        /// Remove matches by reference, so dto_ has to be the instance held in Persistent for it to
        /// leave the cache.
        /// </summary>
        private static void DeletePersistent(BillingTypeDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.BillingType);
        }

        /// <summary>
        /// Re-adding places the DTO by its possibly changed bt_code; the broadcast comes from
        /// AddPersistent, once per update.
        /// </summary>
        private static void UpdatePersistent(BillingTypeDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
