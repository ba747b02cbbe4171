/*
 * Keeps a shared in-memory list of hosts loaded from the MySQL hosts table and writes host changes
 * back. ReadPersistent fetches host rows changed since a stored timestamp. For each host it
 * attaches the child rows (orders, results, panels, doctors, locations, races, relationships, tech
 * codes and parameters) and the matching device from DeviceModel's cache, then replaces the shared
 * list. The lookup methods search only that cached list and run no queries. InsertOrUpdate and
 * Delete write through a MySqlClientProxy; InsertOrUpdate keeps the cache in step and broadcasts a
 * HOST change. Caught database errors are logged and recorded in the shared Status instead of
 * being thrown.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    /// <summary>
    /// All state the rest of the program reads lives in the static members. An instance only serves
    /// as the holder for the working list that ReadPersistent builds.
    /// </summary>
    public class HostModel
    {
        /// <summary>
        /// Shared host cache. ReadPersistent replaces it with a new list rather than filling it in
        /// place, so code that kept a reference to the old list keeps seeing the old contents.
        /// AddPersistent re-sorts it by dev_name after each add.
        /// </summary>
        public static List<HostDto> Persistent = new List<HostDto>();
        /// <summary>
        /// Outcome of the last database call. ReadPersistent and Delete replace it with a fresh
        /// object when they start, while InsertOrUpdate only writes to it when it catches an
        /// exception.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Watermark for incremental reads: the newest lastModified seen in the hosts table.
        /// MinValue makes the next read fetch every row.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;

        // Instance things
        public HostDto Dto { get; set; }
        /// <summary>
        /// Working list for ReadPersistent. It starts as a copy of Persistent, and its copy becomes
        /// the new Persistent at the end of a read.
        /// </summary>
        public List<HostDto> lDto = new List<HostDto>();

        public HostModel() { }

        /// <summary>
        /// Forces the next ReadPersistent to reload everything. The watermark goes back to
        /// MinValue, so every row matches the query. The cache is emptied, so no old entries get
        /// seeded into the working list.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        public static List<HostDto> ReadPersistent()
        {
            try
            {
                // Status is replaced on every read, so an error left by an earlier call does not
                // remain once a read succeeds.
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    // The instance carries lDto through the loop. Seeding it from the cache keeps
                    // hosts that this incremental query did not return in the final result.
                    var model = new HostModel();

                    // add any items that are in this model
                    if (Persistent.Count > 0)
                        model.lDto = Persistent.ToList();

                    // Fetches only hosts changed since the watermark, plus rows whose lastmodified
                    // is null. Example: with DbLastModified at 10:05, a row stamped 10:05 is
                    // fetched again because the test is >=, and a row stamped 10:04 is skipped.
                    // The watermark is formatted into the SQL text by ToMySqlDateTimeString.
                    var sQuery = @"
                    Select * From hosts
                    Where lastmodified IS NULL Or lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "'";

                    var dt = dbSQL.DtQuery(sQuery);
                    // When no row has changed, the cache is returned as it is and none of the
                    // child tables are queried.
                    if (!dt.HasRows())
                        return Persistent;

                    // DataTable.Compute returns DBNull when every lastModified in the result is
                    // null, and the watermark then falls back to the current clock time. Example:
                    // rows stamped 10:00 and 10:07 give a watermark of 10:07, so the next read
                    // asks for lastModified >= 10:07. The watermark moves here, before the child
                    // tables are read and before Persistent is replaced.
                    var maxDt = dt.Compute("MAX(lastModified)", null);
                    DbLastModified = maxDt == DBNull.Value ? DateTime.Now : (DateTime)maxDt;

                    // Each child table is read whole, once per call, and then filtered in memory
                    // by host id. This costs one query per table instead of one per host.
                    var orders = dbSQL.DtQuery("Select * from hxorder");
                    var results = dbSQL.DtQuery("Select * from hxresults");
                    var panels = dbSQL.DtQuery("Select * from hxpanel");
                    var doctors = dbSQL.DtQuery("Select * from hxdoctors");
                    var locs = dbSQL.DtQuery("Select * from hxlocations");
                    var races = dbSQL.DtQuery("Select * from hxraces");
                    var techcodes = dbSQL.DtQuery("Select * from hxtech");
                    var relationship = dbSQL.DtQuery("select * from hxrelationship");
                    var hostparams = dbSQL.DtQuery("Select * from hostparam");
                    var hostpar = dbSQL.DtQuery("Select * from hostparameters");

                    // strip out all duplicates
                    var newList = from p in dt.AsEnumerable() where p.Field<int?>("host_id") != null select new { hid = p.Field<int?>("host_id") };
                    // Anonymous types compare by value, so Distinct removes repeated host ids.
                    // Rows with a null host_id were already dropped by the where clause above.
                    var lstHostId = newList.Distinct().ToList();
                    foreach (var itm in lstHostId)
                    {
                        HostDto host = null;
                        // Collects all hosts rows for this id. Each of them goes through the steps
                        // below in turn, so when there are several rows, host ends up as the one
                        // built from the last row.
                        var dr = dt.AsEnumerable().Where(d => d.Field<int>("host_id") == itm.hid).CopyToDataTable();
                        foreach (DataRow hostRow in dr.Rows)
                        {
                            // get host
                            host = model.Init(hostRow);

                            // get params
                            var rows = hostparams.AsEnumerable().Where((row) => row.Field<int>("param_host") == itm.hid);
                            // CopyToDataTable throws when the sequence holds no rows, so each
                            // child lookup is guarded by Any(). A host with no rows in a child
                            // table keeps that property as model.Init left it.
                            if (rows.Any())
                            {
                                var dtParms = rows.CopyToDataTable();
                                host.hostDefaults = createParamDict(dtParms);
                            }

                            // get pairs
                            rows = hostpar.AsEnumerable().Where(row => row.Field<int>("hostparmhostid") == itm.hid);
                            if (rows.Any())
                            {
                                var drhostparm = rows.CopyToDataTable();
                                // Only the first matching hostparameters row is used, even if the
                                // table holds several for this host.
                                host.parms = createHostParams(drhostparm.Rows[0]);
                            }

                            // The device is looked up in DeviceModel's cache, so that cache must
                            // already be loaded for hosts to get linked. When no device matches,
                            // device, host_guid, dev_name and dev_location are left as Init set
                            // them.
                            var devDto = DeviceModel.Persistent.Find(d => d.dev_id == host.host_devid);
                            if (devDto != null)
                            {
                                host.device = devDto;

                                // This patches up some legacy formats
                                host.host_guid = devDto.dev_guid;
                                host.dev_name = devDto.dev_name;
                                host.dev_location = devDto.dev_location;
                            }

                            // get orders
                            rows = orders.AsEnumerable().Where(row => row.Field<int>("hxo_host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_order = createHxOrders(dh);
                            }

                            // get host results
                            rows = results.AsEnumerable().Where(row => row.Field<int>("hxr_host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_result = createHxResults(dh);
                            }

                            // get panels
                            rows = panels.AsEnumerable().Where(row => row.Field<int>("hxp_host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_panel = createHxPanels(dh);
                            }

                            // get race
                            rows = races.AsEnumerable().Where(row => row.Field<int>("host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_race = createHxRaces(dh);
                            }

                            // get relationship
                            rows = relationship.AsEnumerable().Where(row => row.Field<int>("hxrel_host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_relationship = createHxRelpationships(dh);
                            }

                            // get doctors
                            rows = doctors.AsEnumerable().Where(row => row.Field<int>("hxd_host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_doctor = createHxDoctors(dh);
                            }

                            // get locations
                            rows = locs.AsEnumerable().Where(row => row.Field<int>("host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_location = createHxLocations(dh);
                            }

                            // get techCode
                            rows = techcodes.AsEnumerable().Where(row => row.Field<int>("hxt_host") == itm.hid);
                            if (rows.Any())
                            {
                                var dh = rows.CopyToDataTable();
                                host.x_techcode = createHxTech(dh);
                            }

                            // Back-link from the device to this host, so code that holds only the
                            // device can reach the host and its child lists.
                            if (host.device != null)
                                host.device.host = host;

                        }
                    }

                    // The new cache is a copy of the working list. A failure before this point
                    // leaves Persistent as it was.
                    Persistent = model.lDto.ToList();

                    return Persistent;
                }
            }
            catch (Exception Ex)
            {
                // On any failure the caller gets a new empty list, not the cache. The error text
                // goes both to the log and to Status.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "HostModel-Persistent", Ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "HostModel-Persistent, " + Ex.Message;
                return new List<HostDto>();
            }
        }
        public static HostDto FromDataRow(DataRow dr)
        {
            // Looks up the cached host whose host_id equals the row's host_id, and returns null
            // when none is cached.
            return Persistent.Find(p => p.host_id == dr.ToInt("host_id"));
        }
        public static List<HostDto> ReadHosts(int? Facility_)
        {
            // Always give the facility
            if (Facility_ == null) return Persistent;
            // A null facility returns the cache list itself, not a copy, so changes to the
            // returned list change the cache. A facility value returns a new filtered list,
            // possibly empty.
            return Persistent.FindAll(h => h.dev_facility == Facility_);
        }
        /// <summary>
        /// Returns the hosts flagged host_auto, optionally narrowed to one facility. FindAll always
        /// returns a new list, possibly empty.
        /// </summary>
        public static List<HostDto> AutoReporting(int? facility_ = null)
        {
            if (facility_ == null)
                return Persistent.FindAll(h => h.host_auto);
            else
                return Persistent.FindAll(h => h.host_auto && h.dev_facility == facility_);
        }
        /// <summary>
        /// Returns the first cached host with this device id, or null when none matches.
        /// </summary>
        public static HostDto FromDevice(int? device_)
        {
            return Persistent.Find(p => p.host_devid == device_);
        }
        public static HostDto FromGuid(string guid_)
        {
            // Compares against the linked device's dev_guid, not host_guid. Each host scanned
            // before the match therefore needs its device set.
            return Persistent.Find(p => p.device.dev_guid == guid_);
        }
        public static HostDto FromId(int? id_)
        {
            // Returns null when no cached host has this id.
            return Persistent.Find(p => p.host_id == id_);
        }
        /// <summary>
        /// Deletes every row tied to the host in the child and cross-reference tables, then the
        /// hosts row, then has DeviceModel delete the device. An exception stops the sequence at
        /// the failing statement and is recorded in Status.
        /// </summary>
        public static void Delete(HostDto host_)
        {
            try
            {
                Status = new DataBaseStatus();

                // The host id and device id are placed straight into the SQL text. The soutlist
                // and ooutlist rows are keyed by the device id, so host_.device must be set.
                using (var dbSQL = new MySqlClientProxy())
                {
                    // delete doc
                    dbSQL.Delete($@"Delete From hxorder where hxo_host={host_.host_id}");

                    // delete any results
                    dbSQL.Delete($@"Delete From hxresults where hxr_host={host_.host_id}");

                    // delete any doctors
                    dbSQL.Delete($"Delete From hxdoctors where hxd_host={host_.host_id}");

                    // delete any locs
                    dbSQL.Delete($"Delete From hxlocations where host={host_.host_id}");

                    // delete any xrefs
                    dbSQL.Delete($"Delete From xrptodocloc where xdl_rpid={host_.host_id}");

                    // delete any panels
                    dbSQL.Delete($"Delete From hxpanel where hxp_host={host_.host_id}");

                    // delete any techcodes
                    dbSQL.Delete($"Delete From hxtech where hxt_host={host_.host_id}");

                    // delete any Relationship
                    dbSQL.Delete($"Delete From hxrelationship where hxrel_host={host_.host_id}");

                    // delete params
                    dbSQL.Delete($"Delete From hostparam where param_host={host_.host_id}");

                    // delete parameters
                    dbSQL.Delete($"Delete From hostparameters where hostparmhostid={host_.host_id}");

                    // delete hl7rules
                    dbSQL.Delete($"Delete From hl7rules where hl7_host={host_.host_id}");

                    // delete soutlist
                    dbSQL.Delete($"Delete From soutlist where so_Devid = {host_.device.dev_id}");

                    // delete Ootlis
                    dbSQL.Delete($"Delete From ooutlist Where oo_devid={host_.device.dev_id}");

                    // delete host
                    dbSQL.Delete($"Delete From hosts where host_id={host_.host_id}");

                    // The device goes last, after the host rows that refer to it are gone.
                    DeviceModel.Delete(host_.device);
                }
            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "HostModel-Delete", Ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "HostModel-Delete, " + Ex.Message;
            }
        }
        public static DataTable ToDataTable(string name = "")
        {
            // Returns a snapshot of the cache as a DataTable with the given name.
            return Persistent.ToDataTable(name);
        }
        /// <summary>
        /// Saves a host based on its Status: New inserts, Dirty updates, and any other status runs
        /// no query and still returns true. fHostOnly skips the child lists but not the document
        /// and location links. Returns false when the hosts insert or update fails, or when an
        /// exception is caught.
        /// </summary>
        public static bool InsertOrUpdate(HostDto host_, bool fHostOnly = false)
        {
            try
            {
                using (var dbSQL = new MySqlClientProxy())
                {
                    switch (host_.Status)
                    {
                        case eStatus.New:
                            // The timestamp is set before the query is built, so the stored
                            // lastmodified matches the DTO and the next incremental read picks the
                            // row up.
                            host_.lastmodified = DateTime.Now;
                            // Insert returns the new host id. Zero or less counts as failure, and
                            // the method then returns false without touching the cache or the
                            // child lists.
                            host_.host_id = dbSQL.Insert(setupHostQuery(host_, dbSQL, "Insert Into hosts "));
                            if (host_.host_id > 0)
                            {
                                // Status changes to Existing before the child writes, so a later
                                // save of this same object takes the Dirty or no-op path instead
                                // of inserting again.
                                host_.Status = eStatus.Existing;
                                
                                // The links are written only after the id is known, because each
                                // new entry takes host_id as its xdl_rpid.
                                InsertOrUpdateDocsLocs(host_, host_.docList, dbSQL);

                                InsertOrUpdateDocsLocs(host_, host_.docList, dbSQL);
                                // The cache holds this same object. Status changes made later by
                                // writeHostLists therefore show up in the cached entry too.
                                AddPersistent(host_);
                                if (!fHostOnly)
                                    writeHostLists(host_, dbSQL);
                            }
                            else return false;
                            break;
                        case eStatus.Dirty:
                            host_.lastmodified = DateTime.Now;
                            // Passing fNew as false appends the Where host_id clause, so only this
                            // host's row is updated.
                            if (dbSQL.Update(setupHostQuery(host_, dbSQL, @"Update hosts ", false)))
                            {
                                InsertOrUpdateDocsLocs(host_, host_.docList, dbSQL);

                                InsertOrUpdateDocsLocs(host_, host_.docList, dbSQL);

                                // Replaces the cached entry that has the same host_id with this
                                // object, re-sorts the cache and broadcasts the change.
                                UpdatePersistent(host_);
                                if (!fHostOnly)
                                    writeHostLists(host_, dbSQL);
                            }
                            else return false;
                            break;
                    }
                    return true;
                }
            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "HostModel-InsertOrUpdate", Ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "HostModel-InsertOrUpdate, " + Ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Maps each relationship row to a DTO marked Existing. writeHxRelationship skips such
        /// entries until their status is changed to New or Dirty.
        /// </summary>
        internal static List<HxRelationshipDto> createHxRelpationships(DataTable dt)
        {
            var lst = new List<HxRelationshipDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var v = new HxRelationshipDto
                {
                    hxrel_host = dr.ToInt("hxrel_host", true),
                    hxrel_code = dr.ToDbString("hxrel_code"),
                    hxrel_relid = dr.ToInt("hxrel_relid", true),
                    Status = eStatus.Existing
                };

                lst.Add(v);
            }

            return lst;

        }
        /// <summary>
        /// Race rows carry their own idx column, which setupHxRaceQuery uses as the update key.
        /// </summary>
        internal static List<hxRaceDto> createHxRaces(DataTable dt)
        {
            var lst = new List<hxRaceDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var v = new hxRaceDto
                {
                    idx = dr.ToInt("idx", true),
                    host = dr.ToInt("host", true),
                    code = dr.ToDbString("code"),
                    raceid = dr.ToInt("raceid", true),
                    Status = eStatus.Existing
                };

                lst.Add(v);
            }

            return lst;

        }
        /// <summary>
        /// Doctor links for a host, marked Existing. Updates later match on the host together with
        /// hxd_docid.
        /// </summary>
        internal static List<hxDoctorDto> createHxDoctors(DataTable dt)
        {
            var lst = new List<hxDoctorDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var d = new hxDoctorDto()
                {
                    hxd_host = dr.ToInt("hxd_host", true),
                    hxd_code = dr.ToDbString("hxd_code"),
                    hxd_docid = dr.ToInt("hxd_docid", true),
                    Status = eStatus.Existing
                };

                lst.Add(d);
            }
            return lst;
        }
        /// <summary>
        /// Location rows keep idx, which is the key setupHxLocationQuery uses for updates.
        /// </summary>
        internal static List<hxLocationDto> createHxLocations(DataTable dt)
        {
            var lst = new List<hxLocationDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var d = new hxLocationDto()
                {
                    idx = dr.ToInt("idx", true),
                    host = dr.ToInt("host", true),
                    code = dr.ToDbString("code"),
                    locid = dr.ToInt("locid", true),
                    Status = eStatus.Existing
                };

                lst.Add(d);
            }
            return lst;
        }
        /// <summary>
        /// Tech code links, marked Existing. On update a row is identified by hxt_UID together with
        /// the host id.
        /// </summary>
        internal static List<HxTechCodeDto> createHxTech(DataTable dt)
        {
            var lst = new List<HxTechCodeDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var v = new HxTechCodeDto
                {
                    hxt_host = dr.ToInt("hxt_host", true),
                    hxt_code = dr.ToDbString("hxt_code"),
                    hxt_UID = dr.ToInt("hxt_UID", true),
                    Status = eStatus.Existing
                };

                lst.Add(v);
            }

            return lst;

        }
        /// <summary>
        /// Panel links, marked Existing. The host with hxp_pid identifies the row on update;
        /// hxp_code and hxp_order are plain values.
        /// </summary>
        internal static List<HxPanelDto> createHxPanels(DataTable dt)
        {
            var lst = new List<HxPanelDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var v = new HxPanelDto
                {
                    hxp_host = dr.ToInt("hxp_host", true),
                    hxp_code = dr.ToDbString("hxp_code"),
                    hxp_order = dr.ToInt("hxp_order", true),
                    hxp_pid = dr.ToInt("hxp_pid", true),
                    Status = eStatus.Existing
                };

                lst.Add(v);
            }

            return lst;

        }
        /// <summary>
        /// Order links, marked Existing. The host with hxo_tsid identifies the row on update.
        /// </summary>
        internal static List<HxOrderDto> createHxOrders(DataTable dt)
        {
            var lst = new List<HxOrderDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var v = new HxOrderDto
                {
                    hxo_host = dr.ToInt("hxo_host", true),
                    hxo_code = dr.ToDbString("hxo_code"),
                    hxo_order = dr.ToInt("hxo_order", true),
                    hxo_tsid = dr.ToInt("hxo_tsid", true),
                    Status = eStatus.Existing
                };

                lst.Add(v);
            }

            return lst;

        }
        /// <summary>
        /// Result links, marked Existing. The host with hxr_rsid identifies the row on update.
        /// </summary>
        internal static List<hxResultDto> createHxResults(DataTable dt)
        {
            var lst = new List<hxResultDto>();

            foreach (DataRow dr in dt.Rows)
            {
                var v = new hxResultDto
                {
                    hxr_host = dr.ToInt("hxr_host", true),
                    hxr_code = dr.ToDbString("hxr_code"),
                    hxr_order = dr.ToInt("hxr_order", true),
                    hxr_rsid = dr.ToInt("hxr_rsid", true),
                    Status = eStatus.Existing
                };

                lst.Add(v);
            }

            return lst;
        }
        /// <summary>
        /// Builds a host's parameter set from one hostparameters row. The connection, name type and
        /// extension type columns hold integers that are cast straight to their enums. By C# rules,
        /// an integer outside an enum's named values still gives a value of that enum type.
        /// </summary>
        internal static HostParametersDto createHostParams(DataRow dr)
        {
            var parms = new HostParametersDto
            {
                hostparmhostid = dr.ToInt("hostparmhostid", true),
                hostparmencoding = dr.ToDbString("hostparmencoding"),
                hostparmsendapp = dr.ToDbString("hostparmsendapp"),
                hostparmsendfacility = dr.ToDbString("hostparmsendfacility"),
                hostparmrecapp = dr.ToDbString("hostparmrecapp"),
                hostparmrecfacility = dr.ToDbString("hostparmrecfacility"),
                hostparmtest = dr.ToDbString("hostparmtest"),
                hostparmack = dr.ToBool("hostparmack"),
                hostparmconnection = (HostConnection)dr.ToInt("hostparmconnection", true),
                hostparmpath = dr.ToDbString("hostparmpath"),
                hostparmnametype = (HostFileType)dr.ToInt("hostparmnametype", true),
                hostparmexttype = (HostFileType)dr.ToInt("hostparmexttype", true),
                hostparmextname = dr.ToDbString("hostparmextname"),
                hostparmip = dr.ToDbString("hostparmip"),
                hostparmport = dr.ToDbString("hostparmport"),
                hostparmorc = dr.ToBool("hostparmorc"),
                hostparmAttrib = dr.ToInt("hostparmAttrib", true),
                hostparmLastName = dr.ToInt("hostparmLastName", true),
                hostparmFirstName = dr.ToInt("hostparmFirstName", true),
                hostparmlabel = dr.ToInt("hostparmlabel", true),
                Status = eStatus.Existing
            };

            return parms;
        }
        /// <summary>
        /// Maps a hosts row to a HostDto marked Existing. Direction and type are integer columns
        /// cast to enums. Device fields and child lists are not set here.
        /// </summary>
        internal static HostDto createHost(DataRow dr)
        {
            var Host = new HostDto
            {
                host_attributes = dr.ToInt("host_attributes", true),
                host_auto = dr.ToBool("host_auto"),
                host_devid = dr.ToInt("host_devid", true),
                host_dir = (HostDirection)dr.ToInt("host_dir", true),
                host_type = (HostType)dr.ToInt("host_type", true),
                host_dt = dr.DbToDateTime("host_dt"),
                host_group = dr.ToDbString("host_group"),
                host_id = dr.ToInt("host_id", true),
                lastmodified = dr.DbToDateTime("lastmodified"),
                Status = eStatus.Existing
            };

            return Host;
        }
        /// <summary>
        /// Turns hostparam rows into a key/value dictionary, adding one entry per row from
        /// param_key and param_Value.
        /// </summary>
        internal static xParamDictionary createParamDict(DataTable dt)
        {
            var dict = new xParamDictionary();

            foreach (DataRow r in dt.Rows)
                dict.Add(r.ToDbString("param_key"), r.ToDbString("param_Value"));

            return dict;
        }
        /// <summary>
        /// Each add re-sorts the whole cache by dev_name, which is copied from the device during
        /// reads, and tells listeners about a HOST change.
        /// </summary>
        static void AddPersistent(HostDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort((x, y) => x.dev_name.CompareTo(y.dev_name));
            PersistentBroadcast.Broadcast(kvPersistent.HOST);
        }

        /// <summary>
        /// Removes the entry by reference and tells listeners about the change.
        /// </summary>
        static void DeletePersistent(HostDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.HOST);
        }
        /// <summary>
        /// Replaces by host_id: the old entry is found and removed, then the new object goes
        /// through AddPersistent. When nothing matches, old_ is null, Remove finds nothing, and
        /// this acts as a plain add.
        /// </summary>
        static void UpdatePersistent(HostDto dto_)
        {
            HostDto old_ = Persistent.Find(l => l.host_id == dto_.host_id);
            Persistent.Remove(old_);
            AddPersistent(dto_);
        }
        /// <summary>
        /// Builds the column list shared by INSERT and UPDATE, using MySQL's INSERT ... SET form so
        /// one builder serves both. Each column's value comes from a SetAndAdd call given a
        /// parameter name and the DTO field. With fNew false a Where host_id clause is appended,
        /// giving for example "Update hosts  Set host_devid = ... ,lastmodified = ... Where host_id
        /// = ...".
        /// </summary>
        internal static string setupHostQuery(HostDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set host_devid = " + dbSQL.SetAndAdd("@Devid", Dto.host_devid, dbSQL);
            sQuery = sQuery + @" ,host_type =  " + dbSQL.SetAndAdd("@Type", Dto.host_type, dbSQL);
            sQuery = sQuery + @" ,host_dir =  " + dbSQL.SetAndAdd("@Direction", Dto.host_dir, dbSQL);
            sQuery = sQuery + @" ,host_group =  " + dbSQL.SetAndAdd("@Group", Dto.host_group, dbSQL);
            sQuery = sQuery + @" ,host_attributes =  " + dbSQL.SetAndAdd("@Attributes", Dto.host_attributes, dbSQL);
            sQuery = sQuery + @" ,host_auto =  " + dbSQL.SetAndAdd("@Auto", Dto.host_auto, dbSQL);
            sQuery = sQuery + @" ,host_dt =  " + dbSQL.SetAndAdd("@DTime", Dto.host_dt, dbSQL);
            sQuery = sQuery + @" ,lastmodified =  " + dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified, dbSQL);

            if (!fNew)
                sQuery = sQuery + @" Where host_id =  " + dbSQL.SetAndAdd("@IDX", Dto.host_id, dbSQL);
            return sQuery;
        }
        /// <summary>
        /// Writes the eight child lists in a fixed order. Each writer only touches entries whose
        /// Status is not Existing, so a host with no pending child changes costs no queries.
        /// </summary>
        internal static void writeHostLists(HostDto host_, MySqlClientProxy dbSQL)
        {
            writeHxOrder(host_, dbSQL);
            writeHxPanel(host_, dbSQL);
            writeHxResults(host_, dbSQL);
            writeHxDoctor(host_, dbSQL);
            writeHxLocation(host_, dbSQL);
            writeHxRace(host_, dbSQL);
            writeHxRelationship(host_, dbSQL);
            writeHxTechCode(host_, dbSQL);
        }
        internal static void writeHxTechCode(HostDto host_, MySqlClientProxy dbSQL)
        {
            // Only New and Dirty entries get a query. An entry whose insert or update fails keeps
            // its status, so the next save tries it again.
            var lDto = host_.x_techcode.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        // New tech codes take the parent's host_id. For a host inserted in the
                        // same save, that id was assigned only a moment earlier.
                        Dto.hxt_host = host_.host_id;
                        if (dbSQL.Insert(setHxTechCodeQuery(Dto, dbSQL, "Insert Into hxtech ")) > 0)
                            Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setHxTechCodeQuery(Dto, dbSQL, @"Update hxtech ", false)))
                            Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        internal static string setHxTechCodeQuery(HxTechCodeDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set hxt_Host = " + dbSQL.SetAndAdd("@HostID", Dto.hxt_host, dbSQL);
            sQuery = sQuery + @" ,hxt_UID =  " + dbSQL.SetAndAdd("@Uid", Dto.hxt_UID, dbSQL);
            sQuery = sQuery + @" ,hxt_code =  " + dbSQL.SetAndAdd("@Code", Dto.hxt_code, dbSQL);

            if (!fNew)
                sQuery += " Where hxt_Host = @HostID AND hxt_UID = @Uid";
            return sQuery;
        }
        /// <summary>
        /// Writes pending order links, stamping New ones with the host id before insert.
        /// </summary>
        internal static void writeHxOrder(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_order.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        Dto.hxo_host = host_.host_id;
                        dbSQL.Insert(setHxOrderQuery(Dto, dbSQL, "Insert Into hxorder "));
                        Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setHxOrderQuery(Dto, dbSQL, @"Update hxorder ", false)))
                            Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        /// <summary>
        /// Writes pending panel links. New entries take the host id, and a status changes to
        /// Existing only when its query reports success.
        /// </summary>
        internal static void writeHxPanel(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_panel.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        Dto.hxp_host = host_.host_id;
                        if (dbSQL.Insert(setHxPanelQuery(Dto, dbSQL, "Insert Into hxpanel ")) > 0)
                            Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setHxPanelQuery(Dto, dbSQL, @"Update hxpanel ", false)))
                            Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        /// <summary>
        /// The update matches host and hxp_pid through the same parameters used in SET, so only
        /// hxp_code and hxp_order change.
        /// </summary>
        internal static string setHxPanelQuery(HxPanelDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set hxp_host = " + dbSQL.SetAndAdd("@HostID", Dto.hxp_host, dbSQL);
            sQuery = sQuery + @" ,hxp_pid =  " + dbSQL.SetAndAdd("@Pid", Dto.hxp_pid, dbSQL);
            sQuery = sQuery + @" ,hxp_code =  " + dbSQL.SetAndAdd("@Code", Dto.hxp_code, dbSQL);
            sQuery = sQuery + @" ,hxp_order =  " + dbSQL.SetAndAdd("@Order", Dto.hxp_order, dbSQL);

            if (!fNew)
                sQuery += " Where hxp_host = @HostID AND hxp_pid = @Pid";
            return sQuery;
        }
        /// <summary>
        /// Writes pending relationship links with the same New and Dirty handling as the other list
        /// writers.
        /// </summary>
        internal static void writeHxRelationship(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_relationship.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        if (dbSQL.Insert(setHxRelationshipQuery(Dto, dbSQL, "Insert Into hxrelationship ")) > 0)
                            Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setHxRelationshipQuery(Dto, dbSQL, @"Update hxrelationship ", false)))
                            Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        /// <summary>
        /// The update key is the host plus hxrel_relid, both taken from the SET parameters, so only
        /// hxrel_code changes.
        /// </summary>
        internal static string setHxRelationshipQuery(HxRelationshipDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set hxrel_Host = " + dbSQL.SetAndAdd("@HostID", Dto.hxrel_host, dbSQL);
            sQuery = sQuery + @" ,hxrel_relid =  " + dbSQL.SetAndAdd("@RelId", Dto.hxrel_relid, dbSQL);
            sQuery = sQuery + @" ,hxrel_code =  " + dbSQL.SetAndAdd("@Code", Dto.hxrel_code, dbSQL);

            if (!fNew)
                sQuery += " Where hxrel_Host = @HostID AND hxrel_relid = @RelId";
            return sQuery;
        }
        /// <summary>
        /// The order key is the host plus hxo_tsid. An update changes only hxo_code and hxo_order.
        /// </summary>
        internal static string setHxOrderQuery(HxOrderDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set hxo_host = " + dbSQL.SetAndAdd("@Host", Dto.hxo_host, dbSQL);
            sQuery = sQuery + @" ,hxo_tsid =  " + dbSQL.SetAndAdd("@Tsid", Dto.hxo_tsid, dbSQL);
            sQuery = sQuery + @" ,hxo_code =  " + dbSQL.SetAndAdd("@Code", Dto.hxo_code, dbSQL);
            sQuery = sQuery + @" ,hxo_order =  " + dbSQL.SetAndAdd("@Order", Dto.hxo_order, dbSQL);

            if (!fNew)
                sQuery += " Where hxo_host = @Host AND hxo_tsid = @Tsid";
            return sQuery;
        }
        /// <summary>
        /// Writes pending result links. New entries take the host id, and a status changes only on
        /// a successful query.
        /// </summary>
        internal static void writeHxResults(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_result.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        Dto.hxr_host = host_.host_id;
                        if (dbSQL.Insert(setHxResultsQuery(Dto, dbSQL, "Insert Into hxresults ")) > 0)
                            Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setHxResultsQuery(Dto, dbSQL, @"Update hxresults ", false)))
                            Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        /// <summary>
        /// The result key is the host plus hxr_rsid, so an update changes only hxr_code and
        /// hxr_order.
        /// </summary>
        internal static string setHxResultsQuery(hxResultDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set hxr_host = " + dbSQL.SetAndAdd("@Host", Dto.hxr_host, dbSQL);
            sQuery = sQuery + @" ,hxr_rsid =  " + dbSQL.SetAndAdd("@Rsid", Dto.hxr_rsid, dbSQL);
            sQuery = sQuery + @" ,hxr_code =  " + dbSQL.SetAndAdd("@Code", Dto.hxr_code, dbSQL);
            sQuery = sQuery + @" ,hxr_order =  " + dbSQL.SetAndAdd("@Order", Dto.hxr_order, dbSQL);

            if (!fNew)
                sQuery += " Where hxr_host = @Host AND hxr_rsid = @Rsid";
            return sQuery;
        }
        /// <summary>
        /// Writes pending doctor links, stamping New ones with the host id before insert.
        /// </summary>
        internal static void writeHxDoctor(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_doctor.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        Dto.hxd_host = host_.host_id;
                        if (dbSQL.Insert(setupHxDoctorQuery(Dto, dbSQL, "Insert Into hxdoctors ")) > 0)
                            Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        dbSQL.Update(setupHxDoctorQuery(Dto,
                        dbSQL, @"Update hxdoctors ",
                        false)
                        );
                        Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        /// <summary>
        /// The doctor key is the host plus hxd_docid, reused from the SET list, so an update
        /// changes only hxd_code.
        /// </summary>
        internal static string setupHxDoctorQuery(hxDoctorDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set hxd_host = " + dbSQL.SetAndAdd("@Host", Dto.hxd_host, dbSQL);
            sQuery = sQuery + @" ,hxd_docid =  " + dbSQL.SetAndAdd("@Docid", Dto.hxd_docid, dbSQL);
            sQuery = sQuery + @" ,hxd_code =  " + dbSQL.SetAndAdd("@Code", Dto.hxd_code, dbSQL);

            if (!fNew)
                sQuery += " Where hxd_host = @Host AND hxd_docid = @Docid";
            return sQuery;
        }
        /// <summary>
        /// Writes pending race entries. New entries take the host id, and a status changes only on
        /// a successful query.
        /// </summary>
        internal static void writeHxRace(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_race.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        Dto.host = host_.host_id;
                        if (dbSQL.Insert(setupHxRaceQuery(Dto, dbSQL, "Insert Into hxraces ")) > 0)
                            Dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setupHxRaceQuery(Dto,
                            dbSQL, @"Update hxraces ",
                            false)))
                        {
                            Dto.Status = eStatus.Existing;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Races are updated by their idx rather than by host and race id, so host, raceid and code
        /// can all change in one update.
        /// </summary>
        internal static string setupHxRaceQuery(hxRaceDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set host = " + dbSQL.SetAndAdd("@Host", Dto.host, dbSQL);
            sQuery = sQuery + @" ,raceid =  " + dbSQL.SetAndAdd("@RaceId", Dto.raceid, dbSQL);
            sQuery = sQuery + @" ,code =  " + dbSQL.SetAndAdd("@Code", Dto.code, dbSQL);

            if (!fNew)
                sQuery = sQuery + @" Where idx = " + dbSQL.SetAndAdd("@IDX", Dto.idx, dbSQL);
            return sQuery;
        }
        /// <summary>
        /// Writes pending location entries. New entries take the host id, and a status changes only
        /// on a successful insert or update.
        /// </summary>
        internal static void writeHxLocation(HostDto host_, MySqlClientProxy dbSQL)
        {
            var lDto = host_.x_location.FindAll(upd => upd.Status != eStatus.Existing);
            foreach (var Dto in lDto)
            {
                switch (Dto.Status)
                {
                    case eStatus.New:
                        Dto.host = host_.host_id;
                        if (dbSQL.Insert(setupHxLocationQuery(Dto, dbSQL,
                            "Insert Into hxlocations ")) > 0)
                        {
                            Dto.Status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(setupHxLocationQuery(Dto, dbSQL, @"Update hxlocations ", false)))
                            Dto.Status = eStatus.Existing;
                        break;
                }
            }
        }
        /// <summary>
        /// Locations, like races, are updated by idx, so host, locid and code can all be changed.
        /// </summary>
        internal static string setupHxLocationQuery(hxLocationDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + @" Set host = " + dbSQL.SetAndAdd("@Host", Dto.host, dbSQL);
            sQuery = sQuery + @" ,locid =  " + dbSQL.SetAndAdd("@LocId", Dto.locid, dbSQL);
            sQuery = sQuery + @" ,code =  " + dbSQL.SetAndAdd("@Code", Dto.code, dbSQL);

            if (!fNew)
                sQuery = sQuery + @" Where idx = " + dbSQL.SetAndAdd("@IDX", Dto.idx, dbSQL);
            return sQuery;
        }
        /// <summary>
        /// Handles the document and location link rows for a host. New entries are stamped with the
        /// host id and inserted, and become Existing when the insert returns a positive id. Delete
        /// entries are removed by matching all three key columns. Entries with any other status run
        /// no query.
        /// </summary>
        internal static void InsertOrUpdateDocsLocs(HostDto host_, List<rDocLocDto> items, MySqlClientProxy dbSQL)
        {
            foreach (var dl in items)
            {
                switch (dl.Status)
                {
                    case eStatus.New:
                        dl.xdl_rpid = host_.host_id;
                        if (dbSQL.Insert(SetDocLocQuery("Insert Into xrptodocloc ", dbSQL, dl)) > 0)
                            dl.Status = eStatus.Existing;
                        break;
                    case eStatus.Delete:
                        // A delete needs only a Where clause, so its parameters are added directly
                        // with AddWithValue instead of through SetDocLocQuery. The names match the
                        // ones the insert path uses.
                        string sQuery = @"Delete From xrptodocloc
                                Where xdl_rpid=@Rpid AND xdl_type = @Type AND xdl_dlid = @ID";
                        dbSQL.AddWithValue("@Rpid", dl.xdl_rpid, eStringAfiOptions.NotSet);
                        dbSQL.AddWithValue("@Type", dl.xdl_type, eStringAfiOptions.NotSet);
                        dbSQL.AddWithValue("@ID", dl.xdl_dlid, eStringAfiOptions.NotSet);
                        dbSQL.Delete(sQuery);
                        break;
                }
            }

        }
        /// <summary>
        /// Uses the same SET builder pattern as the other tables. With fNew false the Where clause
        /// matches all three columns, which are also the only columns set.
        /// </summary>
        internal static string SetDocLocQuery(string sQuery, MySqlClientProxy dbSQL, rDocLocDto Dto, bool fNew = true)
        {
            sQuery = sQuery + @" Set xdl_rpid = " + dbSQL.SetAndAdd("@Rpid", Dto.xdl_rpid, dbSQL);
            sQuery = sQuery + @" ,xdl_type =  " + dbSQL.SetAndAdd("@Type", Dto.xdl_type, dbSQL);
            sQuery = sQuery + @" ,xdl_dlid =  " + dbSQL.SetAndAdd("@ID", Dto.xdl_dlid, dbSQL);

            if (!fNew)
                sQuery += " Where xdl_rpid = @Rpid AND xdl_type = @Type AND xdl_dlid=@ID";
            return sQuery;
        }
    }
}
