/*
 * Reads and writes ooutlist rows, which record when each order's output device reported, and
 * treats a row whose oo_dt is '0001-01-01 00:00:00' (DateTime.MinValue) as pending. Each OoutList
 * instance is both a row record and the accessor that loads and saves rows. Every database method
 * opens its own MySQLHelper, clears and binds parameters, maps rows through setClass and
 * disconnects in a finally block. Exceptions are logged and swallowed, so callers get a default
 * instead: null, false, an empty list, DateTime.MinValue, or DateTime.Now from GetDevice_Reported.
 * Insert and Update share one column list through setupQuery and setParameters, and Update finds
 * its row only by oo_idx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace peldaBex
{
    // OoutList will hold the output devices and when they report. A 0 date/time stamp means not reported yet.
    public class OoutList
    {
        /// <summary>
        /// Row key; Update's WHERE clause matches on this value alone, so an object left at the
        /// default 0 only updates a row whose oo_idx is 0.
        /// </summary>
        public int oo_idx
        {
            get;
            set;
        }
        /// <summary>
        /// Order id; GetDevice_Reported joins it to o_id in the orders table.
        /// </summary>
        public int oo_oid
        {
            get;
            set;
        }
        /// <summary>
        /// Output device id, compared against dev_id of the devices read in OrderAmendedChanged.
        /// </summary>
        public int oo_devid
        {
            get;
            set;
        }
        /// <summary>
        /// Reported time, where DateTime.MinValue marks a pending row; SQL queries spell that same
        /// value as '0001-01-01 00:00:00'.
        /// </summary>
        public DateTime oo_dt
        {
            get;
            set;
        }
        public OutType oo_outtype
        {
            get;
            set;
        }
        public OutRptType oo_rpttype
        {
            get;
            set;
        }
        #region public definitions

        /// <summary>
        /// Logger taken from xLogger.Instance, used by every catch block in this class to record
        /// database errors before a default is returned.
        /// </summary>
        private xLogger logger = xLogger.Instance;

        #endregion 

        #region Constructor
        public OoutList()
        {

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the first pending row the query yields for the order, or null when there is none
        /// or the query fails; no ORDER BY is given, so with several pending rows the pick is left
        /// to the database.
        /// </summary>
        public OoutList GetOoutNotReported(int oid_)
        {
            OoutList sout = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from ooutlist Where oo_oid = @Oid And oo_dt = '0001-01-01 00:00:00'";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Oid", oid_);
                DataTable table = dbSQL.dtQuery(query);
                if (table.Rows.Count != 0)
                {
                    sout = setClass(table.Rows[0]);
                }
            }
            catch (System.Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "OoutList", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            } return sout;
        }

        /// <summary>
        /// Same as the single-argument overload, but narrowed to one device, so at most the first
        /// pending row for that order and device pair is returned.
        /// </summary>
        public OoutList GetOoutNotReported(int oid_, int device_)
        {
            OoutList sout = null ;
            MySQLHelper dbSQL = null ;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from ooutlist Where oo_oid = @Oid And oo_devid = @Devid and oo_dt = '0001-01-01 00:00:00'";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Oid", oid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", device_);
                DataTable table = dbSQL.dtQuery(query);
                if (table.Rows.Count != 0)
                {
                    sout = setClass(table.Rows[0]);
                }
            }
            catch (System.Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "OoutList", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return sout ;
        }

        /// <summary>
        /// Writes every column of the given row back by its oo_idx, so the caller must set oo_dt to
        /// the reported time beforehand; a row still holding MinValue stays pending.
        /// </summary>
        public void SetOoutReported(OoutList so)
        {
            Update(so);
        }

        // This gets called after an order has been amended and the results are different. 
        // The interim reports have been removed, and we need to add an Add-on report indicator
        public void OrderAmendedChanged(int oid_)
        {
            // Each device returned by readAllOutputDevices is checked, not only devices already
            // holding rows for this order.
            xDeviceHelper device_helper = new xDeviceHelper();
            List<xDevice> all_devices_in_order = device_helper.readAllOutputDevices();
            // Save an indicator for each output device that we can use to check this.
            foreach (xDevice x in all_devices_in_order)
            {
                List<OoutList> device_outlist = Read(oid_, x.dev_id.Get());
                // Only a pending Ammended row counts as already present; an Ammended row that has
                // a real date does not stop a new one from being added.
                OoutList so = device_outlist.Find(s => s.oo_dt == DateTime.MinValue && s.oo_outtype == OutType.Ammended);
                if (so == null)
                {
                    // Because of the check above, calling this twice for the same order adds no
                    // duplicate pending Ammended rows.
                    AddNew(oid_, OutType.Ammended, x.dev_id.Get().Value);
                }
                // No need to update it ... its already there.
            }
        }


        /// <summary>
        /// True when at least one row for the order, on any device, has a real date; pending rows
        /// are excluded in SQL, and an error leaves the result false.
        /// </summary>
        public bool WasReported(int oid_)
        {
            MySQLHelper dbSQL = null;
            bool fReported = false;
            DateTime dtCur = DateTime.MinValue;
            try
            {
                dbSQL = new MySQLHelper();
                // The descending sort does not affect the result, since only the row count is
                // used.
                string query = "Select * from ooutlist where oo_oid = @Oid And oo_dt != '0001-01-01 00:00:00' Order By oo_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@Oid", oid_);
                DataTable table = dbSQL.dtQuery(query);
                if (table.Rows.Count > 0)
                {
                    fReported = true;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ooutlist", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return fReported;
        }

        /// <summary>
        /// Returns the newest oo_dt for the order and device. Pending rows are not filtered, but
        /// MinValue sorts last in descending order, so row 0 is pending only when every row is;
        /// with rows 10:00 and pending it returns 10:00, and with only pending rows it returns
        /// MinValue.
        /// </summary>
        public DateTime GetOoutLastReported(int oid_, int dev_)
        {
            MySQLHelper dbSQL = null;
            DateTime dt = DateTime.MinValue;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from ooutlist where oo_oid = @Oid and oo_devid = @Devid Order By oo_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@Oid", oid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", dev_);
                DataTable table = dbSQL.dtQuery(query);
                if (table.Rows.Count > 0)
                {
                    OoutList so = setClass(table.Rows[0]);
                    dt = so.oo_dt;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ooutlist", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return dt;
        }

        /// <summary>
        /// Over every order of sample sid_ whose o_status is 'V', finds the latest reported time
        /// and outputs the type of that row. With order A last reported at 10:00 and order B at
        /// 09:00, it returns 10:00 and A's type; with no reported rows it returns MinValue and
        /// OutType.none.
        /// </summary>
        public DateTime GetOoutLastReported(int sid_, out OutType otype)
        {
            MySQLHelper dbSQL = null;
            DateTime dt = DateTime.MinValue;
            otype = OutType.none;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select o_id From orders Where o_sid = @Sid And o_status = 'V'";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Sid", sid_);
                DataTable table = dbSQL.dtQuery(query);
                // Holds the row behind the current best time, so otype follows the same order as
                // the returned date.
                OoutList so = null;
                foreach (DataRow dr in table.Rows) {
                    query = "Select * from ooutlist where oo_oid = @Oid and oo_dt != '0001-01-01 00:00:00' Order By oo_dt DESC";
                    // The connection is reused for every order in the loop, so parameters must be
                    // cleared before each query, otherwise @Oid would be added twice.
                    MySQLHelper.clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Oid", (int)dr["o_id"]);
                    DataTable table2 = dbSQL.dtQuery(query);
                    if (table2.Rows.Count != 0)
                    {
                        OoutList cur = setClass(table2.Rows[0]);
                        DateTime dtCur = cur.oo_dt;
                        // The first reported time found is taken as is; later orders replace it
                        // only when strictly later, so on a tie the earlier order in the loop
                        // wins.
                        if (dtCur != DateTime.MinValue && dt == DateTime.MinValue)
                        {
                            dt = dtCur;
                            so = cur;
                        }
                        else if ((dtCur != DateTime.MinValue) && (dt != DateTime.MinValue) && DateTime.Compare(dtCur, dt) == 1)
                        {
                            dt = dtCur;
                            so = cur;
                        }
                    }
                }
                // otype comes from the order whose time is returned.
                if (so != null)
                {
                    otype = so.oo_outtype;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ooutlist", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return dt;
        }

        /// <summary>
        /// Returns the newest reported oo_dt across all devices of the order, pending rows being
        /// excluded in SQL; MinValue when none exist or the query fails.
        /// </summary>
        public DateTime GetOoutPreviouslyReported(int oid_)
        {
            MySQLHelper dbSQL = null;
            DateTime dt = DateTime.MinValue;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from ooutlist where oo_oid = @Oid and oo_dt != '0001-01-01 00:00:00' Order By oo_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@Oid", oid_);
                DataTable table = dbSQL.dtQuery(query);
                if (table.Rows.Count > 0)
                {
                    OoutList so = setClass(table.Rows[0]);
                    dt = so.oo_dt;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ooutlist", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return dt;
        }

        /// <summary>
        /// Rows are sorted newest first and include pending rows. With 1 row it returns that row.
        /// With 2 rows it returns the older one. With more rows it returns index 1, the row just
        /// before the newest.
        /// </summary>
        public DateTime GetOoutPreviouslyReported(int oid_, int dev_)
        {
            MySQLHelper dbSQL = null;
            DateTime dt = DateTime.MinValue;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from ooutlist where oo_oid = @Oid and oo_devid = @Devid Order By oo_dt DESC";
                dbSQL.command.Parameters.AddWithValue("@Oid", oid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", dev_);
                DataTable table = dbSQL.dtQuery(query);
                if (table.Rows.Count > 0)
                {
                    // Pending rows sort last here, so with rows 10:00 and pending the two-row
                    // branch returns MinValue, while with 10:00, 09:00 and pending it returns
                    // 09:00.
                    OoutList so ;
                    if (table.Rows.Count == 1) {
                       so = setClass(table.Rows[0]);
                       dt = so.oo_dt;
                    }
                    else if (table.Rows.Count == 2) {
                        so = setClass(table.Rows[1]);
                        dt = so.oo_dt;
                    }
                    else {
                        so = setClass(table.Rows[1]);
                        dt = so.oo_dt;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ooutlist", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return dt;
        }

        #region Read/Insert/Update

        public List<OoutList> Read(int oid_, int? devid_ , bool fAll = false)
        {
            MySQLHelper dbSQL = null;
            List<OoutList> autolist = new List<OoutList>();
            string query = String.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                if (fAll) {
                   query = "Select * from ooutlist Where oo_oid=@OID Order By oo_dt ASC;";
                }
                else {
                    query = "Select * from ooutlist Where oo_oid=@OID And oo_devid = @Devid Order By oo_dt ASC;";
                }
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@OID", oid_);
                dbSQL.command.Parameters.AddWithValue("@Devid", devid_);
                DataTable table = dbSQL.dtQuery(query);
                foreach (DataRow dr in table.Rows)
                {
                    autolist.Add(setClass(dr));
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return autolist;
        }

        /// <summary>
        /// Returns the o_id of each order of the sample whose o_status is 'V'; the status test in
        /// WHERE drops any sample that has no matching order, so an unknown sample gives an empty
        /// list.
        /// </summary>
        public List<int> Read(int sid_) {
            List<int> lis = new List<int>();
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                String query = "SELECT o_id FROM Samples LEFT JOIN orders ON o_sid = s_id WHERE s_id = @SID AND o_status = 'V' ";
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@SID", sid_);
                DataTable table = dbSQL.dtQuery(query);
                foreach (DataRow dr in table.Rows) {
                    // Convert.ToInt32 accepts any numeric column type, unlike the direct casts in
                    // setClass.
                    lis.Add(Convert.ToInt32(dr["o_id"]));                
                }
            }
            catch (Exception ex) {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());
            }
            finally {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return lis;
       }

         public void Insert(OoutList oo_)
        {
            MySQLHelper dbSQL = null;
            string query = String.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                query = setupQuery("Insert Into ooutlist ", true);
                setParameters(dbSQL, oo_);
                int _i = dbSQL.InsertQuery(query);           
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// Overwrites all five data columns of the row whose oo_idx equals oout_.oo_idx, so fields
        /// left at their defaults are written as defaults too.
        /// </summary>
        public void Update(OoutList oout_)
        {
            MySQLHelper dbSQL = null;
            string query = String.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                query = setupQuery("Update ooutlist ", false);
                setParameters(dbSQL, oout_);
                dbSQL.NonQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());
            }
            finally
            {
                // Make sure we close the connection!
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// Adds a pending row (oo_dt MinValue, report type None) for one order and device; it does
        /// not check whether one already exists, which callers like OrderAmendedChanged do first.
        /// </summary>
        public void AddNew(int oid_, OutType type_, int dev_)
        {
                OoutList oot = new OoutList()
                {
                    oo_oid = oid_,
                    oo_devid = dev_,
                    oo_dt = DateTime.MinValue,
                    oo_outtype = type_,
                    oo_rpttype = OutRptType.None
                };
                Insert(oot);
        }
        #endregion
        /// <summary>
        /// Returns the earliest reported time for the device across every order of the sample,
        /// pending rows being excluded. With no reported row, or on error, it returns DateTime.Now
        /// from when the method started, not MinValue.
        /// </summary>
        public DateTime GetDevice_Reported(int devid_, int sid_)
        {
            string query = "Select oo_dt\r\nFrom orders\r\nLeft Join ooutlist on oo_oid = o_id\r\nWhere o_sid = @Sid\r\nand oo_devid = @Devid\r\nand oo_dt != '0001-01-01 00:00:00'\r\norder by oo_dt ASC";
                DateTime dt = DateTime.Now;

            MySQLHelper dbSQL = null;
            try
                {
                    dbSQL = new MySQLHelper();
                    MySQLHelper.clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Sid", sid_);
                    dbSQL.command.Parameters.AddWithValue("@Devid", devid_);
                    DataTable table = dbSQL.dtQuery(query);
                    if (table.Rows.Count > 0)
                    {
                        dt = (DateTime)table.Rows[0]["oo_dt"];
                    }
                }
                catch (Exception ex)
                {
                    logger.logEvnt(xLogger.ErrorType.Database, "OoutList", ex.Message.ToString());
                }
                finally
                {
                    // Make sure we close the connection!
                    if (dbSQL != null) dbSQL.Disconnect();
                }
                return dt;
        }

        /// <summary>
        /// Returns the earliest reported time via datetime_. With fAll left at true, Read ignores
        /// devid_, so the earliest date comes from any device on the order; pass false to limit it
        /// to one device. False means no rows exist or all are pending, and then datetime_ stays
        /// MinValue.
        /// </summary>
        public bool GetDevice_ReportedDateTime(int devid_, int oid_, out DateTime datetime_, bool fAll = true)
        {
            List<OoutList> oll = new List<OoutList>();
            datetime_ = DateTime.MinValue;

            oll = Read(oid_, devid_, fAll);
            if (oll.Count == 0)
            {
                return false;
            }
            // Read sorts ascending with pending rows first, so after they are dropped the first
            // element is the earliest real date.
            List<OoutList> fltr = oll.FindAll(so => so.oo_dt != DateTime.MinValue);
            if (fltr.Count == 0)
            {
                return false;
            }
            datetime_ = fltr[0].oo_dt;
            return true;
        }
        /// <summary>
        /// Inserts an Interim/sample row with the given time when the order and device have no
        /// rows. When rows exist, nothing is written unless fUpdate is true.
        /// </summary>
        public void SetDevice_ReportedDataTime(int devid_,int oid_, DateTime datetime_, bool fUpdate = false)
        {
            List<OoutList> oll = new List<OoutList>();
            oll = Read(oid_, devid_);
            if (oll.Count == 0)
            {
                OoutList oo = new OoutList()
                {
                    oo_oid = oid_,
                    oo_devid = devid_,
                    oo_dt = datetime_,
                    oo_outtype = OutType.Interim,
                    oo_rpttype = OutRptType.sample
                };
                oo.Insert(oo);
            }
            else if (fUpdate)
            { // Only update if doing an amend or forced print. 
                // oo_idx is taken from the newest existing row, so Update matches on it.
                OoutList oo = new OoutList()
                {
                    oo_idx = oll[oll.Count - 1].oo_idx,
                    oo_oid = oid_,
                    oo_devid = devid_,
                    oo_dt = datetime_,
                    oo_outtype = OutType.Interim,
                    oo_rpttype = OutRptType.sample
                };
                // Overwrites that row's type and report type with Interim and sample, even when it
                // held an Ammended indicator, and sets its date to datetime_.
                oo.Update(oo);
            }
        }
     #endregion

        #region Private Methods
      
        /// <summary>
        /// Uses direct casts, so each column must come back as exactly that type; a DBNull or a
        /// differently typed value throws, and every caller's catch logs it and returns its
        /// default.
        /// </summary>
        private OoutList setClass(DataRow row)
        {
            OoutList ool_ = new OoutList()
            {
                oo_idx = (int)row["oo_idx"],
                oo_devid = (int)row["oo_devid"],
                oo_oid = (int)row["oo_oid"],
                oo_dt = (DateTime)row["oo_dt"],
                oo_outtype = (OutType)row["oo_outtype"],
                oo_rpttype = (OutRptType)row["oo_rpttype"]
            };
            return ool_;
        }
        
        /// <summary>
        /// The text passed in must be an INSERT INTO or UPDATE prefix, since a SET clause is
        /// appended; fNew false adds the oo_idx match that Update needs.
        /// </summary>
        private string setupQuery(string select, bool fNew)
        {
            string query = select + " set oo_devid=@Devid,oo_oid=@OID,oo_dt=@Date,oo_outtype=@OutType,oo_rpttype=@ReportType";
            if (!fNew)
            {
                query += " Where oo_idx = @IDX";
            }
            return query;
        }

        private void setParameters(MySQLHelper dbSQL, OoutList sout)
        {
            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Devid", sout.oo_devid);
            dbSQL.command.Parameters.AddWithValue("@OID", sout.oo_oid);
            dbSQL.command.Parameters.AddWithValue("@Date", sout.oo_dt);
            dbSQL.command.Parameters.AddWithValue("@OutType", sout.oo_outtype);
            dbSQL.command.Parameters.AddWithValue("@ReportType", sout.oo_rpttype);
            dbSQL.command.Parameters.AddWithValue("@IDX", sout.oo_idx);
        }


        #endregion
    }
}
