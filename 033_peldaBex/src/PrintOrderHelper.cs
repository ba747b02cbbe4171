/*
 * Reads and writes print orders and the ordering of tests and results within them. The data lives
 * in printorder, in xtspo (one row per print order and test), in xrspr (one row per print order,
 * test and result) and in reportprinters. Methods that query open their own MySQLHelper and
 * disconnect it in finally. Those with a try block log errors and do not rethrow, so callers get a
 * fallback instead: an empty or partial list, a half-filled object, null, false, or 9999 from
 * nextOrder. The Add and addNew methods copy one test or result to every print order, placing it
 * after the current highest order value. In savePrintOrder and savePOall, New rows are inserted
 * and take the returned id, Dirty rows are updated, and both then become Existing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace peldaBex {
    public class PrintOrderHelper {
        /// <summary>
        /// Every catch block here reports through this logger and returns normally.
        /// </summary>
        xLogger logger = xLogger.Instance;
        /// <summary>
        /// New inserts the name, stores the returned id in po_id and switches to Existing, so
        /// calling again issues the update. Existing updates the name by po_id. Any other status,
        /// including Dirty, falls through and writes nothing.
        /// </summary>
        public void savePrintOrder(PrintOrder thisPrintOrder) {
            MySQLHelper dbSQL = null;
            string strQuery = string.Empty;
            int newID = -1;
            try {
                dbSQL = new MySQLHelper();
                switch (thisPrintOrder.status) {
                    case eStatus.New:
                        strQuery = "Insert Into printorder Set po_name=@Pname ";
                        dbSQL.command.Parameters.AddWithValue("@Pname", thisPrintOrder.po_name.Get());
                        newID = dbSQL.InsertQuery(strQuery);
                        // The throw lands in the catch below. After a failed insert, po_id is left
                        // unset and status stays New, so a later call tries the insert again.
                        if (newID == -1) { throw new Exception("Insert Failed"); }
                        thisPrintOrder.po_id.Set(newID);
                        thisPrintOrder.status = eStatus.Existing;
                        break;
                    case eStatus.Existing:
                        strQuery = "update printorder set po_name = @Pname Where po_id=@ID";
                        dbSQL.command.Parameters.AddWithValue("@Pname", thisPrintOrder.po_name.Get());
                        dbSQL.command.Parameters.AddWithValue("@ID", thisPrintOrder.po_id.Get());
                        dbSQL.NonQuery(strQuery);
                        break;
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// For every print order, appends the test after that order's highest x_ptsorder. With
        /// fIncludeResults it also appends each of the test's results after the order's highest
        /// x_rsord. Each insert opens its own connection, and a failure inside insertTestPO is
        /// logged there, so the loop moves on to the next print order.
        /// </summary>
        public void AddTest(TestsDto test_, bool fIncludeResults = false) {
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                List<PrintOrder> printOrderList = readAllPrintOrder();
                foreach (PrintOrder p in printOrderList) {
                    TestPo newTestPO = new TestPo();
                    newTestPO.x_pid.Set(p.po_id.Get());
                    newTestPO.x_pts.Set(test_.ts_id);
                    // nextOrder returns the current maximum, so +1 puts the test last: if print
                    // order 7 holds orders 1 to 4, the new row gets 5. If the lookup throws,
                    // nextOrder returns 9999 and the row gets 10000.
                    newTestPO.x_ptsorder.Set(this.nextOrder(string.Format("Select MAX(x_ptsorder) From xtspo Where x_pid={0}", p.po_id.Get())) + 1);
                    insertTestPO(newTestPO);
                    if (fIncludeResults) {
                        foreach (ResultsDto r in test_.resultsList) {
                            ResultPo newResult = new ResultPo();
                            newResult.x_rs.Set(r.rs_id);
                            newResult.x_poid.Set(p.po_id.Get());
                            // The maximum is taken over the whole print order, not just this test,
                            // so result orders keep rising across tests. If print order 7 already
                            // holds x_rsord up to 12 under any test, the next result becomes 13.
                            // The maximum is re-read for each result, so consecutive results get
                            // 13, 14 and so on.
                            newResult.x_rsorder.Set(this.nextOrder(string.Format("SELECT MAX(x_rsord) FROM xrspr Where x_poid={0}", p.po_id.Get())) + 1);
                            newResult.x_tspid.Set(test_.ts_id);
                            insertResultPo(newResult);
                        }
                    }
                }
            }
            catch(Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Adds one result under the given test to every print order, at the end of that order's
        /// result sequence. There is no existence check, unlike addNewPoResult, so calling it twice
        /// writes two xrspr rows for the same result.
        /// </summary>
        public void AddResult(TestsDto test_, ResultDto result_) {
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                List<PrintOrder> printOrderList = readAllPrintOrder();
                foreach (PrintOrder p in printOrderList) {
                    ResultPo newResult = new ResultPo();
                    newResult.x_rs.Set(result_.rs_id);
                    newResult.x_poid.Set(p.po_id.Get());
                    newResult.x_rsorder.Set(this.nextOrder(string.Format("SELECT MAX(x_rsord) FROM xrspr Where x_poid={0}", p.po_id.Get())) + 1);
                    newResult.x_tspid.Set(test_.ts_id);
                    insertResultPo(newResult);
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// For every print order, first selects the xrspr rows for this test and result, then
        /// deletes them one at a time by x_idx. The .Value reads throw InvalidOperationException
        /// when po_id or ts_id is null. That exception is caught and logged, which ends the whole
        /// removal.
        /// </summary>
        public void RemoveResult(TestsDto test_, ResultDto result_) {
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                List<PrintOrder> printOrderList = readAllPrintOrder();
                foreach (PrintOrder p in printOrderList) {
                    DataTable dt = dbSQL.dtQuery(string.Format("Select * from xrspr where x_poid={0} And x_tspid = {1} And x_rs={2}", p.po_id.Get().Value, test_.ts_id.Value, result_.rs_id));
                    foreach (DataRow dr in dt.Rows) {
                        // x_idx is unboxed with a direct int cast, so the column has to come back
                        // as a 32-bit integer or the cast throws.
                        dbSQL.NonQuery(string.Format("Delete From xrspr Where x_poid={0} And x_tspid = {1} And x_idx = {2}", p.po_id.Get().Value, test_.ts_id.Value, (int)dr["x_idx"]));
                    }
                 }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Does the same per-print-order append as AddTest without results. It has no try block,
        /// but readAllPrintOrder, nextOrder and insertTestPO each catch and log their own errors.
        /// </summary>
        public void addNewPoTest(TestsDto thisTest)
        {
            List<PrintOrder> printOrderList = readAllPrintOrder();
            foreach (PrintOrder p in printOrderList) {
                TestPo newTestPO = new TestPo();
                newTestPO.x_pid.Set(p.po_id.Get());
                newTestPO.x_pts.Set(thisTest.ts_id);
                newTestPO.x_ptsorder.Set(this.nextOrder(string.Format("Select MAX(x_ptsorder) From xtspo Where x_pid={0}", p.po_id.Get())) + 1);
                insertTestPO(newTestPO);
            }
        }
        /// <summary>
        /// Adds the result under testId to each print order that does not already hold that result
        /// for that test, after the order's highest x_rsord. rs_id.Value is read outside any try
        /// block, so a null rs_id throws to the caller.
        /// </summary>
        public void addNewPoResult(ResultsDto thisResult, int? testId) {
            List<PrintOrder> printOrderList = readAllPrintOrder();
            foreach (PrintOrder p in printOrderList) {
                // Runs once per print order, and each check opens a separate connection.
                if (!poResultExists(p.po_id.Get(), thisResult.rs_id.Value, testId)) {
                    ResultPo newResult = new ResultPo();
                    newResult.x_rs.Set(thisResult.rs_id);
                    newResult.x_poid.Set(p.po_id.Get());
                    newResult.x_rsorder.Set(this.nextOrder(string.Format("SELECT MAX(x_rsord) FROM xrspr Where x_poid={0}", p.po_id.Get())) + 1);
                    newResult.x_tspid.Set(testId);
                    insertResultPo(newResult);
                }
            }
        }
        /// <summary>
        /// Runs a scalar query on a fresh connection. The 9999 fallback is returned only when the
        /// query throws; whatever getScalarInt yields for no rows is passed through unchanged.
        /// </summary>
        private int nextOrder(string query)
        {
            int nOrder = 9999;
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                nOrder = dbSQL.getScalarInt(query);
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return nOrder;
        }
        /// <summary>
        /// Inserts one xrspr row from the ResultPo and stores the new id in x_idx. Parameters are
        /// cleared first so that only this insert's four values are bound.
        /// </summary>
        private void insertResultPo(ResultPo thisResult) {
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                clearParameters(dbSQL);
                string query = "Insert Into xrspr Set x_poid = @Xpoid, x_tspid=@Xtspid, x_rs=@Xrs, x_rsord=@Xrsord";
                dbSQL.command.Parameters.AddWithValue("@Xpoid", thisResult.x_poid.Get());
                dbSQL.command.Parameters.AddWithValue("@Xtspid", thisResult.x_tspid.Get());
                dbSQL.command.Parameters.AddWithValue("@Xrs", thisResult.x_rs.Get());
                dbSQL.command.Parameters.AddWithValue("@Xrsord", thisResult.x_rsorder.Get());
                // x_idx is set before the check, so after a failed insert it holds -1. The
                // exception is only logged, so the caller sees that -1 rather than an error.
                thisResult.x_idx.Set(dbSQL.InsertQuery(query));
                if (thisResult.x_idx.Get() == -1) { throw new Exception("Failed to Insert Result"); }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// The test-row counterpart of insertResultPo: it writes one xtspo row per call and stores
        /// the id in x_idx, which is left at -1 on failure.
        /// </summary>
        private void insertTestPO(TestPo thisTestPo)
        {
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                clearParameters(dbSQL);
                string query = "Insert Into xtspo Set x_pid=@Xpid, x_pts=@Pts, x_ptsorder=@Ptorder";
                dbSQL.command.Parameters.AddWithValue("@Xpid", thisTestPo.x_pid.Get());
                dbSQL.command.Parameters.AddWithValue("@Pts", thisTestPo.x_pts.Get());
                dbSQL.command.Parameters.AddWithValue("@Ptorder", thisTestPo.x_ptsorder.Get());
                thisTestPo.x_idx.Set(dbSQL.InsertQuery(query));
                if (thisTestPo.x_idx.Get() == -1) { throw new Exception("Failed to Insert Test"); }

            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Looks up x_rs for the given print order, test and result, and treats a returned value
        /// above zero as found. Example: a matching row with x_rs 12 gives true.
        /// </summary>
        private bool poResultExists(int? po, int rs, int? ts) {
            bool rtn = false;
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                string query = string.Format("Select x_rs From xrspr Where x_poid={0} And x_tspid={1} And x_rs={2}", po, ts, rs);
                if (dbSQL.getScalarInt(query) > 0) { rtn = true; } else { rtn = false; }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
                // Reporting failure as existing makes addNewPoResult skip the insert. A null po or
                // ts is formatted as an empty string in the query text, so such a call reaches
                // this path whenever the database rejects the resulting statement.
                rtn = true;
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return rtn;
        }
        /// <summary>
        /// Writes the print order's testlist over one connection. A New test is inserted along with
        /// every result in its resultlist, whatever each result's status. A Dirty test has its
        /// order updated, then its New results are inserted and its Dirty results updated. Tests in
        /// any other status are skipped, together with their results. An exception stops the walk:
        /// rows written before it stay written and marked Existing, and later ones are untouched.
        /// </summary>
        public void savePOall(PrintOrder thisPrintOrder) {
            MySQLHelper dbSQL = null;
            string strQuery = string.Empty;
            try {
                dbSQL = new MySQLHelper();
                foreach (TestPo t in thisPrintOrder.testlist) {
                    switch (t.status) {
                        case eStatus.New:
                            // One command object is reused for every statement, so the previous
                            // statement's parameters are removed before new ones are bound.
                            this.clearParameters(dbSQL);
                            strQuery = "Insert Into xtspo Set x_pid=@Xpid, x_pts=@Pts, x_ptsorder=@Ptorder";
                            dbSQL.command.Parameters.AddWithValue("@Xpid", thisPrintOrder.po_id.Get());
                            dbSQL.command.Parameters.AddWithValue("@Pts", t.x_pts.Get());
                            dbSQL.command.Parameters.AddWithValue("@Ptorder", t.x_ptsorder.Get());
                            t.x_idx.Set(dbSQL.InsertQuery(strQuery));
                            // The catch sits outside the loop, so throwing here abandons all
                            // remaining tests and results too.
                            if (t.x_idx.Get() == -1) { throw new Exception("Insert Failed"); }
                            t.status = eStatus.Existing;
                            foreach (ResultPo r in t.resultlist) {
                                this.clearParameters(dbSQL);
                                strQuery = "Insert Into xrspr Set x_poid = @Xpoid, x_tspid=@Xtspid, x_rs=@Xrs, x_rsord=@Xrsord";
                                dbSQL.command.Parameters.AddWithValue("@Xpoid", thisPrintOrder.po_id.Get());
                                // x_tspid takes the test id from x_pts, which is the value
                                // readPrintOrder filters on when it loads results under a test.
                                dbSQL.command.Parameters.AddWithValue("@Xtspid", t.x_pts.Get());
                                dbSQL.command.Parameters.AddWithValue("@Xrs", r.x_rs.Get());
                                dbSQL.command.Parameters.AddWithValue("@Xrsord", r.x_rsorder.Get());
                                r.x_idx.Set(dbSQL.InsertQuery(strQuery));
                                if (r.x_idx.Get() == -1) { throw new Exception("Failed to Insert Result"); }
                                r.status = eStatus.Existing;
                            }
                            break;
                        case eStatus.Dirty:
                            this.clearParameters(dbSQL);
                            // Matches on x_pts and x_pid, so only this print order's row for the
                            // test is updated.
                            strQuery = "Update xtspo Set x_ptsorder=@Ptsorder where x_pts=@Idx And x_pid=@Xpid";
                            dbSQL.command.Parameters.AddWithValue("@Ptsorder", t.x_ptsorder.Get());
                            dbSQL.command.Parameters.AddWithValue("@Idx", t.x_pts.Get());
                            dbSQL.command.Parameters.AddWithValue("@Xpid", thisPrintOrder.po_id.Get());
                            dbSQL.NonQuery(strQuery);
                            foreach (ResultPo r in t.resultlist) {
                                this.clearParameters(dbSQL);
                                switch (r.status) {
                                    case eStatus.New:
                                        strQuery = "Insert Into xrspr Set x_poid = @Xpoid, x_tspid=@Xtspid, x_rs=@Xrs, x_rsord=@Xrsord";
                                        dbSQL.command.Parameters.AddWithValue("@Xpoid", thisPrintOrder.po_id.Get());
                                        dbSQL.command.Parameters.AddWithValue("@Xtspid", t.x_pts.Get());
                                        dbSQL.command.Parameters.AddWithValue("@Xrs", r.x_rs.Get());
                                        dbSQL.command.Parameters.AddWithValue("@Xrsord", r.x_rsorder.Get());
                                        r.x_idx.Set(dbSQL.InsertQuery(strQuery));
                                        if (r.x_idx.Get() == -1) { throw new Exception("Failed to Insert Result"); }
                                        r.status = eStatus.Existing;
                                        break;
                                    case eStatus.Dirty:
                                        // Matching on x_idx as well as result and print order
                                        // means only that one xrspr row changes, even when the
                                        // same result sits under several tests.
                                        strQuery = "Update xrspr Set x_rsord = @Xrsorder Where x_rs=@Xrs And x_poid=@Xpoid And x_idx=@IDX";
                                        dbSQL.command.Parameters.AddWithValue("@Xpoid", thisPrintOrder.po_id.Get());
                                        dbSQL.command.Parameters.AddWithValue("@Xrsorder", r.x_rsorder.Get());
                                        dbSQL.command.Parameters.AddWithValue("@Xrs", r.x_rs.Get());
                                        dbSQL.command.Parameters.AddWithValue("@IDX", r.x_idx.Get());
                                        dbSQL.NonQuery(strQuery);
                                        r.status = eStatus.Existing;
                                        break;
                                }
                            }
                            // The test becomes Existing only after all its results are processed.
                            // A throw above leaves it Dirty.
                            t.status = eStatus.Existing;
                            break;
                    }
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Returns false on an exception or a failed insert (-1). Dirty does nothing.
        /// </summary>
        public bool saveReportPrinter(ReportPrinter thisPrinter) {
            MySQLHelper dbSQL = null;
            string strQuery = string.Empty;
            bool rtn = true;
            try {
                dbSQL = new MySQLHelper();
                switch (thisPrinter.status) {
                    case eStatus.New:
                        // Only rpd_devid is written, formatted straight into the statement text.
                        strQuery = string.Format("Insert Into reportprinters Set rpd_devid = {0} ", thisPrinter.rpd_devid.Get());
                        int newID = dbSQL.InsertQuery(strQuery);
                        if (newID == -1) { throw new Exception("Insert Failed"); }
                        // The new id is stored, but status is not changed here.
                        thisPrinter.rpd_id.Set(newID);
                        break;
                    case eStatus.Dirty:
                        break;
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
                rtn = false;
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return rtn;
        }
        /// <summary>
        /// Returns a PrintOrder with its tests and each test's results, all marked Existing. Zero
        /// or several printorder rows throw and are logged, so the caller gets a freshly
        /// constructed PrintOrder with no id set. A failure partway through returns whatever was
        /// loaded up to that point.
        /// </summary>
        public PrintOrder readPrintOrder(int pid) {
            PrintOrder rtn = new PrintOrder();
            string cmd_text = string.Format("Select * from printorder Where po_id ={0}", pid);
            MySQLHelper dbSQL = null;
            try {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(cmd_text);
                if (dt.Rows.Count != 1) { throw new Exception("Print Order Not Found"); }
                // po_id is taken from the argument, which equals the row's po_id because the query
                // filtered on it.
                rtn.po_id.Set(pid);
                rtn.po_name.Set(dt.Rows[0]["po_name"]);
                //read the tests
                rtn.status = eStatus.Existing;
                cmd_text = string.Format("SELECT x_idx,x_pid,x_pts,x_ptsorder,ts_code,ts_name FROM xtspo LEFT JOIN teststatic ON ts_id = x_pts WHERE x_pid={0}", rtn.po_id.Get());
                DataTable dt2 = new DataTable();
                dt2 = dbSQL.dtQuery(cmd_text);
                foreach (DataRow dr in dt2.Rows) {
                    TestPo test = new TestPo();
                    test.x_pid.Set(pid);
                    test.x_pts.Set(dr["x_pts"]);
                    test.x_ptsorder.Set(dr["x_ptsorder"]);
                    test.ts_code.Set(dr["ts_code"]);
                    test.ts_name.Set(dr["ts_name"]);
                    test.x_idx.Set((int)dr["x_idx"]);
                    test.status = eStatus.Existing;
                    rtn.testlist.Add(test);
                    DataTable dt3 = new DataTable();
                    // Runs once per test row on the same connection and matches results by this
                    // test and print order. DISTINCT collapses rows that are identical in every
                    // selected column.
                    cmd_text = string.Format("SELECT DISTINCT x_idx,x_tspid,x_rs, x_rsord, rs_code, rs_name, x_poid FROM xrspr LEFT JOIN resultstatic ON rs_id=x_rs WHERE x_tspid={0} And x_poid={1}", test.x_pts.Get(), test.x_pid.Get());
                    dt3 = dbSQL.dtQuery(cmd_text);
                    foreach (DataRow dr2 in dt3.Rows) {
                        ResultPo result = new ResultPo();
                        result.x_poid.Set(dr2["x_poid"]);
                        result.x_rs.Set(dr2["x_rs"]);
                        result.x_tspid.Set(test.x_pts.Get());
                        result.x_rsorder.Set(dr2["x_rsord"]);
                        result.rs_code.Set(dr2["rs_code"]);
                        result.rs_name.Set(dr2["rs_name"]);
                        result.x_idx.Set((int)dr2["x_idx"]);
                        result.status = eStatus.Existing;
                        test.resultlist.Add(result);
                    }
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
           return rtn;
        }
        /// <summary>
        /// Loads only po_id and po_name for each print order; tests are not read and status is not
        /// set. On an error, the rows read before it are still returned.
        /// </summary>
        public List<PrintOrder> readAllPrintOrder() {
            List<PrintOrder> rtn = new List<PrintOrder>();
            MySQLHelper dbSQL = null;
            string cmdText = "SELECT * From printorder";
            try {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(cmdText);
                foreach (DataRow dr in dt.Rows) {
                    PrintOrder p = new PrintOrder();
                    p.po_id.Set(dr["po_id"]);
                    p.po_name.Set(dr["po_name"]);
                    rtn.Add(p);
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
          return rtn;
        }
        /// <summary>
        /// Returns the xrspr rows for a test across all print orders, marked Existing. x_idx is not
        /// filled in.
        /// </summary>
        public List<ResultPo> readResultPoByTest(int? tsid) {
            MySQLHelper dbSQL = null;
            List<ResultPo> rtn = new List<ResultPo>();
            string cmd_text = string.Format("Select * From xrspr Where x_tspid ={0}", tsid);
            try {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(cmd_text);
                foreach (DataRow dr in dt.Rows) {
                    ResultPo t = new ResultPo();
                    t.x_poid.Set(dr["x_poid"]);
                    t.x_rs.Set(dr["x_rs"]);
                    t.x_rsorder.Set(dr["x_rsord"]);
                    t.x_tspid.Set(dr["x_tspid"]);
                    t.status = eStatus.Existing;
                    rtn.Add(t);
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
          return rtn;
        }
        /// <summary>
        /// Returns the xtspo rows for a test across all print orders; as in readResultPoByTest,
        /// x_idx is not filled in.
        /// </summary>
        public List<TestPo> readTestPoByTest(int? tsid) {
            MySQLHelper dbSQL = null;
            List<TestPo> rtn = new List<TestPo>();
            string cmd_text = string.Format("Select * from xtspo Where x_pts= {0}", tsid);
            try {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(cmd_text);
                foreach (DataRow dr in dt.Rows) {
                    TestPo t = new TestPo();
                    t.x_pid.Set(dr["x_pid"]);
                    t.x_pts.Set(dr["x_pts"]);
                    t.x_ptsorder.Set(dr["x_ptsorder"]);
                    t.status = eStatus.Existing;
                    rtn.Add(t);
                }
            }
            catch (Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "PrintOrder", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
          return rtn;
        }
        /// <summary>
        /// The only public way in to readReportPrinterBy; it reads by device guid.
        /// </summary>
        public ReportPrinter readReportPrinterByGuid(string guid) { return readReportPrinterBy(guid, HostReadBy.GUID); }
        /// <summary>
        /// Returns null when no row matches or the query fails, and uses only the first row when
        /// several match. The GUID branch escapes the text with MySqlHelper.EscapeString before
        /// quoting it, and the ID branch converts the id to int first. status becomes Existing only
        /// when a row is found.
        /// </summary>
        private ReportPrinter readReportPrinterBy(object id, HostReadBy by) {
            ReportPrinter rtn = null;
            string cmd_text = string.Empty;
            MySQLHelper dbSQL = null;
            switch (by) {
                case HostReadBy.GUID:
                    cmd_text = string.Format("Select * From reportprinters LEFT JOIN devices ON dev_id = rpd_devid Where dev_guid = '{0}'", MySql.Data.MySqlClient.MySqlHelper.EscapeString(id.ToString()));
                    break;
                case HostReadBy.ID:
                    cmd_text = string.Format("Select * From reportprinters LEFT JOIN devices ON dev_id = host_devid Where rpd_id = {0}", Convert.ToInt32(id));
                    break;
            }
            try {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(cmd_text);
                if (dt.Rows.Count != 0) {
                    DataRow dr = dt.Rows[0];
                    rtn = new ReportPrinter();
                    rtn.rpd_id.Set(dr["rpd_id"]);
                    rtn.rpd_devid.Set(dr["rpd_devid"]);
                    rtn.status = eStatus.Existing;
                }
            }
            catch(Exception e) {
                logger.logEvnt(xLogger.ErrorType.Database, "HostHelper", e.Message.ToString());
            }
            finally {
                if (dbSQL != null) dbSQL.Disconnect();
            }
            return rtn;
        }

        private void clearParameters(MySQLHelper dbSQL) {
            // The count is captured before the loop because RemoveAt shrinks the collection. With
            // 4 parameters the loop runs i = 0 to 3 and removes index 0 each time until none
            // remain.
            var count = dbSQL.command.Parameters.Count;
            for (var i = 0; i < count; i++) {
                // Removes parameter value at index -> 0
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
    }
}
