/*
 * Reads and writes container definitions in containerstatic, per-sample container records in
 * container, and sample types in sampletype, converting between DataRows and the CONTAINERS,
 * DContainer and SampleTypes holder classes. Each public database method opens its own MySQLHelper
 * and disconnects it in finally, so no connection is shared between calls. Errors are logged and
 * swallowed, and callers see a sentinel instead: -1, -9999, an empty string, null, an empty table
 * or list, or false from the writers. The writers pick INSERT or UPDATE from the object's status.
 * The private setup helpers build statement text and named parameters in matching pairs.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    public class ContainerHelper
    {    
        /// <summary>
        /// Every method with a try block sends caught errors here as Database events, together with
        /// the exception message.
        /// </summary>
        private xLogger logger = xLogger.Instance;

        #region Containers

        /// <summary>
        // MethodName: readContainerSampleType
        // Description: This method will read the sampleType that is assigned to a 
        //              specific container.
        /// </summary>
        public int readContainerSampleType(int? contID)
        {
            // -1 is what the caller gets when the query throws; what getScalarInt returns for a
            // missing row depends on that helper.
            int SampleTypeID = -1;
            // contID is formatted straight into the text, and a null id formats as nothing,
            // leaving "cs_id=" without a value.
            string query = String.Format("Select cs_type FROM containerstatic Where cs_id={0}", contID );
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                SampleTypeID = dbSQL.getScalarInt(query);
            }


           catch (System.Exception e)
            {
              logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                // dbSQL stays null if the MySQLHelper constructor throws, which is why it is
                // checked before Disconnect.
                if (dbSQL!= null)
                    dbSQL.Disconnect();
            }
            return SampleTypeID;
        }

        public decimal readContainerVolume(int? contID)
        {
            // -9999 is returned when no row matches, more than one row matches, the volume is
            // DBNull or any error occurs.
            decimal containerVolume = new decimal(-9999);
            DataTable tab = new DataTable();
            string query = String.Format("Select cs_volume from containerstatic Where cs_id={0}", contID);
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                tab = dbSQL.dtQuery(query);

                // Only an exact single match is read. A null cs_volume makes Convert.ToDecimal
                // throw InvalidCastException, which is logged and leaves -9999.
                if (tab.Rows.Count==1)
                {
                    containerVolume= Convert.ToDecimal(tab.Rows[0]["cs_volume"]);
                }
            }


            catch (System.Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return containerVolume;
        }

        public string readContainerSampleTypeStr(int? contID)
        {
            int SampleTypeID = -1;
            string SampleType = string.Empty;
            string query = String.Format("Select cs_type FROM containerstatic Where cs_id={0}", contID );
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                SampleTypeID = dbSQL.getScalarInt(query);
                // The second lookup reuses the same connection and runs only when the first did
                // not yield -1. For example, cs_type 4 gives "Select st_code From sampletype Where
                // st_idx=4".
                if (SampleTypeID != -1)
                {
                    query = String.Format("Select st_code From sampletype Where st_idx={0}", SampleTypeID);
                    SampleType = dbSQL.getScalarString(query);
                }

            }


            catch (System.Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            // An empty string means no sample type was found or a query failed.
            return SampleType;
        }

        /// <summary>
        // MethodName: ReadAllContainers
        // Description: This method reads all the containers from the containerstatic
        //              table and creates a list of CONTAINERS to return.
        /// </summary>
        public List<CONTAINERS> ReadAllContainers()
        {
            List<CONTAINERS> lContainers = new List<CONTAINERS>();

            // On a database error this table is empty, so the result is an empty list and a
            // failure looks the same as an empty table. Each container is filled by setContainer
            // and so comes back with status Existing.
            DataTable dtContainers = readDTContainersAll();



            // Stuff the container data into the container class and add it to the compedium list of containers.
            foreach (DataRow dr in dtContainers.Rows)
            {
                CONTAINERS thisContainers = new CONTAINERS();
                setContainer(dr, thisContainers);
                lContainers.Add(thisContainers);
            }

            // Return the populated list of containers.
            return lContainers;
        }

        /// <summary>
        /// Same rows and mapping as ReadAllContainers, but collected into an ABList instead of a
        /// List.
        /// </summary>
        public ABList<CONTAINERS> readContainersAll()
        {
            DataTable dtContainers = new DataTable();
            ABList<CONTAINERS> allContainers = new ABList<CONTAINERS>();
            dtContainers = readDTContainersAll();
            foreach (DataRow dr in dtContainers.Rows)
            {
                CONTAINERS container = new CONTAINERS();
                setContainer(dr, container);
                allContainers.Add(container);
            }
            return allContainers;
        }

        /// <summary>
        /// Returns the raw containerstatic table, or a new empty DataTable when the query throws.
        /// </summary>
        public DataTable readDTContainersAll()
        {
            DataTable dtContainers = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * From containerstatic";
                dtContainers = dbSQL.dtQuery(query);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return dtContainers;

        }
        /// <summary>
        // MethodName: writeContainer
        // Description: This method will perform writeContainer DML statements in the database 
        //              based on certain states 
        /// </summary>
        public bool writeContainer(CONTAINERS thisContainer)
        {
            MySQLHelper dbSQL = null;
            // result starts true, so statuses that run no statement report success.
            bool result = true;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                // New inserts and Dirty updates by cs_id. After either statement the status
                // becomes Existing whatever NonQuery returned, so only the returned bool reports a
                // failed write. An exception skips the status change.
                switch (thisContainer.status)
                {
                    case eStatus.New:
                        // MySQL accepts INSERT ... SET, so one Set list serves both statements.
                        // The insert has no Where clause and never references the @ID parameter
                        // that is still bound.
                        query = "Insert Into containerstatic ";
                        query = setupContainerQuery(query, true);
                        // Parameters are bound after the text is built and before NonQuery runs.
                        setupContainerParameters(thisContainer, dbSQL);
                        if (!dbSQL.NonQuery(query))
                            result = false;
                        thisContainer.status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        query = "Update containerstatic ";
                        query = setupContainerQuery(query, false);
                        setupContainerParameters(thisContainer, dbSQL);
                        if (!dbSQL.NonQuery(query))
                            result = false;
                        thisContainer.status = eStatus.Existing;
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
                result = false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return result;
        }

        public CONTAINERS readContainerByID(int? id)
        {
            DataTable dtContainers = new DataTable();
            CONTAINERS thisContainer = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // A null id formats as nothing in the query text.
                string query = string.Format("Select * from containerstatic Where cs_id={0} ", id);
                dtContainers = dbSQL.dtQuery(query);
                // Returning inside try still runs finally, so the connection is closed. Only the
                // first row is used, and null also comes back when the query throws because
                // thisContainer is never set.
                if (dtContainers.Rows.Count == 0)
                    return null;
                DataRow dr = dtContainers.Rows[0];
                thisContainer = new CONTAINERS();
                setContainer(dr, thisContainer);
            }
            catch (System.Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return thisContainer;
        }

        public CONTAINERS readContainer(string code)
        {
            DataTable dtContainers = new DataTable();
            CONTAINERS thisContainer = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // Matches on cs_code, which is escaped with MySqlHelper.EscapeString and quoted; a
                // null code is looked up as an empty string. Returns the first match, or null when
                // none matches or the query throws.
                string query = string.Format("Select * from containerstatic Where cs_code='{0}' ", MySqlHelper.EscapeString(code ?? string.Empty));
                dtContainers = dbSQL.dtQuery(query);
                if (dtContainers.Rows.Count == 0)
                    return null;
                DataRow dr = dtContainers.Rows[0];
                thisContainer = new CONTAINERS();
                setContainer(dr, thisContainer);
            }
            catch (System.Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return thisContainer;
        }
        #region private methods

        /// <summary>
        // MethodName: setupContainerQuery
        // Description: This method takes in a query(query) and a true/false (newflag) and
        //              returns a string (query). 
        // Notes: if newflag is true then the query is returned without a where clause for an insert query.
        //        if newflag is false then a where clause is added for an update query.
        /// </summary>
        private string setupContainerQuery(string query, bool newflag)
        {
            // Builds the SET list by repeated formatting. With "Update containerstatic " and
            // newflag false, the result is "Update containerstatic  Set cs_code = @Code, cs_name =
            // @Name, cs_notes = @Notes, cs_volume = @Volume, cs_type = @Type, cs_labels = @Labels
            // Where cs_id = @ID". The placeholder names must match those added in
            // setupContainerParameters.
            query = string.Format("{0} Set cs_code = @Code,", query);
            query = string.Format("{0} cs_name = @Name,", query);
            query = string.Format("{0} cs_notes = @Notes,", query);
            query = string.Format("{0} cs_volume = @Volume,", query);
            query = string.Format("{0} cs_type = @Type,", query);
            query = string.Format("{0} cs_labels = @Labels", query);
            if (!newflag)
            {
                query = string.Format("{0} Where cs_id = @ID", query);
            }
            return query;
        }
        /// <summary>
        // MethodName: setupContainerParameters
        // Description: This method will take in a CONTAINERS class object (thisContainer) 
        //              and a query object (dbSQL) and populate the query object with all 
        //              the parameters needed to perform an insert or update into the database.
        /// </summary>
        private void setupContainerParameters(CONTAINERS thisContainer, MySQLHelper dbSQL)
        {
            // Clearing first keeps a single set of names on the command if it is reused.
            // AddWithValue stores each field's value at this moment, so the object must be fully
            // set before the call.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Code", thisContainer.cs_code.Get());
            dbSQL.command.Parameters.AddWithValue("@Name", thisContainer.cs_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Notes", thisContainer.cs_notes.Get());
            dbSQL.command.Parameters.AddWithValue("@Volume", thisContainer.cs_volume.Get());
            dbSQL.command.Parameters.AddWithValue("@Type", thisContainer.cs_type.Get());
            dbSQL.command.Parameters.AddWithValue("@Labels", thisContainer.cs_labels.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisContainer.cs_id.Get());
        }

        /// <summary>
        // MethodName: setContainer
        // Description: This method sets the container properties of thisContainer from the
        //              values in the passed row.
        /// </summary>
        private void setContainer(DataRow dr, CONTAINERS thisContainer)
        {
            // Columns are read by name, so the row must come from a query that selects these
            // containerstatic columns, such as Select *. count and usedVolume are left untouched.
            thisContainer.cs_id.Set(dr["cs_id"]);
            thisContainer.cs_code.Set(dr["cs_code"]);
            thisContainer.cs_name.Set(dr["cs_name"]);
            thisContainer.cs_notes.Set(dr["cs_notes"]);
            thisContainer.cs_volume.Set(dr["cs_volume"]);
            thisContainer.cs_type.Set(dr["cs_type"]);
            thisContainer.cs_labels.Set(dr["cs_labels"]);
            // Marking a loaded object Existing makes writeContainer skip it until a caller sets
            // New or Dirty.
            thisContainer.status = eStatus.Existing;
        }
        /// <summary>
        // MethodName: setupDContainerQuery
        // Description: This method takes in a query(query) and a true/false (newflag) and
        //              returns a string (query). 
        // Notes: if newflag is true then the query is returned without a where clause for an insert query.
        //        if newflag is false then a where clause is added for an update query.
        /// </summary>
        private string setupDContainerQuery(string query, bool newflag)
        {
            // Follows the same pattern for the container table. cont_id is part of the SET list,
            // and updates are keyed by cont_idx, which is the value InsertQuery returns in
            // writeDContainer.
            query = string.Format("{0} Set cont_id = @Contid,", query);
            query = string.Format("{0} cont_sid = @Contsid,", query);
            query = string.Format("{0} cont_contid = @Contcontid,", query);
            query = string.Format("{0} cont_dtcollected = @ContDT,", query);
            query = string.Format("{0} cont_collected = @Contcoll,", query);
            query = string.Format("{0} cont_bycollected = @Contby,", query);
            query = string.Format("{0} cont_vol = @Contvol,", query);
            query = string.Format("{0} cont_usedvol = @ContUvol,", query);
            query = string.Format("{0} cont_dtReceived = @DTReceived,", query);
            query = string.Format("{0} cont_byReceived = @ByReceived", query);
            if (!newflag)
            {
                query = string.Format("{0} Where cont_idx = @ID", query);
            }
            return query;
        }
        /// <summary>
        // MethodName: setupDContainerParameters
        // Description: This method will take in a DContainer class object (thisContainer) 
        //              and a query object (dbSQL) and populate the query object with all 
        //              the parameters needed to perform an insert or update into the database.
        /// </summary>
        private void setupDContainerParameters(DContainer thisContainer, MySQLHelper dbSQL)
        {
            // Binds eleven named parameters; @ID carries cont_idx and is referenced only by the
            // update text.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Contid", thisContainer.cont_id.Get());
            dbSQL.command.Parameters.AddWithValue("@Contsid", thisContainer.cont_sid.Get());
            dbSQL.command.Parameters.AddWithValue("@Contcontid", thisContainer.cont_contid.Get());
            dbSQL.command.Parameters.AddWithValue("@ContDT", thisContainer.cont_dtcollected.Get());
            dbSQL.command.Parameters.AddWithValue("@Contcoll", thisContainer.cont_collected.Get());
            dbSQL.command.Parameters.AddWithValue("@Contby", thisContainer.cont_bycollected.Get());
            dbSQL.command.Parameters.AddWithValue("@Contvol", thisContainer.cont_vol.Get());
            dbSQL.command.Parameters.AddWithValue("@ContUvol", thisContainer.cont_usedvol.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisContainer.cont_idx.Get());
            dbSQL.command.Parameters.AddWithValue("@DTReceived", thisContainer.cont_dtReceived.Get());
            dbSQL.command.Parameters.AddWithValue("@ByReceived", thisContainer.cont_byReceived.Get());
        }
        #endregion

        public DContainer setDContainerClass(DataRow dr)
        {
            // There is no try block here, so a row missing any of these columns throws
            // ArgumentException to the caller. The result is marked Existing.
            DContainer dgc = new DContainer();
            dgc.cont_idx.Set(dr["cont_idx"]);
            dgc.cont_id.Set(dr["cont_id"]);
            dgc.cont_sid.Set(dr["cont_sid"]);
            dgc.cont_contid.Set(dr["cont_contid"]);
            dgc.cont_usedvol.Set(dr["cont_usedvol"]);
            dgc.cont_vol.Set(dr["cont_vol"]);
            dgc.cont_bycollected.Set(dr["cont_bycollected"]);
            dgc.cont_collected.Set(dr["cont_collected"]);
            dgc.cont_dtcollected.Set(dr["cont_dtcollected"]);
            dgc.cont_dtReceived.Set(dr["cont_dtReceived"]);
            dgc.cont_byReceived.Set(dr["cont_byReceived"]);
            dgc.status = eStatus.Existing;
            return dgc;
        }
        public bool writeDContainer(DContainer thisDContainer)
        {
            // This separate PatientHelper supplies the next cont_id for inserts.
            PatientHelper ph = new PatientHelper();
            MySQLHelper dbSQL = null;
            bool result = true;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                switch (thisDContainer.status)
                {
                    case eStatus.New:
                        query = "Insert Into container  ";
                        // cont_id must be set before setupDContainerParameters, because
                        // AddWithValue takes each value at the moment it is added.
                        thisDContainer.cont_id.Set(ph.getNextContainer());
                        query = setupDContainerQuery(query, true);
                        setupDContainerParameters(thisDContainer, dbSQL);
                        // InsertQuery's result is stored as cont_idx, and -1 counts as a failed
                        // insert; the status still becomes Existing.
                        thisDContainer.cont_idx.Set(dbSQL.InsertQuery(query));
                        if (thisDContainer.cont_idx.Get() == -1)
                            result = false;
                        thisDContainer.status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        query = "Update container ";
                        query = setupDContainerQuery(query, false);
                        setupDContainerParameters(thisDContainer, dbSQL);
                        if (!dbSQL.NonQuery(query))
                            result = false;
                        thisDContainer.status = eStatus.Existing;
                        break;
                    // Delete and Existing run no statement, so result stays true.
                    case eStatus.Delete:
                        break;
                    case eStatus.Existing:
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
                result = false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return result;
        }

        public List<DContainer> readDcontinerBySid(int? sid)
        {
            MySQLHelper dbSQL = null;
            List<DContainer> dgclist = new List<DContainer>();
            DataTable tab = new DataTable();
            try
            {
                dbSQL = new MySQLHelper();
                // A null sid formats as nothing in the query text.
                string query = string.Format("Select * From container Where cont_sid = {0}", sid);
                tab = dbSQL.dtQuery(query);
                // Each row becomes a DContainer with status Existing. If a row fails partway, rows
                // already mapped stay in the returned list and the error is logged.
                foreach (DataRow dr in tab.Rows)
                {
                    DContainer dgc = setDContainerClass(dr);
                    dgclist.Add(dgc);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return dgclist;
        }
        #endregion
        #region SampleTypes
        public SampleTypes readSampleType(int? id_)
        {
            MySQLHelper dbSQL = null;
            string quer = string.Empty;
            DataTable dtc = new DataTable();
            SampleTypes st = null;
            try
            {
                dbSQL = new MySQLHelper();
                // id_.ToString() gives an empty string for a null int?, leaving "st_idx = "
                // without a value.
                quer = "Select * from sampletype Where st_idx = " + id_.ToString();
                dtc = dbSQL.dtQuery(quer);
                // When several rows match, each replaces st, so the last row wins; with no rows st
                // stays null. The st_desc column feeds st_name.
                foreach (DataRow dr in dtc.Rows)
                {
                    st = new SampleTypes();
                    st.st_idx.Set(dr["st_idx"]);
                    st.st_code.Set(dr["st_code"]);
                    st.st_name.Set(dr["st_desc"]);
                    st.status = eStatus.Existing;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return st;
        }

        public List<SampleTypes> readSampleTypesAll()
        {
            List<SampleTypes> lst = new List<SampleTypes>();
            MySQLHelper dbSQL = null;
            string quer = string.Empty;
            DataTable dtc = new DataTable();
            try
            {
                dbSQL = new MySQLHelper();
                quer = "Select * from sampletype";
                dtc = dbSQL.dtQuery(quer);
                // Same mapping as readSampleType, with one SampleTypes per row; an empty list
                // means no rows or a failed query.
                foreach (DataRow dr in dtc.Rows)
                {
                    SampleTypes st = new SampleTypes();
                    st.st_idx.Set(dr["st_idx"]);
                    st.st_code.Set(dr["st_code"]);
                    st.st_name.Set(dr["st_desc"]);
                    st.status = eStatus.Existing;
                    lst.Add(st);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ContainerHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return lst;
        }
        #endregion
        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is taken once and index 0 is removed that many times. With 3 parameters,
            // three RemoveAt(0) calls empty the collection, whereas re-reading Count while i grows
            // would stop after two removals.
            int numRows = dbSQL.command.Parameters.Count;
            for (int i = 0; i < numRows; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
    }

}
