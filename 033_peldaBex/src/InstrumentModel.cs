/*
 * Keeps a static in-memory cache of instruments, loaded from MySQL and written back to it.
 * ReadPersistent runs one joined query for instruments changed since the last read, regroups the
 * joined rows per instrument into an InstrumentDto holding its test equates and result equates,
 * and merges them into Persistent. The lookup methods only filter Persistent, so they see data
 * only after ReadPersistent has run. InsertOrUpdate and Delete write to the database, then add,
 * replace or remove the cached entry and broadcast the change. Each database operation first
 * replaces the shared Status and reports any failure there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// An instance is only a holder for one Dto or a list; the cache, the timestamp and all
    /// database work are static, and ReadPersistent builds a throwaway instance to collect its
    /// result.
    /// </summary>
    public class InstrumentModel
    {
        // Model
        public InstrumentDto         Dto {                       // used primarily for Insert/Update
            get; set;
        } = null;
        public List<InstrumentDto>   lDto {  get; set; }            // used primarily for Read
            = new List<InstrumentDto>();


        // Class Initialization
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Resetting the timestamp to DateTime.MinValue makes the next ReadPersistent filter match
        /// every row, so the cache is rebuilt from the full table instead of extended.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            InstrumentModel.Persistent.Clear();
        }

        //
        // Read - Instruments from Database
        public static List<InstrumentDto> ReadPersistent()
        {
            // Reset
            try
            {
                // Status is replaced at the start of each operation, so it only ever describes the
                // most recent one; the catch block below marks it as failed.
                InstrumentModel.Status = new DataBaseStatus();

                // Query
                string iCmd =
                    "Select inst.inst_id,inst.inst_type,inst.inst_referenceby,\r\n" +
                    "inst.inst_attributes,\r\n" +
                    "inst.inst_devid,inst.inst_wstype,inst.lastmodified,\r\n" +
                    "dev.dev_name,\r\n" +
                    "ts.ts_code, ts.ts_name, te.tsid AS 'te_tsid',te.instid AS 'te_instid',te.icode AS 'te_icode',\r\n" +
                    "te.download AS 'te_download',te.teid AS 'te_teid', ts_primarycontainer,\r\n" +
                    "st.st_idx,st.st_code, st.st_desc,\r\n" +
                    "re.rsid AS 're_rsid',rs.rs_code, rs.rs_name, re.instid AS 're_instid',re.icode AS 're_icode',re.download AS 're_download',re.reid AS 're_reid',\r\n" +
                    "rt.rts_name,rt.rts_code\r\n"+
                    "from instruments inst\r\n" +
                    "LEFT JOIN devices dev ON dev.dev_id = inst.inst_devid\r\n" +
                    "Left Join testequate te on te.instid = inst.inst_id\r\n" +
                    "Left Join teststatic ts on ts.ts_id = te.tsid\r\n" +
                    "Left Join resultequate re on re.instid = inst.inst_id\r\n" +
                    "Left Join resultstatic rs on rs.rs_id = re.rsid\r\n" +
                    "LEFT JOIN resulttypesstatic rt ON rt.rts_id = rs.rs_type\r\n" +
                    "LEFT JOIN containerstatic cs ON cs.cs_id = ts.ts_primarycontainer\r\n" +
                    "LEFT JOIN sampletype st ON st.st_idx = cs.cs_type\r\n" +
                    "Where (inst.lastmodified Is NULL OR inst.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')\r\n" +
                    "order by dev.dev_alias,te.tsid,re.rsid";

                // The query left joins both test equates and result equates to the instrument, so
                // one instrument yields one row per pairing: with 2 test equates and 3 result
                // equates it returns 6 rows, and the code below collapses them again. Only
                // instruments whose lastmodified is null or at or after DbLastModified are
                // returned.
                using (MySqlClient.MySqlClientProxy dbSQL =
                    new MySqlClient.MySqlClientProxy())
                {
                    // The result starts as a copy of the current Persistent list, and rows from
                    // this query replace any cached copy of the same instrument or are appended
                    // to it. An incremental read therefore extends the cache instead of rebuilding it.
                    InstrumentModel read = new InstrumentModel();

                    // include persistent list in new list
                    if (InstrumentModel.Persistent.Count > 0)
                        read.lDto = Persistent.ToList();

                    // DtQuery runs the select built above and returns its rows as a DataTable.
                    DataTable dt = dbSQL.DtQuery(iCmd);
                    // With no changed rows, both the carried-over list and DbLastModified stay as
                    // they were.
                    if(dt.Rows.Count > 0 )
                    {
                        // Set last DbModified
                        object obj = dt.Compute("MAX(lastmodified)", null);
                        // MAX over lastmodified is DBNull when every returned row has a null
                        // timestamp, and then the current clock time becomes the watermark.
                        // Because the filter uses >=, instruments stamped exactly at the stored
                        // maximum are read again next time.
                        InstrumentModel.DbLastModified = (DBNull.Value == obj) ? DateTime.Now : (DateTime)obj;

                        // read discrete set of ids
                        var ids = dt.AsEnumerable()
                                          .Select(r => new { Iid = r.Field<  int?>("inst_id") })
                                          .Distinct()
                                          .ToList();
                        // Distinct works on the anonymous type because it compares by value, so
                        // each inst_id is handled once however many joined rows it has.
                        foreach (var inst in ids)
                        {
                            // Removes any copy of this instrument carried over from the cache
                            // before it is rebuilt from the fresh rows.
                            read.lDto.RemoveAll(p => p.inst_id == inst.Iid);

                            // read all rows that fit inst_id
                            DataTable inst_dt = dt.AsEnumerable()
                                                  .Where(r => r.Field<int?>("inst_id") == inst.Iid)
                                                  .CopyToDataTable();

                            // create new entry and init from DataRow
                            {
                                // Instrument and device columns repeat on every joined row of one
                                // instrument, so the first row carries them. At least one row
                                // always exists, because the id came from dt, so CopyToDataTable
                                // and Rows[0] have data.
                                InstrumentDto dto = read.Init(inst_dt.Rows[0]);

                                // read Test Equated from table
                                {
                                    // Rows without a ts_code are skipped, and Distinct collapses
                                    // the copies caused by the result join. In the 6-row example
                                    // this gives 2 test equates. The property names are the column
                                    // names CreateTE reads after ToDataTable converts the list.
                                    var teqe = inst_dt.AsEnumerable()
                                                                .Where(t => t.Field<string>("ts_code") != null)
                                                                .Select(r => new
                                                                {
                                                                    te_tsid     = r.Field<int?>  ("te_tsid"),
                                                                    te_teid     = r.Field<int?>  ("te_teid"),
                                                                    te_instid   = r.Field<int?>  ("te_instid"),
                                                                    te_icode    = r.Field<string>("te_icode"),
                                                                    te_download = r.Field<bool>  ("te_download"),
                                                                    ts_code     = r.Field<string>("ts_code"),
                                                                    ts_name     = r.Field<string>("ts_name"),
                                                                    st_idx      = r.Field<int?>  ("st_idx")
                                                                })
                                                                .Distinct()
                                                                .ToList();
                                    // Create and set TestEquateDto in dto.TestEqu
                                    if(teqe.Count > 0 )
                                    {
                                        // convert list to dataTable
                                        DataTable te_dt = teqe.ToDataTable();

                                        // for each loop through rows
                                        foreach (DataRow dr in te_dt.Rows )
                                        {
                                            // Read Result Equate from table by te_tsid row
                                            var reqe = inst_dt.AsEnumerable()
                                                                        .Where(t => t.Field<string>("ts_code") == dr.ToDbString("ts_code") && t.Field<string>("rs_code") != null)
                                                                        .Select(r => new
                                                                        {
                                                                            re_rsid     = r.Field<int?>  ("re_rsid"),
                                                                            re_reid     = r.Field<int?>  ("re_reid"),
                                                                            re_instid   = r.Field<int?>  ("re_instid"),
                                                                            re_icode    = r.Field<string>("re_icode"),
                                                                            re_download = r.Field<bool>  ("re_download"),
                                                                            rs_code     = r.Field<string>("rs_code"),
                                                                            rs_name     = r.Field<string>("rs_name"),
                                                                            rts_code    = r.Field<string>("rts_code")
                                                                        })
                                                                        .Distinct()
                                                                        .ToList();


                                            // Create and add TestEquateDto to TestEqu
                                            TestEquateDto te = CreateTE(dr);

                                            // convert list to dataTable
                                            DataTable re_dt = reqe.ToDataTable();

                                            // Create and add ResultEquateDto list
                                            if (re_dt.Rows.Count > 0)
                                            {
                                                // Result equates attached to a test are the result
                                                // rows found on rows with that ts_code. Results are
                                                // joined to the instrument and not to the test, so
                                                // every test of an instrument gets the same set: in
                                                // the example, all 3 results under each of the 2
                                                // tests.
                                                foreach (DataRow re in re_dt.Rows)
                                                    te.resultEquate.Add(CreateRE(re));
                                            }
                                            // The test equate is added only after its nested
                                            // result equates are filled.
                                            dto.TestEqu.Add(te);
                                        }
                                    }
                                }
                            
                                // read Result Equate from table
                                {
                                    // Result equates at the instrument level come from every row
                                    // with an rs_code, and Distinct reduces the example's 6 rows
                                    // to the 3 distinct results.
                                    var reqe = inst_dt.AsEnumerable()
                                                                .Where(r => r.Field<string>("rs_code") != null)
                                                                .Select(r => new
                                                                {
                                                                    re_rsid     = r.Field<int?>  ("re_rsid"),
                                                                    re_reid     = r.Field<int?>  ("re_reid"),
                                                                    re_instid   = r.Field<int?>  ("re_instid"),
                                                                    re_icode    = r.Field<string>("re_icode"),
                                                                    re_download = r.Field<bool>  ("re_download"),
                                                                    rs_code     = r.Field<string>("rs_code"),
                                                                    rs_name     = r.Field<string>("rs_name"),
                                                                    rts_code    = r.Field<string>("rts_code")
                                                                })
                                                                .Distinct()
                                                                .ToList();
                                    // Create and set ResultEquateDto in dto.ResultEqu
                                    if (reqe.Count > 0)
                                    {
                                        // convert list to dataTable
                                        DataTable re_dt = reqe.ToDataTable();

                                        // Create and add ResultEquateDto list
                                        foreach (DataRow re in re_dt.Rows)
                                            dto.ResultEqu.Add(CreateRE(re));
                                    }
                                }
                            }
                        }
                    }

                    // Link each device back to its instrument
                    foreach(InstrumentDto idto in read.lDto)
                    {
                        // The loop also covers entries carried over from the earlier cache, so
                        // every listed instrument's Device points back to the instrument that owns
                        // it.
                        idto.Device.instrument = idto;
                    }

                    // Return final list.
                    InstrumentModel.Persistent = read.lDto;
                    // Persistent is replaced by a new list object rather than changed in place, so
                    // a caller still holding the previous list keeps its old contents.
                    return InstrumentModel.Persistent;
                }
            }
            catch (Exception e)
            {
                // Logs the failure to the database error log before recording it on Status.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "InstrumentModel-Persistent", e.Message);
                InstrumentModel.Status.Status = eDbStatus.Error;
                InstrumentModel.Status.Message = "InstrumentModel-Persistent, " + e.Message;
                // The empty list goes only to the caller. Persistent keeps its previous contents,
                // because it is reassigned only after the whole read succeeds.
                return new List<InstrumentDto>();
            }

        }
        /// <summary>
        /// Reads the te_-prefixed columns of a test equate row. Status is set to Existing because
        /// the row came from the database, so writeEquate skips it until it is marked New, Dirty or
        /// Delete.
        /// </summary>
        internal static TestEquateDto CreateTE(DataRow dr)
        {
            return new TestEquateDto()
            {
                teid = dr.ToInt("te_teid", true),
                instid = dr.ToInt("te_instid", true),
                tsid = dr.ToInt("te_tsid", true),
                icode = dr.ToDbString("te_icode"),
                download = dr.ToBool("te_download"),
                Status = eStatus.Existing,
                TestCode = dr.ToDbString("ts_code"),
                TestName = dr.ToDbString("ts_name"),
                sampleTypeIdx = dr.ToInt("st_idx", true)
            };
        }
        /// <summary>
        /// The result-equate counterpart of CreateTE: it reads the re_-prefixed and result columns
        /// and also marks the object Existing.
        /// </summary>
        internal static ResultEquateDto CreateRE(DataRow dr)
        {
            return new ResultEquateDto()
            {
                reid = dr.ToInt("re_reid", true),
                instid = dr.ToInt("re_instid", true),
                rsid = dr.ToInt("re_rsid", true),
                icode = dr.ToDbString("re_icode"),
                download = dr.ToBool("re_download"),
                Status = eStatus.Existing,
                ResultCode = dr.ToDbString("rs_code"),
                ResultName = dr.ToDbString("rs_name"),
                ResultTypeString = dr.ToDbString("rts_code")
            };
        }
        //
        // Read - from filter in Memory
        public static List<InstrumentDto> Persistent = new List<InstrumentDto>();
        /// <summary>
        /// Matches the row's inst_id against the cache only; Find gives null when that instrument
        /// is not cached.
        /// </summary>
        public static InstrumentDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(i => i.inst_id == dr.ToInt("inst_id", true));
        }


        // Read - InstrumentDto ListBox Options With No Collision
        public static ExCb MakeCbOptions(int? facility,        // Optional
                                         string DisplayMember = "",
                                         string DropDownColumns = "",
                                         string DropDownColumnsHeaders = "",
                                         List<InstrumentDto> opts = null)
        {
            // Defaults show dev_name and bind inst_id as the value. The headers are
            // newline-separated, one for each of the five dropdown columns in the same order, and
            // the parameters below can override them.
            ExCb cb = new ExCb()
            {
                DisplayMember = "dev_name",
                ValueMember = "inst_id",
                DropDownColumns = "dev_name,FacilityName,FacilityAddress,FacilityCity,FacilityState",
                DropDownColumnsHeaders = "Instrument" + "\r\n"
                                       + "Facility" + "\r\n"
                                       + "Address" + "\r\n"
                                       + "City" + "\r\n"
                                       + "State",
                FacilityCol = "facility",
                FacilityId = null
            };

            // Without explicit options, the filter holds the id of the FacilityDto.Select entry,
            // and InstrumentDto.Select is passed as the option entry next to the facility's cached
            // instruments.
            if (opts == null)
            {
                // set what types are filtered on
                cb.Opts = new List<int>
                {
                    FacilityDto.Select.fid.Value
                };

                cb.Bs = ModelBs.MakeBs<InstrumentDto>(InstrumentModel.Read(facility),
                                                      new List<InstrumentDto> { InstrumentDto.Select });
            }
            else
            {
                // set what types are filtered on
                List<int> ids = new List<int>();
                // Each option must have an inst_id, since Value on a null int? throws
                // InvalidOperationException and the catch-free method passes it on.
                foreach (InstrumentDto po in opts)
                    ids.Add(po.inst_id.Value);

                cb.Opts = ids;

                cb.Bs = ModelBs.MakeBs<InstrumentDto>(InstrumentModel.Read(facility),
                                                      opts);
            }

            // Only non-empty arguments override the defaults, so the empty-string defaults keep
            // the values set above.
            if (string.IsNullOrEmpty(DisplayMember) == false) cb.DisplayMember = DisplayMember;

            // Set dropdown columns
            if (string.IsNullOrEmpty(DropDownColumns) == false) cb.DropDownColumns = DropDownColumns;

            // Set dropdown column headers
            if (string.IsNullOrEmpty(DropDownColumnsHeaders) == false) cb.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return cb;
        }
        /// <summary>
        /// Returns the first cached instrument whose device has this id, or null if none is cached.
        /// </summary>
        public static InstrumentDto ReadByDevice(int? devid_)
        {
            return InstrumentModel.Persistent.Find(inst =>
                inst.Device.dev_id == devid_);
        }
        /// <summary>
        /// Lifted equality on int? means a null facility_ matches instruments whose dev_facility is
        /// null, not all instruments.
        /// </summary>
        public static List<InstrumentDto> Read(int? facility_)
        {
            return InstrumentModel.Persistent.FindAll(p =>
                p.dev_facility == facility_);
        }
        /// <summary>
        /// Compares device guids with ordinary string equality, so case must match exactly.
        /// </summary>
        public static InstrumentDto ReadByGuid(string guid_)
        {
            return InstrumentModel.Persistent.Find(inst =>
                inst.Device.dev_guid == guid_);
        }
        /// <summary>
        /// Looks only in the cache, so an instrument added in the database since the last
        /// ReadPersistent is not found.
        /// </summary>
        public static InstrumentDto ReadInstrument(int? instId_)
        {
            return InstrumentModel.Persistent.Find(inst =>
                inst.inst_id == instId_);
        }
        /// <summary>
        /// The instrument must be in Persistent. Its test equate is then matched by tsid, and the
        /// result is null when it has none for that test.
        /// </summary>
        public static TestEquateDto TestEquFromId(int? tsid_, int? instrument_)
        {
            InstrumentDto dto =
                Persistent.Find(p =>
                    p.inst_id == instrument_);

            return dto.TestEqu.Find(t =>
                t.tsid == tsid_);
        }

        //
        // Status
        // Reset
        public static DataBaseStatus Status = new DataBaseStatus();


        // Delete
        public static void Delete(InstrumentDto Dto)
        {
            try
            {
                // Status is reset before any delete, so a later error message belongs to this
                // call.
                InstrumentModel.Status = new DataBaseStatus();

                using (MySqlClient.MySqlClientProxy dbSQL =
                   new MySqlClient.MySqlClientProxy())
                {
                    // Delete from resultEquate
                    string iCmd = string.Format("Delete From resultequate Where instid = {0}", Dto.inst_id);
                    // Mapping rows are deleted before the instrument row, so no mapping is left
                    // pointing at a removed instrument. The device is removed through its own
                    // model, and the instrument is then removed from the cached Persistent list.
                    dbSQL.Delete(iCmd);

                    // Delete from testEquate
                    iCmd = string.Format("Delete From testequate Where instid = {0}", Dto.inst_id);
                    // Test equate rows for the instrument are cleared in a separate statement
                    // after the result equate rows.
                    dbSQL.Delete(iCmd);

                    // Delete the Instuments
                    iCmd = string.Format("Delete From instruments Where inst_id = {0}", Dto.inst_id);
                    dbSQL.Delete(iCmd);

                    // Delete Device
                    Dto.Device.Status = eStatus.Delete;
                    // The device is deleted by marking it Delete and passing it to DeviceModel,
                    // which then handles the device row.
                    DeviceModel.InsertOrUpdate(Dto.Device);
                    // List.Remove matches by the type's equality, so Dto should be the cached
                    // object or equal to it for the cache entry to go.
                    DeletePersistent(Dto);
                }
            }
            catch (Exception e)
            {
                // The method returns nothing, so a failure is visible to callers only through
                // Status and the log.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "InstrumentModel-Delete", e.Message);
                InstrumentModel.Status.Status = eDbStatus.Error;
                InstrumentModel.Status.Message = "InstrumentModel-Delete, " + e.Message;
            }
        }
        //
        // Insert or Update Instrument
        public static bool InsertOrUpdate(InstrumentDto Dto, bool fIncludeEquate)
        {
            // Which statement runs depends on Dto.Status; Existing and unknown states write
            // nothing and return true.
            try
            {
                InstrumentModel.Status = new DataBaseStatus();
                // fOk stays true unless the equate write fails; it does not cover the instrument
                // row itself, whose failures return early.
                bool fOk = true;

                using (MySqlClient.MySqlClientProxy dbSQL =
                    new MySqlClient.MySqlClientProxy())
                {
                    switch (Dto.Status)
                    {
                        case eStatus.New:
                            {
                                // Insert returns the new row's id, which is stored on the Dto
                                // before it is checked.
                                Dto.inst_id = dbSQL.Insert(setInstrumentQuery(Dto, dbSQL, "Insert Into instruments ", true));
                                int? i = Dto.inst_id;
                                int v = 0;
                                // A negative id signals a failed insert. A null id is not below
                                // zero under lifted comparison, so it does not take this branch.
                                if(i < v)   return false;   // error
                                // Marking the Dto Existing means a repeated call writes nothing
                                // more until the Dto is changed again.
                                Dto.Status = eStatus.Existing;

                                // write all associated Result and Test Equate data
                                if (fIncludeEquate == true)
                                    fOk = writeAllEquate(Dto, dbSQL);

                                // The instrument is cached even when the equate write failed; that
                                // failure appears only in the return value and Status.
                                AddPersistent(Dto);
                            }
                            break;

                        case eStatus.Dirty:
                            {
                                // The new timestamp goes into the row, so any later ReadPersistent
                                // whose watermark is at or before it picks up this change.
                                Dto.lastmodified = DateTime.Now;
                                // Update returns false when the statement fails, and then neither
                                // the equates nor the cache are touched.
                                if (dbSQL.Update(setInstrumentQuery(Dto, dbSQL, "Update instruments ", false)) == false)
                                    return false;   // error
                                Dto.Status = eStatus.Existing;

                                // write all associated Result and Test Equate data
                                if (fIncludeEquate == true)
                                    fOk = writeAllEquate(Dto, dbSQL);

                                // Re-adding through UpdatePersistent also refreshes the equate
                                // names and moves the entry to the end of the list.
                                UpdatePersistent(Dto);
                            }
                            break;

                        case eStatus.Delete:
                            {
                                // Only the instruments row is removed in this branch. Equate rows,
                                // the device and the cached entry are removed by Delete(), not
                                // here.
                                return dbSQL.Delete($"Delete From instruments where inst_id = {Dto.inst_id}");
                            }

                        case eStatus.Existing:
                        default:
                            // Existing and any other state leave fOk true, so the call reports
                            // success without touching the database.
                            break;
                    }
                }
                // Reaching this point means the instrument row was written and only an equate
                // write failed.
                if (fOk == false)
                {
                    InstrumentModel.Status.Status = eDbStatus.Error;
                    InstrumentModel.Status.Message = "InstrumentModel-InsertOrUpdate, equate write failed";
                }
                return fOk;
            }
            catch (Exception e)
            {
                // Any exception, including one thrown during the equate writes, ends up here and
                // returns false.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "InstrumentModel-InsertOrUpdate", e.Message);
                InstrumentModel.Status.Status = eDbStatus.Error;
                InstrumentModel.Status.Message = "InstrumentModel-InsertOrUpdate, " + e.Message;
                return false;
            }

        }


        // Write - Resultequate by singles or agregates
        public static bool WriteResultEquate(ResultEquateDto result_)
        {
            // Opens its own connection for a single equate and writes it according to its Status.
            // It has no try block and sets neither Status nor the cache, so exceptions reach the
            // caller.
            using (MySqlClient.MySqlClientProxy dbSQL =
               new MySqlClient.MySqlClientProxy())
            {
                return writeEquate(result_, dbSQL, InstrumentModel.EquateObjType.Result);
            }
        }

        // Write - Testequate by singles or agregates
        public static bool WriteTestEquate(TestEquateDto test_)
        {
            // Same as WriteResultEquate for a test equate; the cached instrument's equate names
            // are not refreshed.
            using (MySqlClient.MySqlClientProxy dbSQL =
               new MySqlClient.MySqlClientProxy())
            {
                return writeEquate(test_, dbSQL, InstrumentModel.EquateObjType.Test);
            }
        }

        // Update Test and Result Equates per Dto update
        private static void UpdateInternal(InstrumentDto dto_)
        {
            // Fills the display fields of each equate from the other models' caches by id, so
            // TestModel, ResultsModel and ResultTypeModel must already hold every referenced test,
            // result and result type.
            foreach (TestEquateDto teq in dto_.TestEqu)
            {
                TestsDto test = TestModel.Persistent.Find(t =>
                    t.ts_id == teq.tsid);

                teq.TestCode = test.ts_code;
                teq.TestName = test.ts_name;
            }
            foreach (ResultEquateDto req in dto_.ResultEqu)
            {
                ResultsDto result = ResultsModel.Persistent.Find(r =>
                    r.rs_id == req.rsid);

                req.ResultCode = result.rs_code;
                req.ResultName = result.rs_name;
                // The result type's display name is found through the result's rs_type, a second
                // lookup that depends on the result found just above.
                req.ResultTypeString = ResultTypeModel.Persistent.Find(rt => rt.rts_id == result.rs_type).rts_name;
            }
        }

        // Main add routine
        private static void AddPersistent(InstrumentDto dto_)
        {
            // The entry is added and its names filled before the broadcast, so anything reacting
            // to the broadcast sees a complete entry.
            Persistent.Add(dto_);
            UpdateInternal(dto_);

            // Broadcasts the Instrument key after every cache change made through this class.
            PersistentBroadcast.Broadcast(kvPersistent.Instrument);
        }

        // Remove/Delete
        private static void DeletePersistent(InstrumentDto dto_)
        {
            // Removes the entry from the cache by List.Remove equality, then broadcasts just as an
            // add does.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Instrument);
        }

        // Update
        private static void UpdatePersistent(InstrumentDto dto_)
        {
            // Removing first keeps the re-add from listing the same instrument twice.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

        //
        // Private
        private static bool writeAllEquate(InstrumentDto Dto, MySqlClient.MySqlClientProxy dbSQL)
        {
            // Result equates are written before test equates. A failure breaks only the loop it
            // happens in, so the test loop still runs after a result failure.
            bool fOk = true;
            // loop through combined results
            foreach (ResultEquateDto reqe in Dto.ResultEqu)
            {
                // Both equate query builders register the same parameter names on dbSQL, and so
                // does the instrument builder with @IDX, so parameters are cleared before each
                // equate to drop the previous values.
                dbSQL.ClearParameters();
                if (writeEquate(reqe, dbSQL, InstrumentModel.EquateObjType.Result) == false)
                {
                    fOk = false; break;
                }
            }
            // loop though combined tests
            foreach (TestEquateDto teqe in Dto.TestEqu)
            {
                dbSQL.ClearParameters();
                if (writeEquate(teqe, dbSQL, InstrumentModel.EquateObjType.Test) == false)
                {
                    fOk = false; break;
                }
            }
            return fOk;
        }

        private static string setResultEquateQuery(ResultEquateDto Dto,
                                             MySqlClient.MySqlClientProxy dbSQL,
                                             string query, bool fNew)
        {
            query += " Set instid = " + dbSQL.SetAndAdd("@Rinstid", Dto.instid, dbSQL);
            query += " ,rsid =  " + dbSQL.SetAndAdd("@Rrsid", Dto.rsid, dbSQL);
            query += " ,icode =  " + dbSQL.SetAndAdd("@Ricode", Dto.icode, dbSQL);
            query += " ,download =  " + dbSQL.SetAndAdd("@Rdownload", Dto.download, dbSQL);

            if (fNew == false)
            {
                query += " Where reid = " + dbSQL.SetAndAdd("@IDX", Dto.reid, dbSQL);
            }
            return query;
        }
        private static string setTestEquateQuery(TestEquateDto Dto,
                                       MySqlClient.MySqlClientProxy dbSQL,
                                       string query, bool fNew)
        {
            query += " Set instid = " + dbSQL.SetAndAdd("@Rinstid", Dto.instid, dbSQL);
            query += " ,tsid =  " + dbSQL.SetAndAdd("@Rrsid", Dto.tsid, dbSQL);
            query += " ,icode =  " + dbSQL.SetAndAdd("@Ricode", Dto.icode, dbSQL);
            query += " ,download =  " + dbSQL.SetAndAdd("@Rdownload", Dto.download, dbSQL);

            if (fNew == false)
            {
                query += " Where teid = " + dbSQL.SetAndAdd("@IDX", Dto.teid, dbSQL);
            }
            return query;
        }
        private static string setInstrumentQuery(InstrumentDto Dto,
                                           MySqlClient.MySqlClientProxy dbSQL,
                                           string query, bool fNew)
        {
            query += " Set inst_devid = " + dbSQL.SetAndAdd("@Idevid", Dto.inst_devid, dbSQL);
            query += " ,inst_type =  " + dbSQL.SetAndAdd("@Itype", Dto.inst_type, dbSQL);
            query += " ,inst_wstype =  " + dbSQL.SetAndAdd("@IWStype", Dto.inst_wstype, dbSQL);
            query += " ,inst_referenceby =  " + dbSQL.SetAndAdd("@Referenceby", Dto.inst_referenceby, dbSQL);
            query += " ,inst_attributes =  " + dbSQL.SetAndAdd("@Attributes", Dto.inst_attributes, dbSQL);
            query += " ,lastmodified =  " + dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified, dbSQL);

            if (fNew == false)
            {
                query += " Where inst_id = " + dbSQL.SetAndAdd("@IDX", Dto.inst_id, dbSQL);
            }
            return query;
        }

        /// <summary>
        /// Tells writeEquate which DTO type to cast to. None matches no case, so writeEquate then
        /// returns true without writing.
        /// </summary>
        private enum EquateObjType
        { 
            None,
            Test,
            Result
        }
        // Write Equate by type
        private static bool writeEquate(Object equate_, MySqlClient.MySqlClientProxy dbSQL, EquateObjType type)
        {
            // The object must match type, otherwise the cast throws InvalidCastException, which
            // reaches the caller.
            switch(type)
            {
                case EquateObjType.Test: 
                    {
                        TestEquateDto teqe = (TestEquateDto)equate_;
                        switch(teqe.Status)
                        {
                            // Existing equates are already stored, so nothing is written.
                            case eStatus.Existing: break;
                            case eStatus.New:
                                // Insert returns the new teid, which is stored before it is
                                // checked.
                                teqe.teid = dbSQL.Insert(setTestEquateQuery(teqe, dbSQL, "Insert Into testequate ", true));
                                int? i = teqe.teid;
                                int v = 0;
                                // A negative id means the insert failed, and the equate stays
                                // marked New.
                                if (i < v) return false;   // error
                                teqe.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                // A failed update returns false and leaves the equate marked
                                // Dirty.
                                if (dbSQL.Update(setTestEquateQuery(teqe, dbSQL, "Update testequate ", false)) == false)
                                    return false;   // error
                                teqe.Status = eStatus.Existing;
                                break;
                            case eStatus.Delete:
                                // The delete result is returned directly, and the object's Status
                                // is left as Delete.
                                return dbSQL.Delete($"Delete From testequate Where teid = {teqe.teid}");
                        }
                    }
                    break;

                case EquateObjType.Result: 
                    {
                        ResultEquateDto reqe = (ResultEquateDto)equate_;
                        switch (reqe.Status)
                        {
                            case eStatus.Existing: break;
                            case eStatus.New:
                                // Insert returns the new reid, which is stored before it is
                                // checked.
                                reqe.reid = dbSQL.Insert(setResultEquateQuery(reqe, dbSQL, "Insert into resultequate ", true));
                                int? i = reqe.reid;
                                int v = 0;
                                // As with test equates, a negative id returns false before the
                                // status changes.
                                if (i < v) return false;   // error
                                reqe.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                // A failed update returns false and leaves the result equate
                                // marked Dirty.
                                if (dbSQL.Update(setResultEquateQuery(reqe, dbSQL, "Update resultequate ", false)) == false)
                                    return false;   // error
                                reqe.Status = eStatus.Existing;
                                break;
                            case eStatus.Delete:
                                // Deletes by reid and returns the outcome without changing the
                                // object's Status.
                                return dbSQL.Delete($"Delete From resultequate Where reid = {reqe.reid}");
                        }
                    }
                    break;

            }
            // Any path that did not return false or a delete result counts as success, including
            // Existing equates and the None type.
            return true;
        }
    }
}
