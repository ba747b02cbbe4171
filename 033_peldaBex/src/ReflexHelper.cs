using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// This class handles all the database interactions relative to the <see cref="Reflex"/> class. It follows the
    /// CRUD paradigm and provides a set of utility methods to perform these operations.
    /// </summary>
    public class ReflexHelper
    {
        #region Private Fields

        private xLogger logger = xLogger.Instance;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Read all the <see cref="Reflex"/> records from the database.
        /// </summary>
        /// <returns></returns>
        public List<Reflex> ReadAll()
        {
            // On a query error the exception is logged and whatever was collected so far is
            // returned, possibly an empty list.
            List<Reflex> aReflexList = new List<Reflex>();
            MySQLHelper helper = null;
            try
            {
                helper = new MySQLHelper();
                DataTable dtReflexes = helper.dtQuery("Select * from reflex");

                foreach (DataRow row in dtReflexes.Rows)
                {
                    aReflexList.Add(setReflex(row));
                }
            }
            catch (Exception ex_)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Reflex", ex_.Message.ToString());
            }
            finally
            {
                // The helper stays null if its constructor threw, so Disconnect is called only on
                // a helper that was created.
                if (helper != null)
                {
                    helper.Disconnect();
                }
            }

            return aReflexList;
        }

        /// <summary>
        /// Read a <see cref="Reflex"/> from the database based on its name.
        /// </summary>
        /// <param name="name_"> The name of the Reflex to retreive.</param>
        /// <returns></returns>
        public Reflex Read(string name_)
        {
            // Returns an empty Reflex with idx -1 when no row matches the name, but null when the
            // query throws, so callers must check for both.
            Reflex aReflex = new Reflex();
            MySQLHelper helper = null;
            try
            {
                helper = new MySQLHelper();
                // The helper's command keeps parameters from earlier calls, so they are cleared
                // before @Name is added.
                MySQLHelper.clearParameters(helper);
                // A null name is sent as an empty string, so the query runs and matches only rows
                // whose name is empty.
                helper.command.Parameters.AddWithValue("@Name", name_ ?? string.Empty);
                DataTable dtReflexes = helper.dtQuery("Select * from reflex Where name = @Name");

                if (dtReflexes.Rows.Count > 0)
                {
                    aReflex = setReflex(dtReflexes.Rows[0]);
                }
            }
            catch (Exception ex_)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Reflex", ex_.Message.ToString());
                aReflex = null;
            }
            finally
            {
                if (helper != null)
                {
                    helper.Disconnect();
                }
            }

            return aReflex;
        }

        /// <summary>
        /// Read a <see cref="Reflex"/> from the database based on its id.
        /// </summary>
        /// <param name="idx_">The idx of the <see cref="Reflex"/> to retrieve.</param>
        /// <returns></returns>
        public Reflex Read(int idx_)
        {
            // Unlike the name overload, a failed query still returns an empty Reflex with idx -1
            // rather than null, so a miss and a failure look the same.
            Reflex aReflex = new Reflex();
            MySQLHelper helper = null;
            try
            {
                helper = new MySQLHelper();
                DataTable dtReflexes = helper.dtQuery(String.Format("Select * from reflex Where idx = {0}", idx_));

                if (dtReflexes.Rows.Count > 0)
                {
                    aReflex = setReflex(dtReflexes.Rows[0]);
                }
            }
            catch (Exception ex_)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Reflex", ex_.Message.ToString());
            }
            finally
            {
                if (helper != null)
                {
                    helper.Disconnect();
                }
            }

            return aReflex;
        }

        /// <summary>
        /// Delete a Reflex from the Database.
        /// </summary>
        /// <param name="reflex_">The Reflex to delete.</param>
        public void Delete(Reflex reflex_)
        {
            MySQLHelper helper = null;

            try
            {
                helper = new MySQLHelper();
                // Deletion goes by idx only, so a Reflex never written (idx -1) matches no row.
                // Errors are logged and not rethrown, so the caller gets no sign of failure.
                helper.NonQuery(String.Format("Delete From reflex Where idx = {0}", reflex_.idx));
            }
            catch (Exception e_)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Reflex", e_.Message.ToString());
            }
            finally
            {
                if (helper != null)
                {
                    helper.Disconnect();
                }
            }
        }

        /// <summary>
        /// Write a <see cref="Reflex"/> to the Database. This results in the setting the idx property of the newly created
        /// <see cref="Reflex"/>.
        /// </summary>
        /// <param name="reflex_">The Reflex to write.</param>
        /// <returns></returns>
        public Reflex InsertOrUpdate(Reflex reflex_)
        {
            MySQLHelper helper = null;
            string cmd = string.Empty;

            try
            {
                helper = new MySQLHelper();
                // An idx of -1 is the value a new Reflex gets from its constructor and marks a
                // record not yet stored, so it is inserted. Any other idx is treated as an
                // existing row and updated.
                if (reflex_.idx == -1)
                {
                    cmd = "Insert Into reflex Set name = @Name, script = @Script ";
                    // Parameters are cleared before each branch adds its own, so values left from
                    // an earlier command cannot be bound to this one.
                    MySQLHelper.clearParameters(helper);
                    helper.command.Parameters.AddWithValue("@Name", reflex_.name);
                    helper.command.Parameters.AddWithValue("@Script", reflex_.script);

                    // InsertQuery returns -1 on failure, otherwise the new row id, which becomes
                    // the idx so a later call updates instead of inserting again.
                    int iSetID = helper.InsertQuery(cmd);
                    if (iSetID != -1)
                    {
                        reflex_.idx = iSetID;
                    }
                    else
                    {
                        // Returning null signals a failed write to the caller. An exception, by
                        // contrast, is only logged and the Reflex comes back unchanged.
                        reflex_ = null;
                    }
                }
                else
                {
                    cmd = "Update reflex Set name = @Name, script = @Script Where idx = @IDX";
                    MySQLHelper.clearParameters(helper);
                    helper.command.Parameters.AddWithValue("@Name", reflex_.name);
                    helper.command.Parameters.AddWithValue("@Script", reflex_.script);
                    helper.command.Parameters.AddWithValue("@IDX", reflex_.idx);

                    if (!helper.NonQuery(cmd))
                    {
                        reflex_ = null;
                    }
                }
            }

            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Reflex", e.Message.ToString());
            }
            finally
            {
                if (helper != null)
                {
                    helper.Disconnect();
                }
            }
            return reflex_;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The direct casts expect idx to be an int and name and script to be non-null strings. A
        /// DBNull value throws here and the read falls into the caller's catch.
        /// </summary>
        private Reflex setReflex(DataRow row_)
        {
            Reflex aReflex = new Reflex();

            aReflex.idx = (int)row_["idx"];
            aReflex.name = (string)row_["name"];
            aReflex.script = (string)row_["script"];

            return aReflex;
        }

        #endregion Private Methods
    }

    /// <summary>
    /// This class represents a Reflex. A Reflex has a script that will be run when the Reflex script is executed.
    /// </summary>
    public class Reflex
    {
        #region Constructors

        /// <summary>
        /// The defaults give idx -1, which InsertOrUpdate reads as a new record, and empty strings
        /// so name and script are never null.
        /// </summary>
        public Reflex()
        {
            this.idx = -1;
            this.name = string.Empty;
            this.script = string.Empty;
        }

        #endregion Constructors

        #region Public Properties

        public int idx { get; set; }
        public string name { get; set; }
        public string script { get; set; }

        #endregion Public Properties
    }
}
