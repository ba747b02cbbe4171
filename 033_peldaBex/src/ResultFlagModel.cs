/*
 * Caches the rows of the flagstatic table in the static Persistent list and keeps that cache in
 * step with the database. ReadPersistent refreshes it incrementally, using DbLastModified as a
 * high-water mark. InsertOrUpdate writes new and changed dtos, then patches the same cache through
 * AddPersistent and UpdatePersistent, which keep it sorted by rfs_code. FromCode, FromDisp and
 * FromDataRow only search that cache, so they see only what ReadPersistent or InsertOrUpdate has
 * put there. MakeCbOptions builds a combo box bound to the cache, and the static Status records
 * the last error from ReadPersistent.
 */
using MySqlClient;
using static QSEnv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class ResultFlagModel
    {
        /// <summary>
        /// High-water mark for incremental reads: ReadPersistent fetches only rows whose
        /// lastmodified is null or at or after this time. MinValue makes the next read fetch every
        /// row.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        public ResultFlagDto Dto { get; set; }
        public List<ResultFlagDto> lDto { get; set; } = new List<ResultFlagDto>();
        public static List<ResultFlagDto> Persistent = new List<ResultFlagDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Forces the next ReadPersistent to reload the whole table by clearing the cache and
        /// rewinding the high-water mark.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        /// <summary>
        /// Builds a new list with one entry per element, each produced by calling Clone on that
        /// element with itself; an empty input gives an empty list.
        /// </summary>
        public static List<ResultFlagDto> Clone(List<ResultFlagDto> other_)
        {
            var l = new List<ResultFlagDto>();
            foreach (var d in other_)
            {
                l.Add(d.Clone(d));
            }
            return l;
        }

        public static List<ResultFlagDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    // Starts from a copy of the current cache so that rows the delta query does
                    // not return are kept.
                    var model = new ResultFlagModel(); // fetch dto's to keep
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }
                    // Because the test is >=, rows stamped exactly at the stored maximum come back
                    // on the next read, and rows with a null lastmodified come back every time;
                    // the RemoveAll below keeps them from being duplicated.
                    var sQuery = "Select * From flagstatic " +
                    "Where (lastmodified Is Null or lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')";
                    var dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count > 0)
                    {
                        // Example: if the fetched rows carry 10:00 and 10:05, the mark becomes
                        // 10:05. If every fetched row has a null lastmodified, MAX is DBNull and
                        // the current time is stored instead.
                        var nmax = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = nmax == (Object)DBNull.Value ? DateTime.Now : (DateTime)nmax;
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Drops any cached dto with the same rfs_id, so the fresh row replaces
                            // it rather than sitting beside it.
                            model.lDto.RemoveAll(f => f.rfs_id == dr.ToInt("rfs_id"));
                        }
                        model.Init(dt);
                    }
                    // The cache is replaced only after the read succeeds; on an exception it keeps
                    // its previous contents and the caller gets an empty list.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception ex)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "ResultFlagModel-Persistent", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ResultFlagModel-Persistent, " + ex.Message;
                return new List<ResultFlagDto>();
            }
        }
        /// <summary>
        /// Returns the rfs_disp of the first cached dto whose code and facility both match, or an
        /// empty string. A null facility_ matches only dtos whose facility is also null.
        /// </summary>
        public static string FromCode(string code_, int? facility_)
        {
            ResultFlagDto dto = Persistent.Find(c => c.rfs_code == code_ && c.facility == facility_);
            if (dto == null)
            {
                return string.Empty;
            }
            return dto.rfs_disp;
        }
        /// <summary>
        /// Reverse of FromCode: maps a display value back to its rfs_code for the given facility,
        /// returning an empty string when nothing matches.
        /// </summary>
        public static string FromDisp(string disp_, int? facility_)
        {
            ResultFlagDto dto = Persistent.Find(d => d.rfs_disp == disp_ && d.facility == facility_);
            if (dto == null)
            {
                return string.Empty;
            }
            return dto.rfs_code;
        }
        /// <summary>
        /// Finds the cached dto whose rfs_id equals the row's rfs_id column; returns null when none
        /// matches.
        /// </summary>
        public static ResultFlagDto FromDataRow(DataRow dr)
        {
            ResultFlagDto dto = Persistent.Find(p => p.rfs_id == dr.ToInt("rfs_id"));
            return dto;
        }
        public static ExCb MakeCbOptions(
            int? facility,
            string DisplayMember = "",
            string DropDownColumns = "",
            string DropDownColumnsHeaders = "",
            List<ResultFlagDto> opts = null)
        {
            ExCb cb = new ExCb
            {
                DisplayMember = "rfs_description",
                ValueMember = "rfs_id",
                DropDownColumns = "rfs_disp,rfs_description",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "facility",
                FacilityId = facility
            };
            // Without opts, the only option id is the Select sentinel. Otherwise each supplied dto
            // must have a non-null rfs_id, since .Value throws on null.
            if (opts == null)
            {
                cb.Opts = new List<int> { ResultFlagDto.Select.rfs_id.Value };
                cb.Bs = ModelBs.MakeBs(Persistent, new List<ResultFlagDto> { ResultFlagDto.Select });
            }
            else
            {
                var lOpts = new List<int>();
                foreach (var o in opts)
                {
                    lOpts.Add(o.rfs_id.Value);
                }
                cb.Opts = lOpts;
                cb.Bs = ModelBs.MakeBs(Persistent, opts);
            }
            // Empty or null arguments keep the defaults set in the initializer above.
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                cb.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                cb.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return cb;
        }
        /// <summary>
        /// Writes each New or Dirty dto in order and leaves other statuses untouched. It stops with
        /// false at the first failed insert or update, by which point the items before it are
        /// already written and cached. Exceptions from the proxy are not caught here.
        /// </summary>
        public static bool InsertOrUpdate(List<ResultFlagDto> lDto)
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                for (int i = 0; i < lDto.Count; i++)
                {
                    ResultFlagDto dto = lDto[i];
                    // Clears the parameters bound for the previous item, so each statement carries
                    // only its own.
                    dbSQL.ClearParameters();
                    switch (dto.Status)
                    {
                        case eStatus.New:
                            dto.rfs_id = dbSQL.Insert(SetQuery(dto, dbSQL, "Insert Into flagstatic "));
                            // A negative id from Insert is taken as failure, and the dto keeps its
                            // New status.
                            if (dto.rfs_id < 0)
                            {
                                return false;
                            }
                            dto.Status = eStatus.Existing;
                            AddPersistent(dto);
                            break;
                        case eStatus.Dirty:
                            var b = dbSQL.Update(SetQuery(dto, dbSQL, "Update flagstatic ", false));
                            if (!b)
                            {
                                return false;
                            }
                            dto.Status = eStatus.Existing;
                            UpdatePersistent(dto);
                            break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds a MySQL "... Set col = value" statement, a form that both Insert and Update
        /// accept, binding each value through SetAndAdd. With fNew false, a Where on rfs_id limits
        /// the update to this dto's row.
        /// </summary>
        private static string SetQuery(ResultFlagDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + " Set rfs_code = " + dbSQL.SetAndAdd("@Addr1", Dto_.rfs_code, dbSQL);

            sQuery = sQuery + " ,rfs_description = " + dbSQL.SetAndAdd("@Addr2", Dto_.rfs_description, dbSQL);

            sQuery = sQuery + " ,rfs_disp = " + dbSQL.SetAndAdd("@loc_city", Dto_.rfs_disp, dbSQL);

            sQuery = sQuery + " ,rfs_composit = " + dbSQL.SetAndAdd("@lCode", Dto_.rfs_composit, dbSQL);

            sQuery = sQuery + " ,lastmodified = " + dbSQL.SetAndAdd("@Country", Dto_.lastmodified, dbSQL);

            sQuery = sQuery + " ,facility = " + dbSQL.SetAndAdd("@Email", Dto_.facility, dbSQL);

            if (!fNew)
            {
                sQuery = sQuery + " Where rfs_id = " + dbSQL.SetAndAdd("@ID", Dto_.rfs_id, dbSQL);
            }
            return sQuery;
        }
        /// <summary>
        /// Appends and re-sorts by rfs_code, so the cache stays in code order after each insert.
        /// </summary>
        private static void AddPersistent(ResultFlagDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort(delegate (ResultFlagDto x, ResultFlagDto y)
            {
                return x.rfs_code.CompareTo(y.rfs_code);
            });
        }
        private static void DeletePersistent(ResultFlagDto dto_)
        {
            Persistent.Remove(dto_);
        }
        /// <summary>
        /// Replaces the cached entry that has the same rfs_id with dto_. If no entry matches,
        /// Remove gets null and dto_ is simply added.
        /// </summary>
        private static void UpdatePersistent(ResultFlagDto dto_)
        {
            ResultFlagDto delete = Persistent.Find(l => l.rfs_id == dto_.rfs_id);
            DeletePersistent(delete);
            AddPersistent(dto_);
        }
    }
}
