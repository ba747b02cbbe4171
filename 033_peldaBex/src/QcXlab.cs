/*
 * Keeps an in-memory cache of report printers, read from the reportprinters table joined with its
 * doctor and location cross-reference rows, and writes changes back through that cache.
 * ReadPersistent fetches rows changed since the last read and groups the joined rows per printer.
 * It builds one dto per group with the row-based Init, adds doctor and location links with
 * createXref and links each printer to its device from DeviceModel.Persistent. InsertOrUpdate
 * switches on the dto's Status to insert, update or delete, then updates Persistent and broadcasts
 * the change. Every lookup helper searches Persistent, so it sees only what the last read or write
 * left there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    //*--------------------------------- Dto -------------------------------------
    public class ReportPrinterDto
    {
        public int? rpd_id { get; set; } = null;
        public int? rpd_devid { get; set; } = null;
        public bool rpd_auto { get; set; } = false;
        /// <summary>
        /// Defaults to 0 rather than null, so a new dto writes a 0 flags value unless the caller
        /// sets one.
        /// </summary>
        public int? rpd_flags { get; set; } = 0;
        public DateTime rpd_dt { get; set; } = DateTime.MinValue;
        public string rpd_regname { get; set; } = string.Empty;
        public string rpd_regvalue { get; set; } = string.Empty;
        public bool rpd_regset { get; set; } = false;
        public bool rpd_online { get; set; } = false;
        /// <summary>
        /// Defaults to the creation time, and setQuery writes it, so a new or updated row carries
        /// this value into the lastmodified column that ReadPersistent filters on.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.Now;

        /// <summary>
        /// Drives InsertOrUpdate: New inserts, Dirty updates, Delete removes; rows loaded from the
        /// database are marked Existing, which InsertOrUpdate writes nothing for.
        /// </summary>
        public eStatus Status { get; set; }

        /// <summary>
        /// Copied from the matched device; AddPersistent sorts the cache by it and MakeCbOptions
        /// shows it by default.
        /// </summary>
        public string dev_name { get; set; } = string.Empty;
        public int?   dev_facility { get; set; } = null;

        /// <summary>
        /// Filled by createXref according to xdl_type; InsertDocsLocs acts on each entry by its own
        /// Status when the printer is saved.
        /// </summary>
        public List<rDocLocDto> docList = new List<rDocLocDto>();
        public List<rDocLocDto> loclist = new List<rDocLocDto>();

        /// <summary>
        /// Found in DeviceModel.Persistent by rpd_devid; ReadPersistent sets the device's
        /// reportPrinter back to this dto, so the two point at each other.
        /// </summary>
        public DeviceDto device { get; set; }
        /// <summary>
        /// Negative rpd_id values (-2, -1, -3, -4) mark placeholder entries with facility -1;
        /// Select is the one MakeCbOptions adds when no options are passed.
        /// </summary>
        public static ReportPrinterDto Select = new ReportPrinterDto { rpd_id = -2, dev_name = "Select Report Printer", dev_facility = -1 };
        public static ReportPrinterDto New = new ReportPrinterDto { rpd_id = -1, dev_name = "New Report Printer", dev_facility = -1 };
        public static ReportPrinterDto Default = new ReportPrinterDto { rpd_id = -3, dev_name = "Default Report Printer", dev_facility = -1 };
        public static ReportPrinterDto None = new ReportPrinterDto { rpd_id = -4, dev_name = "", dev_facility = -1 };

    }
    
    /// <summary>
    /// One link from a printer to a doctor or a location, as one row of xrptodocloc; xdl_type
    /// decides which of the printer's two lists holds it.
    /// </summary>
    public class rDocLocDto
    {
        public int? xdl_rpid { get; set; } = null;
        public DocLocType xdl_type { get; set; }
        public int? xdl_dlid { get; set; } = null;
        public eStatus Status { get; set; }
    }

    //*--------------------------------- Model -------------------------------------
    public static class ReportPrinterModelExtensions
    {
        /// <summary>
        /// Appends one dto per table row to lDto without clearing earlier entries, and returns the
        /// same model so calls can chain. The device is looked up by rpd_devid for device, dev_name
        /// and dev_facility, so all three come from the same match.
        /// </summary>
        public static ReportPrinterModel Init(this ReportPrinterModel model_, System.Data.DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(
                    new ReportPrinterDto
                    {
                        rpd_id = dr.ToInt("rpd_id"),
                        rpd_devid = dr.ToInt("rpd_devid"),
                        rpd_auto = dr.ToBool("rpd_auto"),
                        rpd_flags = dr.ToInt("rpd_flags"),
                        rpd_dt = dr.DbToDateTime("rpd_dt"),
                        rpd_regname = dr.ToDbString("rpd_regname"),
                        rpd_regvalue = dr.ToDbString("rpd_regvalue"),
                        rpd_regset = dr.ToBool("rpd_regset"),
                        rpd_online = dr.ToBool("rpd_online"),
                        lastmodified = dr.DbToDateTime("lastmodified"),
                        Status = eStatus.Existing,
                        device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("rpd_devid")),
                        dev_name = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("rpd_devid")).dev_name,
                        dev_facility = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("rpd_devid")).dev_facility,
                    }
                );
            }
            return model_;
        }
        /// <summary>
        /// Builds a dto from a single row without adding it anywhere; unlike the table overload it
        /// leaves dev_name empty, so ReadPersistent copies the name from device afterwards.
        /// </summary>
        public static ReportPrinterDto Init(this ReportPrinterModel model_, System.Data.DataRow dr)
        {
            return new ReportPrinterDto
                    {
                        rpd_id = dr.ToInt("rpd_id"),
                        rpd_devid = dr.ToInt("rpd_devid"),
                        rpd_auto = dr.ToBool("rpd_auto"),
                        rpd_flags = dr.ToInt("rpd_flags"),
                        rpd_dt = dr.DbToDateTime("rpd_dt"),
                        rpd_regname = dr.ToDbString("rpd_regname"),
                        rpd_regvalue = dr.ToDbString("rpd_regvalue"),
                        rpd_regset = dr.ToBool("rpd_regset"),
                        rpd_online = dr.ToBool("rpd_online"),
                        lastmodified = dr.DbToDateTime("lastmodified"),
                        device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("rpd_devid")),
                        dev_facility = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("rpd_devid")).dev_facility,
                        Status = eStatus.Existing
                    };
        }

    }
    //*------------------------ Model ----------------------------------*
    public class ReportPrinterModel
    {
        public ReportPrinterDto Dto { get; set; }
        /// <summary>
        /// Working list that ReadPersistent starts from a copy of the cache, edits per changed
        /// printer and then publishes.
        /// </summary>
        public List<ReportPrinterDto> lDto { get; set; } = new List<ReportPrinterDto>();
        /// <summary>
        /// High-water mark of lastmodified from the last read; Reset returns it to MinValue so the
        /// next read fetches every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Shared static cache read by all lookups; ReadPersistent replaces the whole list, while
        /// the write path edits it in place.
        /// </summary>
        public static List<ReportPrinterDto> Persistent = new List<ReportPrinterDto>();
        /// <summary>
        /// Replaced with a fresh status at the start of each database call, and holds Error plus a
        /// message after a caught exception.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Together, the cleared list and MinValue mark make the next ReadPersistent a full reload.
        /// </summary>
        public static void Reset() 
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        /// <summary>
        /// On any exception this logs, sets Status to Error and returns a new empty list, leaving
        /// Persistent as it was.
        /// </summary>
        public static List<ReportPrinterDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    var model = new ReportPrinterModel();
                    // Changed rows replace their entries in a copy of the cached list, so an
                    // incremental read keeps the printers already loaded.
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }

                    // A printer with several links comes back as several rows, one per link; one
                    // with none comes back as a single row with null xdl columns. Rows with a NULL
                    // lastmodified match every time, and the >= comparison reads rows at the mark
                    // again.
                    string sQueryCondition = "Select * from reportprinters rp " +
                                        "LEFT JOIN xrptodocloc xpr ON xpr.xdl_rpid = rp.rpd_id " +
                                        "Where lastmodified IS NULL OR " +
                                        "lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "'";
                    DataTable dt = dbSQL.DtQuery(sQueryCondition);
                    if (dt.Rows.Count == 0)
                    {
                        // Nothing changed, so the cached list itself is returned unchanged.
                        return Persistent;
                    }
                    if (dt.Rows.Count > 0)
                    {
                        var ov = dt.Compute("MAX(lastmodified)", null);
                        // The next read starts from the newest time seen; for example rows at
                        // 10:00 and 10:05 set the mark to 10:05. If every lastmodified is NULL,
                        // MAX gives DBNull and the current time is used.
                        DbLastModified = (ov == DBNull.Value) ? DateTime.Now : (DateTime)ov;
                        // Groups the joined rows by printer id; a printer with two links gives one
                        // group of two rows.
                        foreach (var g in dt.Rows.Cast<DataRow>().GroupBy(r => r.ToInt("rpd_id")))
                        {
                            // Drops the old entry first so a changed printer replaces its cached
                            // copy instead of appearing twice.
                            model.lDto.RemoveAll(p => p.rpd_id == g.Key);
                            // The printer columns repeat on every row of the group, so the first
                            // row is enough to build the dto.
                            var dto = model.Init(g.First());
                            dto.dev_name = dto.device.dev_name;
                            // Clone copies only the schema; importing the group's rows into it
                            // lets createXref see this printer's links and no others.
                            var rows = dt.Clone();
                            foreach (var r in g)
                            {
                                rows.ImportRow(r);
                            }
                            createXref(rows, dto);
                            model.lDto.Add(dto);
                        }
                    }
                    // Runs over carried-over entries as well as rebuilt ones, so every cached
                    // device points at its current dto.
                    foreach (var dto in model.lDto)
                    {
                        dto.device.reportPrinter = dto;
                    }
                    // Publishes a copy, so later edits to the model's list do not reach the cache.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ReportPrinterModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ReportPrinterModel-Persistent, " + e.Message;
                return new List<ReportPrinterDto>();
            }
        }

        /// <summary>
        /// Matches the row's rpd_id against the cache and returns null when that printer isn't
        /// cached.
        /// </summary>
        public static ReportPrinterDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.rpd_id == dr.ToInt("rpd_id"));
        }

        /// <summary>
        /// Builds combo settings over the cached printers. Opts holds the ids of the extra entries:
        /// only Select (-2) when opts is null, otherwise each given entry's rpd_id, which must have
        /// a value. The three string parameters override the defaults only when they are non-empty.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<ReportPrinterDto> opts = null)
        {
            // FacilityCol and FacilityId pass the dto's facility column name and the caller's
            // facility to the control.
            var lcl = new ExCb
            {
                DisplayMember = "dev_name",
                ValueMember = "rpd_id",
                DropDownColumns = "dev_name",
                DropDownColumnsHeaders = "Name",
                FacilityCol = "dev_facility",
                FacilityId = facility
            };
            if (opts == null)
            {
                lcl.Opts = new List<int>() { ReportPrinterDto.Select.rpd_id.Value };
                lcl.Bs = ModelBs.MakeBs(Persistent, new List<ReportPrinterDto>() { ReportPrinterDto.Select });
            }
            else
            {
                var rid = new List<int>();
                foreach (var o in opts)
                {
                    rid.Add(o.rpd_id.Value);
                }
                lcl.Opts = rid;
                lcl.Bs = ModelBs.MakeBs(Persistent, opts);
            }
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                lcl.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                lcl.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                lcl.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return lcl;
        }
        /// <summary>
        /// Rows with a null xdl_type, such as the single row of a printer with no links, are
        /// skipped. Types other than Doctor and Location get a dto built but added to neither list.
        /// </summary>
        public static void createXref(DataTable dt, ReportPrinterDto dto_)
        {
            foreach (DataRow dr in dt.Rows)
            {
                if (dr.ToInt("xdl_type").HasValue)
                {
                    var sf = new rDocLocDto
                    {
                        xdl_rpid = dr.ToInt("xdl_rpid"),
                        xdl_type = (DocLocType)dr.ToInt("xdl_type").Value,
                        xdl_dlid = dr.ToInt("xdl_dlid"),
                        Status = eStatus.Existing
                    };
                    switch ((DocLocType)dr.ToInt("xdl_type").Value)
                    {
                        case DocLocType.Doctor:
                            dto_.docList.Add(sf);
                            break;
                        case DocLocType.Location:
                            dto_.loclist.Add(sf);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first printer whose device has this parent, or null when none matches.
        /// </summary>
        public static ReportPrinterDto ReadPrinterByParent(string parent_)
        {
            return Persistent.Find(d => d.device.dev_parent == parent_);
        }
        public static ReportPrinterDto ReadPrinterByDevId(int devid_)
        {
            return Persistent.Find(rp => rp.device.dev_id == devid_);
        }
        public static ReportPrinterDto FromAlias(string alias_)
        {
            return Persistent.Find(p => p.device.dev_alias == alias_);
        }
        /// <summary>
        /// Returns only online printers; None means any location, and any other location value
        /// gives an empty list.
        /// </summary>
        public static List<ReportPrinterDto> ReadPrinters(DeviceLocation location = DeviceLocation.None)
        {
            switch (location)
            {
                case DeviceLocation.None:
                    return Persistent.FindAll(rp => rp.rpd_online);  
                case DeviceLocation.Local:
                    return Persistent.FindAll(rp => rp.device.dev_location == DeviceLocation.Local && rp.rpd_online);
                case DeviceLocation.Remote:
                    return Persistent.FindAll(rp => rp.device.dev_location == DeviceLocation.Remote && rp.rpd_online);
                default:
                    return new List<ReportPrinterDto>();
            }
        }

        public static List<ReportPrinterDto> ReadReportPrinters(int? facility_)
        {
            // Without a facility the cache itself is returned, not a copy, so changes to the
            // result change Persistent.
            if (!facility_.HasValue)
            {
                return Persistent;
            }
            return Persistent.FindAll(d => d.dev_facility == facility_);
        }

        /// <summary>
        /// Compares against the device's name, not the dto's dev_name.
        /// </summary>
        public static bool ReportPrinterExists(string name_)
        {
            var rp = Persistent.Find(r => r.device.dev_name == name_);
            if (rp != null)
            {
                return true;
            }
            return false;
        }
        public static bool ReportPrinterAliasExists(string alias_)
        {
            var rp = Persistent.Find(r => r.device.dev_alias == alias_);
            if (rp != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the printer id after an insert or update, 0 after a delete and -1 on failure.
        /// Any other Status writes nothing and returns the current id. InsertDocsLocs rethrows, so
        /// a link failure also lands here as -1 after the printer row has been written.
        /// </summary>
        public static int InsertOrUpdate(ReportPrinterDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.rpd_id = dbSQL.Insert(setQuery(dto_, dbSQL, "Insert Into reportprinters ", true));
                            // A negative id from Insert means the row was not added, so link
                            // writes and the cache update are skipped.
                            if (dto_.rpd_id < 0)
                            {
                                return -1;
                            }
                            // Links are written only after the new id is known, because
                            // InsertDocsLocs stamps it onto new link rows.
                            InsertDocsLocs(dto_.docList, dto_.rpd_id);
                            InsertDocsLocs(dto_.loclist, dto_.rpd_id);
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dbSQL.Update(setQuery(dto_, dbSQL, "Update reportprinters ", false));
                            InsertDocsLocs(dto_.docList, dto_.rpd_id);
                            InsertDocsLocs(dto_.loclist, dto_.rpd_id);
                            UpdatePersistent(dto_);
                            break;
                        case eStatus.Delete:
                            // Link rows and the soutlist and ooutlist rows keyed by the device are
                            // removed before the printer row itself.
                            dbSQL.Delete($"Delete From xrptodocloc Where xdl_rpid={dto_.rpd_id}");
                            dbSQL.Delete($"Delete From soutlist Where so_devid={dto_.device.dev_id}");
                            dbSQL.Delete($"Delete From ooutlist Where oo_devid ={dto_.device.dev_id}");
                            dbSQL.Delete($"Delete From reportprinters where rpd_id={dto_.rpd_id}");
                            DeletePersistent(dto_);
                            return 0;
                    }
                    return dto_.rpd_id.Value;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ReportPrinterModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ReportPrinterModel-InsertOrUpdate, " + e.Message;
                return -1;
            }
        }
        /// <summary>
        /// Opens its own connection per call. Only New and Delete entries are written; Existing
        /// ones are left alone, and no entry's Status is changed afterwards.
        /// </summary>
        private static void InsertDocsLocs(List<rDocLocDto> items_, int? lpid_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    string sQuery = string.Empty;

                    foreach (var item in items_)
                    {
                        // Each item reuses the same parameter names (@RID, @Model, @Dlid), so the
                        // previous item's values are cleared first.
                        dbSQL.ClearParameters();

                        switch (item.Status)
                        {
                            case eStatus.New:
                                // A new link gets the parent printer's id here, which matters for
                                // a printer that has just been inserted.
                                item.xdl_rpid = lpid_;
                                dbSQL.Insert(SetXdlParams(item, dbSQL, "Insert Into xrptodocloc Set ", ","));
                                break;
                            case eStatus.Delete:
                                dbSQL.Delete(SetXdlParams(item, dbSQL, "Delete From xrptodocloc Where ", " And"));
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ReportPrinterModel-InsertDocsLocs", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ReportPrinterModel-InsertDocsLocs, " + e.Message;
                throw;
            }
        }

        /// <summary>
        /// Builds the same three column conditions for both statements: with "," they form an
        /// insert Set list, and with " And" they form a delete Where clause such as "xdl_rpid = …
        /// And xdl_type = … And xdl_dlid = …".
        /// </summary>
        private static string SetXdlParams(rDocLocDto Dto, MySqlClient.MySqlClientProxy dbSQL, string query_, string sep_)
        {
            query_ += " xdl_rpid = " + dbSQL.SetAndAdd("@RID", Dto.xdl_rpid, dbSQL);
            query_ += sep_ + " xdl_type = " + dbSQL.SetAndAdd("@Model", Dto.xdl_type, dbSQL);
            query_ += sep_ + " xdl_dlid = " + dbSQL.SetAndAdd("@Dlid", Dto.xdl_dlid, dbSQL);
            return query_;
        }

        /// <summary>
        /// Same pattern as SetXdlParams but writes xlp_ columns from the dto's xdl_ fields, always
        /// comma-separated after a leading Set.
        /// </summary>
        internal static string SetXlpParams(rDocLocDto Dto, MySqlClient.MySqlClientProxy dbSQL, string query_)
        {
            query_ += " Set xlp_lpid = " + dbSQL.SetAndAdd("@RID", Dto.xdl_rpid, dbSQL);
            query_ += " ,xlp_type =  " + dbSQL.SetAndAdd("@Model", Dto.xdl_type, dbSQL);
            query_ += " ,xlp_dlid =  " + dbSQL.SetAndAdd("@Dlid", Dto.xdl_dlid, dbSQL);

            return query_;
        }
        /// <summary>
        /// Re-sorts by dev_name after every add, so the cache stays in name order, then broadcasts
        /// the change.
        /// </summary>
        private static void AddPersistent(ReportPrinterDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort(delegate (ReportPrinterDto x, ReportPrinterDto y)
            {
                return x.dev_name.CompareTo(y.dev_name);
            });
            PersistentBroadcast.Broadcast(kvPersistent.ksvcReportPrinters);
        }
        private static void DeletePersistent(ReportPrinterDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.ksvcReportPrinters);
        }
        /// <summary>
        /// List.Remove compares by reference here because the dto does not override Equals, so the
        /// cached instance itself is removed, then re-added and re-sorted.
        /// </summary>
        private static void UpdatePersistent(ReportPrinterDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

        /// <summary>
        /// Every column except rpd_id is passed through SetAndAdd under its own parameter name. An
        /// update (fNew false) adds a Where on rpd_id; an insert leaves the id to the database.
        /// </summary>
        private static string setQuery(ReportPrinterDto Dto_, MySqlClient.MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set rpd_devid = " + dbSQL.SetAndAdd("@Devid", Dto_.rpd_devid, dbSQL);
            sQuery += " ,rpd_auto = " + dbSQL.SetAndAdd("@Auto", Dto_.rpd_auto, dbSQL);
            sQuery += " ,rpd_flags = " + dbSQL.SetAndAdd("@Flags", Dto_.rpd_flags, dbSQL);
            sQuery += " ,rpd_dt = " + dbSQL.SetAndAdd("@DT", Dto_.rpd_dt, dbSQL);
            sQuery += " ,rpd_regname = " + dbSQL.SetAndAdd("@RegName", Dto_.rpd_regname, dbSQL);
            sQuery += " ,rpd_regvalue = " + dbSQL.SetAndAdd("@RegValue", Dto_.rpd_regvalue, dbSQL);
            sQuery += " ,rpd_regset = " + dbSQL.SetAndAdd("@RegSet", Dto_.rpd_regset, dbSQL);
            sQuery += " ,rpd_online = " + dbSQL.SetAndAdd("@OnLine", Dto_.rpd_online, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL);
            if (!fNew)
            {
                sQuery += " Where rpd_id = " + dbSQL.SetAndAdd("@IDX", Dto_.rpd_id, dbSQL);
            }
            return sQuery;
        }
    }

    //*----------------------------------- ResultFlags

    //*------------------------------- Dto
    public class ResultFlagDto
    {
        public int? rfs_id { get; set; } = null;
        public string rfs_code { get; set; } = string.Empty;
        public string rfs_description { get; set; } = string.Empty;
        public string rfs_disp { get; set; } = string.Empty;
        public string rfs_composit { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public int? facility { get; set; } = null;
        public eStatus Status { get; set; }
        public ResultFlagDto() { }
        /// <summary>
        /// Copies from the argument, not from this instance, into a new dto.
        /// </summary>
        public ResultFlagDto Clone(ResultFlagDto other)
        {
            return new ResultFlagDto
            {
                rfs_id = other.rfs_id,
                rfs_code = other.rfs_code,
                rfs_description = other.rfs_description,
                rfs_disp = other.rfs_disp,
                rfs_composit = other.rfs_composit,
                lastmodified = other.lastmodified,
                facility = other.facility,
                Status = other.Status
            };

        }
        /// <summary>
        /// Placeholder entry with id -2 whose display text comes from ModelBs.FromType.
        /// </summary>
        public static ResultFlagDto Select = new ResultFlagDto { rfs_id = -2, rfs_disp = ModelBs.FromType( eBsAdditions.Disp_Select), rfs_description = "Select", facility = -1 };
    }
    //*-------------------------------- Model

    public static class ResultFlagModelExtensions
    {
        /// <summary>
        /// Appends one Existing result flag per table row to lDto without clearing earlier entries;
        /// unlike ReportPrinterModel.Init it returns nothing.
        /// </summary>
        public static void Init(this ResultFlagModel model_, System.Data.DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(
                    new ResultFlagDto
                    {
                        rfs_id = dr.ToInt("rfs_id"),
                        rfs_code = dr.ToDbString("rfs_code"),
                        rfs_description = dr.ToDbString("rfs_description"),
                        rfs_disp = dr.ToDbString("rfs_disp"),
                        rfs_composit = dr.ToDbString("rfs_composit"),
                        lastmodified = dr.ToDbDateTime("lastmodified"),
                        facility = dr.ToInt("facility"),
                        Status = eStatus.Existing
                    }
                );
            }
        }

    }
}
