/*
 * Keeps a static in-memory cache of label script records (Persistent) loaded from the lblscript
 * table, and writes single records back to it. ReadPersistent fetches only rows whose lastmodified
 * is at or after a stored watermark, merges them over a copy of the cache through Init, and then
 * swaps that copy in as the new cache. InsertOrUpdate inserts, updates or deletes one record
 * according to its Status, then adjusts Persistent to match and broadcasts the change. The lookups
 * FromId, FromInstrument, FromDataRow and Read search only the cache, so they find nothing until
 * ReadPersistent has run. Reset clears both the cache and the watermark, so the next read loads
 * the full table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    #region "Dto"

    /// <summary>
    /// One lblscript row; its Status decides which branch InsertOrUpdate takes for it.
    /// </summary>
    public class LabelScriptDto
    {
        public int? lbl_id { get; set; }
        public string lbl_name { get; set; } = string.Empty;
        public string lbl_model { get; set; } = string.Empty;
        public int? lbl_inst { get; set; }
        public string lbl_script { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.Now;
        public int? lbl_facility { get; set; }
        public eStatus Status { get; set; }

        //Static
        public static LabelScriptDto Select = new LabelScriptDto { lbl_id = -2, lbl_name = "Select Label Script", lbl_facility = -1 };
        /// <summary>
        /// Sentinel entries use distinct negative ids (New -1, Select -2, Default -3, None -4) and
        /// facility -1, so they cannot collide with stored ids.
        /// </summary>
        public static LabelScriptDto New = new LabelScriptDto { lbl_id = -1, lbl_name = "New Label Script", lbl_facility = -1 };
        public static LabelScriptDto Default = new LabelScriptDto { lbl_id = -3, lbl_name = "Default Label Script", lbl_facility = -1 };
        public static LabelScriptDto None = new LabelScriptDto { lbl_id = -4, lbl_name = "", lbl_facility = -1 };


    }

    #endregion
    #region "Model"
    public static class LabelScriptModelExtensions
    {
        /// <summary>
        /// Each row first removes any entry with the same lbl_id and then appends a fresh instance,
        /// so a re-read row replaces its older copy but moves to the end of the list. Instances
        /// held elsewhere are not updated.
        /// </summary>
        public static void Init(this LabelScriptModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.RemoveAll(l => l.lbl_id == dr.ToInt("lbl_id"));
                model_.lDto.Add(new LabelScriptDto
                {
                    lbl_id = dr.ToInt("lbl_id"),
                    lbl_name = dr.ToDbString("lbl_name"),
                    lbl_model = dr.ToDbString("lbl_model"),
                    lbl_inst = dr.ToInt("lbl_inst"),
                    lbl_script = dr.ToDbString("lbl_script"),
                    lbl_facility = dr.ToInt("lbl_facility"),
                    lastmodified = dr.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    public class LabelScriptModel
    {
        public LabelScriptDto Dto { get; set; }
        public List<LabelScriptDto> lDto { get; set; } = new List<LabelScriptDto>();
        /// <summary>
        /// Watermark holding the highest lastmodified seen so far; MinValue makes the next query
        /// return every row.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// ReadPersistent assigns a new list here, so a reference taken to an earlier list does not
        /// see later reads.
        /// </summary>
        public static List<LabelScriptDto> Persistent = new List<LabelScriptDto>();

        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        /// <summary>
        /// Looks the row's lbl_id up in the cache and returns null if it is not there; no entry is
        /// built from the row.
        /// </summary>
        public static LabelScriptDto FromDataRow(DataRow dr) =>
            Persistent.Find(p => p.lbl_id == dr.ToInt("lbl_id"));

        /// <summary>
        /// Builds a separate model from any query, without touching Persistent.
        /// </summary>
        public static LabelScriptModel FromQuery(MySqlClientProxy dbSQL_, string query_)
        {
            var ppl = new LabelScriptModel();
            var dt = dbSQL_.DtQuery(query_);
            ppl.Init(dt);
            return ppl;
        }

        /// <summary>
        /// Returns the first cached entry for the instrument; a null argument matches entries whose
        /// lbl_inst is null.
        /// </summary>
        public static LabelScriptDto FromInstrument(int? instId_)
        {
            return Persistent.Find(l => l.lbl_inst == instId_);
        }

        public static LabelScriptDto FromId(int? id_)
        {
            return Persistent.Find(l => l.lbl_id == id_);
        }

        public static List<LabelScriptDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    LabelScriptModel m = new LabelScriptModel();
                    // The merge works on a copy, so Persistent is only replaced once the query has
                    // succeeded.
                    if (Persistent.Count > 0)
                    {
                        m.lDto = Persistent.ToList();

                    }
                    // Because the test is >=, rows stamped exactly at the watermark are fetched
                    // again each time. Init drops duplicates by id, so these re-reads only refresh
                    // the same entries.
                    string sQuery = @"Select * from lblscript
                                    Where lastModified IS NULL OR
                                    lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "' Order By lbl_name";

                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count > 0)
                    {
                        // Example: rows stamped 10:00 and 10:05 set the watermark to 10:05. If
                        // every fetched lastmodified is NULL, MAX yields DBNull and the current
                        // time is used.
                        object o = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = (o == DBNull.Value) ? DateTime.Now : (DateTime)o;
                        m.Init(dt);
                    }
                    // Runs even when no rows came back, so the cache is then just reassigned to a
                    // copy of itself.
                    Persistent = m.lDto.ToList();
                    return Persistent;

                }
            }
            catch (Exception e)
            {
                // On failure the cache keeps its old contents, the error is recorded in Status,
                // and the caller receives an empty list.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LabelScriptModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LabelScriptModel-Persistent, " + e.Message;
                return new List<LabelScriptDto>();
            }
        }
        public static DataTable ToDataTable(string name = "")
        {
            return Persistent.ToDataTable(name);
        }
        /// <summary>
        /// Returns true without touching the database when Status is none of New, Dirty or Delete.
        /// A false result leaves the Dto's Status unchanged.
        /// </summary>
        public static bool InsertOrUpdate(LabelScriptDto Dto_)
        {

            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {

                    switch (Dto_.Status)
                    {
                        case eStatus.New:
                            Dto_.lastmodified = DateTime.Now;
                            Dto_.lbl_id = dbSQL.Insert(setQuery(Dto_, dbSQL, "Insert Into lblscript "));
                            // A negative id from Insert counts as failure, and the Dto keeps that
                            // id.
                            if (Dto_.lbl_id < 0)
                            {
                                return (false);
                            }
                            else
                            {
                                Dto_.Status = eStatus.Existing;
                                AddPersistent(Dto_);
                            }

                            break;
                        case eStatus.Dirty:
                            Dto_.lastmodified = DateTime.Now;
                            if (!dbSQL.Update(setQuery(Dto_, dbSQL, "Update lblscript ", false)))
                            {
                                return false;
                            }
                            else
                            {
                                Dto_.Status = eStatus.Existing;
                                UpdatePersistent(Dto_);
                            }

                            break;
                        case eStatus.Delete:

                            if (!dbSQL.Delete($"Delete From lblscript Where lbl_id={Dto_.lbl_id}"))
                            {
                                return false;
                            }
                            else
                            {
                                // The class does not override Equals, so removal matches by
                                // reference and only the very instance held in Persistent is taken
                                // out.
                                DeletePersistent(Dto_);
                            }

                            break;
                    }
                    return true;

                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LabelScriptModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LabelScriptModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }
        

        /// <summary>
        /// Filters the cache by facility; a null argument matches entries whose facility is null.
        /// </summary>
        public static List<LabelScriptDto> Read(int? facility_)
        {
            return Persistent.FindAll(p => p.lbl_facility == facility_);
        }
        /// <summary>
        /// Re-sorts by name after each add, so the cache stays alphabetical after single inserts or
        /// updates.
        /// </summary>
        static void AddPersistent(LabelScriptDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort(delegate (LabelScriptDto x, LabelScriptDto y) { return x.lbl_name.CompareTo(y.lbl_name); });
            PersistentBroadcast.Broadcast(kvPersistent.LabelScriptDtos);
        }

        static void DeletePersistent(LabelScriptDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.LabelScriptDtos);

        }
        /// <summary>
        /// Removing and re-adding puts a renamed entry back into its sorted place.
        /// </summary>
        static void UpdatePersistent(LabelScriptDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        /// <summary>
        /// Builds a MySQL "SET col = value" list, passing each value through SetAndAdd under its
        /// own parameter name. fNew false adds the WHERE on lbl_id that updates need, while inserts
        /// use the same SET form without it.
        /// </summary>
        static string setQuery(LabelScriptDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + " Set lbl_name = " + dbSQL.SetAndAdd("@Lname", Dto.lbl_name, dbSQL);
            sQuery = sQuery + " ,lbl_model =  " + dbSQL.SetAndAdd("@Lmodel", Dto.lbl_model, dbSQL);
            sQuery = sQuery + " ,lbl_inst =  " + dbSQL.SetAndAdd("@Linst", Dto.lbl_inst, dbSQL);
            sQuery = sQuery + " ,lbl_script =  " + dbSQL.SetAndAdd("@Lscript", Dto.lbl_script, dbSQL);
            sQuery = sQuery + " ,lastmodified =  " + dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified, dbSQL);
            sQuery = sQuery + " ,lbl_facility =  " + dbSQL.SetAndAdd("@Facility", Dto.lbl_facility, dbSQL);
            if (!fNew)
            {
                sQuery = sQuery + " Where lbl_id = " + dbSQL.SetAndAdd("@IDX", Dto.lbl_id, dbSQL);
            }
            return sQuery;
        }


    }
    #endregion
}
