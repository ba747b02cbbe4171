/*
 * Caches interpretation comments from the interpcomments table in the static Persistent list and
 * writes single entries back. ReadPersistent fetches rows changed since the DbLastModified
 * watermark and merges them in by ic_idx; Reset clears both so the next read is full.
 * InsertOrUpdate picks an insert, update or delete from the entry's Status. Only when the database
 * call succeeds does it patch Persistent and broadcast the InterpCommentDtos key. The lookups,
 * FromResult and MakeCbOptions read only the cached list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;


namespace peldaBex
{
    public class InterpCommentModel
    {
        public InterpCommentDto Dto { get; set; } 
        public List<InterpCommentDto> lDto = new List<InterpCommentDto>();
        public static InterpCommentModel Create() => new InterpCommentModel();
        static DateTime DbLastModified = DateTime.MinValue;
        public static List<InterpCommentDto> Persistent = new List<InterpCommentDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public static InterpCommentModel FromQuery(MySqlClient.MySqlClientProxy dbSQL_, string query_)
        {
            var ppl = new InterpCommentModel();
            var dt = dbSQL_.DtQuery(query_);
            ppl.Init(dt);
            return ppl;
        }

        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<InterpCommentDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    InterpCommentModel m = new InterpCommentModel();
                    if (Persistent.Count > 0)
                    {
                        m.lDto = Persistent.ToList();

                    }
                    // There is no ORDER BY here, so fetched rows are appended in whatever order
                    // the database returns them. The >= comparison fetches rows at the watermark,
                    // and rows with a null lastModified, again on later calls; the removal by
                    // ic_idx below prevents duplicates.
                    string sQuery = @"Select * from interpcomments
                                    Where lastModified IS NULL OR
                                    lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "'";

                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count > 0)
                    {
                        object o = dt.Compute("MAX(lastmodified)", null);
                        // Example: rows stamped 09:00 and 09:30 move the watermark to 09:30;
                        // all-null stamps make MAX return DBNull, and the local clock is used
                        // instead.
                        DbLastModified = (o == DBNull.Value) ? DateTime.Now : (DateTime)o;
                        // A HashSet turns each cached entry's check into a single lookup instead
                        // of a scan over the fetched rows.
                        var ids = new HashSet<int?>(dt.Rows.Cast<DataRow>().Select(r => r.ToInt("ic_idx")));
                        m.lDto.RemoveAll(d => ids.Contains(d.ic_idx));
                        m.Init(dt);
                    }
                    // Persistent is swapped only after a successful merge, and the returned list
                    // is the cache itself, shared with later Add, Remove and Sort calls.
                    Persistent = m.lDto.ToList();
                    return Persistent;

                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "InterpCommentModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "InterpCommentModel-Persistent, " + e.Message;
                return new List<InterpCommentDto>();
            }
        }

        public static InterpCommentDto FromDataRow(DataRow dr) =>
            Persistent.Find(p => p.ic_idx == dr.ToInt("ic_idx"));

        /// <summary>
        /// Defaults display and value to ic_name and ic_idx and overrides them only with non-empty
        /// arguments; FacilityCol and FacilityId are set from the given facility. With no opts,
        /// Opts holds only Select's id (-2) and Bs is built from Persistent plus Select. Otherwise
        /// each given entry must have a non-null ic_idx, or the cast throws.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "",
        List<InterpCommentDto> opts = null)
        {
            var options = new ExCb
            {
                DisplayMember = "ic_name",
                ValueMember = "ic_idx",
                DropDownColumns = "ic_name",
                DropDownColumnsHeaders = "Name",
                FacilityCol = "facility",
                FacilityId = facility
            };

            if (opts == null)  // Full List with Select on top.
            {
                options.Opts = new List<int> { (int)InterpCommentDto.Select.ic_idx };
                options.Bs = ModelBs.MakeBs(Persistent, new List<InterpCommentDto>() { InterpCommentDto.Select });
            }
            else
            {
                List<int> l = new List<int>();
                foreach (var o in opts)
                {
                    l.Add((int)o.ic_idx);
                }
                options.Opts = l;
                options.Bs = ModelBs.MakeBs(Persistent, opts);
            }

            if (!string.IsNullOrEmpty(DisplayMember))
            {
                options.DisplayMember = DisplayMember;
            }

            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                options.DropDownColumns = DropDownColumns;
            }

            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                options.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }

            return options;
        }

        public static InterpCommentDto FromId(int? id_) => Persistent.Find(i => i.ic_idx == id_);


        /// <summary>
        /// A null facility_ returns matches from every facility; otherwise both fields must match.
        /// A null rsid_ matches entries whose ic_rsid is null.
        /// </summary>
        public static List<InterpCommentDto> FromResult(int? rsid_, int? facility_ = null)
        {
            if (facility_ == null)
            {
                return Persistent.FindAll(i => i.ic_rsid == rsid_);
            }
            else
            {
                return Persistent.FindAll(i => i.ic_rsid == rsid_ && i.ic_facility == facility_);
            }
        }

        public static InterpCommentDto FromName(string name_) => Persistent.Find(i => i.ic_name == name_);


        /// <summary>
        /// Returns nothing: a failed database call leaves the dto's Status and the cache unchanged,
        /// and an exception is only logged and written to Status, which is not reset first. The
        /// dto's Status therefore shows whether the write took effect.
        /// </summary>
        public static void InsertOrUpdate(InterpCommentDto dto_)
        {

            try
            {
                using (MySqlClient.MySqlClientProxy dbSQL = new MySqlClient.MySqlClientProxy())
                {

                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.lastmodified = DateTime.Now;
                            dto_.ic_idx = dbSQL.Insert(setQuery(dto_, dbSQL, "Insert Into interpcomments "));
                            // Only an id above zero counts as success; null, zero or a negative id
                            // leaves Status New, though ic_idx already holds the returned value.
                            if (dto_.ic_idx > 0)
                            {
                                dto_.Status = eStatus.Existing;
                                AddPersistent(dto_);
                            }
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (dbSQL.Update(setQuery(dto_, dbSQL, "Update interpcomments ", false)))
                            {
                                dto_.Status = eStatus.Existing;
                                UpdatePersistent(dto_);
                            }
                            break;
                        case eStatus.Delete:

                            // On success DeletePersistent removes by reference, since the type has
                            // no Equals override, so dto_ must be the instance held in Persistent
                            // for the cache to change.
                            if (dbSQL.Delete($"Delete From interpcomments Where ic_idx={dto_.ic_idx}"))
                            {
                                DeletePersistent(dto_);
                            }
                            break;
                    }


                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "InterpCommentModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "InterpCommentModel-InsertOrUpdate, " + e.Message;
            }
        }

        static void AddPersistent(InterpCommentDto dto_)
        {
            Persistent.Add(dto_);
            // Re-sorts the whole cache by ic_name, which also puts rows that ReadPersistent
            // appended unsorted into order.
            Persistent.Sort(delegate (InterpCommentDto x, InterpCommentDto y) { return x.ic_name.CompareTo(y.ic_name); });
            PersistentBroadcast.Broadcast(kvPersistent.InterpCommentDtos);
        }

        static void DeletePersistent(InterpCommentDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.InterpCommentDtos);
        }
        static void UpdatePersistent(InterpCommentDto dto_)
        {
            // Remove matches by reference, so replacing the cached entry requires dto_ to be that
            // same instance.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

        /// <summary>
        /// Builds the MySQL INSERT ... SET form for both paths; lastmodified comes from the dto,
        /// which InsertOrUpdate has just set to the current time, and only an update appends the
        /// WHERE on ic_idx.
        /// </summary>
        static string setQuery(InterpCommentDto Dto, MySqlClient.MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + " Set ic_script = " + dbSQL.SetAndAdd("@Script", Dto.ic_script, dbSQL);
            sQuery = sQuery + " ,ic_name =  " + dbSQL.SetAndAdd("@Name", Dto.ic_name, dbSQL);
            sQuery = sQuery + " ,ic_text =  " + dbSQL.SetAndAdd("@Text", Dto.ic_text, dbSQL);
            sQuery = sQuery + " ,ic_rsid =  " + dbSQL.SetAndAdd("@Rsid", Dto.ic_rsid, dbSQL);
            sQuery = sQuery + " ,ic_facility =  " + dbSQL.SetAndAdd("@Facility", Dto.ic_facility, dbSQL);
            sQuery = sQuery + " ,lastmodified =  " + dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified, dbSQL);
            if (!fNew)
            {
                sQuery = sQuery + " Where ic_idx = " + dbSQL.SetAndAdd("@IDX", Dto.ic_idx, dbSQL);
            }
            return sQuery;
        }
    }
}
