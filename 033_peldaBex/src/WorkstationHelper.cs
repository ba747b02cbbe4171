/*
 * Loads and saves workstations and instruments in a MySQL database, together with their link rows:
 * the tests and results assigned to a workstation, and the test and result code mappings of an
 * instrument. Most public methods open their own MySQLHelper, log any exception through the shared
 * xLogger and disconnect in a finally block, so callers see an empty list, null or false rather
 * than an exception. Readers build objects from DataRows through setWS and initInst and mark them
 * Existing. Writers dispatch on each object's eStatus, build a SET-style INSERT or UPDATE with
 * named parameters, then write the child rows on the same connection. Because the helper's command
 * is reused, each set...Parameters call clears and refills the parameters just before its
 * statement runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace peldaBex
{
    public class WorkstationHelper
    {
        /// <summary>
        /// Singleton logger shared by every catch block here; each failure is reported with
        /// ErrorType.Database and the source name "WorkstationHelper".
        /// </summary>
        xLogger logger = xLogger.Instance;
        /// <summary>
        /// Tells writeEquate which cast to apply to its object argument. None has no case there, so
        /// passing it writes nothing and returns true.
        /// </summary>
        enum EquateObjType { None, Test, Result }
        public WorkstationHelper()
        {
        }

        /// <summary>
        /// Returns the workstations whose w_instrument matches Instid. Each row goes through setWS
        /// on the same connection, so every workstation also gets its instrument, facility name,
        /// test links and result links. If an exception is thrown partway, the list still holds the
        /// workstations built before it.
        /// </summary>
        public List<Workstation> readWorkstationsByInst(int? Instid)
        {
            List<Workstation> ws = new List<Workstation>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            string select = string.Format("Select * from Workstations Where w_instrument={0}", Instid);
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(select);
                foreach (DataRow row in dt.Rows)
                {
                    Workstation tempws = setWS(row, dbSQL);
                    ws.Add(tempws);
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                // dbSQL stays null when the MySQLHelper constructor itself throws, so the check
                // keeps Disconnect from being called on nothing.
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return ws;
        }
        /// <summary>
        /// Removes the workstation's test links (xref_wstotest) and result links (xwsres) before
        /// the workstations row itself, all by w_id. If a statement throws, the remaining deletes
        /// are skipped and the exception is only logged.
        /// </summary>
        public void deleteWorkstation(Workstation ws)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                query = string.Format("Delete From xref_wstotest Where x_wid = {0}", ws.w_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From xwsres Where x_wid = {0}", ws.w_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From workstations Where w_ID={0}", ws.w_id.Get());
                dbSQL.NonQuery(query);
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// This method determines if all the results in a test are assigned to a workstastion. The test must have results and calculated results need to have their composite result also on the workstation.
        /// </summary>
        /// <returns>True = all results are somewhere on a worksation</returns>
        public bool allTestResultsOnWorkstation(object obj)
        {
            // The conversion happens before the try block, so a value that can't become an int
            // throws to the caller instead of being logged.
            int testid = Convert.ToInt32(obj);
            // The LEFT JOINs keep every result linked to the test in xtsrs. x_wid is DBNull when
            // that result has no xwsres row, and a result placed on two workstations produces two
            // rows.
            string query = "SELECT * FROM xtsrs LEFT JOIN resultstatic ON rs_id=x_rs LEFT JOIN xwsres ON x_rsid = x_rs "
                            + "WHERE x_ts = " + testid.ToString();
            DataTable dt = new DataTable();
            Functions funs = new Functions();
            bool result = true;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
                foreach (DataRow row in dt.Rows)
                {
                    // For rs_type 3 the row's own workstation link is not checked. Instead, every
                    // result id in neededResults from readResults4Calc must have at least one
                    // xwsres row on any workstation.
                    if ((int)row["rs_type"] == 3)
                    {
                        CALCRESULTS calc = funs.readResults4Calc((int)row["rs_id"]);
                        foreach (int rsid in calc.neededResults)
                        {
                            int count = dbSQL.getScalarInt("SELECT COUNT(*) FROM xwsres WHERE x_rsid=" + rsid.ToString());
                            if (count == 0)
                            {
                                result = false;
                                // This break only leaves the inner loop over needed results. The
                                // outer loop keeps going, but nothing resets result to true, so
                                // the answer stays false.
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (row["x_wid"] == DBNull.Value)
                        {
                            result = false;
                            // A plain result with no workstation link ends the whole scan, since
                            // one miss already decides the answer.
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // After a logged exception the method still returns what it has gathered. If the
                // first query failed, dt is still the empty table created above, so the check
                // below returns false.
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString() + exp.StackTrace);
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            // A test with no rows in xtsrs returns false even though the loop never set result to
            // false. For example, a test with zero linked results gives false, not true.
            if (dt.Rows.Count < 1) return false;
            return result;
        }
        /// <summary>
        /// Builds every workstation through setWS. Each one triggers an instrument read on its own
        /// connection, plus facility, test-link and result-link queries on the shared one.
        /// </summary>
        public List<Workstation> readAllWorkstations()
        {
            List<Workstation> ws = new List<Workstation>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = dbSQL.dtQuery("Select * from workstations");
                foreach (DataRow row in dt.Rows)
                {
                    ws.Add(setWS(row, dbSQL));
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return ws;
        }
        /// <summary>
        /// Starts from the test's links in xref_wstotest and joins workstations and instruments, so
        /// setWS finds the w_ columns in each row. One workstation comes back per link row.
        /// </summary>
        public List<Workstation> readWorkstationsByTest(int? testID)
        {
            List<Workstation> ws = new List<Workstation>();
            string select = string.Format("SELECT * FROM xref_wstotest LEFT JOIN workstations ON w_id = x_wid LEFT JOIN instruments ON inst_id = w_instrument WHERE x_testid = {0}", testID);
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable wsList = new DataTable();
                wsList = dbSQL.dtQuery(select);
                // The throw only sends the "no workstations" message to the log. The caller gets
                // an empty list, just as it would after a database failure.
                if (wsList.Rows.Count == 0) throw new Exception("No workstations will run this test");
                foreach (DataRow row in wsList.Rows)
                {
                    Workstation thisWS = setWS(row, dbSQL);
                    ws.Add(thisWS);
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return ws;
        }
        /// <summary>
        /// Returns null when no workstation has this id or when the read fails.
        /// </summary>
        public Workstation readWorkstation(int wid)
        {
            string query = string.Format("Select * from Workstations Where w_id={0}", wid);
            return readworkstation(query);
        }
        /// <summary>
        /// Runs the caller's SQL text unchanged and returns the raw table, or an empty table after
        /// a logged failure.
        /// </summary>
        public DataTable readWorkstationDT(string query)
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return dt;
        }
        /// <summary>
        /// Only the first returned row is used. Any further rows are ignored, and no rows leaves
        /// the result null.
        /// </summary>
        private Workstation readworkstation(string query)
        {
            DataTable dt = new DataTable();
            Workstation thiswork = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    thiswork = setWS(dt.Rows[0], dbSQL);
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return thiswork;
        }
        /// <summary>
        /// The result is false when the insert, the update or a test or result link reports failure
        /// or an exception is logged. Delete and Existing statuses write nothing.
        /// </summary>
        public bool writeWorkstation(Workstation thisWS)
        {
            string query;
            int tnum;
            bool result = true;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();

                // Only New and Dirty write anything. For any other status the method returns true
                // without touching the database.
                switch (thisWS.status)
                {
                    case eStatus.New:
                        query = "Insert Into workstations ";
                        // With newws true, setWSQuery appends no WHERE clause, giving MySQL's
                        // "INSERT INTO ... SET col = value" form.
                        query = setWSQuery(query, true, 0);
                        setWSParameters(thisWS, dbSQL);
                        // -1 is treated as failure. Any other value is taken as the new w_id.
                        tnum = dbSQL.InsertQuery(query);
                        if (tnum == -1)
                        {//Error
                            result = false;
                        }
                        else
                        {
                            // The new id must be stored before the child writers run, because they
                            // copy w_id into the x_wid of each New test or result link.
                            thisWS.w_id.Set(tnum);
                            if (!writeWSTests(thisWS, dbSQL))
                                result = false;
                            if (!writeWSResults(thisWS, dbSQL))
                                result = false;
                            // The status becomes Existing as soon as the insert succeeded, even if
                            // a child write returned false.
                            thisWS.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update workstations ";
                        // The id is formatted into the WHERE text, while the column values travel
                        // as parameters set by setWSParameters.
                        query = setWSQuery(query, false, thisWS.w_id.Get());
                        setWSParameters(thisWS, dbSQL);
                        if (!dbSQL.NonQuery(query))
                        {//Error
                            result = false;
                        }
                        else
                        {
                            // Both child writers run even when the first one fails, because each
                            // return value is checked on its own.
                            if (!writeWSTests(thisWS, dbSQL))
                                result = false;
                            if (!writeWSResults(thisWS, dbSQL))
                                result = false;
                        }
                        break;
                    case eStatus.Delete:
                        //Not Used
                        break;
                    case eStatus.Existing:
                        //Not Used
                        break;
                }
            }
            catch (Exception exp)
            {
                result = false;
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return result;
        }
        /// <summary>
        /// Builds a Workstation from a row that must contain the w_ columns and marks it Existing.
        /// dbSQL must be open, since it is used for the facility name and the two link queries.
        /// readInstrument opens a separate connection. Convert.ToInt32 throws on a DBNull in
        /// w_type, w_status or w_referenceby, and setWS has no catch of its own, so that exception
        /// goes to the caller.
        /// </summary>
        public Workstation setWS(DataRow row, MySQLHelper dbSQL)
        {
            Workstation ws = new Workstation();
            string query = string.Empty;
            ws.w_id.Set(row["w_id"]);
            ws.w_code.Set(row["w_code"]);
            ws.w_name.Set(row["w_name"]);
            ws.w_instrument.Set(row["w_instrument"]);
            ws.instrument = readInstrument(ws.w_instrument.Get());
            ws.w_type = (WorkstationDownloadType)Convert.ToInt32(row["w_type"]);
            ws.w_status = (WorkstationStatus)Convert.ToInt32(row["w_status"]);
            ws.w_facility.Set(row["w_facility"]);
            ws.w_download.Set(row["w_download"]);
            ws.w_sampletype.Set(row["w_sampletype"]);
            ws.w_referenceby = (WorkstationRefBy)Convert.ToInt32(row["w_referenceby"]);
            // Existing means a later writeWorkstation call writes nothing until the caller changes
            // the status to Dirty.
            ws.status = eStatus.Existing;
            // The facility name comes from a second query keyed on w_facility, not from a column
            // of the row.
            ws.faclility.Set(dbSQL.getScalarString(string.Format("Select fname From facilities Where fid ={0}", ws.w_facility.Get())));
            ws.w_labelprinter.Set(row["w_labelprinter"]);
            ws.w_labelscript.Set(row["w_labelscript"]);
            ws.w_labelscount.Set(row["w_labelscount"]);
            // Read Tests on this Workstation
            query = string.Format("Select * From xref_wstotest Where x_wid={0}", ws.w_id.Get());
            DataTable dt = new DataTable();
            dt = dbSQL.dtQuery(query);
            // When dbError is set after the query, no test links are added and the method goes on
            // to the results.
            if (!dbSQL.dbError)
            {
                foreach (DataRow trow in dt.Rows)
                {
                    WorkstationTests wt = new WorkstationTests();
                    wt.x_wid.Set(trow["x_wid"]);
                    wt.x_testid.Set(trow["x_testid"]);
                    wt.x_wstotestid.Set(trow["x_wstotestid"]);
                    wt.status = eStatus.Existing;
                    ws.testlist.Add(wt);
                }
            }
            // Read Results on this Workstation
            query = string.Format("Select * from xwsres Where x_wid={0}", ws.w_id.Get());
            dt = new DataTable();
            dt = dbSQL.dtQuery(query);
            // Same guard for the result links. Each link keeps its own x_id, which writeWSResults
            // uses for updates and deletes.
            if (!dbSQL.dbError)
            {
                foreach (DataRow trow in dt.Rows)
                {
                    WorkstationResults wt = new WorkstationResults();
                    wt.x_id.Set(trow["x_id"]);
                    wt.x_rsid.Set(trow["x_rsid"]);
                    wt.x_wid.Set(trow["x_wid"]);
                    wt.status = eStatus.Existing;
                    ws.resultList.Add(wt);
                }
            }
            return ws;
        }
        private string setWSQuery(string query, bool newws, int? wid)
        {
            query = string.Format("{0} Set w_code = @Wcode,", query);
            query = string.Format("{0} w_name = @Wname,", query);
            query = string.Format("{0} w_instrument = @Winstrument,", query);
            query = string.Format("{0} w_type = @Wtype,", query);
            query = string.Format("{0} w_status = @Wstatus,", query);
            query = string.Format("{0} w_facility = @Wfacility,", query);
            query = string.Format("{0} w_download = @Wdownload,", query);
            query = string.Format("{0} w_sampletype = @Sampletype,", query);
            query = string.Format("{0} w_referenceby = @Wreferenceby,", query);
            query = string.Format("{0} w_labelprinter = @LabelPrinter,", query);
            query = string.Format("{0} w_labelscript = @LabelScript,", query);
            query = string.Format("{0} w_labelscount = @LabelsCount", query);
            if (!newws)
            {
                query = string.Format("{0} Where w_id={1}", query, wid);
            }
            return query;
        }
        /// <summary>
        /// Adds one parameter for each placeholder in setWSQuery. The enum fields w_type, w_status
        /// and w_referenceby are passed as enum values, not converted to int first.
        /// </summary>
        private void setWSParameters(Workstation localWS, MySQLHelper dbSQL)
        {
            // The helper's command object is reused across statements on one connection, so
            // parameters from the previous statement are removed before these are added.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Wcode", localWS.w_code.Get());
            dbSQL.command.Parameters.AddWithValue("@Wname", localWS.w_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Winstrument", localWS.w_instrument.Get());
            dbSQL.command.Parameters.AddWithValue("@Wtype", localWS.w_type);
            dbSQL.command.Parameters.AddWithValue("@Wstatus", localWS.w_status);
            dbSQL.command.Parameters.AddWithValue("@Wfacility", localWS.w_facility.Get());
            dbSQL.command.Parameters.AddWithValue("@Wdownload", localWS.w_download.Get());
            dbSQL.command.Parameters.AddWithValue("@Sampletype", localWS.w_sampletype.Get());
            dbSQL.command.Parameters.AddWithValue("@Wreferenceby", localWS.w_referenceby);
            dbSQL.command.Parameters.AddWithValue("@LabelPrinter", localWS.w_labelprinter.Get());
            dbSQL.command.Parameters.AddWithValue("@LabelScript", localWS.w_labelscript.Get());
            dbSQL.command.Parameters.AddWithValue("@LabelsCount", localWS.w_labelscount.Get());
        }
        /// <summary>
        /// Writes each result link according to its status. New links take the parent's w_id, are
        /// inserted, and store the returned x_id. Dirty links are updated by x_id. Delete links are
        /// removed by x_id but stay in the list. The loop stops at the first failed insert or
        /// update, so later links are not written.
        /// </summary>
        private bool writeWSResults(Workstation localWS, MySQLHelper dbSQL)
        {
            string query;
            int tnum;
            bool result = true;
            foreach (WorkstationResults thisResults in localWS.resultList)
            {
                switch (thisResults.status)
                {
                    case eStatus.New:
                        // The parent id is copied in here so that links added to a brand-new
                        // workstation get the id its insert just produced.
                        thisResults.x_wid.Set(localWS.w_id.Get());
                        query = "Insert into xwsres ";
                        query = setWSResultQuery(query, true);
                        setWSResultParameters(thisResults, dbSQL);
                        tnum = dbSQL.InsertQuery(query);
                        if (tnum == -1)
                        {
                            result = false;
                        }
                        else
                        {
                            thisResults.x_id.Set(tnum);
                            thisResults.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update xwsres ";
                        query = setWSResultQuery(query, false);
                        setWSResultParameters(thisResults, dbSQL);
                        if (!dbSQL.NonQuery(query))
                        {//Error
                            result = false;
                        }
                        break;
                    case eStatus.Delete:
                        query = string.Format("Delete From xwsres Where x_id={0}", thisResults.x_id.Get());
                        dbSQL.NonQuery(query);
                        break;
                    case eStatus.Existing:
                        //Not Used
                        break;
                }
                // This stops at the first failure. The links after it keep their status and would
                // be tried again on the next write.
                if (!result) break;
            }
            return result;
        }
        /// <summary>
        /// Mirrors writeWSResults for the test links. The key is x_wstotestid, inserted links get
        /// the new id and become Existing, and Dirty links keep their status after a successful
        /// update.
        /// </summary>
        private bool writeWSTests(Workstation localWS, MySQLHelper dbSQL)
        {
            string query;
            int tnum;
            bool result = true;
            foreach (WorkstationTests thistest in localWS.testlist)
            {
                switch (thistest.status)
                {
                    case eStatus.New:
                        thistest.x_wid.Set(localWS.w_id.Get());
                        query = "Insert into xref_wstotest ";
                        query = setWSTestQuery(query, true);
                        setWSTestParameters(thistest, dbSQL);
                        tnum = dbSQL.InsertQuery(query);
                        if (tnum == -1)
                        {
                            result = false;
                        }
                        else
                        {
                            thistest.x_wstotestid.Set(tnum);
                            thistest.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update xref_wstotest ";
                        query = setWSTestQuery(query, false);
                        setWSTestParameters(thistest, dbSQL);
                        if (!dbSQL.NonQuery(query))
                        {//Error
                            result = false;
                        }
                        break;
                    case eStatus.Delete:
                        query = string.Format("Delete From xref_wstotest Where x_wstotestid={0}", thistest.x_wstotestid.Get());
                        dbSQL.NonQuery(query);
                        break;
                    case eStatus.Existing:
                        //Not Used
                        break;
                }
                if (!result) break;
            }
            return result;
        }
        private string setWSTestQuery(string query, bool newtest)
        {
            query = string.Format("{0} Set x_wid = @Xwid,", query);
            query = string.Format("{0} x_testid = @Xtestid", query);
            if (!newtest)
            {
                query = string.Format("{0} Where x_wstotestid= @ID", query);
            }
            return query;
        }
        private string setWSResultQuery(string query, bool newtest)
        {
            query = string.Format("{0} set x_wid = @Xwid,", query);
            query = string.Format("{0} x_rsid = @XRsid", query);
            if (!newtest)
            {
                query = string.Format("{0} Where x_id = @ID", query);
            }
            return query;
        }
        private void setWSTestParameters(WorkstationTests thistest, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Xwid", thistest.x_wid.Get());
            dbSQL.command.Parameters.AddWithValue("@Xtestid", thistest.x_testid.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thistest.x_wstotestid.Get());
        }
        private void setWSResultParameters(WorkstationResults thisResults, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Xwid", thisResults.x_wid.Get());
            dbSQL.command.Parameters.AddWithValue("@XRsid", thisResults.x_rsid.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisResults.x_id.Get());
        }
        /// <summary>
        /// Looks up the instrument by device id and builds it from the first row. fillInstEqu then
        /// loads its result and test mappings on the same connection.
        /// </summary>
        public Instrument readInstrumentByDevice(int? devid)
        {
            Instrument ins = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable data = new DataTable();
                string query = string.Format("Select * from instruments LEFT JOIN devices ON dev_id = inst_devid Where inst_devid={0}", devid);
                data = dbSQL.dtQuery(query);
                if (data.Rows.Count != 0)
                {
                    ins = initInst(data.Rows[0]);
                    fillInstEqu(dbSQL, ins);
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return ins;
        }
        /// <summary>
        /// Works in two steps. The GUID is escaped into the text (null becomes empty), then the
        /// device id found is used to load the instrument. A scalar of -1 is treated as no device.
        /// Only exactly one matching instrument row produces an Instrument, so zero or several rows
        /// leave it null.
        /// </summary>
        public Instrument readInstrumentByGUID(string guid)
        {
            Instrument ins = null;
            MySQLHelper dbSQL = null;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                query = string.Format("Select dev_id From devices Where dev_guid='{0}'", MySql.Data.MySqlClient.MySqlHelper.EscapeString(guid ?? string.Empty));
                int rv = dbSQL.getScalarInt(query);
                if (rv != -1)
                {
                    DataTable data = new DataTable();
                    query = string.Format("Select * from instruments Left Join devices On dev_id=inst_devid Where inst_devid={0}", rv);
                    data = new DataTable();
                    data = dbSQL.dtQuery(query);
                    if (data.Rows.Count == 1)
                    {
                        ins = initInst(data.Rows[0]);
                        //Fill the Instrument Equivalents list
                        fillInstEqu(dbSQL, ins);
                    }
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return ins;
        }
        /// <summary>
        /// Looks up the instrument by inst_id and fills both mapping lists. setWS calls this for
        /// every workstation it builds.
        /// </summary>
        public Instrument readInstrument(int? iid)
        {
            Instrument ins = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable data = new DataTable();
                string query = string.Format("Select * from instruments LEFT JOIN devices ON dev_id = inst_devid Where inst_id={0}", iid);
                data = dbSQL.dtQuery(query);
                if (data.Rows.Count != 0)
                {
                    ins = initInst(data.Rows[0]);
                    //Fill the Instrument Equivalents list
                    fillInstEqu(dbSQL, ins);
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return ins;
        }
        /// <summary>
        /// Get a list of all Instruments
        /// </summary>
        /// <returns>List of Instruments</returns>
        public ABList<Instrument> readAllInstruments()
        {
            ABList<Instrument> instlist = new ABList<Instrument>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable data = new DataTable();
                // Unlike the single-instrument readers, this method does not call fillInstEqu, so
                // each instrument's mapping lists stay unloaded.
                string query = "Select * from instruments LEFT JOIN devices ON dev_id = inst_devid";
                data = dbSQL.dtQuery(query);
                if (data.Rows.Count != 0)
                {
                    foreach (DataRow row in data.Rows)
                    {
                        Instrument tempi = initInst(row);
                        tempi.status = eStatus.Existing;
                        instlist.Add(tempi);
                    }
                }
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return instlist;
        }

        /// <summary>
        /// Runs caller-supplied SQL as is, returning an empty table after a logged failure.
        /// </summary>
        public DataTable readInstrumentDTQuery(string query)
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return dt;
        }
        /// <summary>
        /// Deletes the instrument's result mappings and test mappings first, then the instrument
        /// row, then its device row. inst.device is read only for the last statement, so it must be
        /// set or that final delete throws after the first three have run.
        /// </summary>
        public void deleteInstrument(Instrument inst)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();

                query = string.Format("Delete From resultequate Where instid = {0}", inst.inst_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From testequate Where instid = {0}", inst.inst_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From instruments Where inst_id = {0}", inst.inst_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From devices Where dev_id={0}", inst.device.dev_id.Get());
                dbSQL.NonQuery(query);
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Saves the instrument row and then its mapping lists through writeAllEquate.
        /// </summary>
        public bool writeInstrument(Instrument thisInst)
        {
            return _writeInstrument(thisInst, true);
        }
        /// <summary>
        /// Saves only the instrument row. The mapping lists are left untouched.
        /// </summary>
        public bool writeInstrumentOnly(Instrument thisInst)
        {
            return _writeInstrument(thisInst, false);
        }

        /// <summary>
        /// Saves one result mapping on its own connection. An exception is logged and the method
        /// returns false.
        /// </summary>
        public bool writeResultEquate(ResultEquate localResultEqu)
        {
            MySQLHelper dbSQL = null;
            bool result = true;
            try
            {
                dbSQL = new MySQLHelper();
                result = writeEquate(localResultEqu, dbSQL, EquateObjType.Result);
            }
            catch (Exception exp)
            {
                result = false;
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return result;
        }
        /// <summary>
        /// Same pattern as writeResultEquate, for one TestEquate on its own connection.
        /// </summary>
        public bool writeTestEquate(TestEquate localTestEquate)
        {
            MySQLHelper dbSQL = null;
            bool result = true;
            try
            {
                dbSQL = new MySQLHelper();
                result = writeEquate(localTestEquate, dbSQL, EquateObjType.Test);
            }
            catch (Exception exp)
            {
                result = false;
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return result;
        }

        /// <summary>
        /// The result is false when the instrument insert or update, or writeAllEquate, reports
        /// failure or an exception is logged.
        /// </summary>
        private bool _writeInstrument(Instrument thisInst, bool includeEquate)
        {
            string query;
            int tnum;
            bool result = true;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();

                // The instrument's own status is never changed here. After a successful insert it
                // is still New, so a second call would insert it again.
                switch (thisInst.status)
                {
                    case eStatus.New:
                        query = "Insert Into instruments ";
                        query = setInstrumentQuery(query, true, 0);
                        setInstrumentParameters(thisInst, dbSQL);
                        tnum = dbSQL.InsertQuery(query);
                        if (tnum == -1)
                        {//Error
                            result = false;
                        }
                        else
                        {
                            // writeEquate takes each mapping's own instid, not this new inst_id.
                            // Mappings for a new instrument therefore carry whatever instid the
                            // caller gave them.
                            thisInst.inst_id.Set(tnum);
                            if (includeEquate && !writeAllEquate(thisInst, dbSQL))
                                result = false;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update instruments ";
                        query = setInstrumentQuery(query, false, thisInst.inst_id.Get());
                        setInstrumentParameters(thisInst, dbSQL);
                        if (!dbSQL.NonQuery(query))
                        {//Error
                            result = false;
                        }
                        else
                            if (includeEquate && !writeAllEquate(thisInst, dbSQL))
                                result = false;
                        break;
                    case eStatus.Delete:
                        //Not Used
                        break;
                    case eStatus.Existing:
                        //Not Used
                        break;
                }
            }
            catch (Exception exp)
            {
                result = false;
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return result;
        }

        private string setInstrumentQuery(string query, bool newinst, int? id)
        {
            query = string.Format("{0} set inst_devid = @Idevid,", query);
            query = string.Format("{0} inst_type = @Itype,", query);
            query = string.Format("{0} inst_wstype = @IWStype,", query);
            query = string.Format("{0} inst_referenceby = @Referenceby,", query);
            query = string.Format("{0} inst_attributes = @Attributes", query);
            if (!newinst)
            {
                query = string.Format("{0} Where inst_id={1}", query, id);
            }
            return query;
        }
        private void setInstrumentParameters(Instrument thisInst, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Idevid", thisInst.inst_devid.Get());
            dbSQL.command.Parameters.AddWithValue("@Itype", thisInst.inst_type);
            dbSQL.command.Parameters.AddWithValue("@IWStype", thisInst.inst_wstype);
            dbSQL.command.Parameters.AddWithValue("@Referenceby", Convert.ToInt32(thisInst.inst_referenceby));
            dbSQL.command.Parameters.AddWithValue("@Attributes", thisInst.inst_attributes.Get());
            debugParameters(dbSQL);
        }

        /// <summary>
        /// Casts localEquate by type, so an object that does not match type throws
        /// InvalidCastException to the caller. Inserts store the returned id and become Existing.
        /// Dirty entries become Existing even when the update reports failure. Delete entries are
        /// removed by id and keep their status.
        /// </summary>
        private bool writeEquate(object localEquate, MySQLHelper dbSQL, EquateObjType type)
        {
            string query;
            int tnum;
            bool result = true;
            switch (type)
            {
                case EquateObjType.Test:
                    TestEquate tempTest = (TestEquate)localEquate;
                    switch (tempTest.status)
                    {
                        case eStatus.Existing:
                            //Not Used
                            break;
                        case eStatus.New:
                            query = "Insert into testequate ";
                            query = setTestEquateQuery(query, true, 0);
                            setTestEquateParameters(tempTest, dbSQL);
                            tnum = dbSQL.InsertQuery(query);
                            if (tnum == -1)
                            {//Error
                                result = false;
                            }
                            else
                            {
                                // Storing teid lets a later Dirty or Delete on the same object
                                // address the row just inserted.
                                tempTest.teid.Set(tnum);
                                tempTest.status = eStatus.Existing;
                            }
                            break;
                        case eStatus.Dirty:
                            query = "Update testequate ";
                            query = setTestEquateQuery(query, false, tempTest.teid.Get());
                            setTestEquateParameters(tempTest, dbSQL);
                            if (!dbSQL.NonQuery(query))
                            {//Error
                                result = false;
                            }
                            tempTest.status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            query = string.Format("Delete From testequate Where teid = {0}", tempTest.teid.Get());
                            dbSQL.NonQuery(query);
                            break;
                    }
                    break;
                case EquateObjType.Result:
                    ResultEquate tempEqu = (ResultEquate)localEquate;
                    switch (tempEqu.status)
                    {
                        case eStatus.Existing:
                            //Not Used
                            break;
                        case eStatus.New:
                            query = "Insert into resultequate ";
                            query = setResultEquateQuery(query, true, 0);
                            setResultEquateParameters(tempEqu, dbSQL);
                            tnum = dbSQL.InsertQuery(query);
                            if (tnum == -1)
                            {//Error
                                result = false;
                            }
                            else
                            {
                                tempEqu.reid.Set(tnum);
                                tempEqu.status = eStatus.Existing;
                            }
                            break;
                        case eStatus.Dirty:
                            query = "Update resultequate ";
                            query = setResultEquateQuery(query, false, tempEqu.reid.Get());
                            setResultEquateParameters(tempEqu, dbSQL);
                            if (!dbSQL.NonQuery(query))
                            {//Error
                                result = false;
                            }
                            tempEqu.status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            query = string.Format("Delete From resultequate Where reid = {0}", tempEqu.reid.Get());
                            dbSQL.NonQuery(query);
                            break;
                    }
                    break;
            }
            return result;
        }
        /// <summary>
        /// Writes the result mappings in insttestlist first, then the test mappings in
        /// instTestEquList. A failure breaks out of the first loop, but the second loop still runs,
        /// and either failure makes the result false.
        /// </summary>
        private bool writeAllEquate(Instrument thisInst, MySQLHelper dbSQL)
        {
            bool result = true;

            foreach (ResultEquate tempequ in thisInst.insttestlist)
            {
                if (!writeEquate(tempequ, dbSQL, EquateObjType.Result))
                {
                    result = false;
                    break;
                }
            }
            foreach (TestEquate tempTest in thisInst.instTestEquList)
            {
                if (!writeEquate(tempTest, dbSQL, EquateObjType.Test))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
        private string setResultEquateQuery(string query, bool newresult, int? reid)
        {
            query = string.Format("{0} set instid = @Rinstid,", query);
            query = string.Format("{0} rsid = @Rrsid,", query);
            query = string.Format("{0} icode = @Ricode,", query);
            query = string.Format("{0} download = @Rdownload", query);
            if (!newresult)
            {
                query = string.Format("{0} Where reid={1}", query, reid);
            }
            return query;
        }
        private string setTestEquateQuery(string query, bool newresult, int? testid)
        {
            query = string.Format("{0} set instid = @Tinstid,", query);
            query = string.Format("{0} icode = @Ticode,", query);
            query = string.Format("{0} tsid = @Ttsid,", query);
            query = string.Format("{0} download = @Rdownload", query);
            if (!newresult)
            {
                query = string.Format("{0} Where teid=@IDX", query);
            }
            return query;
        }
        private void setResultEquateParameters(ResultEquate thisResult, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Rinstid", thisResult.instid.Get());
            dbSQL.command.Parameters.AddWithValue("@Rrsid", thisResult.rsid.Get());
            dbSQL.command.Parameters.AddWithValue("@Ricode", thisResult.icode.Get());
            dbSQL.command.Parameters.AddWithValue("@Rdownload", thisResult.download.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", thisResult.reid.Get());
        }
        private void setTestEquateParameters(TestEquate thisTest, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Tinstid", thisTest.instid.Get());
            dbSQL.command.Parameters.AddWithValue("@Ticode", thisTest.icode.Get());
            dbSQL.command.Parameters.AddWithValue("@Ttsid", thisTest.tsid.Get());
            dbSQL.command.Parameters.AddWithValue("@Rdownload", thisTest.download.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", thisTest.teid.Get());
        }
        /// <summary>
        /// Builds an Instrument from one row of an instruments-devices join and marks it Existing.
        /// The device is read again through xDeviceHelper using inst_devid, separately from the
        /// joined dev_ columns. Convert.ToInt32 throws on a DBNull in any of the three enum
        /// columns.
        /// </summary>
        private Instrument initInst(DataRow row)
        {
            Instrument thisInst = new Instrument();
            thisInst.inst_id.Set(row["inst_id"]);
            thisInst.inst_devid.Set(row["inst_devid"]);
            thisInst.inst_type = (InstrumentType)Convert.ToInt32(row["inst_type"]);
            thisInst.inst_wstype = (WorkstationType)Convert.ToInt32(row["inst_wstype"]);
            thisInst.inst_referenceby = (WorkstationRefBy)Convert.ToInt32(row["inst_referenceby"]);
            thisInst.inst_attributes.Set(row["inst_attributes"]);
            //Get the Device data
            xDeviceHelper devhelper = new xDeviceHelper();
            thisInst.device = devhelper.readDeviceBy(thisInst.inst_devid.Get());
            thisInst.status = eStatus.Existing;
            return thisInst;
        }
        /// <summary>
        /// Appends to the instrument's lists without clearing them first, so calling it twice on
        /// one instrument duplicates every mapping. It uses the caller's open connection.
        /// </summary>
        private void fillInstEqu(MySQLHelper dbSQL, Instrument thisInst)
        {
            string query = string.Format("Select * From resultequate Where instid={0}", thisInst.inst_id.Get());
            DataTable data = new DataTable();
            data = dbSQL.dtQuery(query);
            foreach (DataRow row in data.Rows)
            {
                ResultEquate tempi = new ResultEquate();
                tempi.reid.Set(row["reid"]);
                tempi.instid.Set(row["instid"]);
                tempi.rsid.Set(row["rsid"]);
                tempi.icode.Set(row["icode"]);
                tempi.download.Set(row["download"]);
                tempi.status = eStatus.Existing;
                thisInst.insttestlist.Add(tempi);
            }
            query = string.Format("Select * From testequate Where instid={0}", thisInst.inst_id.Get());
            data = dbSQL.dtQuery(query);
            foreach (DataRow row in data.Rows)
            {
                TestEquate tempTest = new TestEquate();
                tempTest.icode.Set(row["icode"]);
                tempTest.instid.Set(row["instid"]);
                tempTest.teid.Set(row["teid"]);
                tempTest.tsid.Set(row["tsid"]);
                tempTest.download.Set(row["download"]);
                tempTest.status = eStatus.Existing;
                thisInst.instTestEquList.Add(tempTest);
            }
        }
        /// <summary>
        /// Finds the cup for an InstrumentCup. The instrument's inst_referenceby decides which
        /// value cup_id is matched against: the sample's accession number, cup_id, cup_seq or
        /// cup_traycup. It returns null when the instrument or the cup is not found.
        /// </summary>
        private Cup findCupByInstrument(InstrumentCup thisCup)
        {
            Cup tempCup = null;
            MySQLHelper dbSQL = null;
            PatientHelper patHelper = new PatientHelper();
            Instrument tempins = readInstrument(Convert.ToInt32(thisCup.inst_id.Get()));
            if (tempins == null) return null;
            // The key is escaped because it is quoted into the SQL text in every branch below.
            string cupKey = MySql.Data.MySqlClient.MySqlHelper.EscapeString(Convert.ToString(thisCup.cup_id.Get()));
            string defquery = string.Empty;
            switch (tempins.inst_referenceby)
            {
                // In this branch {1} is the instrument id and {0} the escaped key, the reverse of
                // the argument order used in the other three branches.
                case WorkstationRefBy.Accession:
                    // In Accession mode the key matches the s_accno of the cup's sample instead of
                    // a cups column.
                    defquery = string.Format("Select * from cups LEFT JOIN samples ON s_id=cup_sid Where cup_instrument={1} AND s_accno='{0}'", cupKey, Convert.ToInt32(thisCup.inst_id.Get()));
                    break;
                case WorkstationRefBy.Container:
                    defquery = string.Format("Select * from cups Where cup_instrument = {0} AND cup_id ='{1}'", Convert.ToInt32(thisCup.inst_id.Get()), cupKey);
                    break;
                case WorkstationRefBy.Sequence:
                    defquery = string.Format("Select * from cups Where cup_instrument = {0} AND cup_seq ='{1}'", Convert.ToInt32(thisCup.inst_id.Get()), cupKey);
                    break;
                case WorkstationRefBy.TrayCup:
                    defquery = string.Format("Select * from cups Where cup_instrument = {0} AND cup_traycup ='{1}'", Convert.ToInt32(thisCup.inst_id.Get()), cupKey);
                    break;
            }

            try
            {
                dbSQL = new MySQLHelper();
                DataTable data = new DataTable();
                data = dbSQL.dtQuery(defquery);
                if (data.Rows.Count == 0)
                {
                    // Returning from inside the try still runs the finally block, so the
                    // connection is disconnected on this path too.
                    return null;
                }
                DataRow row = data.Rows[0];
                // PatientHelper builds the Cup from the first row using the same open connection.
                tempCup = patHelper.setupCupClass(row, dbSQL);
            }
            catch (Exception exp)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "WorkstationHelper", exp.Message.ToString());
            }
            finally
            {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return tempCup;
        }
        /// <summary>
        /// Removes every parameter by deleting index 0 repeatedly. The count is captured first
        /// because Parameters.Count shrinks with each removal; with three parameters, RemoveAt(0)
        /// runs three times and leaves none.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int Oriparam = dbSQL.command.Parameters.Count;
            for (int i = 0; i < Oriparam; ++i)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
        private void debugParameters(MySQLHelper dbSQL)
        {
            int Oriparam = dbSQL.command.Parameters.Count;
            for (int i = 0; i < Oriparam; ++i)
            {
            }
        }
    }
}
