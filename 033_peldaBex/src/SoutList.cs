/*
 * Tracks, per sample and output device, whether a report is still to be sent or when it was sent,
 * one soutlist row per send. A row whose so_dt is DateTime.MinValue ('0001-01-01 00:00:00' in SQL)
 * is pending; any other date is its send time. Each database method opens its own MySQLHelper,
 * runs a parameterised query, maps rows through setClass and disconnects in finally, logging
 * exceptions and returning an empty or default value rather than throwing. SampleStatusChanged
 * queues pending Ammended rows per device, and the Get and Set methods read and stamp send times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// One instance serves both as a row value and as the entry point for the data methods, which
    /// build fresh SoutList objects for every row they read or write; only the properties are
    /// persisted.
    /// </summary>
    public class SoutList
    {
        #region Properties
        /// <summary>
        /// Row key; Update and Delete match on it, and rows built for Insert leave it at 0.
        /// </summary>
        public int so_idx { get; set; }
        /// <summary>
        /// Sample id the row belongs to; every query here filters on it.
        /// </summary>
        public int so_sid { get; set; }
        /// <summary>
        /// Output device id; Read with fAll true and the single-argument lookups do not filter on
        /// it.
        /// </summary>
        public int so_devid { get; set; }
        /// <summary>
        /// Send time, or DateTime.MinValue while the row is still pending.
        /// </summary>
        public DateTime so_dt { get; set; }
        public OutType so_outtype { get; set; }
        /// <summary>
        /// AddNew stores OutRptType.None, while SetDevice_ReportedDataTime stores
        /// OutRptType.sample.
        /// </summary>
        public OutRptType so_rpttype { get; set; }
        #endregion Properties
        #region Variables
        /// <summary>
        /// Shared logger instance; every catch block in this class reports through it with
        /// ErrorType.Database.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        #endregion Variables
        #region Constructor
        public SoutList()
        {
        }
        #endregion Constructor
        #region Methods Public

        /// <summary>
        /// Called on a status change with previous_ holding the old status code. When the previous
        /// status was "V", one pending Ammended row is queued for each output device that lacks
        /// one. When fReverseAction is set and the status moves from "S" to "V", pending Ammended
        /// rows are removed again.
        /// </summary>
        public void SampleStatusChanged(Sample sample, string previous_, bool fReverseAction = false)
        {
            xDeviceHelper devHelper = new xDeviceHelper();
            // The device list is read once and reused by both passes below.
            List<xDevice> devices = devHelper.readAllOutputDevices();
            if (previous_ == "V")             
            {
                //need to mark records as modified
                foreach(xDevice dev in devices)
                {
                    // Per-device read (fAll false), so the check for an existing pending Ammended
                    // row is scoped to this device.
                    List<SoutList> soutList = Read(sample.s_id.Get(), dev.dev_id.Get());
                    // Only an unsent amended row counts; an Ammended row that already has a send
                    // date does not stop a new one being queued.
                    SoutList ammended = soutList.Find(s => s.so_dt == DateTime.MinValue && s.so_outtype == OutType.Ammended);
                    if (ammended == null)
                    {
                        // The new row is pending (MinValue date), so GetSoutNotReported returns it
                        // as a send still to do.
                        AddNew(sample.s_id.Get(), OutType.Ammended, dev.dev_id.Get().Value);
                        // The review reset runs for the first device that needs a new row; after
                        // it s_reviewed is false, so later devices skip this block.
                        if (sample.s_reviewed.Get())
                        {
                            sample.s_reviewed.Set(false);
                            sample.s_reviewedby.Set(null);
                            sample.s_dtreviewed.Set(DateTime.MinValue);
                            PatientHelper pHelper = new PatientHelper();
                            // Persists the cleared review fields through PatientHelper; the
                            // soutlist insert above has already been made either way.
                            pHelper.saveSample(sample);
                        }
                    }
                }
            }
            // Without fReverseAction the method stops after queuing, and the removal pass below
            // runs only when the caller asks for it.
            if (!fReverseAction)
                return;
            //If we changed from a validate to a resulted status then reverse the ammended settings
            if (previous_ == "S" && sample.s_status.Get() == "V")             
            {
                //need to mark records as modified
                foreach (xDevice dev in devices)
                {
                    // fAll true makes Read ignore the device and return every row of the sample
                    // oldest first, pending rows first. Each pass therefore deletes at most one
                    // pending Ammended row of the sample, whatever its device. With three devices
                    // and two such rows, the first two passes delete one each and the third finds
                    // none.
                    List<SoutList> soutList = Read(sample.s_id.Get(), dev.dev_id.Get(), true);
                    SoutList ammended = soutList.Find(s => s.so_dt == DateTime.MinValue && s.so_outtype == OutType.Ammended);
                    if (ammended != null)
                    {
                        // Delete matches on so_idx alone.
                        Delete(ammended);
                    }
                }
            }
        }
        /// <summary>
        /// Queues a pending send with date MinValue and report type None; so_idx is not set, and
        /// the insert SQL does not write it.
        /// </summary>
        public void AddNew(int sid_, OutType type_, int dev_)
        {
            SoutList sout = new SoutList();
            sout.so_sid = sid_;
            sout.so_devid = dev_;
            sout.so_dt = DateTime.MinValue;
            sout.so_outtype = type_;
            sout.so_rpttype = OutRptType.None;
            Insert(sout);
        }
        /// <summary>
        /// Returns the rows for sample sid. With fAll false it also filters on devid and applies no
        /// ordering. With fAll true devid is not used and rows come back oldest first, which puts
        /// pending MinValue rows ahead of sent ones. On failure the exception is logged and the
        /// rows mapped so far are returned.
        /// </summary>
        public List<SoutList> Read(int sid, int? devid, bool fAll = false)
        {
            MySQLHelper dbSQL = null;
            List<SoutList> so_list = new List<SoutList>();
            string query = String.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                if (fAll)
                {
                    query = "Select * from soutlist Where so_sid=@SID Order By so_dt ASC;";
                }
                else
                {
                    query = "Select * from soutlist Where so_sid=@SID And so_devid = @Devid;";
                }                
                // Clears leftovers first, then binds both parameters for either query; the fAll
                // query simply does not reference @Devid.
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid);
                dbSQL.command.Parameters.AddWithValue("@Devid", (Object)devid);
                DataTable dt = dbSQL.dtQuery(query);
                foreach (DataRow row in dt.Rows)
                {
                    so_list.Add(setClass(row));
                }
            }
            catch (Exception e)
            {
                // Logged under the "VisitType" tag, as in most methods of this class.
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    // Runs on success and on failure, so each call closes the connection it
                    // opened.
                    dbSQL.Disconnect();
                }
            }
            return so_list;
        }
        /// <summary>
        /// Overwrites every column of the stored row that matches so_'s so_idx, so_sid and
        /// so_devid. The same values feed both SET and WHERE, so an object carrying a different
        /// sample or device matches no row. Failures are only logged, and the caller gets no
        /// signal.
        /// </summary>
        public void Update(SoutList so_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = setupQuery("Update soutlist ", false);
                setParameters(dbSQL, so_);
                // The UPDATE runs through InsertQuery rather than NonQuery, and its return value
                // is ignored.
                dbSQL.InsertQuery(query);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }
        /// <summary>
        /// Inserts so_ as a new row; setupQuery's insert text has no WHERE and no so_idx column.
        /// </summary>
        public void Insert(SoutList so_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = setupQuery("Insert Into soutlist ", true);
                setParameters(dbSQL, so_);
                dbSQL.InsertQuery(query);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }
        /// <summary>
        /// Removes the single row whose key equals so.so_idx; the other fields of so are not used.
        /// </summary>
        public void Delete(SoutList so)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Delete From soutlist Where so_idx = @IDX";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@IDX", (Object)so.so_idx);
                dbSQL.NonQuery(query);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }
        /// <summary>
        /// True when the sample has at least one row with a real send date on any device. False
        /// when every row is pending, when there are no rows, or when the query fails.
        /// </summary>
        public bool WasReported(int sid_)
        {
            MySQLHelper dbSQL = null;
            bool wasReported = false;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist where so_sid = @Sid And so_dt != '0001-01-01 00:00:00' Order By so_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                DataTable dt = dbSQL.dtQuery(query);
                //Means the row does not equal the minimum so this sample was reported at some point.
                if (dt.Rows.Count > 0)
                {
                    wasReported = true;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "soutlist", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return wasReported;
        }
        /// <summary>
        /// Returns the first pending row for the sample on any device, or null when none is pending
        /// or the query fails. The query has no ORDER BY, so with several pending rows the database
        /// decides which one comes back.
        /// </summary>
        public SoutList GetSoutNotReported(int sid_)
        {
            SoutList result = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist Where so_sid=@SID And so_dt = '0001-01-01 00:00:00';";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    result = setClass(dt.Rows[0]);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return result;
        }
        /// <summary>
        /// Same as the single-argument overload but limited to one device; null when that device
        /// has no pending row or the query fails.
        /// </summary>
        public SoutList GetSoutNotReported(int sid_, int device_)
        {
            SoutList result = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist Where so_sid=@SID And so_devid = @Devid And so_dt = '0001-01-01 00:00:00';";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", (Object)device_);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    result = setClass(dt.Rows[0]);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the send time before the latest one. Sent rows are sorted newest first: with one
        /// sent row its date is returned, and with two or more the second is. For sends at 10:00,
        /// 12:00 and 14:00 the result is 12:00; with none it is DateTime.MinValue.
        /// </summary>
        public DateTime GetSoutPreviouslyReported(int sid_)
        {
            MySQLHelper dbSQL = null;
            DateTime outTime = DateTime.MinValue;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist where so_sid = @Sid and so_dt != '0001-01-01 00:00:00' Order By so_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count == 1)//Means the row does not equal the minimum so this sample was reported at some point.
                {
                    SoutList so = setClass(dt.Rows[0]);
                    outTime = so.so_dt;
                }
                else if (dt.Rows.Count > 1)
                {
                    SoutList so = setClass(dt.Rows[1]);
                    outTime = so.so_dt;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "soutlist", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return outTime;
        }
        /// <summary>
        /// Device-specific variant that does not exclude pending rows and reads rows[1] only when
        /// there are at least two; a single row yields MinValue. MinValue sorts last in DESC order,
        /// so sends at 14:00 and 12:00 give 12:00, but a 14:00 send plus a pending row gives
        /// MinValue.
        /// </summary>
        public DateTime GetSoutPreviouslyReported(int sid_, int dev_)
        {
            MySQLHelper dbSQL = null;
            DateTime outTime = DateTime.MinValue;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist where so_sid = @Sid and so_devid = @Devid Order By so_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", (Object)dev_);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count > 1)
                {
                    SoutList so = setClass(dt.Rows[1]);
                    outTime = so.so_dt;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "soutlist", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return outTime;
        }
        /// <summary>
        /// Returns the newest real send time for the sample across devices and sets otype to that
        /// row's OutType. When nothing has been sent, or on error, it returns MinValue with
        /// OutType.none.
        /// </summary>
        public DateTime GetLastReported(int sid_, out OutType otype)
        {
            SoutList result = new SoutList();
            DateTime output = DateTime.MinValue;
            otype = OutType.none;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist Where so_sid=@SID And so_dt != '0001-01-01 00:00:00' Order By so_dt DESC;";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    result = setClass(dt.Rows[0]);
                    output = result.so_dt;
                    otype = result.so_outtype;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "soutlist", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return output;
        }
        /// <summary>
        /// Returns the newest send time for one sample, device and OutType, or MinValue when no row
        /// matches or the query fails.
        /// </summary>
        public DateTime GetSoutLastReported(int sid_, int device_, OutType type_)
        {
            SoutList result = new SoutList();
            DateTime output = DateTime.MinValue;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from soutlist Where so_sid=@SID And so_devid = @Devid And so_dt != '0001-01-01 00:00:00' And so_outtype = @RType Order By so_dt DESC;";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@SID", (Object)sid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", (Object)device_);
                // The OutType is boxed and bound as @RType for the comparison with so_outtype.
                dbSQL.command.Parameters.AddWithValue("@RType", (Object)type_);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    result = setClass(dt.Rows[0]);
                    output = result.so_dt;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "soutlist", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return output;
        }
        /// <summary>
        /// Marks a row as sent by writing it back through Update. The caller sets so_dt and must
        /// keep so_idx, so_sid and so_devid as they are stored.
        /// </summary>
        public void SetSoutReported(SoutList so)
        {
            Update(so);
        }
        /// <summary>
        /// Returns true with the first real send date among the rows Read returns, or false with
        /// MinValue when none has one. With the default fAll true, Read ignores devid_ and sorts
        /// oldest first, so the result is the earliest send of the sample on any device: pending,
        /// 09:00 and 11:00 give 09:00. With fAll false the rows are unordered.
        /// </summary>
        public bool GetDevice_ReportedDateTime(int devid_, int sid_, out DateTime datetime_, bool fAll = true)
        {
            List<SoutList> list = new List<SoutList>();
            SoutList so = new SoutList();
            datetime_ = DateTime.MinValue;
            list = Read(sid_, devid_, fAll);
            if (list.Count == 0)
                return false;
            // Pending rows are dropped so that a MinValue date never counts as reported.
            List<SoutList> checkingSoutList = list.FindAll(s => s.so_dt != DateTime.MinValue);
            if (checkingSoutList.Count == 0)
                return false;
            datetime_ = checkingSoutList[0].so_dt;
            return true;
        }
        /// <summary>
        /// Records a send time for one sample and device. With no row yet, a Final sample-report
        /// row dated datetime_ is inserted. With existing rows, the first one read is overwritten
        /// only when fUpdate is true; otherwise nothing is written.
        /// </summary>
        public void SetDevice_ReportedDataTime(int devid_, int sid_, DateTime datetime_, bool fUpdate = false)
        {
            List<SoutList> list = new List<SoutList>();
            // fAll false gives a per-device lookup with no ordering, so list[0] below is whichever
            // matching row the database returns first.
            list = Read(sid_, devid_);
            if (list.Count == 0)
            {
                //No record so create one
                SoutList so = new SoutList();
                so.so_sid = sid_;
                so.so_devid = devid_;
                so.so_dt = datetime_;
                so.so_outtype = OutType.Final;
                so.so_rpttype = OutRptType.sample;
                Insert(so);
            }
            else
            {
                //found a record so update
                if (fUpdate)
                {
                    // Update matches on so_idx, so the key of the stored row is carried over.
                    SoutList so = new SoutList();
                    so.so_idx = list[0].so_idx;
                    so.so_sid = sid_;
                    so.so_devid = devid_;
                    so.so_dt = datetime_;
                    so.so_outtype = OutType.Final;
                    so.so_rpttype = OutRptType.sample;
                    Update(so);
                }
            }
        }
        #endregion Methods
        #region Methods Private
        /// <summary>
        /// Maps one soutlist row by direct casts. A DBNull, or a column not holding exactly int or
        /// DateTime, throws InvalidCastException, which the caller's catch logs; in Read that ends
        /// the loop early. The enum casts unbox the stored int straight to OutType and OutRptType.
        /// </summary>
        private SoutList setClass(DataRow row)
        {
            SoutList so = new SoutList();
            so.so_idx = (int)row["so_idx"];
            so.so_devid = (int)row["so_devid"];
            so.so_sid = (int)row["so_sid"];
            so.so_dt = (DateTime)row["so_dt"];
            so.so_outtype = (OutType)row["so_outtype"];
            so.so_rpttype = (OutRptType)row["so_rpttype"];
            return so;
        }
        private string setupQuery(string select, bool fNew)
        {
            string query = select + " set so_devid=@Devid,so_sid=@SID,so_dt=@Date,so_outtype=@OutType,so_rpttype=@ReportType";
            if (!fNew)
            {
                query += " Where so_sid=@SID And so_devid=@Devid And so_idx = @IDX";
            }
            return query;
        }
        private void setParameters(MySQLHelper dbSQL, SoutList sout)
        {
            // Clears first so parameters from an earlier command on the same helper do not linger;
            // @IDX is bound for inserts too, but the insert text does not reference it.
            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@IDX", (Object)sout.so_idx);
            dbSQL.command.Parameters.AddWithValue("@Devid", (Object)sout.so_devid);
            dbSQL.command.Parameters.AddWithValue("@SID", (Object)sout.so_sid);
            dbSQL.command.Parameters.AddWithValue("@Date", (Object)sout.so_dt);
            dbSQL.command.Parameters.AddWithValue("@OutType", (Object)sout.so_outtype);
            dbSQL.command.Parameters.AddWithValue("@ReportType", (Object)sout.so_rpttype);
        }
        #endregion Methods
    }
}
