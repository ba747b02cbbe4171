/*
 * Reads and writes the lblscript table. Each public method creates its own MySQLHelper, runs one
 * statement and disconnects it in finally whenever it was created, so no connection outlives a
 * call. Reads turn rows into LABLESCRIPT objects through setupScript, which marks them Existing.
 * writeScript then picks insert, update or delete from the object's status and moves a successful
 * insert or update back to Existing. Database errors are caught and logged rather than thrown, so
 * callers see an empty table, an empty list, null or false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using System.Windows.Forms;
using peldaBex;

namespace peldaBex
{
    public class lblScripHelper
    {
        /// <summary>
        /// Shared logger; every catch block in this class reports through it and swallows the
        /// exception.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        /// <summary>
        /// Passes the caller's SQL straight to readLabelDTQuery, so both names behave the same.
        /// </summary>
        public DataTable readDTQuery(string query)
        {
            return readLabelDTQuery(query);
        }
        public DataTable readLabelDTQuery(string query)
        {
            // Starts empty so a failed query still returns a table with zero rows rather than
            // null.
            DataTable dt = new DataTable();

            // Declared outside the try so finally can reach it; it stays null if the constructor
            // throws, which the null check covers.
            MySQLHelper db = null;
            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return dt;
        }

        public List<LABLESCRIPT> readLabelScriptAll()
        {
            List<LABLESCRIPT> retVal = new List<LABLESCRIPT>();

            MySQLHelper db = null;
            // Whole table with no Order By, so the list follows whatever order the server returns.
            string query = "Select * From lblscript";
            DataTable dt = new DataTable();
            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "lblScript", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            // Rows are mapped after the connection is closed; after a failed query dt is still the
            // empty table, so the list comes back empty.
            foreach (DataRow dr in dt.Rows)
            {
                LABLESCRIPT loc = setupScript(dr);

                retVal.Add(loc);
            }

            return retVal;
        }
        /// <summary>
        /// Looks up the script for an instrument id; a null id matches rows whose lbl_inst is NULL.
        /// </summary>
        public LABLESCRIPT readLableScriptByInst(int? inst)
        {
            LABLESCRIPT retVal = null;

            string query = "Select * From lblscript Where lbl_inst";
            // SQL needs Is Null because a comparison with NULL using = never matches. Example:
            // null gives Select * From lblscript Where lbl_inst Is Null, and 7 gives Select * From
            // lblscript Where lbl_inst = 7.
            if (!inst.HasValue)
            {
                query = string.Format("{0} Is Null", query);
            }
            else
            {
                query = string.Format("{0} = {1}", query, inst);
            }
            MySQLHelper db = null;
            DataTable dt = new DataTable();

            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "lblScript", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            // Only the first row is used if several scripts share the instrument; no row or a
            // failed query returns null.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                retVal = setupScript(dr);
            }

            return retVal;
        }

        public LABLESCRIPT readLBLscript(int scriptID)
        {
            LABLESCRIPT retVal = null;

            // Example: 12 gives Select * from lblscript WHERE lbl_id=12.
            string query = String.Format("Select * from lblscript WHERE lbl_id={0}", scriptID);

            MySQLHelper db = null;
            DataTable dt = new DataTable();

            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "lblScript", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            // No matching row or a failed query leaves retVal null.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                retVal = setupScript(dr);
            }

            return retVal;
        }


        /// <summary>
        /// Copies the five columns through each container's Set and marks the result Existing, so
        /// writeScript leaves it alone until the caller sets Dirty or Delete.
        /// </summary>
        private LABLESCRIPT setupScript(DataRow dr)
        {
            LABLESCRIPT newScript = new LABLESCRIPT();

            newScript.lbl_id.Set(dr["lbl_id"]);
            newScript.lbl_name.Set(dr["lbl_name"]);
            newScript.lbl_model.Set(dr["lbl_model"]);
            newScript.lbl_inst.Set(dr["lbl_inst"]);
            newScript.lbl_script.Set(dr["lbl_script"]);

            newScript.status = eStatus.Existing;

            return newScript;
        }


        /// <summary>
        /// Returns false when the insert reports -1, the update's NonQuery reports false, or an
        /// exception is logged. Statuses without a case, such as Existing, run nothing and return
        /// true.
        /// </summary>
        public bool writeScript(LABLESCRIPT thisScript)
        {
            MySQLHelper db = null;
            string query = string.Empty;

            bool fRetVal = true;
            try
            {
                db = new MySQLHelper();
                int result = 0;

                switch (thisScript.status)
                {
                    case eStatus.New:
                        {

                            query = "Insert Into lblscript ";
                            // Gives Insert Into lblscript Set lbl_name = @Lname, lbl_model =
                            // @Lmodel, lbl_inst = @Linst, lbl_script = @Lscript, the MySQL INSERT
                            // ... SET form.
                            query = setupScriptQuery(query, true);

                            // The values must be bound on db's command before the query runs,
                            // since the statement text only names them.
                            setupScriptParameters(db, thisScript);

                            result = db.InsertQuery(query);

                            // -1 is the failure value; any other result is stored as lbl_id, so
                            // the object can later be updated or deleted by that id.
                            if (result != -1)
                            {
                                thisScript.lbl_id.Set(result);
                                thisScript.status = eStatus.Existing;
                            }
                            else
                            {
                                fRetVal = false;
                            }
                        }
                        break;

                    case eStatus.Dirty:
                        {
                            query = "Update lblscript ";
                            // Same Set list plus Where lbl_id = @ID, so lbl_id must already hold
                            // the row's id.
                            query = setupScriptQuery(query, false);
                            setupScriptParameters(db, thisScript);
                            fRetVal = db.NonQuery(query);

                            if (fRetVal)
                            {
                                // On failure the status stays Dirty, so a later call tries the
                                // update again.
                                thisScript.status = eStatus.Existing;
                            }
                        }
                        break;

                    case eStatus.Delete:
                        // Deletes by the stored lbl_id; the status is left as Delete here.
                        query = string.Format("Delete From lblscript Where lbl_id={0}", thisScript.lbl_id.Get());
                        db.NonQuery(query);

                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                fRetVal = false;
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return fRetVal;
        }

        private string setupScriptQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set lbl_name = @Lname,", query);
            query = string.Format("{0} lbl_model = @Lmodel,", query);
            query = string.Format("{0} lbl_inst = @Linst,", query);
            query = string.Format("{0} lbl_script = @Lscript", query);

            if (!newflag)
            {
                query = string.Format("{0} Where lbl_id = @ID", query);
            }

            return query;
        }
        /// <summary>
        /// Clears the command's parameters first, so only this script's values are attached when
        /// the statement runs.
        /// </summary>
        private void setupScriptParameters(MySQLHelper dbSQL, LABLESCRIPT localScript)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Lname", localScript.lbl_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Lmodel", localScript.lbl_model.Get());
            dbSQL.command.Parameters.AddWithValue("@Linst", localScript.lbl_inst.Get());
            dbSQL.command.Parameters.AddWithValue("@Lscript", localScript.lbl_script.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", localScript.lbl_id.Get());
        }
        /// <summary>
        /// Count is read once because each RemoveAt(0) shrinks the collection. With 3 parameters
        /// the loop removes index 0 three times and leaves none, while testing idx against the live
        /// Count would stop after 2 removals.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int iParams = dbSQL.command.Parameters.Count;
            for (int idx = 0; idx < iParams; idx++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
    }
}
