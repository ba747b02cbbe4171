/*
 * Loads and saves lab panels and the tests linked to them. readPanel and readPanelsAll query the
 * panels table, then join xpantotest to teststatic to get each panel's tests, and mark every
 * object Existing. writePanel uses each object's status to choose an insert or an update of the
 * panel row. It then passes the testlist through writePtests, which adds or removes xpantotest
 * link rows. Each public method opens its own MySQLHelper and disconnects it in finally, and
 * errors are logged under "Panels" rather than thrown.
 */
using System;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public class PanelHelper
    {
        /// <summary>
        /// Shared logger instance; every catch block in this class sends database errors here
        /// instead of rethrowing them.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        // READ PANEL
        public PANELS readPanel(int id)
        {
            MySQLHelper dbSQL = null;
            // Both tables start empty so the code after the try still works if a query throws: an
            // empty dtPanel makes the method return null.
            DataTable dtPanel = new DataTable();
            DataTable dtPtest = new DataTable();
            var sQuery = $"Select * from panels Where pan_id={id}";
            try
            {
                dbSQL = new MySQLHelper();
                dtPanel = dbSQL.dtQuery(sQuery);
                // pan_id is read back from the first row. When no panel matched, Rows[0] throws
                // before this query runs, the exception is logged, and the count check below
                // returns null.
                sQuery = $"Select ts_id,ts_code,ts_name from xpantotest INNER JOIN teststatic On ts_id=x_testid Where x_panid={Convert.ToInt32(dtPanel.Rows[0]["pan_id"])}";
                dtPtest = dbSQL.dtQuery(sQuery);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Panels", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }

            // The same panel columns as in readPanelsAll are copied here, so a panel read this way
            // and written back as Dirty keeps its uid, loinc and cpt.
            PANELS result = null;
            // Example: readPanel(7) with no panel 7 returns null. With panel 7 but no linked
            // tests, it returns a panel whose testlist is empty.
            if (dtPanel.Rows.Count == 0) return result;
            result = new PANELS();
            result.pan_id.Set(dtPanel.Rows[0]["pan_id"]);
            result.pan_code.Set(dtPanel.Rows[0]["pan_code"]);
            result.pan_name.Set(dtPanel.Rows[0]["pan_name"]);
            result.pan_uid.Set(dtPanel.Rows[0]["pan_uid"]);
            result.pan_loinc.Set(dtPanel.Rows[0]["pan_loinc"]);
            result.pan_cpt.Set(dtPanel.Rows[0]["pan_cpt"]);
            // Because the panel is marked Existing, writePanel issues no SQL for it until a caller
            // sets it to New or Dirty.
            result.status = eStatus.Existing;
            foreach (DataRow r in dtPtest.Rows)
            {
                PANELTESTS test = new PANELTESTS();
                test.ts_id.Set(r["ts_id"]);
                test.ts_code.Set(r["ts_code"]);
                test.ts_name.Set(r["ts_name"]);
                // Tests are marked Existing too, so writePtests skips them unless a caller sets
                // them to New or Delete.
                test.status = eStatus.Existing;
                result.testlist.Add(test);
            }
            return result;
        }

        /// <summary>
        /// Returns every panel with its tests, running one tests query per panel over a single
        /// connection. If a query fails partway, the panels added so far are returned and the rest
        /// are absent.
        /// </summary>
        public PANELSALL readPanelsAll()
        {
            MySQLHelper dbSQL = null;
            DataTable dtPanel = new DataTable();
            DataTable dtPtest = new DataTable();
            // result is created before the try, so a failure still yields a partial or empty
            // PANELSALL rather than null.
            PANELSALL result = new PANELSALL();
            var sQuery = "Select * from panels";
            try
            {
                dbSQL = new MySQLHelper();
                dtPanel = dbSQL.dtQuery(sQuery);
                foreach (DataRow dr in dtPanel.Rows)
                {
                    PANELS panel = new PANELS();
                    panel.pan_id.Set(dr["pan_id"]);
                    panel.pan_code.Set(dr["pan_code"]);
                    panel.pan_name.Set(dr["pan_name"]);
                    panel.pan_uid.Set(dr["pan_uid"]);
                    panel.pan_loinc.Set(dr["pan_loinc"]);
                    panel.pan_cpt.Set(dr["pan_cpt"]);
                    panel.status = eStatus.Existing;
                    sQuery = $"Select ts_id,ts_code,ts_name from xpantotest INNER JOIN teststatic On ts_id=x_testid Where x_panid={Convert.ToInt32(dr["pan_id"])}";
                    dtPtest = dbSQL.dtQuery(sQuery);
                    foreach (DataRow r in dtPtest.Rows)
                    {
                        PANELTESTS test = new PANELTESTS();
                        test.ts_id.Set(r["ts_id"]);
                        test.ts_code.Set(r["ts_code"]);
                        test.ts_name.Set(r["ts_name"]);
                        test.status = eStatus.Existing;
                        panel.testlist.Add(test);
                    }
                    result.panels.Add(panel);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Panels", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }

            return result;
        }

        // WRITE
        public bool writePanel(PANELS thisPanel)
        {
            // Saves a panel according to its status: New inserts, Dirty updates by pan_id, and any
            // other status leaves the database untouched and returns true. Returns false if the
            // panel statement fails, any link write fails, or an exception is thrown.
            MySQLHelper dbSQL = null;
            bool ret = true;
            var query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                int nRtn;
                switch (thisPanel.status)
                {
                    case eStatus.New:
                        query = "Insert Into panels ";
                        query = setPanelsQuery(query, true);
                        setPanelsParameters(thisPanel, dbSQL);
                        // Any return other than -1 is taken as the new pan_id. Tests are linked
                        // only after that, because writePtests needs the id for x_panid.
                        nRtn = dbSQL.InsertQuery(query);
                        if (nRtn != -1)
                        {
                            thisPanel.pan_id.Set(nRtn);
                            thisPanel.status = eStatus.Existing;
                            // A failing link doesn't stop the loop: the remaining tests are still
                            // written and the panel keeps its Existing status.
                            foreach (PANELTESTS test in thisPanel.testlist)
                            {
                                // A failed link insert or delete makes writePanel return false.
                                if (!writePtests(test, dbSQL, thisPanel.pan_id.Get()))
                                    ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update panels ";
                        // Example built text: "Update panels  Set pan_code = @Code, pan_name =
                        // @Name, pan_uid = @Uid, pan_loinc = @Loinc, pan_cpt = @Cpt Where pan_id =
                        // @Idx".
                        query = setPanelsQuery(query, false);
                        setPanelsParameters(thisPanel, dbSQL);
                        // A false result from NonQuery skips the test links and sets ret false.
                        if (dbSQL.NonQuery(query))
                        {
                            // Unlike the insert branch, a successful update leaves the panel's
                            // status at Dirty, so writing it again repeats the update.
                            foreach (PANELTESTS test in thisPanel.testlist)
                            {
                                if (!writePtests(test, dbSQL, thisPanel.pan_id.Get()))
                                    ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                        break;
                    case eStatus.Delete:
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Panels", ex.Message);
                ret = false;
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return ret;
        }

        /// <summary>
        /// Reports whether any panel has the given code, using a bound parameter. ret starts true
        /// and the catch leaves it unchanged, so a lookup that throws reads as "exists".
        /// </summary>
        public bool panelExist(string pancode)
        {
            bool ret = true;
            MySQLHelper dbSQL = null;
            var query = "Select pan_code from panels Where pan_code=@Code";
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Code", pancode);
                if (dbSQL.getScalarString(query) == string.Empty)
                {
                    ret = false;
                }
                else
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Panels", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return ret;
        }

        /// <summary>
        /// Writes one panel-test link on the caller's open connection and never disconnects it. New
        /// inserts an xpantotest row for panid and ts_id, then marks the test Existing. Delete
        /// removes that row and returns NonQuery's result. Any other status does nothing and
        /// returns true.
        /// </summary>
        private bool writePtests(PANELTESTS localPtest, MySQLHelper dbSQL, int? panid)
        {
            string sQuery = string.Empty;
            bool ret = true;
            switch (localPtest.status)
            {
                case eStatus.New:
                    sQuery = $"Insert Into xpantotest Set x_panid={panid}, x_testid={localPtest.ts_id.Get()}";
                    int nRtn = dbSQL.InsertQuery(sQuery);
                    if (nRtn != -1)
                    {
                        localPtest.status = eStatus.Existing;
                    }
                    else
                    {
                        ret = false;
                    }
                    break;
                case eStatus.Delete:
                    // A deleted link stays in testlist with status Delete, so a later writePanel
                    // call issues the same delete again.
                    sQuery = $"Delete From xpantotest Where x_panid={panid} and x_testid={localPtest.ts_id.Get()}";
                    ret = dbSQL.NonQuery(sQuery);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Writes panels in list order and stops at the first one that returns false. Panels before
        /// it stay written and later ones are not attempted. Each writePanel call opens and closes
        /// its own connection, and an empty list returns true.
        /// </summary>
        public bool writePanelsAll(PANELSALL thisPanels)
        {
            bool ret = true;
            foreach (PANELS panel in thisPanels.panels)
            {
                if (!writePanel(panel))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }


        // PRIVATES
        private string setPanelsQuery(string query, bool newflag)
        {
            // Builds the shared SET clause on the given prefix. An insert gets the five
            // assignments only, while an update also gets "Where pan_id = @Idx".
            query = $"{query} Set pan_code = @Code,";
            query = $"{query} pan_name = @Name,";
            query = $"{query} pan_uid = @Uid,";
            query = $"{query} pan_loinc = @Loinc,";
            query = $"{query} pan_cpt = @Cpt";
            if (!newflag)
            {
                query = $"{query} Where pan_id = @Idx";
            }
            return query;
        }

        private void setPanelsParameters(PANELS thisPanel, MySQLHelper dbSQL)
        {
            // Clears first because the same helper may still hold parameters from an earlier
            // statement. @Idx is added for inserts too, although the insert text never refers to
            // it.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Code", thisPanel.pan_code.Get());
            dbSQL.command.Parameters.AddWithValue("@Name", thisPanel.pan_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Uid", thisPanel.pan_uid.Get());
            dbSQL.command.Parameters.AddWithValue("@Loinc", thisPanel.pan_loinc.Get());
            dbSQL.command.Parameters.AddWithValue("@CPT", thisPanel.pan_cpt.Get());
            dbSQL.command.Parameters.AddWithValue("@Idx", thisPanel.pan_id.Get());
        }
        private void clearParameters(MySQLHelper dbSQL)
        {
            // Count is captured first because it shrinks with each removal. Removing index 0 that
            // many times empties the collection.
            int iCount = dbSQL.command.Parameters.Count;
            for (int i = 0; i < iCount; i++)
                dbSQL.command.Parameters.RemoveAt(0);
        }
    }
}
