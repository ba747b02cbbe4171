using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// Process-wide cache of QC control materials, refreshed incrementally by ReadPersistent and
    /// patched in place by InsertOrUpdate so dropdowns see changes without a full reload.
    /// </summary>
    public class QcMaterialModel
    {
        public List<QcMaterialDto> lDto = new List<QcMaterialDto>();
        /// <summary>
        /// High-water mark of the lastmodified values already loaded; MinValue means the next read
        /// fetches every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;

        /// <summary>
        /// Forces the next ReadPersistent to reload the whole table by clearing both the cache and
        /// its high-water mark.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<QcMaterialDto> Persistent = new List<QcMaterialDto>();

        /// <summary>
        /// Loads only rows changed since the last read and returns the refreshed cache; on any
        /// database error it logs and returns an empty list while leaving Persistent unchanged.
        /// </summary>
        public static List<QcMaterialDto> ReadPersistent()
        {
            try
            {
                using (var dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    var qcDto = new QcMaterialModel();
                    // Start from a copy of the cache so the delta rows are appended to what is
                    // already held.
                    if (Persistent.Count > 0)
                    {
                        qcDto.lDto = Persistent.ToList();
                    }
                    // The >= comparison re-reads rows stamped exactly at the previous maximum, and
                    // rows with a null lastmodified are returned on every call.
                    var dt = dbSQL.DtQuery(@"Select * from qcmaterial 
                            Where lastmodified IS NULL OR
                            lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "' Order By qcm_dtstart");
                    if (dt.Rows.Count > 0)
                    {
                        // When every returned row has a null lastmodified the maximum is DBNull,
                        // so the current clock becomes the mark instead.
                        var maxDt = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = maxDt == DBNull.Value ? DateTime.Now : (DateTime)maxDt;
                        foreach (DataRow dr in dt.Rows)
                        {
                            qcDto.lDto.RemoveAll(m => m.qcm_id == dr.ToInt("qcm_id"));
                        }
                        // Init runs only when rows came back, so an empty result keeps the copied
                        // cache untouched.
                        qcDto.Init(dt);
                    }
                    // Persistent is replaced with a new list rather than mutated, so callers
                    // holding the previous list keep a stable snapshot.
                    Persistent = qcDto.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "QcMaterial-Persistent", e.Message);
                return new List<QcMaterialDto>();
            }
        }

        /// <summary>
        /// A null facility returns the cache list itself, not a copy; otherwise only entries whose
        /// facility equals the given id.
        /// </summary>
        public static List<QcMaterialDto> Read(int? facility_)
        {
            return facility_ == null ? Persistent : Persistent.FindAll(f => f.facility == facility_);
        }

        /// <summary>
        /// Builds a dropdown bound to cached materials; the optional string arguments override the
        /// defaults only when non-empty.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "",
            string DropDownColumnsHeaders = "", List<QcMaterialDto> opts = null)
        {
            var cb = new ExCb
            {
                DisplayMember = "qcm_name",
                ValueMember = "qcm_id",
                DropDownColumns = "qcm_name,qcm_lotno,FacilityName",
                DropDownColumnsHeaders = "Control\r\nLot No.\r\nFacility",
                FacilityCol = "facility",
                FacilityId = null
            };
            // Without explicit options the list is prefixed with the Select placeholder entry.
            if (opts == null)
            {
                cb.Opts = new List<int> { (int)FacilityDto.Select.fid };
                cb.Bs = ModelBs.MakeBs(Read(facility), new List<QcMaterialDto> { QcMaterialDto.Select });
            }
            else
            {
                // The cast throws if any supplied option has a null qcm_id.
                cb.Opts = opts.Select(o => (int)o.qcm_id).ToList();
                cb.Bs = ModelBs.MakeBs(Read(facility), opts);
            }
            if (!string.IsNullOrEmpty(DisplayMember)) cb.DisplayMember = DisplayMember;
            if (!string.IsNullOrEmpty(DropDownColumns)) cb.DropDownColumns = DropDownColumns;
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders)) cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            return cb;
        }

        /// <summary>
        /// Looks up the cache only, without querying the database; returns null when no entry
        /// matches, including a null id.
        /// </summary>
        public static QcMaterialDto FromId(int? materialId_)
        {
            return Persistent.Find(q => q.qcm_id == materialId_);
        }

        /// <summary>
        /// Persists one material according to its Status and mirrors the change into the cache;
        /// returns false on any failed statement or exception, and any other status is a no-op that
        /// returns true.
        /// </summary>
        public static bool InsertOrUpdate(QcMaterialDto dto_)
        {
            try
            {
                using (var dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The timestamp is stamped before writing so the cache entry and the
                            // row share the same lastmodified.
                            dto_.lastmodified = DateTime.Now;
                            dto_.qcm_id = dbSQL.Insert(setQuery(dto_, dbSQL, "Insert Into qcmaterial ", true));
                            // A negative id means the insert failed; the dto keeps status New and
                            // is not cached.
                            if (dto_.qcm_id < 0) return false;
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!dbSQL.Update(setQuery(dto_, dbSQL, "Update qcMaterial ", false))) return false;
                            dto_.Status = eStatus.Existing;
                            UpdatePersistent(dto_);
                            break;
                        case eStatus.Delete:
                            if (!dbSQL.Delete($"Delete From qcmaterial Where qcm_id={dto_.qcm_id}"))
                                return false;
                            DeletePersistent(dto_);
                            break;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "qcmaterialModel-InsertOrUpdate", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends a SET clause of named parameters to sQuery; the WHERE on qcm_id is added only
        /// for updates.
        /// </summary>
        static string setQuery(QcMaterialDto Dto_, MySqlClient.MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set qcm_name = " + dbSQL.SetAndAdd("@qcm_name", Dto_.qcm_name, dbSQL);
            sQuery += " ,qcm_lotno = " + dbSQL.SetAndAdd("@qcm_lotno", Dto_.qcm_lotno, dbSQL);
            sQuery += " ,qcm_dtstart = " + dbSQL.SetAndAdd("@qcm_dtstart", Dto_.qcm_dtstart, dbSQL);
            sQuery += " ,qcm_dtend = " + dbSQL.SetAndAdd("@qcm_dtend", Dto_.qcm_dtend, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastModified", Dto_.lastmodified, dbSQL);
            sQuery += " ,facility = " + dbSQL.SetAndAdd("@Facility", Dto_.facility, dbSQL);
            if (!fNew)
                sQuery += " Where qcm_id = " + dbSQL.SetAndAdd("@ID", Dto_.qcm_id, dbSQL);

            return sQuery;
        }

        private static void AddPersistent(QcMaterialDto dto_)
        {
            Persistent.Add(dto_);
            // Keeps the cache in qcm_dtstart order, matching the order used by ReadPersistent.
            Persistent.Sort((x, y) => (x.qcm_dtstart.CompareTo(y.qcm_dtstart)));
            PersistentBroadcast.Broadcast(kvPersistent.QcMaterial);
        }

        private static void DeletePersistent(QcMaterialDto dto_)
        {
            // Removal uses the list's equality on the dto, so it only finds the entry when the
            // same instance, or one that compares equal, is cached.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.QcMaterial);
        }

        /// <summary>
        /// Remove then re-add so the changed start date is re-sorted and a broadcast is sent.
        /// </summary>
        private static void UpdatePersistent(QcMaterialDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
