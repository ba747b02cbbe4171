/*
 * Keeps a process-wide cache of ICD entries from the icd table and writes single entries back to
 * it. ReadPersistent fills or refreshes the static Persistent list incrementally. It uses
 * DbLastModified as a watermark so that later calls fetch only changed rows and merge them in by
 * idx. InsertOrUpdate picks an insert, update or delete from the entry's Status, then patches
 * Persistent to match and broadcasts the ICD key. FromCode, Exists and FromDataRow search only the
 * cached list, so they find nothing until ReadPersistent has run.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;
using MySqlClient;
using System.Linq;
using xWidgets;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Equals compares icd_code only, so List.Remove on Persistent treats two entries with the same
    /// code as the same entry, whatever their idx or description.
    /// </summary>
    public class IcdDto : IEquatable<IcdDto>
    {
        public int? idx { get; set; } = null;

        public eStatus Status { get; set; } = eStatus.New;
        public string icd_code { get; set; } = string.Empty;

        public string icd_desc { get; set; } = string.Empty;

        public DateTime lastmodified { get; set; } = DateTime.MinValue;

        public IcdDto() { }

        /// <summary>
        /// Builds a new instance from other_ and ignores the instance it is called on; idx and
        /// Status are not copied, so the result has a null idx and Status New.
        /// </summary>
        public IcdDto Clone(IcdDto other_)
        {
            IcdDto type = new IcdDto();
            type.icd_code = other_.icd_code;
            type.icd_desc = other_.icd_desc;
            type.lastmodified = other_.lastmodified;
            return type;
        }

        public bool Equals(IcdDto other_)
        {
            if (other_ == null)
            {
                return false;
            }
            return this.icd_code == other_.icd_code;
        }

        /// <summary>
        /// Shared sentinel entries told apart by negative idx values; each is a single static
        /// instance, so a change made to one is seen by every caller.
        /// </summary>
        public static IcdDto Select = new IcdDto()
        {
            idx = -2,
            icd_code = ModelBs.FromType(eBsAdditions.Select),
            icd_desc = "Select icd"
        };

        public static IcdDto New = new IcdDto()
        {
            idx = -1,
            icd_code = ModelBs.FromType(eBsAdditions.New),
            icd_desc = "New icd"
        };

        public static IcdDto Default = new IcdDto()
        {
            idx = -3,
            icd_code = ModelBs.FromType(eBsAdditions.Default),
            icd_desc = "Default icd"
        };

        public static IcdDto None = new IcdDto()
        {
            idx = -4,
            icd_code = ModelBs.FromType(eBsAdditions.None),
            icd_desc = ""
        };
    }

    public static class IcdModelExtensions
    {
        /// <summary>
        /// Appends one Existing entry per row after whatever lDto already holds, with no duplicate
        /// check; ReadPersistent removes matching idx values before calling it.
        /// </summary>
        public static IcdModel Init(this IcdModel model_, DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new IcdDto()
                {
                    idx = dr_.ToInt("idx"),
                    icd_code = dr_.ToDbString("icd_code"),
                    icd_desc = dr_.ToDbString("icd_desc"),
                    lastmodified = dr_.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
            return model_;
        }
    }

    public class IcdModel
    {
        /// <summary>
        /// Watermark for incremental reads: the newest lastmodified from the last non-empty fetch,
        /// starting at DateTime.MinValue so the first read takes every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;

        public static List<IcdDto> Persistent = new List<IcdDto>();

        public static DataBaseStatus Status = new DataBaseStatus();

        public IcdDto Dto { get; set; }

        public static IcdModel Create()
        {
            return new IcdModel();
        }

        public List<IcdDto> lDto { get; set; } = new List<IcdDto>()
        {

        };

        /// <summary>
        /// Reads only rows changed at or after the newest lastmodified seen so far and merges them
        /// into a copy of Persistent, replacing entries with the same idx. On error it returns an
        /// empty list and leaves Persistent unchanged.
        /// </summary>
        public static List<IcdDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy msc_ = new MySqlClientProxy())
                {
                    IcdModel model = new IcdModel();
                    if (Persistent.Count > 0)
                    {
                        // Works on a copy so Persistent stays as it was if the query or the merge
                        // throws.
                        model.lDto = Persistent.ToList();
                    }
                    // The comparison is >=, so rows stamped exactly at the watermark come back on
                    // the next call, and rows with a null lastModified come back on every call;
                    // the removal by idx below keeps either from being duplicated. ORDER BY sorts
                    // only the fetched rows, which are appended after the cached ones.
                    DataTable dt_ = msc_.DtQuery(@"
Select * from icd
Where lastModified IS NULL OR
lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + @"' Order By icd_code
");
                    if (dt_.Rows.Count > 0)
                    {
                        object max_lm = dt_.Compute("MAX(lastmodified)", null);
                        // Example: fetched rows stamped 10:00 and 10:05 move the watermark to
                        // 10:05; if every fetched row has a null lastmodified, MAX yields DBNull
                        // and the local clock becomes the watermark.
                        DbLastModified = (max_lm == DBNull.Value) ? DateTime.Now : (DateTime)max_lm;
                        List<int?> ids_ = dt_.Rows.Cast<DataRow>().Select(r => r.ToInt("idx")).ToList();
                        // Dropping cached entries whose idx appears in the fetch before Init
                        // appends the fresh rows makes a changed row replace its old copy instead
                        // of doubling it.
                        model.lDto.RemoveAll(d => ids_.Contains(d.idx));
                        model.Init(dt_);
                    }
                    Persistent = model.lDto.ToList();
                    // Returns the Persistent reference itself, so the caller holds the same list
                    // that later Add, Remove and Sort calls change, until the next ReadPersistent
                    // swaps in a new one.
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "IcdModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "IcdModel-Persistent, " + e.Message;
                return new List<IcdDto>();
            }
        }

        public static IcdDto FromDataRow(DataRow dr)
        {
            // Returns the cached instance whose idx matches the row, not a new object built from
            // the row, or null when the cache has no such idx.
            return Persistent.Find(p => p.idx == dr.ToInt("idx"));
        }

        public static bool InsertOrUpdate(IcdDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy MSCclient_ = new MySqlClientProxy())
                {
                    // Existing and any other status fall to default and return true without
                    // touching the database.
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.lastmodified = DateTime.Now;
                            // The id returned by Insert is kept on the dto; a negative value
                            // returns false and leaves Status New, so a later call tries the
                            // insert again.
                            dto_.idx = MSCclient_.Insert(SetQuery(dto_, MSCclient_, "Insert Into icd "));
                            if (dto_.idx < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;

                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!MSCclient_.Update(SetQuery(dto_, MSCclient_, "Update icd ", false)))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            UpdatePersistent(dto_);
                            break;

                        case eStatus.Delete:
                            if (!MSCclient_.Delete($"Delete From icd Where idx = {dto_.idx}"))
                            {
                                return false;
                            }
                            DeletePersistent(dto_);
                            break;

                        default:
                            break;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "IcdModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "IcdModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the MySQL INSERT ... SET form, which lets insert and update share one column
        /// list; each value goes through SetAndAdd on the same proxy under its own name, and only
        /// an update (fNew false) gets the WHERE on idx.
        /// </summary>
        private static String SetQuery(IcdDto Dto, MySqlClientProxy dbSQL,String query, Boolean fNew = true)
        {
            query += " Set icd_code = " + dbSQL.SetAndAdd("@Code", Dto.icd_code, dbSQL);
            query += " ,icd_desc =  " + dbSQL.SetAndAdd("@Desc", Dto.icd_desc, dbSQL);
            query += " ,lastmodified =  " + dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified, dbSQL);
            if (!fNew)
            {
                query += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto.idx, dbSQL);
            }
            return query;
        }

        private static void AddPersistent(IcdDto dto_)
        {
            Persistent.Add(dto_);
            // Keeps Persistent ordered by icd_code after each insert or update, and also orders
            // rows that ReadPersistent only appended.
            Persistent.Sort((x, y) => x.icd_code.CompareTo(y.icd_code));
            PersistentBroadcast.Broadcast(kvPersistent.ICD);
        }

        private static void DeletePersistent(IcdDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.ICD);
        }

        private static void UpdatePersistent(IcdDto dto_)
        {
            // Remove matches by icd_code through Equals, so it drops the first cached entry with
            // the dto's current code before the dto itself is added back and the list re-sorted.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

        public static IcdDto FromCode(string code_)
        {
            return Persistent.Find(l => l.icd_code == code_);
        }

        public static bool Exists(String code_)
        {
            if (IcdModel.Persistent.Find(i => i.icd_code == code_) != null)
            {
                return true;
            }
            return false;
        }

    }
}
