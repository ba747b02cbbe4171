using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Helper class for reading status lines.ststus helper
    /// </summary>
    public class StatusLineHelper
    {
        /// <summary>
        /// contructor
        /// </summary>
        public StatusLineHelper() { }
        /// <summary>
        /// Read all status lines in the system.
        /// </summary>
        /// <returns>Return a list of statusLine containers.</returns>
        public List<StatusLine> ReadStatusLines()
        {
            // Any error is swallowed, and a partial or empty list is returned.
            List<StatusLine> result = new List<StatusLine>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery("Select * from statusline ");

                foreach (DataRow row in dt.Rows)
                {
                    result.Add(createClass(row));
                }
            }
            catch
            {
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
        /// Used to set all field in the status class from the row returned from the database.
        /// </summary>
        /// <param name="row">Contains a status record.</param>
        /// <returns>Status container.</returns>
        private StatusLine createClass(DataRow row)
        {
            StatusLine Status = new StatusLine();
            Status.sl_idx.Set(row["sl_idx"]);
            Status.sl_name.Set(row["sl_name"]);
            Status.sl_text.Set(row["sl_text"]);
            Status.sl_dialog.Set(row["sl_dialog"]);
            // Rows loaded from the database are marked Existing, so WriteStatusLine leaves them
            // alone until their status is changed.
            Status.status = eStatus.Existing;
            return Status;
        }
        /// <summary>
        /// Read a status line given its name.
        /// </summary>
        /// <param name="name">Search parameter.</param>
        /// <returns>Status Line or null.</returns>
        public StatusLine ReadStatusLine(String name)
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            StatusLine result = null;

            try
            {
                dbSQL = new MySQLHelper();
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Name", (Object)name);
                dt = dbSQL.dtQuery("Select * From statusline Where sl_name = @Name");
                // A name that matches more than one row is treated the same as no match, and null
                // is returned.
                if (dt.Rows.Count == 1)
                {
                    result = createClass(dt.Rows[0]);                    
                }
            }
            catch
            {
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
/// Setup a string for either a new or existing status line.
/// </summary>
/// <param name="query">:Pre-fix for the string.</param>
/// <param name="newflag">:true-new status line.</param>
/// <returns></returns>
        private String setupStatusLineQuery(String query, Boolean newflag)
        {
            // Without newflag the update is limited to one row by sl_idx.
            query = String.Format("{0} Set sl_name=@Name,", query);
            query = String.Format("{0} sl_text=@Text,", query);
            query = String.Format("{0} sl_dialog=@Dialog", query);
            if (!newflag)
                query = String.Format("{0} Where sl_idx = @ID", query);
            return query;
        }
        /// <summary>
        /// Add parameters to database query.
        /// </summary>
        /// <param name="line">Status line to serialize</param>
        /// <param name="dbSQL">Database connection.</param>
        private void setupStatusLineParameters(StatusLine line, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Name", line.sl_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Text", line.sl_text.Get());
            dbSQL.command.Parameters.AddWithValue("@Dialog", line.sl_dialog.Get());
            // @ID is bound even for inserts, where the query does not use it.
            dbSQL.command.Parameters.AddWithValue("@ID", line.sl_idx.Get());
        }
        /// <summary>
        /// Clear sql parameters connection object
        /// </summary>
        /// <param name="dbSQL"></param>
        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is taken before the loop because RemoveAt(0) shrinks the collection on
            // each pass.
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
        /// <summary>
        /// Write a status line to the database base on its eStatus.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public Boolean WriteStatusLine(StatusLine line)
        {
            // A New line gets the id returned by InsertQuery and becomes Existing. A Dirty line is
            // updated. A Delete line is removed. Any other status does nothing and returns true.
            // Any failure returns false.
            MySQLHelper dbSQL = null;
            String query = String.Empty;
            Boolean status = true;

            try
            {
                dbSQL = new MySQLHelper();

                switch (line.status)
                {
                    case eStatus.New:
                        query = "Insert Into statusline ";
                        query = setupStatusLineQuery(query, true);
                        setupStatusLineParameters(line, dbSQL);
                        int result = dbSQL.InsertQuery(query);
                        // A result below 1 is treated as a failed insert, and the line keeps its
                        // New status.
                        if (result < 1)
                            throw new Exception();

                        line.sl_idx.Set(result);
                        line.status = eStatus.Existing;
                        break;

                    case eStatus.Dirty:
                        query = "Update statusline ";
                        query = setupStatusLineQuery(query, false);
                        setupStatusLineParameters(line, dbSQL);
                        status = dbSQL.NonQuery(query);
                        break;

                    case eStatus.Delete:
                        // The id is put straight into the text. Its status is not changed after
                        // deletion.
                        status = dbSQL.NonQuery(String.Format("Delete From statusline Where sl_idx = {0} ", line.sl_idx.Get()));
                        break;
                }
            }
            catch
            {
                status = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return status;
        }
    }
}
