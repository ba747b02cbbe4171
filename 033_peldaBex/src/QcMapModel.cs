/*
 * Keeps an in-memory cache of qcmap rows, each linking an instrument id and a control material id
 * to a pair of string values, and writes changes back to MySQL. ReadPersistent fills the cache in
 * increments: it fetches only rows changed since the last timestamp seen and merges them over the
 * cached copy by qcmap_id. The ReadBy methods filter that cache and never query the database, so
 * ReadPersistent has to run first. InsertOrUpdate picks an insert, update or delete from each
 * DTO's Status and patches the cache only after the database call succeeds, then broadcasts that
 * the cache changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using MySqlClient;
using static QSEnv;


namespace peldaBex
{
    /// <summary>
    /// One qcmap row, plus a Status that tells InsertOrUpdate which statement to run.
    /// </summary>
    public class QcMapDto
    {
        public int? qcmap_id { get; set; }
        public int? qcmap_instid { get; set; }
        public string qcmap_cupl { get; set; } = string.Empty;
        public string qcmap_cuph { get; set; } = string.Empty;
        public int? qcmap_qcmid { get; set; }
        public eStatus Status { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
    }

    public static class QcMapModelExtensions
    {
        /// <summary>
        /// Adds one DTO per table row to the model's list and marks each as Existing, so a later
        /// InsertOrUpdate call on an unchanged row does nothing.
        /// </summary>
        public static void Init(this QcMapModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new QcMapDto
                {
                    qcmap_id = dr.ToInt("qcmap_id"),
                    qcmap_instid = dr.ToInt("qcmap_instid"),
                    qcmap_cupl = dr.ToDbString("qcmap_cupl"),
                    qcmap_cuph = dr.ToDbString("qcmap_cuph"),
                    qcmap_qcmid = dr.ToInt("qcmap_qcmid"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    public class QcMapModel
    {
        /// <summary>
        /// Largest lastmodified seen by the last successful ReadPersistent; rows older than this
        /// are not fetched again.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        public List<QcMapDto> lDto = new List<QcMapDto>();
        /// <summary>
        /// Shared cache read by the lookup methods; ReadPersistent replaces it with a new list, so
        /// a list a caller got earlier does not see later refreshes.
        /// </summary>
        public static List<QcMapDto> Persistent = new List<QcMapDto>();

        public QcMapModel()
        {
        }

        /// <summary>
        /// Clearing both the watermark and the cache makes the next ReadPersistent reload the whole
        /// table.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<QcMapDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy dbQS6000 = new MySqlClientProxy())
                {

                    QcMapModel model = new QcMapModel();

                    // Starts from a copy of the cache so that, if the query throws, Persistent is
                    // left as it was.
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }

                    // Uses >= rather than >, so rows stamped exactly at the watermark come back on
                    // every call; the remove-by-id step below keeps them from being added twice.
                    DataTable model_dt = dbQS6000.DtQuery(@"Select * from qcmap 
                            Where lastmodified IS NULL OR
                            lastModified >= '" + DbLastModified.ToMySqlDateTimeString() +"'");

                    if (model_dt.Rows.Count > 0)
                    {
                        object dtw = model_dt.Compute("MAX(lastmodified)", null);
                        // If every fetched row has a null lastmodified, MAX gives DBNull and the
                        // watermark falls back to the current time.
                        DbLastModified = dtw == DBNull.Value ? DateTime.Now : (DateTime)dtw;
                        // Drops each cached entry whose id was fetched again, so Init appends the
                        // newer copy instead of a duplicate; with cache ids {1,2} and fetched id
                        // 2, the result holds 1 and the fresh 2.
                        foreach (DataRow dr in model_dt.Rows)
                        {
                            int? fetchedId = dr.ToInt("qcmap_id");
                            model.lDto.RemoveAll(m => m.qcmap_id == fetchedId);
                        }
                        model.Init(model_dt);
                    }

                    Persistent = model.lDto.ToList();

                    return Persistent;
                }
            }
            catch (Exception err)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "QcMaterial-Persistent", err.Message);
                // On failure the error is logged and an empty list is returned while Persistent
                // keeps its old contents.
                return new List<QcMapDto>();
            }
        }

        //----------------------------------------------------------------
        public static List<QcMapDto> ReadByMaterial(int? meterialId_)
        {
            // A null id matches only entries whose material id is also null, because lifted ==
            // treats two nulls as equal.
            return Persistent.FindAll(m => m.qcmap_qcmid == meterialId_);
        }

        public static List<QcMapDto> ReadByinst(int? instId_)
        {
            return Persistent.FindAll(m => m.qcmap_instid == instId_);
        }

        public static List<QcMapDto> ReadByInstMaterial(int? instId_, int? materialId_)
        {
            return Persistent.FindAll(m => m.qcmap_instid == instId_ && m.qcmap_qcmid == materialId_);
        }

        /// <summary>
        /// Returns true on success and also for any Status not handled here (such as Existing),
        /// which do nothing. Any exception is logged and gives false.
        /// </summary>
        public static bool InsertOrUpdate(QcMapDto dto_)
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.lastmodified = DateTime.Now;
                            // The id returned by Insert is stored on the DTO before the check, so
                            // a failed insert leaves that negative value in qcmap_id.
                            dto_.qcmap_id = dbSQL.Insert(setQuery(dto_, dbSQL, "Insert Into qcmap ", true));
                            if (dto_.qcmap_id < 0) return false;
                            // set after success
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!dbSQL.Update(setQuery(dto_, dbSQL, "Update qcmap ", false))) return false;
                            // set after success
                            dto_.Status = eStatus.Existing;
                            UpdatePersistent(dto_);
                            break;
                        case eStatus.Delete:
                            // Deletes by qcmap_id, but DeletePersistent removes the cached entry
                            // by reference, so the cache entry is removed only when dto_ is the
                            // cached instance itself.
                            if (!dbSQL.Delete($"Delete From qcmap Where qcmap_id={dto_.qcmap_id}")) return false;
                            DeletePersistent(dto_);
                            break;
                    }
                    return true;
                }
            }
            catch (Exception err)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "qcmaterialModel-InsertOrUpdate", err.Message);
                return false;
            }
        }

        //--------------------------------------------------------------------------------
        static string setQuery(QcMapDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // Both statements use the MySQL "SET col = value" form, and each value goes through
            // SetAndAdd under its own parameter name.
            sQuery += " Set qcmap_instid = " + dbSQL.SetAndAdd("@qcmap_instid", Dto_.qcmap_instid, dbSQL);
            sQuery += " ,qcmap_cupl = " + dbSQL.SetAndAdd("@qcmap_cupl", Dto_.qcmap_cupl, dbSQL);
            sQuery += " ,qcmap_cuph = " + dbSQL.SetAndAdd("@qcmap_cuph", Dto_.qcmap_cuph, dbSQL);
            sQuery += " ,qcmap_qcmid = " + dbSQL.SetAndAdd("@qcmap_qcmid", Dto_.qcmap_qcmid, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastModified", Dto_.lastmodified, dbSQL);
            // Only updates get a Where clause; inserts leave the id to the database.
            if (!fNew) sQuery += " Where qcmap_id = " + dbSQL.SetAndAdd("@ID", Dto_.qcmap_id, dbSQL);
            return sQuery;
        }
        //--------------------------------------------------------------------
        static void AddPersistent(QcMapDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.QcMap);
        }
        //-------------------------------------------------------------------
        static void DeletePersistent(QcMapDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.QcMap);
        }
        //--------------------------------------------------------------
        static void UpdatePersistent(QcMapDto dto_)
        {
            // Remove and re-add moves the entry to the end of the list, and AddPersistent sends
            // the single broadcast.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
