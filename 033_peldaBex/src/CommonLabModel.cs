/*
 * Caches the commonlab table, whose rows pair a facility with a test, and writes single-row
 * changes back. ReadPersistent uses the same lastmodified watermark refresh as ClientModel, keyed
 * on idx. InsertOrUpdate chooses insert, update or delete from the DTO's Status, keeps Persistent
 * in step and broadcasts the CommonLab key. Unlike the client writer, it reports the outcome
 * through its bool result and writes the DTO's own lastmodified to the database. Its log entries
 * and Status messages are labelled FacilityModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static QSEnv;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    public class CommonLabDto
    {
        public int? idx { get; set; }   // primary key
        public int? Facility { get; set; }  // part of the Unique constraint
        public int? Test { get; set; } // part of the Unique cosntraint 
        /// <summary>
        /// A new DTO gets the time of its construction. Init overwrites it from the row, and
        /// InsertOrUpdate stamps it again before every insert or update.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.Now;
        // Stuff needed to process
        public eStatus Status { get; set; }

        // construct
        public CommonLabDto()
        {
        }

	}
    public static class CommonLabModelExtensions
    {
        
        /// <summary>
        /// Appends without clearing, so ReadPersistent removes rows with the same idx first. Each
        /// DTO is marked Existing, which InsertOrUpdate treats as nothing to write.
        /// </summary>
        public static void Init( this CommonLabModel model_, DataTable dt_ )
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add( new CommonLabDto
                {
                     idx = dr.ToInt("idx" , true)
                    ,Facility = dr.ToInt("Facility" , true )
                    ,Test = dr.ToInt("Test" , true)
                    ,lastmodified = dr.ToDbDateTime("lastmodified")
                    ,Status = eStatus.Existing
                }); ;
            }
        }
    }
    public class CommonLabModel
    {
        public CommonLabDto Dto { get; set; }

        public List<CommonLabDto>lDto = new List<CommonLabDto>();

        public static CommonLabModel Create()
        {
            return new  CommonLabModel();
        }

        // 
        // Building of Base Model  Persistent 
        //
        public static List<CommonLabDto> Persistent = new List<CommonLabDto>();
        /// <summary>
        /// Newest lastmodified seen by ReadPersistent; it starts at MinValue, so the first read
        /// loads every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Recreated at the start of both ReadPersistent and InsertOrUpdate, so it reflects only
        /// the most recent call.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        public static List<CommonLabDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var db = new MySqlClientProxy())
                {
                    CommonLabModel model = new CommonLabModel();

                    // Convert Persistent List to Model
                    if (Persistent.Count > 0)
                    {
                       model.lDto = Persistent.ToList();
                    }

                    // Fetches rows at or after the watermark and rows with a null lastModified.
                    // The newest rows come back on every call and are replaced below instead of
                    // duplicated.
                    DataTable dt = db.DtQuery(@"Select * from commonlab
                                    Where lastModified IS NULL OR
                                    lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + @"'");

                    if (dt.Rows.Count > 0 )
                    {
                        // Find the latest last modified  
                        var timeValue = dt.Compute("MAX(lastmodified)", null);
                        // MAX ignores nulls; when every fetched row's lastmodified is null the
                        // watermark falls back to the local clock.
                        DbLastModified = timeValue == DBNull.Value ? DateTime.Now : (DateTime)timeValue;

                        //  prepare and update the model
                        var readIdx = new HashSet<int?>(dt.Rows.Cast<DataRow>().Select(r => r.ToInt("idx", true)));
                        // Example: cached idx 4 and 7 with fetched idx 7 and 9 leave only 4, and
                        // Init then appends 7 and 9.
                        model.lDto.RemoveAll(d => readIdx.Contains(d.idx));
                        model.Init( dt );
                    }

                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception error)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "FacilityModel-Persistent", error.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "FacilityModel-Persistent, " + error.Message;
                // Persistent is unchanged on error; the caller receives an empty list.
                return new List<CommonLabDto>();   // can't go on 
            }
        }
        ///////////////////////////////////////////////////////////////////////////////////
        //
        // Database
        //
        ///////////////////////////////////////////////////////////////////////////////////
        public static bool InsertOrUpdate( CommonLabDto dto_)
        {
            // Returns true for a successful write and for any status without a case, including
            // Existing. It returns false when the database reports failure or an exception is
            // caught, and exceptions are also recorded in Status.
            try
            {
                Status = new DataBaseStatus();
                using (var db = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // Stamped before the query, so the value written and the value on the
                            // cached DTO match.
                            dto_.lastmodified = DateTime.Now;
                            dto_.idx = db.Insert(setQuery( dto_, db, @"Insert Into commonlab ", true));
                            // On failure the DTO stays New and the cache is untouched, so the same
                            // call can be repeated.
                            if (dto_.idx < 1) return false;
                            dto_.Status = eStatus.Existing;
                            AddPersistent( dto_ );
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            // setQuery adds the Where on idx for updates; on failure the DTO stays
                            // Dirty and the cache keeps its entry.
                            if (!db.Update(setQuery(dto_, db, @"Update commonlab ", false))) return false;
                            dto_.Status = eStatus.Existing;
                            UpdatePersistent( dto_ );
                            break;
                        case eStatus.Delete:
                            // After a successful delete only the cache entry is removed; the DTO's
                            // Status is left as Delete.
                            if (db.Delete(string.Format(@"Delete From commonlab Where idx = {0}", dto_.idx)))
                            {
                                DeletePersistent( dto_ );
                            }
                            else
                            {
                                return false;
                            }
                            break;
                    }

                    return true;
                }
            }
            catch (Exception error)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "FacilityModel-InsertOrUpdate", error.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "FacilityModel-InsertOrUpdate, " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Parameter order differs from the client writer: the DTO, the proxy, then the start of
        /// the query. fNew defaults to false, which adds the Where idx clause.
        /// </summary>
        private static string setQuery( CommonLabDto Dto_ , MySqlClientProxy dbSQL, string sQuery , bool fNew = false )
        {
            sQuery += " Set Facility = " + dbSQL.SetAndAdd("@Facility", Dto_.Facility, dbSQL);
            sQuery += " ,Test = " + dbSQL.SetAndAdd("@Test", Dto_.Test, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@lastmodified" , Dto_.lastmodified,dbSQL);
            if (!fNew)
                sQuery += " Where idx=" + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }


        private static void AddPersistent(CommonLabDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_CommonLab);
        }
        private static void DeletePersistent(CommonLabDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_CommonLab);
        }
        /// <summary>
        /// Remove compares by reference, because CommonLabDto does not override Equals, so dto_
        /// must be the instance held in Persistent. The entry moves to the end of the list, and
        /// AddPersistent sends one broadcast.
        /// </summary>
        private static void UpdatePersistent(CommonLabDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

    }
}
