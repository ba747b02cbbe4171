/*
 * Keeps a process-wide cache of clients in the static Persistent list and writes single client
 * changes back to the xclient table. ReadPersistent refreshes the cache incrementally from a
 * lastmodified watermark; the From lookups and MakeCbOptions read only the cache. InsertOrUpdate
 * picks insert, update or delete from the DTO's Status, then edits the cache in place and
 * broadcasts the Client key. Errors on both database paths are logged and recorded in the shared
 * Status rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;

using static QSEnv;
using xWidgets;
using xEngine.Framework;

namespace peldaBex
{
	public class ClientModel
	{
        public ClientDto Dto { get; set; }

        /// <summary>
        /// Working copy that ReadPersistent edits before publishing it as Persistent; the Init
        /// extension appends to it.
        /// </summary>
        public List<ClientDto>lDto = new List<ClientDto>();

        public static ClientModel Create()
        {
            return new ClientModel();
        }

        // 
        // Building of Base Model  Persistent 
        //
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// ReadPersistent replaces this with a new list on every successful call, so a reference to
        /// the old list taken earlier does not see later refreshes. AddPersistent, UpdatePersistent
        /// and DeletePersistent change the current list in place.
        /// </summary>
        public static List<ClientDto> Persistent = new List<ClientDto>();
        /// <summary>
        /// Recreated at the start of each ReadPersistent but not by InsertOrUpdate, so an error
        /// recorded by a write stays here until the next read.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Incremental refresh. It copies the cache, fetches only rows changed since the last read,
        /// puts them in place of their cached copies, and then publishes the result as the new cache.
        /// </summary>
        public static List<ClientDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var db = new MySqlClientProxy())
                {
                    ClientModel model = ClientModel.Create();

                    // Convert Persistent List to Model
                    if (Persistent.Count > 0)
                    {
                       model.lDto = Persistent.ToList();
                    }

                    // The watermark starts at DateTime.MinValue, so the first call loads every
                    // row. Later calls fetch rows with lastmodified at or after the newest value
                    // seen, plus every row whose lastmodified is null. Because of the >=
                    // comparison the newest rows come back on each call; the remove-then-add below
                    // keeps them from being duplicated.
                    DataTable dt = db.DtQuery(@"Select * From xclient 
Where lastmodified IS NULL OR
lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + @"' ");

                    if (dt.Rows.Count > 0 )
                    {
                        // Find the latest last modified  
                        var timeValue = dt.Compute("MAX(lastmodified)", null);
                        // MAX ignores nulls, so if every fetched row has a null lastmodified the
                        // result is DBNull and the watermark falls back to the local clock.
                        // Example: rows modified at 10:00 and 10:05 set it to 10:05, and the next
                        // call asks for lastmodified >= 10:05.
                        DbLastModified = timeValue == DBNull.Value ? DateTime.Now : (DateTime)timeValue;

                        //  prepare and update the model
                        var changedIds = new HashSet<int?>(dt.Rows.Cast<DataRow>().Select(r => r.ToInt("xclient_id", true)));
                        // Changed rows are replaced by id, not by object. With cached ids 1, 2, 3
                        // and fetched ids 2 and 5, the list becomes 1, 3, and Init then appends 2
                        // and 5, giving 1, 3, 2, 5. Cache order is therefore not id order.
                        model.lDto.RemoveAll(p => changedIds.Contains(p.xclient_id));
                        model.Init( dt );
                    }

                    // A fresh copy is published, so later edits to model.lDto cannot reach the
                    // cache.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception error)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "ClientModel-ReadPersistent", error.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ClientModel- ReadPersistent, " + error.Message;
                // Persistent is left as it was, but the caller gets an empty list. A caller that
                // keeps the return value instead of reading Persistent sees no clients.
                return new List<ClientDto>();   // can't go on 
            }
        }

        public static ClientDto FromDataRow( DataRow dr)
        {
            // Matches only on xclient_id and returns null, the default from List.Find, when the
            // cache holds no such id.
            return Persistent.Find(p => p.xclient_id == dr.ToInt("xclient_id", true));
        }

        /// <summary>
        /// By default the list shows the name, keys on the id and lists the code and name columns;
        /// each optional string replaces its default only when non-empty. With no opts the allowed
        /// ids are just the Select sentinel's. With opts they are the ids of the given DTOs, and
        /// each must have a non-null xclient_id or Value throws InvalidOperationException.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<ClientDto> opts = null)
        {
        
            var ret = new ExCb { DisplayMember = "xclient_name", ValueMember = "xclient_id", DropDownColumns = "xclient_code,xclient_name", DropDownColumnsHeaders = "Code\r\nName" , FacilityCol = "facility" , FacilityId = null };
            if (opts == null)
            {
                ret.Opts = new List<int>{ ClientDto.Select.xclient_id.Value }; 
                ret.Bs = ModelBs.MakeBs(Persistent, new List<ClientDto> { ClientDto.Select });
            }
            else
            {
                var ids = new List<int>();
                foreach (var o in opts) ids.Add(o.xclient_id.Value);
                ret.Opts = ids; 
                ret.Bs = ModelBs.MakeBs(Persistent, opts );
            }
            if (!string.IsNullOrEmpty(DisplayMember)) ret.DisplayMember = DisplayMember;
            if (!string.IsNullOrEmpty(DropDownColumns)) ret.DropDownColumns = DropDownColumns;
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders)) ret.DropDownColumnsHeaders = DropDownColumnsHeaders;
            return ret;
        }

        /// <summary>
        /// A null facility throws instead of matching clients that have no facility; an unknown
        /// facility gives an empty list.
        /// </summary>
        public static List<ClientDto> FromFacility(int? facility_)
        {
            if (facility_ == null)
            {
                throw new Exception("Facility cannot be null");
            }

            // Return Records
            return Persistent.FindAll( p => p.xclient_facility == facility_ );
        }

        /// <summary>
        /// Exact, case-sensitive string match. With duplicate codes the first one in cache order
        /// wins, and null is returned when none match.
        /// </summary>
        public static ClientDto FromCode(string code_)
        {
            // Return Record
            return Persistent.Find(p => p.xclient_code == code_);
        }

        public static ClientDto FromGuid(string guid_)
        {
            // Return Record
            return Persistent.Find(p => p.xclient_guid == guid_ );
        }

        ///////////////////////////////////////////////////////////////////////////////////
        //
        // Database
        //
        ///////////////////////////////////////////////////////////////////////////////////
        public static void InsertOrUpdate(ClientDto dto_)
        {
            try
            {
                using (var db = new MySqlClientProxy())
                {
                    // Existing, or any other status, has no case here, so nothing is written and
                    // the cache is untouched.
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The id the insert returns becomes the DTO's key. A negative id
                            // throws, and the catch below turns that into a logged error in
                            // Status. The caller gets no return value, and the record stays New.
                            dto_.xclient_id = db.Insert(SetQuery(dto_, @"Insert Into xClient ", db, true));
                            if (dto_.xclient_id < 0) throw new Exception("Failed to Insert: " + dto_.xclient_code);
                            AddPersistent(dto_);
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            // Same pattern for updates: a false from Update throws into the catch,
                            // leaving the record Dirty and the cache unchanged.
                            if (!db.Update(SetQuery(dto_, @"Update xclient ", db, false))) throw new Exception("Failed to Update: " + dto_.xclient_code);
                            UpdatePersistent(dto_);
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            // A failed delete only skips the cache removal, with nothing logged.
                            // Status stays Delete whether the delete succeeds or not.
                            if (db.Delete(string.Format(@"Delete From xclient Where xclient_id = {0}", dto_.xclient_id))) DeletePersistent(dto_);
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "ClientModel-InsertOrUpdate", error.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ClientModel- InsertOrUpdate, " + error.Message;
            }
        }

        /// <summary>
        /// Builds "Set col = ..." for every column except the id, adding each value through
        /// SetAndAdd on the same proxy that will run the query. The Where clause is added only for
        /// updates. lastmodified always gets the current time, not the DTO's value.
        /// </summary>
        private static string SetQuery(ClientDto Dto_, string sQuery, MySqlClientProxy dbSQL, bool fNew)
        {
            // write all fields
            sQuery += " Set xclient_guid = " + dbSQL.SetAndAdd("@xGUID", Dto_.xclient_guid, dbSQL);
                sQuery += " ,xclient_name = " + dbSQL.SetAndAdd("@xName", Dto_.xclient_name, dbSQL);
                sQuery += " ,xclient_code = " +dbSQL.SetAndAdd("@xCode", Dto_.xclient_code, dbSQL);
                sQuery += " ,xclient_dtcreated = " + dbSQL.SetAndAdd("@xDTcreated", Dto_.xclient_dtcreated, dbSQL);
                sQuery += " ,xclient_labelprinter = " +  dbSQL.SetAndAdd("@xLabelPrinter", Dto_.xclient_labelprinter, dbSQL);
                sQuery += " ,xclient_flags = " + dbSQL.SetAndAdd("@xFlags", Dto_.xclient_flags, dbSQL);
                sQuery += " ,xclient_printer = " + dbSQL.SetAndAdd("@xPrinter", Dto_.xclient_printer, dbSQL);
                sQuery +=" ,lastmodified = " + dbSQL.SetAndAdd("@xLastModified", DateTime.Now, dbSQL);
                sQuery += " ,xclient_facility = " + dbSQL.SetAndAdd("@Facility",Dto_.xclient_facility,dbSQL);
            if (!fNew)
                sQuery +=" Where xClient_id = " + dbSQL.SetAndAdd("@xIDX", Dto_.xclient_id, dbSQL);

            return sQuery;
        }


        /// <summary>
        /// Appends the instance itself, so later edits to dto_ also change the cached entry; it
        /// then broadcasts the Client key.
        /// </summary>
        private static void AddPersistent(ClientDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_Client);
        }
        private static void DeletePersistent(ClientDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_Client);
        }
        /// <summary>
        /// List.Remove matches by reference here, since ClientDto does not override Equals, so dto_
        /// must be the very instance held in Persistent. A copy with the same id is not removed,
        /// and the cache ends up with two entries. The updated record moves to the end of the list,
        /// and AddPersistent sends the one broadcast.
        /// </summary>
        private static void UpdatePersistent(ClientDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

    }
}
