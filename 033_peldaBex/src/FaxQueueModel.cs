/*
 * Reads and writes fax queue entries in the faxque table without a cache: each call opens its own
 * MySqlClientProxy and goes to the database. FaxQueueModelExtensions.Init turns a result table
 * into FaxQueueDto items and finds the destination device in DeviceModel.Persistent by guid, so
 * that device list must be loaded first or device stays null. The Read and ReadAll overloads build
 * filtered, ordered and optionally paged SELECTs. Update, InsertOrUpdate and InsertArchive all
 * build their statement through SetQuery, which also hands the fax document to the client as a
 * binary blob.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    /// <summary>
    /// One faxque row. Status drives InsertOrUpdate, while device and dev_facility are looked up
    /// when the row is read rather than stored in faxque.
    /// </summary>
    public class FaxQueueDto
    {
        public string fax_status { get; set; } = string.Empty;
        public int? idx { get; set; }
        public DateTime fax_dt { get; set; } = DateTime.MinValue;
        public string fax_phone { get; set; } = string.Empty;
        public int? fax_sid { get; set; }
        /// <summary>
        /// Holds the guid of the destination device, which is matched against dev_guid.
        /// </summary>
        public string fax_destdevice { get; set; } = string.Empty;
        public string fax_message { get; set; } = string.Empty;
        public string fax_messageUid { get; set; } = string.Empty;
        public kvPriority fax_priority { get; set; }
        public int? fax_facility { get; set; }
        public int? dev_facility { get; set; }
        /// <summary>
        /// Null when the query did not select the blob column or the row holds no blob.
        /// </summary>
        public byte[] fax_data { get; set; }
        public eStatus Status { get; set; }
        public BaseDeviceDto device { get; set; }
    }
    public static class FaxQueueModelExtensions
    {
        /// <summary>
        /// Appends one DTO per row without checking for duplicates. Each row must carry idx, since
        /// .Value on a null idx throws.
        /// </summary>
        public static void Init(this FaxQueueModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                FaxQueueDto item = new FaxQueueDto()
                {
                    idx = dr.ToInt("idx").Value,
                    fax_status = dr.ToDbString("fax_status"),
                    fax_dt = dr.ToDbDateTime("fax_dt"),
                    fax_phone = dr.ToDbString("fax_phone"),
                    fax_sid = dr.ToInt("fax_sid"),
                    fax_destdevice = dr.ToDbString("fax_destdevice"),
                    fax_message = dr.ToDbString("fax_message"),
                    fax_messageUid = dr.ToDbString("fax_messageUid"),
                    fax_facility = dr.ToInt("fax_facility"),
                    fax_priority = (kvPriority)( (dr.ToInt("fax_priority") == null) ? 0 : dr.ToInt("fax_priority")),
                    device = DeviceModel.Persistent.Find(d => d.dev_guid == dr.ToDbString("fax_destdevice")),
                    dev_facility = DeviceModel.Persistent.Find(d => d.dev_guid == dr.ToDbString("fax_destdevice"))?.dev_facility
                };
                // The column test is needed because ReadAll leaves fax_data out unless asked for
                // it; a DBNull value fails the as cast and gives null.
                var blob = dt_.Columns.Contains("fax_data") ? dr["fax_data"] as byte[] : null;
                if (blob != null)
                {
                    int len = blob.Length;
                    // The blob is copied into a new array, so the DTO does not share the array
                    // held by the DataTable.
                    item.fax_data = new byte[len];
                    System.Buffer.BlockCopy(blob, 0, item.fax_data, 0, len);
                }

                model_.lDto.Add(item);
            }
        }
    }
    public class FaxQueueModel
    {
        public FaxQueueDto Dto { get; set; }
        public List<FaxQueueDto> lDto { get; set; } = new List<FaxQueueDto>();

        /// <summary>
        /// Returns the row with idx id_, or null when there is none: lDto[0] on an empty list
        /// throws, and the catch logs it and returns null, as it does for a database error.
        /// </summary>
        public static FaxQueueDto FromId(int id_)
        {
            try
            {
                using (var dbSql = new MySqlClient.MySqlClientProxy())
                {
                    var model = new FaxQueueModel();                   
                    var dt = dbSql.DtQuery($"Select * from faxque Where idx = {id_}");
                    FaxQueueModelExtensions.Init(model, dt);
                    return model.lDto[0];
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LocationModel-InsertOrUpdate", e.Message);                
                return null;
            }
        }
        
        /// <summary>
        /// Returns one page, newest first. facility defaults to QSEnv.Facility, and both from and
        /// to are inclusive. status must be a non-null array; an empty one applies no status
        /// filter.
        /// </summary>
        public static List<FaxQueueDto> Read(DSQueueLimit limits, string[] status, DateTime from, DateTime to, int? facility)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                if(facility == null) facility = QSEnv.Facility;
                var items_ = new List<FaxQueueDto>();
                var model = new FaxQueueModel();
                string sQuery = $@"WHERE fax_facility = {facility}
AND fax_dt >= '{from.ToMySqlDateTimeString()}' 
AND fax_dt <= '{to.ToMySqlDateTimeString()}'";
                if (status.Length > 0)
                {
                    string sTmp = string.Empty;
                    int n = 0;
                    foreach (var s in status)
                    {
                        // Each status gets its own parameter, numbered from 0: two statuses give
                        // @Status0 and @Status1, joined into one IN list.
                        var p = dbSql.SetAndAdd("@Status" + n++, s, dbSql);
                        if (string.IsNullOrEmpty(sTmp)) sTmp = p;
                        else sTmp += "," + p;
                    }
                    sQuery += " AND fax_status IN(" + sTmp + ") ";
                }
                
                var dt = dbSql.DtQuery($@"SELECT * FROM faxque 
{sQuery}
ORDER BY fax_dt DESC LIMIT {limits.offset},{limits.limit}");
                FaxQueueModelExtensions.Init(model, dt);
                return model.lDto;
            }
        }
        /// <summary>
        /// Same as the dated overload, but across all dates of the facility.
        /// </summary>
        public static List<FaxQueueDto> Read(DSQueueLimit limits, string[] status, int? facility_)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                if (facility_ == null) facility_ = QSEnv.Facility;
                var items_ = new List<FaxQueueDto>();
                var model = new FaxQueueModel();
                string sQuery = $"WHERE fax_facility = {facility_}";
                if (status.Length > 0)
                {
                    string sTmp = string.Empty;
                    int n = 0;
                    foreach (var s in status)
                    {
                        var p = dbSql.SetAndAdd("@Status" + n++, s, dbSql);
                        if (string.IsNullOrEmpty(sTmp)) sTmp = p;
                        else sTmp += "," + p;
                    }
                    sQuery += " AND fax_status IN(" + sTmp + ") ";
                }
                
                var dt = dbSql.DtQuery($@"SELECT * FROM faxque 
{sQuery}
ORDER BY fax_dt DESC LIMIT {limits.offset},{limits.limit}");
                FaxQueueModelExtensions.Init(model, dt);
                return model.lDto;
            }
        }
        public static int FaxQueCount()
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                // Counts every row in faxque, whatever its facility or status.
                return dbSql.GetScalarInt("SELECT COUNT(*) FROM faxque; ");
            }
        }
        public static List<FaxQueueDto> Read()
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {                
                var items_ = new List<FaxQueueDto>();
                var model = new FaxQueueModel();                
                // Reads every column of every row, blob included, in no set order.
                var dt = dbSql.DtQuery($"SELECT * FROM faxque " );
                FaxQueueModelExtensions.Init(model, dt);
                return model.lDto;
            }
        }
        /// <summary>
        /// Returns the first row matching both phone and message uid, or null. The query selects
        /// all columns, so fax_data is filled when the row holds a blob.
        /// </summary>
        public static FaxQueueDto Read(string phone_, string messageUid, bool fIncBlob = false)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                var model = new FaxQueueModel();
                string sQuery = $"Select * from faxque Where fax_phone = @Phone And fax_messageUid = @MessageUid";
                dbSql.AddWithValue("@Phone", phone_);
                dbSql.AddWithValue("@MessageUid", messageUid);
                var dt = dbSql.DtQuery(sQuery);
                FaxQueueModelExtensions.Init(model, dt);
                if (model.lDto.Count == 0) return null;
                else return model.lDto[0];
            }
        }
        /// <summary>
        /// The shorter overloads pass DateTime.MinValue for no date filter and null limits for no
        /// paging.
        /// </summary>
        public static List<FaxQueueDto> ReadAll(bool fIncBlob, int? facility_)
        {
            return ReadAll(null, DateTime.MinValue, DateTime.MinValue, null, fIncBlob, facility_);
        }
        public static List<FaxQueueDto> ReadAll(string status, bool fIncBlob, int? facility_)
        {
            return ReadAll(status, DateTime.MinValue, DateTime.MinValue, null, fIncBlob, facility_);
        }
        public static List<FaxQueueDto> ReadAll(string status, DSQueueLimit limits, bool fIncBlob, int? facility_)
        {
            return ReadAll(status, DateTime.MinValue, DateTime.MinValue, limits, fIncBlob, facility_);
        }
        public static List<FaxQueueDto> ReadAll(string status, DateTime start, DateTime end, bool fIncBlob, int? facility_)
        {
            return ReadAll(status, start, end, null, fIncBlob, facility_);
        }
        /// <summary>
        /// Returns rows oldest first, unlike the Read overloads. A null facility_ becomes
        /// QSEnv.Facility, and FacilityDto.None.fid drops the facility filter so that every
        /// facility is read. end is used only together with start.
        /// </summary>
        public static List<FaxQueueDto> ReadAll(string status, DateTime start, DateTime end, DSQueueLimit limits, bool fIncBlob, int? facility_)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                if (facility_ == null) facility_ = QSEnv.Facility;
                FaxQueueModel model = new FaxQueueModel();
                string sQuery = @"Select idx, fax_status,fax_priority, fax_dt,fax_phone,fax_sid,
fax_destdevice,fax_message,fax_messageUid,fax_facility";
                // Without the blob column, Init leaves fax_data null, which keeps large documents
                // out of list reads.
                if (fIncBlob) sQuery += ",fax_data";
                sQuery += " From faxque";
                string sWhere = string.Empty;
                if (facility_ == FacilityDto.None.fid) sWhere = string.Empty;
                else sWhere = $"Where fax_facility = {facility_}";
                // The date range is applied only when start is set; a status alone filters by
                // status only, and with neither every row is read.
                if (!string.IsNullOrEmpty(status) && start != DateTime.MinValue)
                {
                    // Adds AND after the facility clause, or opens a new WHERE when the facility
                    // filter was dropped. Example: facility 3 with a status and a start date gives
                    // a WHERE on fax_facility = 3 plus the status and both date bounds, all joined
                    // by AND.
                    sWhere = string.IsNullOrWhiteSpace(sWhere) ? "where" : sWhere + " AND";
                    sWhere += " fax_status = " + dbSql.SetAndAdd("@Status", status, dbSql) + @" 
AND fax_dt >= " + dbSql.SetAndAdd("@StartDate", start, dbSql) + @" 
AND fax_dt <= " + dbSql.SetAndAdd("@EndDate", end, dbSql);
                }
                else if (!string.IsNullOrEmpty(status) )
                {
                    sWhere = string.IsNullOrWhiteSpace(sWhere) ? "where" : sWhere + " AND";
                    sWhere += " fax_status = " + dbSql.SetAndAdd("@Status", status, dbSql);
                }
                else if (start != DateTime.MinValue)
                {
                    sWhere = string.IsNullOrWhiteSpace(sWhere) ? "where" : sWhere + " AND";
                    sWhere += " fax_dt >= " + dbSql.SetAndAdd("@StartDate", start, dbSql) + @" 
AND fax_dt <= " + dbSql.SetAndAdd("@EndDate", end, dbSql);
                }
                sQuery += " " + sWhere + " Order By fax_dt ASC";
                // Paging is appended after the ORDER BY as LIMIT offset,limit.
                if (limits != null) sQuery = $"{sQuery} \r\nLIMIT {limits.offset},{limits.limit};";
                var dt = dbSql.DtQuery(sQuery);
                FaxQueueModelExtensions.Init(model, dt);
                return model.lDto;
            }
        }
        /// <summary>
        /// Every column, blob included, is written from que_, so the stored document becomes
        /// whatever que_.fax_data holds; Status is neither checked nor changed.
        /// </summary>
        public static void Update(FaxQueueDto que_)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                dbSql.Update(SetQuery(que_, dbSql,"Update faxque ", false));
            }
        }
        public static void Delete(FaxQueueDto que_)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                 // Removes the row by idx alone.
                 dbSql.Delete($"Delete From faxque Where idx = {que_.idx}");
            }
        }
        /// <summary>
        /// Returns true when the write succeeded or nothing had to be written, as for Status
        /// Existing. Returns false when an insert gives a negative id, an update or delete reports
        /// failure, or an exception is logged. A deleted DTO keeps Status Delete.
        /// </summary>
        public static bool InsertOrUpdate(FaxQueueDto dto_)
        {
            try
            {
                using (var dbSql = new MySqlClient.MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The new key replaces idx; a negative value means the insert failed.
                            dto_.idx = dbSql.Insert(SetQuery(dto_, dbSql, "Insert Into faxque ", true));
                            if (dto_.idx < 0) return false;
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetQuery(dto_, dbSql, "Update faxque ", false)))
                                return false;
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSql.Delete($"Delete From faxque Where idx={dto_.idx}"))
                                return false;
                            break;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LocationModel-InsertOrUpdate", e.Message);
                return false;
            }
        }
        /// <summary>
        /// Copies the entry into archive_faxque with the same columns and replaces que_.idx with
        /// the archive row's key. A Delete of the queue row therefore needs the idx from before
        /// this call.
        /// </summary>
        public static void InsertArchive(FaxQueueDto que_)
        {
            using (var dbSql = new MySqlClient.MySqlClientProxy())
            {
                que_.idx = dbSql.Insert(SetQuery(que_, dbSql, "Insert Into archive_faxque ", true));
            }
        }
        private static string SetQuery(FaxQueueDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // Builds INSERT ... SET or UPDATE ... SET. idx is not in the SET list, so an insert
            // gets its key from the database.
            sQuery += " Set fax_status = " + dbSQL.SetAndAdd("@Status",Dto_.fax_status,dbSQL);
            sQuery += " ,fax_priority = " + dbSQL.SetAndAdd("@Priority", Dto_.fax_priority,dbSQL);
            sQuery += " ,fax_dt = " + dbSQL.SetAndAdd("@DT",Dto_.fax_dt,dbSQL);
            sQuery += " ,fax_phone = " + dbSQL.SetAndAdd("@Phone",Dto_.fax_phone,dbSQL);
            sQuery += " ,fax_sid = " + dbSQL.SetAndAdd("@Sid",Dto_.fax_sid,dbSQL);
            sQuery += " ,fax_destdevice = " + dbSQL.SetAndAdd("@DestDev",Dto_.fax_destdevice,dbSQL);
            sQuery += " ,fax_message = " + dbSQL.SetAndAdd("@Msg",Dto_.fax_message,dbSQL);
            sQuery += " ,fax_facility = " + dbSQL.SetAndAdd("@Facility", Dto_.fax_facility, dbSQL);
            // fax_data is always written, as it is read (the PDF FaxReportOut queues), through the
            // client's binary blob channel, not as a normal parameter; the Data_Blob flag sets that
            // channel.
            sQuery += @" ,fax_data = @DataBlob";
            dbSQL.ClientRequest.BinaryBlob = Dto_.fax_data;
            dbSQL.AddWithValue("Data_Blob", "true");
            // Only an update is limited to one row by idx.
            if (!fNew)
                sQuery += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);
            return sQuery;
        }
    }
}
