/*
 * Keeps a static cache of QC definitions, refreshed incrementally from the qcdef table by
 * lastmodified, and serves filtered lists and combo options from it. ReadPersistent rereads rows
 * changed at or after the watermark, drops their cached copies and rebuilds them through the Init
 * extension. InsertOrUpdate writes one definition according to its Status, stamping lastmodified,
 * then adjusts the cache and broadcasts kvPersistent.QcDef. The lookups see only what those two
 * methods have put in the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using System.Windows.Forms;
using xWidgets;
using MySqlClient;
using static QSEnv;

namespace peldaBex
{
    public class QcDefModel
    {

        /// <summary>
        /// Latest lastmodified from the last non-empty read; MinValue makes the next read load
        /// every row.
        /// </summary>
        static DateTime DbLastModified = System.DateTime.MinValue;
        public List<QcDefDto> lDto = new List<QcDefDto>();
        public static List<QcDefDto> Persistent = new List<QcDefDto>();

        public QcDefModel()
        {

        }

        /// <summary>
        /// Clears both the watermark and the cache, so the next ReadPersistent rebuilds everything
        /// from the table.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        /// <summary>
        /// Returns the merged cache, or on error an empty list, with Persistent keeping its old
        /// contents. Failures here are only logged; no status object is set.
        /// </summary>
        public static List<QcDefDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy dbQS6000 = new MySqlClientProxy())
                {

                    QcDefModel model = new QcDefModel();

                    // Works on a copy so that nothing reaches the shared list until the read has
                    // fully succeeded.
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }

                    /*
                        null value for lastmodified is on purpose as it is better to be standard.
                     */
                    DataTable model_dt = dbQS6000.DtQuery(@"Select * from qcdef 
                            Where lastmodified IS NULL OR
                            lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "' ");

                    if (model_dt.Rows.Count > 0)
                    {
                        object dtw = model_dt.Compute("MAX(lastmodified)", null);
                        // Rows stamped 09:00 and 09:30 move the watermark to 09:30; if all stamps
                        // are null, Compute gives DBNull and the current time is used. Rows
                        // stamped exactly at the watermark are read again next time.
                        DbLastModified = dtw == DBNull.Value ? DateTime.Now : (DateTime)dtw;
                        // Init appends rows to the copied cache and does not replace any, so cached
                        // copies of the returned rows are removed first.
                        model.lDto.RemoveAll(d => model_dt.Rows.Cast<DataRow>().Any(r => r["qcd_id"] != DBNull.Value && Convert.ToInt32(r["qcd_id"]) == d.qcd_id));
                        model.Init(model_dt);
                    }

                    Persistent = model.lDto.ToList();

                    return Persistent;
                }
            }
            catch (Exception err)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "QcDef-Persistent", err.Message);
                return new List<QcDefDto>();
            }
        }

        //----------------------------------------------------------------
        public static List<QcDefDto> ReadByMaterial(int? materialId_)
        {
            // FindAll returns a new list; a null id matches definitions whose column is null.
            return Persistent.FindAll(d => d.qcd_qcmid == materialId_);
        }

        public static List<QcDefDto> ReadByInstrument(int? instId_)
        {
            return Persistent.FindAll(d => d.qcd_instid == instId_);
        }

        public static List<QcDefDto> ReadControlInstrument(int? qcmId_, int? instId_)
        {
            return Persistent.FindAll(d => d.qcd_qcmid == qcmId_ && d.qcd_instid == instId_);
        }

        /// <summary>
        /// Zero in either argument means any: (0,0) takes everything, (5,0) all of material 5,
        /// (0,2) all on instrument 2, and otherwise both must match. Each result then appears once,
        /// with the first in cache order kept, because QcDefSelector compares qcd_rsid only. A null
        /// argument is not zero, so it filters for null values.
        /// </summary>
        public static List<QcDefDto> FromControlInstrument(int? qcmId_, int? instId_)
        {
            if (qcmId_ == 0 && instId_ == 0)
            {
                return Persistent.Select(p => p).ToList().Distinct<QcDefDto>(new QcDefSelector()).ToList();
            }

            if (qcmId_ != 0 && instId_ == 0)
            {
                        return Persistent.Where(p => p.qcd_qcmid == qcmId_).Select(p => p).ToList().Distinct<QcDefDto>(new QcDefSelector()).ToList();
            }

            if (qcmId_ == 0 && instId_ != 0)
            {
                return Persistent.Where(p => p.qcd_instid == instId_).Select(p => p).ToList().Distinct<QcDefDto>(new QcDefSelector()).ToList();
            }

            return Persistent.Where(p => p.qcd_instid == instId_ && p.qcd_qcmid == qcmId_).Select(p => p).ToList().Distinct<QcDefDto>(new QcDefSelector()).ToList();
        }

        /// <summary>
        /// Binds the list passed in rather than the cache, showing result code and name with qcd_id
        /// as the value and no facility column. When opts is given, every entry needs a qcd_id.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, List<QcDefDto> list, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<QcDefDto> opts = null)
        {
            ExCb cb = new ExCb()
            {
                DisplayMember = "ResultCode",
                ValueMember = "qcd_id",
                DropDownColumns = "ResultCode,ResultName",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "",
                FacilityId = null
            };

            if (opts == null)
            {
                cb.Opts = new List<int>() { FacilityDto.Select.fid.Value };
                cb.Bs = ModelBs.MakeBs(list, new List<QcDefDto>() { QcDefDto.Select });
            }
            else
            {
                var idOpts = new List<int>();
                foreach (var item in opts)
                    idOpts.Add(item.qcd_id.Value);

                cb.Opts = idOpts;
                cb.Bs = ModelBs.MakeBs(list, opts);
            }

            if (!string.IsNullOrEmpty(DisplayMember))
                cb.DisplayMember = DisplayMember;

            if (!string.IsNullOrEmpty(DropDownColumns))
                cb.DropDownColumns = DropDownColumns;

            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
                cb.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return cb;
        }

        /// <summary>
        /// Returns false if a database call fails or throws; Existing and any other status return
        /// true without touching the database.
        /// </summary>
        public static bool InsertOrUpdate(QcDefDto dto_)
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // Stamping the current time puts the row at or after any older
                            // watermark, so an incremental read with that watermark picks it up.
                            dto_.lastmodified = DateTime.Now;
                            dto_.qcd_id = dbSQL.Insert(setQuery(dto_, dbSQL, "Insert Into qcdef ", true));
                            if (dto_.qcd_id < 0) return false;
                            // set after success
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;              
                            if (!dbSQL.Update(setQuery(dto_, dbSQL, "Update qcdef ", false))) return false;
                            // set after success
                            dto_.Status = eStatus.Existing;
                            UpdatePersistent(dto_);
                            break;
                        // Status stays Delete, and the cache entry is removed by value equality on
                        // material, result and instrument.
                        case eStatus.Delete:
                            if (!dbSQL.Delete($"Delete From qcdef Where qcd_id={dto_.qcd_id}")) return false;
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
        static string setQuery(QcDefDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // Only an update gets the WHERE on qcd_id; an insert instead receives its id from
            // Insert.
            sQuery += " Set qcd_qcmid = " + dbSQL.SetAndAdd("@qcd_qcmid", Dto_.qcd_qcmid, dbSQL);
            sQuery += " ,qcd_rsid = " + dbSQL.SetAndAdd("@qcd_rsid", Dto_.qcd_rsid, dbSQL);
            sQuery += " ,qcd_instid = " + dbSQL.SetAndAdd("@qcd_instid", Dto_.qcd_instid, dbSQL);
            sQuery += " ,qcd_mean = " + dbSQL.SetAndAdd("@qcd_mean", Dto_.qcd_mean, dbSQL);
            sQuery += " ,qcd_2sd = " + dbSQL.SetAndAdd("@qcd_2sd", Dto_.qcd_2sd, dbSQL);
            sQuery += " ,qcd_amean = " + dbSQL.SetAndAdd("@qcd_amean", Dto_.qcd_amean, dbSQL);
            sQuery += " ,qcd_a2sd = " + dbSQL.SetAndAdd("@qcd_a2sd", Dto_.qcd_a2sd, dbSQL);
            sQuery += " ,qcd_dp = " + dbSQL.SetAndAdd("@qcd_dp", Dto_.qcd_dp, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastModified", Dto_.lastmodified, dbSQL);
            if (!fNew) sQuery += " Where qcd_id = " + dbSQL.SetAndAdd("@ID", Dto_.qcd_id, dbSQL);
            return sQuery;
        }
        //--------------------------------------------------------------------
        static void AddPersistent(QcDefDto dto_)
        {
            // Appends at the end without sorting, then notifies listeners.
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.QcDef);
        }
        //-------------------------------------------------------------------
        static void DeletePersistent(QcDefDto dto_)
        {
            // Broadcasts even when no cached entry matched.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.QcDef);
        }
        //--------------------------------------------------------------
        static void UpdatePersistent(QcDefDto dto_)
        {
            // Remove matches on material, result and instrument through QcDefDto.Equals; the DTO
            // is then appended at the end, and AddPersistent sends the only broadcast.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        // --------------------------------------------------------------
    }
}
