/*
 * Stores and loads event records in the events table through MySQLHelper, creating a fresh helper
 * for each call and disconnecting it in finally. writeEvent inserts only events whose status is
 * New: setQuery builds the SET clause, setupParameters binds the values, and the returned id is
 * copied back before the event is marked Existing. readEvents maps the rows, newest first, into
 * Events objects marked Existing. Database errors are logged through the shared xLogger instance
 * rather than thrown, so callers get an unchanged object or a possibly partial list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

using xEngine.Framework;


namespace peldaBex
{
    public class EventHelper
    {
        public void writeEvent( Events events)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                // Only New is handled; an event in any other status passes through without a
                // database call.
                switch (events.status)
                {
                    case eStatus.New:
                        query = "Insert Into events ";
                        query = setQuery(query, true);
                        setupParameters(events, dbSQL);
                        int nRetVal = dbSQL.InsertQuery(query);
                        // A result of zero or less leaves evn_idx unset and the status New, so a
                        // later call tries the insert again.
                        if (nRetVal > 0)
                        {
                            events.evn_idx.Set(nRetVal);
                            events.status = eStatus.Existing;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "eventHelper-Write", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        public List<Events> readEvents( eEventType type_ = eEventType.All)
        {
            List<Events> nRetVal = new List<Events>();

            string query = "Select * from events ";
            // Only Backup adds a filter; All and every other value return the whole table.
            if (type_ == eEventType.Backup)
            {
                query = query + "Where evn_type = " + ((int)eEventType.Backup).ToString();
            }
            // For Backup the text becomes "Select * from events Where evn_type = <int of Backup>
            // Order By evn_dt DESC", so the newest event comes first.
            query = query + " Order By evn_dt DESC";
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                DataTable table_ = dbSQL.dtQuery(query);
                // If a row fails to convert, the exception ends the loop and the events already
                // added are still returned.
                foreach (DataRow row in table_.Rows)
                {
                    Events events = new Events();
                    events.evn_idx.Set(row["evn_idx"]);
                    events.evn_type = (eEventType)row["evn_type"];
                    events.evn_dt.Set(row["evn_dt"]);
                    events.evn_info.Set(row["evn_info"]);
                    events.status = eStatus.Existing;
                    nRetVal.Add(events);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "eventHelper-Read", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return nRetVal;
        }

        private string setQuery( string query, bool newflag)
        {
            query = string.Format("{0} Set evn_type = @Type,", query);
            query = string.Format("{0} evn_dt = @DT,", query);
            query = string.Format("{0} evn_info = @Info", query);
            if (!newflag)
            {
                query = string.Format("{0} Where evn_idx = @IDX", new object[0]);
            }
            return query;
        }

        private void setupParameters( Events events, MySQLHelper dbSQL)
        {
            // Clears the shared command's parameters first so that values bound by an earlier call
            // on the same helper cannot collide with these names.
            this.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Type", events.evn_type);
            dbSQL.command.Parameters.AddWithValue("@DT", events.evn_dt.Get());
            dbSQL.command.Parameters.AddWithValue("@Info", events.evn_info.Get());
            // @IDX is bound even though the insert text from setQuery never references it.
            dbSQL.command.Parameters.AddWithValue("@IDX", events.evn_idx.Get());
        }

        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is taken before the loop because each RemoveAt shrinks the collection;
            // with 4 parameters, four RemoveAt(0) calls leave it empty.
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        private xLogger logger = xLogger.Instance;

    }

    public class Events
    {
        /// <summary>
        /// Starting as New is what makes the first writeEvent insert the record.
        /// </summary>
        public Events()
        {
            status = eStatus.New;
        }

        public eStatus status;
        public NullableInt32Container evn_idx = new NullableInt32Container();
        public eEventType evn_type;
        public DateTimeContainer evn_dt = new DateTimeContainer();
        public StringContainer evn_info = new StringContainer();
    }
}
