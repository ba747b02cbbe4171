/*
 * Keeps the devices table in a static in-memory list and writes single device rows back to it.
 * ReadPersistent queries all rows ordered by name and turns each into a DeviceDto through the Init
 * extension. It replaces the cache only when the whole read succeeds, and the type filter and
 * instrument or fax lookups then read from caches without touching the database. InsertOrUpdate
 * and Delete act on one row according to its eStatus, patch the cache to match and broadcast a
 * device change. Each database call first resets the shared static Status; on an exception it logs
 * the error and leaves Status at Error with a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// The columns of a device row (table devices).
    /// </summary>
    public class BaseDeviceDto
    {
        /// <summary>
        /// Null until the row exists in the database; InsertOrUpdate sets it from the id that the
        /// insert returns.
        /// </summary>
        public int? dev_id { get; set; }
        public string dev_guid { get; set; } = string.Empty;
        public string dev_alias { get; set; } = string.Empty;
        public string dev_name { get; set; } = string.Empty;
        public string dev_parent { get; set; } = string.Empty;
        public DeviceStatus dev_status { get; set; }
        public kvDeviceType dev_type { get; set; }
        public DeviceLocation dev_location { get; set; }
        public DeviceDirection dev_dir { get; set; }
        public int? dev_facility { get; set; }
        /// <summary>
        /// InsertOrUpdate stamps it with DateTime.Now before every insert or update.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Row state for InsertOrUpdate: New inserts, Dirty updates and Delete removes; rows read
        /// from the table are Existing.
        /// </summary>
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// A device and the entry of its kind that the other caches link to it.
    /// </summary>
    public class DeviceDto : BaseDeviceDto
    {
        public InstrumentDto instrument { get; set; }
        public HostDto host { get; set; }
        public ReportPrinterDto reportPrinter { get; set; }
        public LabelPrinterDto labelPrinter { get; set; }
        public FaxPrinterDto faxPrinter { get; set; }
        public EmailServerDto eMailServer { get; set; }
    }

    /// <summary>
    /// Maps a devices query result into DeviceModel.lDto.
    /// </summary>
    public static class DeviceModelExtensions
    {
        /// <summary>
        /// Appends one Existing DeviceDto per row without clearing lDto, so calling it twice on the
        /// same model duplicates every device. The four enum columns are read with .Value, so a row
        /// where ToInt gives null for one of them throws InvalidOperationException, which
        /// ReadPersistent catches.
        /// </summary>
        public static void Init(this DeviceModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new DeviceDto
                {
                    dev_id = dr.ToInt("dev_id"),
                    dev_guid = dr.ToDbString("dev_guid"),
                    dev_alias = dr.ToDbString("dev_alias"),
                    dev_name = dr.ToDbString("dev_name"),
                    dev_parent = dr.ToDbString("dev_parent"),
                    dev_status = (DeviceStatus)dr.ToInt("dev_status", false).Value,
                    dev_type = (kvDeviceType)dr.ToInt("dev_type", false).Value,
                    dev_location = (DeviceLocation)dr.ToInt("dev_location", false).Value,
                    dev_dir = (DeviceDirection)dr.ToInt("dev_dir", false).Value,
                    dev_facility = dr.ToInt("dev_facility"),
                    lastmodified = dr.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    /// <summary>
    /// Cache of the devices table.
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// Device cache shared by the whole process: ReadPersistent swaps in a new list,
        /// InsertOrUpdate adds new rows and Delete removes them.
        /// </summary>
        public static List<DeviceDto> Persistent = new List<DeviceDto>();
        /// <summary>
        /// Outcome of the latest ReadPersistent, InsertOrUpdate or Delete call; each one replaces
        /// it with a fresh object before touching the database.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Scratch list that Init fills and ReadPersistent copies into Persistent.
        /// </summary>
        public List<DeviceDto> lDto { get; set; } = new List<DeviceDto>();

        public static List<DeviceDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DeviceModel model = new DeviceModel();
                    model.Init(dbSQL.DtQuery("Select * From devices Order By dev_name"));
                    // Assigned only after every row has converted, so a failed read leaves the
                    // previous cache in place.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DeviceModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DeviceModel-Persistent, " + e.Message;
                // The failure result is a new empty list, not Persistent, so the caller sees no
                // devices even though the cache still holds the old ones.
                return new List<DeviceDto>();
            }
        }

        /// <summary>
        /// The devices that results are sent to: report printers, COM-port devices and the two
        /// outbound HL7 hosts.
        /// </summary>
        public static List<DeviceDto> ReadAllOutputDevices()
        {
            // Needs a prior ReadPersistent. It returns a new list that holds the same DeviceDto
            // objects as the cache, so a change to an entry shows in Persistent.
            return Persistent.FindAll(d => d.dev_type == kvDeviceType.reportPrinter ||
                                           d.dev_type == kvDeviceType.deviceComPort ||
                                           d.dev_type == kvDeviceType.HL7HostOutCharges ||
                                           d.dev_type == kvDeviceType.HL7HostOutResults);
        }

        public static List<InstrumentDto> ReadInstruments()
        {
            return InstrumentModel.Persistent.ToList();
        }

        public static List<InstrumentDto> ReadInstruments(int? facility_)
        {
            // Uses lifted int? equality: a null facility_ matches only instruments whose
            // dev_facility is also null, and 2 matches only 2.
            return InstrumentModel.Persistent.FindAll(i => i.dev_facility == facility_);
        }

        public static List<FaxPrinterDto> ReadFaxPrinters()
        {
            return FaxPrinterModel.Persistent.ToList();
        }

        /// <summary>
        /// Inserts a New device, updates a Dirty one or deletes one marked Delete, and keeps the
        /// cache in step. Returns false on failure.
        /// </summary>
        public static bool InsertOrUpdate(DeviceDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // A status that is not listed, such as Existing, writes nothing but still
                    // broadcasts and returns true.
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.lastmodified = DateTime.Now;
                            // A guid supplied by the caller is kept; only a null or empty one gets
                            // a new Guid.
                            if (string.IsNullOrEmpty(dto_.dev_guid))
                            {
                                dto_.dev_guid = Guid.NewGuid().ToString();
                            }
                            int id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into devices ", true));
                            // An id below zero means the insert failed. The method returns false
                            // with the dto still New and out of the cache, and Status stays as
                            // just reset, because only exceptions set Error.
                            if (id < 0)
                            {
                                return false;
                            }
                            dto_.dev_id = id;
                            dto_.Status = eStatus.Existing;
                            // The caller's own object goes into the cache, so later edits to it
                            // change the cached entry too.
                            Persistent.Add(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            // The cache is not touched here, so it reflects the change only when
                            // the dto is the object held in Persistent.
                            if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update devices ", false)))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            // Delete opens its own connection while this one is still open and
                            // broadcasts by itself on success; this return skips the broadcast
                            // below.
                            return Delete(dto_);
                    }
                    // Sent only after a successful insert or update, so listeners reload once the
                    // row is in the table.
                    PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_Device);
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DeviceModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DeviceModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }

        public static bool Delete(DeviceDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // The row's id goes in as @IDX through SetAndAdd, the same way as in
                    // SetQuery's Where clause.
                    if (!dbSQL.Delete("Delete From devices Where dev_id = " + dbSQL.SetAndAdd("@IDX", dto_.dev_id, dbSQL)))
                    {
                        return false;
                    }
                    // Runs only after the database delete succeeded, and removes every cached
                    // entry with that id.
                    Persistent.RemoveAll(d => d.dev_id == dto_.dev_id);
                    PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_Device);
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DeviceModel-Delete", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DeviceModel-Delete, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the MySQL "Insert Into ... Set col = value" or "Update ... Set ..." form, so one
        /// column list serves both. Every column except dev_id is set, each through its own named
        /// parameter on dbSQL; on an insert the database assigns dev_id and Insert returns it.
        /// </summary>
        private static string SetQuery(DeviceDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set dev_guid = " + dbSQL.SetAndAdd("@Guid", Dto_.dev_guid, dbSQL);
            sQuery += " ,dev_alias = " + dbSQL.SetAndAdd("@Alias", Dto_.dev_alias, dbSQL);
            sQuery += " ,dev_name = " + dbSQL.SetAndAdd("@Name", Dto_.dev_name, dbSQL);
            sQuery += " ,dev_parent = " + dbSQL.SetAndAdd("@Parent", Dto_.dev_parent, dbSQL);
            sQuery += " ,dev_status = " + dbSQL.SetAndAdd("@DStatus", Dto_.dev_status, dbSQL);
            sQuery += " ,dev_type = " + dbSQL.SetAndAdd("@DType", Dto_.dev_type, dbSQL);
            sQuery += " ,dev_location = " + dbSQL.SetAndAdd("@Location", Dto_.dev_location, dbSQL);
            sQuery += " ,dev_dir = " + dbSQL.SetAndAdd("@Dir", Dto_.dev_dir, dbSQL);
            sQuery += " ,dev_facility = " + dbSQL.SetAndAdd("@Facility", Dto_.dev_facility, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL);
            // The Where clause must come after all the Set pairs. With fNew false the text ends
            // with the match on dev_id, so an update touches only that row.
            if (!fNew)
            {
                sQuery += " Where dev_id = " + dbSQL.SetAndAdd("@IDX", Dto_.dev_id, dbSQL);
            }
            return sQuery;
        }
    }
}
