using System;
using System.Data;
using System.Collections.Generic;
using xEngine.Framework;
using xLab.Enums;
using xLab.Common;
using MySqlClient;

namespace peldaBex
{
    namespace obsolete
    {
        /// <summary>
        /// One row of ooutlist plus its data access; each method opens its own connection. A row
        /// whose oo_dt equals DateTime.MinValue is pending, matched in SQL as '0001-01-01
        /// 00:00:00'.
        /// </summary>
        public class OoutList
        {
            public int oo_idx { get; set; }
            public int oo_oid { get; set; }
            public int oo_devid { get; set; }
            public DateTime oo_dt { get; set; }
            public OutType oo_outtype { get; set; }
            public OutRptType oo_rpttype { get; set; }

            public OoutList()
            {
            }



            /// <summary>
            /// Returns an oout entry that is not reported (oo_dt = 0000-00-00 00:00:00).
            /// </summary>
            /// <param name="oid_">Order ID</param>
            /// <returns></returns>
            public OoutList GetOoutNotReported(int oid_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    OoutList ret_ = null;
                    // Only the first pending row is returned, or null when there is none.
                    string sQuery = "Select * from ooutlist Where oo_oid = @Oid And oo_dt = '0001-01-01 00:00:00'";
                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                    DataTable dt_ = dbSQL.DtQuery(sQuery);
                    if (dt_.Rows.Count != 0)
                    {
                        ret_ = setClass(dt_.Rows[0]);
                    }
                    return ret_;
                }
            }

            /// <summary>
            /// Retursn an oout entry not reported on deviceL.
            /// </summary>
            /// <param name="oid_">Order ID</param>
            /// <param name="device_">Order Device</param>
            /// <returns></returns>
            public OoutList GetOoutNotReported(int oid_, int device_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    OoutList ret_ = null;
                    string sQuery = "Select * from ooutlist Where oo_oid = @Oid And oo_devid = @Devid and oo_dt = '0001-01-01 00:00:00'";
                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                    dbSQL.AddWithValue("@Devid", device_, eStringAfiOptions.Sql);
                    DataTable dt_ = dbSQL.DtQuery(sQuery);
                    if (dt_.Rows.Count != 0)
                    {
                        ret_ = setClass(dt_.Rows[0]);
                    }
                    return ret_;
                }
            }

            /// <summary>
            /// Writes every column of so back to the row with its oo_idx.
            /// </summary>
            public void SetOoutReported(OoutList so)
            {
                Update(so);
            }

            /// <summary>
            /// Adds a pending OrderStatus row for each output device that lacks one, so repeated
            /// calls add no duplicates. dev_id.Value throws if a device has no id.
            /// </summary>
            public void OrderAmendedChanged(int oid_)
            {
                xDeviceHelper xd_helper = new xDeviceHelper();
                List<DeviceDto> lstDev = xd_helper.readAllOutputDevices();

                foreach (DeviceDto dev in lstDev)
                {
                    List<OoutList> lout = Read(oid_, dev.dev_id);
                    OoutList new_out = lout.Find(s => s.oo_dt == DateTime.MinValue && s.oo_outtype == OutType.OrderStatus);

                    if (new_out == null)
                    {
                        AddNew(oid_, OutType.OrderStatus, dev.dev_id.Value);
                    }
                }
            }

            /// <summary>
            /// Returns if the oout entry is reported.
            /// </summary>
            /// <param name="oid_"></param>
            /// <returns></returns>
            public bool WasReported(int oid_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // True as soon as any row of the order carries a report date.
                    string sQuery = "Select * from ooutlist where oo_oid = @Oid And oo_dt != '0001-01-01 00:00:00' Order By oo_dt DESC";
                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                    if (dbSQL.DtQuery(sQuery).Rows.Count > 0)
                        return true;
                    else
                        return false;
                }
            }

            /// <summary>
            /// Returns the last time the oout was reported.
            /// </summary>
            /// <param name="oid_"></param>
            /// <returns></returns>
            public DateTime GetOoutLastReported(int oid_, int dev_)
            {
                using(MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DateTime dt_ = DateTime.MinValue;
                    // There is no date filter here. Pending rows sort last in DESC order, so the
                    // newest date wins. MinValue comes back only when every row is pending or none
                    // exist.
                    string sQuery = "Select * from ooutlist where oo_oid = @Oid and oo_devid = @Devid Order By oo_dt DESC";
                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                    dbSQL.AddWithValue("@Devid", dev_, eStringAfiOptions.Sql);
                    DataTable dt_out = dbSQL.DtQuery(sQuery);
                    if (dt_out.Rows.Count > 0)
                    {
                        OoutList so = setClass(dt_out.Rows[0]);
                        dt_ = so.oo_dt;
                    }
                    return dt_;
                }
                
            }

            /// <summary>
            /// Returns the last date report was reported.
            /// </summary>
            /// <param name="sid_"></param>
            /// <param name="otype"></param>
            /// <returns></returns>
            public DateTime GetOoutLastReported(int sid_, out OutType otype)
            {
                using(MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    otype = OutType.UnConfigured;
                    DateTime dt_ = DateTime.MinValue;

                    // Only valid orders (o_status 'V') of the sample are scanned, and the newest
                    // report date across them is kept.
                    string sQuery = string.Format("Select o_id From orders Where o_sid = {0} And o_status = 'V'", sid_);
                    DataTable dt_orders = dbSQL.DtQuery(sQuery);

                    OoutList so = null;
                    foreach (DataRow r in dt_orders.Rows)
                    {
                        int oid_ = (int)r["o_id"];
                        string sQueryOO = "Select * from ooutlist where oo_oid = @Oid and oo_dt != '0001-01-01 00:00:00' Order By oo_dt DESC";
                        dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                        DataTable dt_out = dbSQL.DtQuery(sQueryOO);
                        if (dt_out.Rows.Count != 0)
                        {
                            OoutList cur = setClass(dt_out.Rows[0]);
                            DateTime temp = cur.oo_dt;
                            if (temp != DateTime.MinValue && dt_ == DateTime.MinValue)      // First entry if any.
                            {
                                dt_ = temp;
                                so = cur;
                            }
                            else if (temp != DateTime.MinValue && dt_ != DateTime.MinValue) // previous entry
                            {
                                if (DateTime.Compare(temp, dt_) == 1)  // if temp is greater than dt_
                                {
                                    dt_ = temp;
                                    so = cur;
                                }
                            }
                        }
                    }

                    // otype comes from the order whose date is returned.
                    if (so != null)
                        otype = so.oo_outtype;

                    return dt_;
                }//using
            }

            /// <summary>
            /// Gets the last report time from the recorded last date set out to a physician.  Even though there
            /// could be mult physicians out, the assumption is that if reported on one physician, then
            /// they all report within a minute or so what the user was doing.  Therefore, they all have same date.
            /// </summary>
            /// <param name="oid_">Order ID</param>
            /// <returns></returns>
            public DateTime GetOoutPreviouslyReported(int oid_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DateTime dt_ = DateTime.MinValue;
                    string sQuery = "Select * from ooutlist where oo_oid = @Oid and oo_dt != '0001-01-01 00:00:00' Order By oo_dt DESC";
                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                    DataTable dt_out = dbSQL.DtQuery(sQuery);
                    if (dt_out.Rows.Count > 0)
                    {
                        OoutList so = setClass(dt_out.Rows[0]);
                        dt_ = so.oo_dt;
                    }
                    return dt_;
                }
            }

            /// <summary>
            /// Gets the last report time from the recorded last date set out to a physician.  Even though there
            /// could be mult physicians out, the assumption is that if reported on one physician, then
            /// they all report within a minute or so what the user was doing.  Therefore, they all have same date.
            ///
            /// Get one row before in case refreshed attempted after re-reporting on the order (date and time change).
            /// </summary>
            /// <param name="oid_">Order ID</param>
            /// <returns></returns>
            public DateTime GetOoutPreviouslyReported(int oid_, int dev_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DateTime dt_ = DateTime.MinValue;
                    // Rows come newest first, with pending rows last. One row gives that row; two
                    // give the older; three or more give Rows[1], the row just before the newest.
                    // With five rows, index 1 is used.
                    string sQuery = "Select * from ooutlist where oo_oid = @Oid and oo_devid = @Devid Order By oo_dt DESC";
                    dbSQL.AddWithValue("@Oid", oid_, eStringAfiOptions.Sql);
                    dbSQL.AddWithValue("@Devid", dev_, eStringAfiOptions.Sql);
                    DataTable dt_out = dbSQL.DtQuery(sQuery);
                    if (dt_out.Rows.Count > 0)
                    {
                        OoutList so = null;
                        switch (dt_out.Rows.Count)
                        {
                            case 1:
                                so = setClass(dt_out.Rows[0]);
                                dt_ = so.oo_dt;
                                break;
                            case 2:
                                so = setClass(dt_out.Rows[1]);
                                dt_ = so.oo_dt;
                                break;
                            default:
                                so = setClass(dt_out.Rows[1]);
                                dt_ = so.oo_dt;
                                break;
                        }
                    }
                    return dt_;
                }
            }

            /// <summary>
            /// Reads the oout for the order. If fAll is set, all device oout entries are retrieved.
            /// Otherwise, they are filtered to the given device.
            /// </summary>
            /// <param name="oid_">OrderID</param>
            /// <param name="devid_">Optional Device id</param>
            /// <returns></returns>
            public List<OoutList> Read(int oid_, int? devid_, bool fAll = false)
            {
                // @Devid is bound even when fAll drops it from the query. ASC order puts pending
                // rows first.
                List<OoutList> olist_ = new List<OoutList>();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sQuery = string.Empty;
                    if (fAll)
                    {
                        sQuery = "Select * from ooutlist Where oo_oid=@OID Order By oo_dt ASC;";
                    }
                    else
                    {
                        sQuery = "Select * from ooutlist Where oo_oid=@OID And oo_devid = @Devid Order By oo_dt ASC;";
                    }
                    dbSQL.AddWithValue("@OID", oid_, eStringAfiOptions.Sql);
                    dbSQL.AddWithValue("@Devid", devid_, eStringAfiOptions.Sql);

                    DataTable dt_ = dbSQL.DtQuery(sQuery);
                    foreach (DataRow row in dt_.Rows)
                        olist_.Add(setClass(row));
                }
                return olist_;
            } //Read(int oid_, int? devid_)

            /// <summary>
            /// This function will return the o_id of the valid order or orders for the sample.  Only samples with valid orders
            /// receive results.
            /// </summary>
            /// <param name="sid_"></param>
            /// <returns></returns>
            public List<int> Read(int sid_)
            {
                List<int> lout_ = new List<int>();
                using(MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // The o_status filter drops samples with no orders despite the LEFT JOIN. An
                    // unknown or order-less sample yields an empty list.
                    string sQuery = "SELECT o_id FROM Samples LEFT JOIN orders ON o_sid = s_id WHERE s_id = @SID AND o_status = 'V' ";
                    dbSQL.AddWithValue("@SID", sid_, eStringAfiOptions.Sql);
                    foreach(DataRow r in dbSQL.DtQuery(sQuery).Rows)
                    {
                        lout_.Add(r.ToInt("o_id", true).Value);
                    }
                }
                return lout_;
            }

            /// <summary>
            /// This inserts a new oout entry.
            /// </summary>
            /// <param name="oout_"></param>
            public void Insert(OoutList oo_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // oo_idx is overwritten with the value Insert returns.
                    oo_.oo_idx = dbSQL.Insert(setupQuery(oo_, dbSQL, "Insert INto ooutlist ", true));
                }
            }

            /// <summary>
            /// Updates the current oout entry with the new entries.
            /// </summary>
            /// <param name="oout_"></param>
            public void Update(OoutList oout_)
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.Update(setupQuery(oout_, dbSQL, "Update ooutlist ", false));
                }
            }

            /// <summary>
            /// Helper function to insert a new row with a blank date.
            /// </summary>
            /// <param name="oid_"></param>
            /// <param name="type_"></param>
            public void AddNew(int oid_, OutType type_, int dev_)
            {
                // A MinValue date marks the row as not yet reported.
                OoutList oout = new OoutList
                {
                    oo_oid = oid_,
                    oo_devid = dev_,
                    oo_dt = DateTime.MinValue,
                    oo_outtype = type_,
                    oo_rpttype = OutRptType.NoReportYet
                };
                Insert(oout);
            }

            public DateTime GetDevice_Reported(int devid_, int sid_)
            {
                // Finds the earliest dated row across all orders of the sample for this device.
                string sQuery = string.Format(@"Select oo_dt
From orders
Left Join ooutlist on oo_oid = o_id
Where o_sid = {0}
and oo_devid = {1}
and oo_dt != '0001-01-01 00:00:00'
order by oo_dt ASC", sid_, devid_);

                // When no dated row exists, the current time is returned, not MinValue.
                DateTime ret_ = DateTime.Now;
                using(MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DataTable dt_ = dbSQL.DtQuery(sQuery);
                    if(dt_.Rows.Count > 0)
                    {
                        ret_= (DateTime)dt_.Rows[0]["oo_dt"];
                    }
                    return ret_;
                }
            }

            /// <summary>
            /// Read sorts ascending, so the earliest reported date is returned. fAll defaults to
            /// true, which ignores devid_ and searches every device of the order.
            /// </summary>
            public bool GetDevice_ReportedDateTime(int devid_, int oid_, out DateTime datetime_, bool fAll = true)
            {
                List<OoutList> so = new List<OoutList>();

                datetime_ = DateTime.MinValue;
                so = Read(oid_, devid_, fAll);
                if (so.Count == 0)
                {
                    return false;
                }
                List<OoutList> so1 = so.FindAll(s => s.oo_dt != DateTime.MinValue);
                if (so1.Count == 0)
                {
                    //This means this device hasn't been set and notification will go out through normal process
                    return false;
                }

                datetime_ = so1[0].oo_dt;
                return true;
            }

            public void SetDevice_ReportedDataTime(int devid_, int oid_, DateTime datetime_, bool fUpdate = false)
            {
                List<OoutList> so = new List<OoutList>();

                // Rows are read for this device only. When none exist, one is inserted with the
                // given date; when rows exist and fUpdate is false, nothing is written.
                so = Read(oid_, devid_, false);
                if (so.Count == 0)
                {
                    // Create one since there isn't one now.
                    OoutList so1 = new OoutList()
                    {
                        oo_oid = oid_,
                        oo_devid = devid_,
                        oo_dt = datetime_,
                        oo_outtype = OutType.NewOrder,
                        oo_rpttype = OutRptType.Ready
                    };
                    OoutList oout_ = new OoutList();
                    oout_.Insert(so1);
                    return;
                }
                if (fUpdate)
                {
                    OoutList so1 = new OoutList()
                    {
                        oo_idx = so[0].oo_idx,
                        oo_oid = oid_,
                        oo_devid = devid_,
                        oo_dt = datetime_,
                        oo_outtype = OutType.NewOrder,
                        oo_rpttype = OutRptType.Ready
                    };
                    OoutList oout_ = new OoutList();
                    oout_.Update(so1);
                    return;
                }
            }

            /// <summary>
            /// Helper function to set the class with the Mysql reader results.
            /// </summary>
            /// <param name="row"></param>
            /// <returns></returns>
            private OoutList setClass(DataRow row)
            {
                // These direct casts throw if a column is DBNull or stored as a different type
                // than the one cast to.
                OoutList s_ = new OoutList()
                {
                    oo_idx = (int)row["oo_idx"],
                    oo_devid = (int)row["oo_devid"],
                    oo_oid = (int)row["oo_oid"],
                    oo_dt = (DateTime)row["oo_dt"],
                    oo_outtype = (OutType)row["oo_outtype"],
                    oo_rpttype = (OutRptType)row["oo_rpttype"]
                };
                return s_;
            }

            private string setupQuery(OoutList sout, MySqlClientProxy dbSQL, string sQuery, bool fNew)
            {
                // One SET clause, in MySQL's INSERT ... SET form, serves both statements. @IDX is
                // bound for inserts too, but only the update uses it.
                sQuery += " set oo_devid=@Devid,oo_oid=@OID,oo_dt=@Date,oo_outtype=@OutType,oo_rpttype=@ReportType";
                if (!fNew)
                    sQuery += " Where oo_idx = @IDX";

                dbSQL.AddWithValue("@Devid", sout.oo_devid, eStringAfiOptions.Sql);
                dbSQL.AddWithValue("@OID", sout.oo_oid, eStringAfiOptions.Sql);
                dbSQL.AddWithValue("@Date", sout.oo_dt, eStringAfiOptions.Sql);
                dbSQL.AddWithValue("@OutType", sout.oo_outtype, eStringAfiOptions.Sql);
                dbSQL.AddWithValue("@ReportType", sout.oo_rpttype, eStringAfiOptions.Sql);
                dbSQL.AddWithValue("@IDX", sout.oo_idx, eStringAfiOptions.Sql);
                return sQuery;

            } //setupQuery(so1, dbSQL, "Update ooutlist ")

        }//OoutList
    }
}
