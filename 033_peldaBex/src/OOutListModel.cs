/*
 * Reads and writes the ooutlist table, which records for each order and output device when an
 * output was reported and of what kind. An entry whose oo_dt is DateTime.MinValue is pending;
 * storing a real time marks it reported. Each static method opens its own MySqlClientProxy, binds
 * parameters with AddWithValue and maps rows through the Init extensions. Failures are logged and
 * written to the shared static Status instead of being thrown, though Insert lets exceptions
 * through. Unlike the cached models, every lookup here queries the database.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    public class OOutListModel
    {
        /// <summary>
        /// Shared by all static methods. Most of them replace it on entry, so it reflects the last
        /// such call. Read(sid), InserOrUpdate and Remove only write it on error, so an older error
        /// can still be present after they succeed.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Direction argument for the private Sort helper.
        /// </summary>
        public enum SortDirection
        {
            Ascending,
            Descending
        };        
        public OOutListDto Dto { get; set; } = null;
        public List<OOutListDto> lDto { get; set; } = new List<OOutListDto>();

        /// <summary>
        /// Returns the pending entry (oo_dt at MinValue) for this order and device, or the first
        /// one if there are several. It returns null when none exists, and a new, empty DTO when
        /// the query fails.
        /// </summary>
        public static OOutListDto GetOoutNotReported( int oid_, int device_ )
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    OOutListModel model = new OOutListModel();

                    string sQuery =
                        "Select * from ooutlist Where oo_oid = @Oid " +
                        "And oo_devid = @Devid " +
                        "And oo_dt = '0001-01-01 00:00:00'";

                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.AddWithValue("@Devid", device_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);

                    if (dt.Rows.Count != 0)
                    {
                        model.Init(dt.Rows[0]);
                    }
                    return model.Dto;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-GetOoutNotReported", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-GetOoutNotReported, " + E.Message;
                return new OOutListDto();
            }
        }
        /// <summary>
        /// Persists so through Update, which needs a valid oo_idx for its WHERE clause. All fields,
        /// including oo_dt, are written as they stand on the DTO.
        /// </summary>
        public static void SetOoutReported(OOutListDto so)
        {
            OOutListModel.Update(so);
        }
        /// <summary>
        /// For each output device, adds a pending Ammended entry for the order unless one is
        /// already pending. Repeated calls therefore do not stack duplicates. If Read fails it
        /// returns an empty list, so an entry is inserted.
        /// </summary>
        public static void OrderAmendedChanged(int oid_)
        {
            List<DeviceDto> lDevices = DeviceModel.ReadAllOutputDevices();
            foreach( DeviceDto dtoDev in lDevices )
            {
                List<OOutListDto> lDtos = Read(oid_, dtoDev.dev_id);
                // Only a pending entry of type Ammended counts; a reported one, or a pending one
                // of another type, still leads to a new insert.
                OOutListDto dtoOOut = lDtos.Find(s => s.oo_dt == DateTime.MinValue && s.oo_outtype == OutType.Ammended);
                if( dtoOOut == null )
                {
                    OOutListModel.AddNew(oid_, OutType.Ammended, dtoDev.dev_id.Value);    // mark the order as ammended so it can be re-transmitted
                }
            }
        }

        /// <summary>
        /// True when the order has at least one reported entry on any device; on error the result
        /// is false.
        /// </summary>
        public static Boolean WasReported( int oid_ )
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sQuery = " Select * from ooutlist where oo_oid = @Oid " +
                                "And oo_dt != '0001-01-01 00:00:00' " +
                                "Order By oo_dt DESC";

                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);

                    if (dt.Rows.Count > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-WasReported", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-WasReported, " + E.Message;
                return false;
            }
        }
        /// <summary>
        /// Returns the newest oo_dt for the order and device. Pending entries sort last under DESC,
        /// so a pending MinValue comes back only when nothing was reported. The result is MinValue
        /// when there are no rows.
        /// </summary>
        public static DateTime GetOoutLastReported( int oid_, int dev_ )
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    OOutListModel model = new OOutListModel();
                    string sQuery = "Select * from ooutlist where oo_oid = @Oid " +
                    "And oo_devid = @Devid " +
                    "Order By oo_dt DESC";

                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.AddWithValue("@Devid", dev_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);

                    if (dt.Rows.Count == 0)
                    {
                        return DateTime.MinValue;
                    }
                    model.Init(dt.Rows[0]);
                    return model.Dto.oo_dt;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-GetOoutLastReported(oid,dev)", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-GetOoutLastReported(oid,dev), " + E.Message;
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// For a sample, takes each valid order (o_status 'V'), reads that order's newest reported
        /// time, and returns the latest across orders. otype is the type of that entry. For
        /// example, order A last reported at 10:00 and order B at 11:00 gives 11:00 with B's type.
        /// </summary>
        public static DateTime GetOoutLastReported(int sid_, out OutType otype)
        {
            try
            {
                Status = new DataBaseStatus();
                // otype must be assigned on every path, so it is set before any query can throw.
                otype = OutType.none;
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    otype = OutType.none;
                    DateTime last_dt = DateTime.MinValue;
                    string sQueryOID = "Select o_id From orders " +
                        "Where o_sid = @Sid And o_status = 'V'";
                    dbSQL.AddWithValue("@Sid", sid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dtOID = dbSQL.DtQuery(sQueryOID);
                    OOutListModel model = new OOutListModel();
                    foreach (DataRow drOID in dtOID.Rows)
                    {
                        string sQuery = "Select * from ooutlist " +
                            "where oo_oid = @Oid " +
                            "And oo_dt != '0001-01-01 00:00:00' " +
                            "Order By oo_dt DESC";

                        dbSQL.AddWithValue("@Oid", (int)drOID["o_id"], eStringAfiOptions.ConvertEmptyAndTrim);
                        DataTable dt = dbSQL.DtQuery(sQuery);
                        if (dt.Rows.Count == 0)
                        {
                            continue;
                        }
                        // Init also sets model.Dto, which the next line reads; lDto keeps one
                        // entry per order that has reports.
                        model.lDto.Add( model.Init(dt.Rows[0]));
                        DateTime dt_ = model.Dto.oo_dt;
                        // The first real time seeds last_dt; later times replace it only when they
                        // are later, so last_dt ends as the maximum.
                        if (dt_ != DateTime.MinValue && last_dt == DateTime.MinValue)
                        {
                            last_dt = dt_;
                        }
                        else if (dt_ != DateTime.MinValue && last_dt != DateTime.MinValue
                                        && DateTime.Compare(dt_, last_dt) == 1)
                        {
                            last_dt = dt_;
                        }
                    }
                    // With no collected entries, otype stays none and MinValue is returned.
                    if( model.lDto.Count != 0)
                    {
                        // otype is taken from the collected row whose time ended up in last_dt.
                        otype = model.lDto.Find(s => s.oo_dt == last_dt).oo_outtype;
                    }
                    return last_dt;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-GetOoutLastReported(sid,type)", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-GetOoutLastReported(sid,type), " + E.Message;
                otype = OutType.none;
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// Works only on the order's OutList already in memory, without a query. It sorts the
        /// reported entries newest first and needs at least one of them to be present.
        /// </summary>
        public static DateTime GetPreviouslyReported( OrderDto dtoOrder_ )
        {
            List<OOutListDto> list = dtoOrder_.OutList.FindAll(oo => oo.oo_dt != DateTime.MinValue);
            OOutListModel.Sort(ref list, e => e.oo_dt, SortDirection.Descending );
            return list[0].oo_dt;
        }
        /// <summary>
        /// Newest reported time for the order across all devices, or MinValue when none exists or
        /// the query fails.
        /// </summary>
        public static DateTime GetOoutPreviouslyReported(int oid_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DateTime dt_ = DateTime.MinValue;
                    OOutListModel model = new OOutListModel();
                    string sQuery = "Select * from ooutlist where oo_oid = @Oid " +
                    "And oo_dt != '0001-01-01 00:00:00' " +
                    "Order By oo_dt DESC";

                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count == 0)
                    {
                        return DateTime.MinValue;
                    }
                    model.Init(dt.Rows[0]);
                    return model.Dto.oo_dt;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-GetOoutPreviouslyReported", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-GetOoutPreviouslyReported, " + E.Message;
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// Pending entries are included and sort last. For example, rows at 12:00, 09:00 and
        /// MinValue give 09:00, while a single pending row gives MinValue.
        /// </summary>
        public static DateTime GetOoutPreviouslyReported(int oid_, int dev_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DateTime dt_ = DateTime.MinValue;
                    string sQuery = "Select * from ooutlist " +
                        "Where oo_oid = @Oid " +
                        "And oo_devid = @Devid "  +
                        "Order By oo_dt DESC";

                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.AddWithValue("@Devid", dev_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);

                    OOutListModel model = new OOutListModel();
                    if (dt.Rows.Count > 0)
                    {
                        // The rows are sorted newest first. With 1 row this returns that row's
                        // time and with 2 rows it returns the older one. With more rows it returns
                        // the row at index 1, the one just before the newest.
                        switch (dt.Rows.Count)
                        {
                            case 1:
                                model.Init(dt.Rows[0]);
                                dt_ = model.Dto.oo_dt;
                                break;
                            case 2:
                                model.Init(dt.Rows[1]);
                                dt_ = model.Dto.oo_dt;
                                break;
                            default:
                                model.Init(dt.Rows[1]);
                                dt_ = model.Dto.oo_dt;
                                break;
                        }
                    }
                    return dt_;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-GetOoutPreviouslyReported(oid,dev)", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-GetOoutPreviouslyReported(oid,dev), " + E.Message;
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Maps an already-loaded ooutlist table without touching the database.
        /// </summary>
        public static List<OOutListDto> Initialize(DataTable dtOout)
        {
            OOutListModel model = new OOutListModel();
            model.Init(dtOout);
            return model.lDto;
        }
        public static List<OOutListDto> Read(int oid_, int? devid_, bool fAll = false)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    OOutListModel model = new OOutListModel();
                    string sQuery1 = string.Empty;
                    if( fAll )
                    {
                        sQuery1 = "Select * from ooutlist Where oo_oid=@OID " +
                            "Order By oo_dt ASC;";
                    }
                    else
                    {
                        sQuery1 = "Select * from ooutlist Where oo_oid=@OID " +
                             "And oo_devid = @Devid " +
                             "Order By oo_dt ASC;";
                    }

                    dbSQL.AddWithValue("@OID", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.AddWithValue("@Devid", devid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery1);
                    model.Init(dt);
                    return model.lDto;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-Read(oid,dev)", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-Read(oid,dev), " + E.Message;
                return new List<OOutListDto>();
            }
        }
        /// <summary>
        /// Returns the ids of the valid orders (o_status 'V') of a sample. A sample without orders
        /// yields a NULL o_status and is filtered out, giving an empty list.
        /// </summary>
        public static List<int> Read( int sid_ )
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    List<int> oids = new List<int>();
                    string sQuery =
                        "SELECT o_id FROM Samples " +
                        "LEFT JOIN orders ON o_sid = s_id " +
                        "WHERE s_id = @SID " +
                        "AND o_status = 'V' ";
                    dbSQL.AddWithValue("@SID", sid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    foreach(DataRow dr in dt.Rows )
                    {
                        oids.Add(dr.ToInt("o_id", true).Value);
                    }
                    return oids;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-Read(sid)", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-Read(sid), " + E.Message;
                return new List<int>();
            }
        }
        /// <summary>
        /// Saves each DTO by its Status. Only New and Dirty are handled; Delete and other states
        /// are skipped. An exception stops the remaining items, and a DTO becomes Existing only
        /// after its own write succeeds.
        /// </summary>
        public static void InserOrUpdateAll(List<OOutListDto> lDto)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    foreach (OOutListDto sout in lDto)
                    {
                        // setupQuery binds the same six parameter names for every item, so the
                        // previous item's values are cleared first.
                        dbSQL.ClearParameters();
                        switch (sout.Status)
                        {
                            case eStatus.New:
                                sout.oo_idx = dbSQL.Insert(setupQuery(sout, dbSQL, "Insert INto ooutlist ", true));
                                if (sout.oo_idx > 0)
                                {
                                    sout.Status = eStatus.Existing;
                                }
                                break;

                            case eStatus.Dirty:
                                if (dbSQL.Update(setupQuery(sout, dbSQL, "Update ooutlist ", false)))
                                {
                                    sout.Status = eStatus.Existing;
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-InserOrUpdateAll", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-InserOrUpdateAll, " + E.Message;
            }
        }
        /// <summary>
        /// Single-DTO form of InserOrUpdateAll. It uses a fresh proxy, so there are no leftover
        /// parameters to clear.
        /// </summary>
        public static void InserOrUpdate(OOutListDto Dto_)
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (Dto_.Status)
                    {
                        case eStatus.New:
                            Dto_.oo_idx = dbSQL.Insert(setupQuery(Dto_, dbSQL, "Insert INto ooutlist ", true));
                            if (Dto_.oo_idx > 0)
                            {
                                Dto_.Status = eStatus.Existing;
                            }
                            break;

                        case eStatus.Dirty:
                            if (dbSQL.Update(setupQuery(Dto_, dbSQL, "Update ooutlist ", false)))
                            {
                                Dto_.Status = eStatus.Existing;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-InserOrUpdate", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-InserOrUpdate, " + E.Message;
            }
        }
        /// <summary>
        /// Has no try block, so database exceptions reach the caller, and the DTO's Status is not
        /// changed. AddNew and SetDevice_ReportedDataTime insert through it.
        /// </summary>
        public static void Insert(OOutListDto oo_)
        {
            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                oo_.oo_idx = dbSQL.Insert(setupQuery(oo_, dbSQL, "Insert INto ooutlist ", true));
            }
        }
        public static void Update(OOutListDto oout_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // The DTO becomes Existing only when the update reports success.
                    if (dbSQL.Update(setupQuery(oout_, dbSQL, "Update ooutlist ", false)))
                    {
                        oout_.Status = eStatus.Existing;
                    }
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-Insert", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-insert, " + E.Message;
            }
        }
        /// <summary>
        /// Inserts a pending entry: a MinValue time, report type None, and the given output type.
        /// </summary>
        public static void AddNew(int? oid_, OutType type_, int? dev_)
        {
            OOutListDto dto = new OOutListDto()
            {
                oo_oid = oid_,
                oo_devid = dev_,
                oo_dt = DateTime.MinValue,
                oo_outtype = type_,
                oo_rpttype = OutRptType.None,
            };
            OOutListModel.Insert(dto);
        }
        public static void Remove(int? devid_, int oid_)
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sQuery = "Delete From ooutlist " +
                                    "Where oo_devid = @Devid " +
                                    "AND oo_oid = @SID;";
                    dbSQL.AddWithValue("@Devid", devid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.AddWithValue("@SID", oid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.Delete(sQuery);
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-Remove", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-Remove, " + E.Message;
            }
        }
        /// <summary>
        /// Returns the earliest reported time of any order of the sample on this device. The WHERE
        /// on oo_devid drops orders without entries, so the LEFT JOIN acts like an inner join. With
        /// no match it returns the current time, and MinValue only when the query fails.
        /// </summary>
        public static System.DateTime GetDevice_Reported(int devid_, int sid_)
        {
            try
            {
                Status = new DataBaseStatus();
                String sQuery = "Select oo_dt\r\n" +
                "                From orders\r\n" +
                "                Left Join ooutlist on oo_oid = o_id\r\n" +
                "                Where o_sid = @Sid\r\n" +
                "                And oo_devid = @Devid\r\n" +
                "                And oo_dt != '0001-01-01 00:00:00'\r\n" +
                "                Order by oo_dt ASC";

                DateTime dtRep = DateTime.Now;
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.AddWithValue("@Sid", sid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    dbSQL.AddWithValue("@Devid", devid_, eStringAfiOptions.ConvertEmptyAndTrim);
                    DataTable dt = dbSQL.DtQuery(sQuery);

                    if (dt.Rows.Count > 0)
                    {
                        dtRep = (DateTime)dt.Rows[0]["oo_dt"];
                    }
                    return dtRep;
                }
            }
            catch (Exception E)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OOutListModel-GetDevice_Reported", E.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OOutListModel-GetDevice_Reported, " + E.Message;
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// With fAll true by default, Read ignores devid_ and looks at every device. Because rows
        /// are ascending, the first non-pending entry is the earliest reported time. Returns false
        /// when there are no rows or only pending ones.
        /// </summary>
        public bool GetDevice_ReportedDateTime( int devid_, int oid_, out DateTime datetime_, Boolean fAll = true)
        {
            datetime_ = DateTime.MinValue;

            List<OOutListDto> lDtos = Read(oid_, devid_, fAll);
            if (lDtos.Count == 0)
                return false;

            List<OOutListDto> lFiltered = lDtos.FindAll(so => so.oo_dt != DateTime.MinValue);
            if (lFiltered.Count == 0)
                return false;

            datetime_ = lFiltered[0].oo_dt;
            return true;
        }
        /// <summary>
        /// When the order has no entry for the device, inserts one with the given time as an
        /// Interim sample output. Otherwise it writes only if fUpdate is set, and then overwrites
        /// the first entry by ascending oo_dt, which is a pending one if any exist. A failed Read
        /// returns an empty list and so leads to an insert.
        /// </summary>
        public void SetDevice_ReportedDataTime(int devid_, int oid_, DateTime datetime_, bool fUpdate = false)
        {
            List<OOutListDto> lDtos = Read(oid_, devid_, false);
            if (lDtos.Count == 0)
            {
                OOutListDto dtoN = new OOutListDto()
                {
                    oo_oid = oid_,
                    oo_devid = devid_,
                    oo_dt = datetime_,
                    oo_outtype = OutType.Interim,
                    oo_rpttype = OutRptType.sample,
                };
                OOutListModel.Insert(dtoN);
            }
            else if( fUpdate == true )
            {
                OOutListDto dtoU = new OOutListDto()
                {
                    oo_idx = lDtos[0].oo_idx,
                    oo_oid = oid_,
                    oo_devid = devid_,
                    oo_dt = datetime_,
                    oo_outtype = OutType.Interim,
                    oo_rpttype = OutRptType.sample
                };
                OOutListModel.Update(dtoU);
            }

            return;
        }
        private static String setupQuery(OOutListDto sout, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // The SQL names parameters only, while the values are bound below, so the text and the
            // bindings can be built in either order.
            sQuery += " set oo_devid=@Devid,oo_oid=@OID,oo_dt=@Date,oo_outtype=@OutType,oo_rpttype=@ReportType";
            if (!fNew)
            {
                sQuery += " Where oo_idx = @IDX";
            }

            dbSQL.AddWithValue("@Devid", sout.oo_devid, eStringAfiOptions.ConvertEmptyAndTrim);
            dbSQL.AddWithValue("@OID", sout.oo_oid, eStringAfiOptions.ConvertEmptyAndTrim);
            dbSQL.AddWithValue("@Date", sout.oo_dt, eStringAfiOptions.ConvertEmptyAndTrim);
            dbSQL.AddWithValue("@OutType", sout.oo_outtype, eStringAfiOptions.ConvertEmptyAndTrim);
            dbSQL.AddWithValue("@ReportType", sout.oo_rpttype, eStringAfiOptions.ConvertEmptyAndTrim);
            // @IDX is bound for inserts too, where the statement does not reference it.
            dbSQL.AddWithValue("@IDX", sout.oo_idx, eStringAfiOptions.ConvertEmptyAndTrim);
       
            return sQuery;
        }
        /// <summary>
        /// Replaces the caller's reference with a new sorted list rather than sorting in place.
        /// OrderBy is stable, so equal keys keep their original order.
        /// </summary>
        private static void Sort<TKey>(ref List<OOutListDto> list, Func<OOutListDto, TKey> sorter_, SortDirection direction)
        {
            if (direction == SortDirection.Ascending)
            {
                list = list.OrderBy(sorter_).ToList();
                return;
            }
            list = list.OrderByDescending(sorter_).ToList();
        }

    }
}
