/*
 * Keeps an in-memory cache of container records (Persistent), sorted by Code, and refreshes it in
 * steps from the containerstatic table left-joined to sampletype. A static lastmodified watermark
 * drives each refresh. ReadPersistent copies the cache and queries only rows whose lastmodified is
 * null or at or after the watermark. It then moves the watermark to the newest timestamp it saw,
 * hands the copy and the rows to ContainerModelExtensions.Init, and swaps the copy in as the new
 * cache. The lookups, the combo-box builder and the DataTable export read only the cache.
 * InsertOrUpdate writes one record, then adds it to the cache or re-sorts it there, and broadcasts
 * a change notice. Database errors are logged and recorded in the shared static Status instead of
 * being thrown.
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
    /// <summary>
    /// Only static members touch the shared cache. An instance is used by ReadPersistent as a
    /// working holder that ContainerModelExtensions.Init fills.
    /// </summary>
    public class ContainerModel
    {
        public ContainerDto Dto { get; set; }
        /// <summary>
        /// Working list for a refresh. ReadPersistent seeds it with a copy of Persistent so the
        /// shared cache is not changed until the refresh finishes.
        /// </summary>
        public List<ContainerDto> lDto { get; set; } = new List<ContainerDto>();

        /// <summary>
        /// Returns the refreshed cache. On any exception it returns a new empty list, and
        /// Persistent keeps whatever it held before, because it is only replaced on the success
        /// path.
        /// </summary>
        public static List<ContainerDto> ReadPersistent()
        {
            try
            {
                // Status is replaced at the start of each call, so an error from an earlier call
                // does not linger once this call succeeds.
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    // make another list from Persistent
                    var Model = new ContainerModel();
                    if (Persistent.Count > 0)
                    {
                        // The refresh works on a copy. If the query or Init throws, the live
                        // Persistent list has not been touched.
                        Model.lDto = Persistent.ToList();
                    }
                    // The watermark starts at DateTime.MinValue, so the first call returns every
                    // row. Rows with a null lastmodified match on every call. Because the test is
                    // >=, rows stamped exactly at the watermark are read again on the next call.
                    var query = "Select cs.cs_id,cs.cs_code,cs.cs_name,cs.cs_notes,cs.cs_type,cs.cs_volume,cs.cs_labels,cs.lastmodified,\r\n" +
                    "st.st_idx,st.st_code,st.st_desc\r\n" +
                    "From containerstatic cs\r\n" +
                    "Left Join sampletype st on st.st_idx = cs.cs_type\r\n" +
                    "Where (cs.lastmodified Is Null or cs.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')";
                    // check for updates
                    var dt = dbSql.DtQuery(query);
                    // When no row has changed, Model.lDto is still the plain copy of the cache,
                    // and that copy becomes Persistent unchanged.
                    if (dt.Rows.Count > 0)
                    {
                        // find the maximum time
                        var o = dt.Compute("MAX(lastmodified)", null);
                        // MAX skips nulls. If every returned row has a null lastmodified, Compute
                        // gives DBNull and the watermark becomes local Now. For example, rows
                        // stamped 10:00 and 10:05 move the watermark to 10:05.
                        DbLastModified = o == DBNull.Value ? System.DateTime.Now : (DateTime)o;
                        // load the model from the dataTable
                        ContainerModelExtensions.Init(Model, dt);
                    }
                    // update persistent
                    Persistent = Model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                // The caller gets an empty list, and the details sit in Status with the method tag
                // prefixed to the message.
                xLog.logEvnt(xLogger.ErrorType.Database, "ContainerModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ContainerModel-Persistent, " + e.Message;
                return new List<ContainerDto>();
            }
        }

        /// <summary>
        /// Matches on the row's "id" column against the cached Ids. List.Find returns null when no
        /// cached container has that id, so a stale cache gives null.
        /// </summary>
        public static ContainerDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.Id == dr.ToInt("id"));
        }

        /// <summary>
        /// Builds a combo box over the cached containers. Defaults are Name shown and Id as the
        /// value, with Code and Name drop-down columns. Non-empty override arguments are applied at
        /// the end, after the defaults.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<ContainerDto> opts = null)
        {
            var cb = new ExCb();
            cb.DisplayMember = "Name";
            cb.ValueMember = "Id";
            cb.DropDownColumns = "Code,Name";
            cb.DropDownColumnsHeaders = "Code\r\nName";
            cb.FacilityCol = "facility";
            cb.FacilityId = facility;
            if (opts == null)
            {
                // need an empty Opts
                cb.Opts = new List<int>() { ContainerDto.Select.Id.Value };
                // With no explicit options, Opts holds only the Select entry's Id, and the binding
                // source is built from the cache together with that Select entry.
                cb.Bs = ModelBs.MakeBs<ContainerDto>(Persistent, new List<ContainerDto>() { ContainerDto.Select });
            }
            else
            {
                var l = new List<int> { };
                foreach (var dto in opts)
                {
                    // Id.Value throws if any supplied option has a null Id. The exception is not
                    // caught here.
                    l.Add(dto.Id.Value);
                }
                cb.Opts = l;
                cb.Bs = ModelBs.MakeBs<ContainerDto>(Persistent, opts);
            }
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

        public static ContainerDto FromId(int? Id_)
        {
            // The comparison is on int?, so passing null matches the first cached container whose
            // Id is null.
            return Persistent.Find(c => c.Id == Id_);
        }

        public static ContainerDto FromCode(string code_)
        {
            // The match is exact and case-sensitive string equality. A null code matches a
            // container whose Code is null.
            return Persistent.Find(c => c.Code == code_);
        }

        /// <summary>
        /// Returns true only when the record ends in Existing status. An Existing record returns
        /// true without writing anything. Any status other than New, Dirty or Existing returns
        /// false. Failures are logged, stored in Status, and returned as false.
        /// </summary>
        public static bool InsertOrUpdate(ContainerDto Dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (Dto_.Status)
                    {
                        case eStatus.New:
                            // The watermark is kept no later than the local time before the insert.
                            // Rows written after this point carry a lastmodified at or after it, so
                            // the next ReadPersistent picks them up.
                            DbLastModified = DbLastModified < DateTime.Now ? DbLastModified : DateTime.Now;
                            // fNew=true leaves out the WHERE clause. The new id comes back from
                            // Insert, and a negative id is treated as failure.
                            Dto_.Id = dbSql.Insert(setupContainerQuery(Dto_, dbSql, "Insert Into containerstatic ", true));
                            if (Dto_.Id < 0) throw new Exception("Failed to Insert Container: " + Dto_.Code);
                            Dto_.Status = eStatus.Existing;
                            // AddPersistent re-sorts by Code and broadcasts, so listeners see the
                            // new container in its sorted position.
                            AddPersistent(Dto_);
                            break;

                        case eStatus.Dirty:
                            // do the update // ALWAYS update the timestamp
                            if (!dbSql.Update(setupContainerQuery(Dto_, dbSql, "Update containerstatic ", false))) throw new Exception("Failed to Update Container: " + Dto_.Code);
                            Dto_.Status = eStatus.Existing;
                            // Moves the edited record to its sorted position, because its Code may
                            // have changed.
                            UpdatePersistent(Dto_);
                            break;
                    }
                    return Dto_.Status == eStatus.Existing;
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "DrugFamilyModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DrugFamilyModel-Persistent, " + e.Message;
                return false;
            }
        }

        public static DataTable ToDataTable(string name = "")
        {
            // Exports the cache only. Rows not yet read by ReadPersistent are absent.
            return Persistent.ToDataTable<ContainerDto>(name);
        }

        #region constructors
        #endregion
        #region privates
        /// <summary>
        /// Appends a MySQL "Set col = value, ..." list to the given Insert or Update prefix, so
        /// both statements share one column list. Each value is passed through dbSQL.SetAndAdd
        /// under a named parameter. Only updates get the WHERE clause on cs_id.
        /// </summary>
        internal static string setupContainerQuery(ContainerDto Dto_, MySqlClientProxy dbSQL, string query, bool fNew)
        {
            query = query + " Set cs_code = " + dbSQL.SetAndAdd("@Code", Dto_.Code, dbSQL, eStringAfiOptions.None);
            query = query + " ,cs_name =  " + dbSQL.SetAndAdd("@Name", Dto_.Name, dbSQL, eStringAfiOptions.None);
            query = query + " ,cs_notes =  " + dbSQL.SetAndAdd("@cs_notes", Dto_.Notes, dbSQL, eStringAfiOptions.None);
            query = query + " ,cs_volume =  " + dbSQL.SetAndAdd("@cs_volume", Dto_.Volume, dbSQL, eStringAfiOptions.None);
            query = query + " ,cs_type =  " + dbSQL.SetAndAdd("@cs_type", Dto_.SampleType, dbSQL, eStringAfiOptions.None);
            query = query + " ,cs_labels =  " + dbSQL.SetAndAdd("@cs_labels", Dto_.NoOfLabels, dbSQL, eStringAfiOptions.None);
            query = query + " ,lastmodified =  " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL, eStringAfiOptions.None);
            if (!fNew)
            {
                query = query + " Where cs_id =  " + dbSQL.SetAndAdd("@IDX", Dto_.Id, dbSQL, eStringAfiOptions.None);
            }
            return query;
        }
        #region statics
        /// <summary>
        /// Refresh watermark. It starts at DateTime.MinValue so the first ReadPersistent loads the
        /// whole table.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Shared, static container cache ordered by Code. AddPersistent, DeletePersistent and
        /// UpdatePersistent each broadcast kvPersistent.Container after changing it.
        /// </summary>
        public static List<ContainerDto> Persistent = new List<ContainerDto>();
        /// <summary>
        /// Shared error slot for every static method here. Each call that resets it overwrites the
        /// previous result.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        private static void AddPersistent(ContainerDto dto_)
        {
            Persistent.Add(dto_);
            // always sort on add to preserve the order
            Persistent.Sort((x, y) => x.Code.CompareTo(y.Code));
            PersistentBroadcast.Broadcast(kvPersistent.Container);
        }

        private static void DeletePersistent(ContainerDto dto_)
        {
            // List.Remove drops the first entry equal to dto_. If dto_ is not present, only the
            // broadcast takes place.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Container);
        }

        private static void UpdatePersistent(ContainerDto dto_)
        {
            // delete and then add to preserve the order
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        #endregion
        #endregion
    }

}
