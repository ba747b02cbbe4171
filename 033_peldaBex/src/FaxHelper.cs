/*
 * Models the fax queue. faxque is both a row of the faxque table and the object that reads and
 * writes those rows, and eFaxStatus holds the status strings stored in fax_status. Each data
 * method creates its own MySQLHelper, clears the command parameters, binds values by name, runs
 * one statement and disconnects in a finally block. Failures are logged and swallowed, so reads
 * return an empty list or null. Rows become objects through setClass, which copies the fax_data
 * blob only when asked. Writes go through setupQueQuery and setParameters, which share one
 * parameter set for the queue insert, the archive insert and the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xEngine.Framework;
using System.Data;

namespace peldaBex
{
    public class FaxHelper
    {


    }

    /// <summary>
    /// String constants for the fax_status column; they are compared and stored as plain strings,
    /// not as an enum.
    /// </summary>
    public class eFaxStatus
    {
        public const string eNew = "new";
        public const string eQueued = "Queued";
        public const string eSent = "Sent";
        public const string eFailed = "Failed";
        public const string eValidation = "Validation";

    }
    /// <summary>
    /// A queued fax and its data access in one class; the read methods return new faxque objects,
    /// and the write methods act on the instance passed in rather than on this.
    /// </summary>
    public class faxque
    {
        xLogger logger = xLogger.Instance;

        public int idx { get; set; }
        public string fax_status { get; set; }
        public kvPriority fax_priority { get; set; }
        public DateTime fax_dt { get; set; }
        public string fax_phone { get; set; }
        public int fax_sid { get; set; }
        public string fax_destdevice {get; set;}
        public string fax_message {get; set;}
        public string fax_messageUid {get; set;}
        /// <summary>
        /// Raw fax content; reads that do not ask for the blob leave it null.
        /// </summary>
        public byte[] fax_data;

        public List<faxque> ReadAll(bool fIncBlob = false)
        {
            // DateTime.MinValue stands for no date range; with no status as well, no WHERE clause
            // is added and every row is returned.
            return ReadAll(null, DateTime.MinValue, DateTime.MinValue, null, fIncBlob);
        }
        /// <summary>
        /// Status filter only, no date range and no paging.
        /// </summary>
        public List<faxque> ReadAll(string status, bool fIncBlob = false)
        {
            return ReadAll(status, DateTime.MinValue, DateTime.MinValue, null, fIncBlob);
        }
        /// <summary>
        /// Status filter with paging through limits.
        /// </summary>
        public List<faxque> ReadAll(string status, DSQueueLimit limits, bool fIncBlob = false)
        {
            return ReadAll(status, DateTime.MinValue, DateTime.MinValue, limits, fIncBlob);
        }
        /// <summary>
        /// Status and date range filter, without paging.
        /// </summary>
        public List<faxque> ReadAll(string status, DateTime start, DateTime end, bool fIncBlob = false)
        {
            return ReadAll(status, start, end, null, fIncBlob);
        }
        /// <summary>
        /// Builds the SELECT in steps: the column list, the optional blob column, one of three
        /// WHERE forms, ascending date order, and optional paging. Every value is bound as a
        /// parameter.
        /// </summary>
        public List<faxque> ReadAll (string status, DateTime start, DateTime end, DSQueueLimit limits = null, bool fIncBlob = false)
        {
            List<faxque> quelist = new List<faxque>();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                // The helper is new, so this clear affects nothing in practice, but the filters
                // below add parameters without clearing again.
                clearParameters(dbSQL);

                string query = string.Empty;

                query = "Select idx, fax_status,fax_priority, fax_dt,fax_phone,fax_sid,fax_destdevice,fax_message,fax_messageUid";

                if (fIncBlob)
                    query += ",fax_data";

                query += " From faxque";

                // The three-part filter is chosen only when a status is given and start is set; a
                // status with a MinValue start falls to the next branch, and end is then ignored.
                if (!string.IsNullOrEmpty(status) && start != DateTime.MinValue )
                {
                    query += " Where fax_status = @Status AND fax_dt >= @StartDate And fax_dt <= @EndDate";
                    dbSQL.command.Parameters.AddWithValue("@Status", status);
                    dbSQL.command.Parameters.AddWithValue("@StartDate", start);
                    dbSQL.command.Parameters.AddWithValue("@EndDate", end);
                }
                else if (!string.IsNullOrEmpty(status))
                {
                    query += " Where fax_status = @Status";
                    dbSQL.command.Parameters.AddWithValue("@Status", status);
                }
                else if (start != DateTime.MinValue || end != DateTime.MinValue)
                {
                    // Reached only with no status; one set date is enough to select this branch.
                    // For example, start set and end left at MinValue gives an upper bound of
                    // MinValue.
                    query += " Where fax_dt >= @StartDate And fax_dt <= @EndDate";
                    dbSQL.command.Parameters.AddWithValue("@StartDate", start);
                    dbSQL.command.Parameters.AddWithValue("@EndDate", end);
                }

                query += " Order By fax_dt ASC";

                if (limits != null)
                {
                    // MySQL's "LIMIT offset,count" form: offset 20 and limit 10 skip 20 rows and
                    // return the next 10, taken in fax_dt order.
                    query += " LIMIT @Offset,@Limit;";

                    dbSQL.command.Parameters.AddWithValue("@Offset", limits.offset);
                    dbSQL.command.Parameters.AddWithValue("@Limit", limits.limit);

                }

                DataTable dt = dbSQL.dtQuery(query);

                foreach (DataRow dr in dt.Rows)
                {
                    // fIncBlob is passed on so the blob is copied only when the column was
                    // selected above.
                    quelist.Add(setClass(dr, fIncBlob));
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return quelist;
        }


        /// <summary>
        /// Loads one entry by idx. SELECT * always brings fax_data back, but it is copied only when
        /// fIncBlob is true.
        /// </summary>
        public faxque Read (int idx_, bool fIncBlob = false)
        {
            MySQLHelper dbSQL = null;
            faxque faxque = null;

            try
            {
                dbSQL = new MySQLHelper();

                string query = "Select * from faxque Where idx = @IDX";

                clearParameters(dbSQL);

                dbSQL.command.Parameters.AddWithValue("@IDX", idx_);

                DataTable dt = dbSQL.dtQuery(query);

                // Exactly one row is required; zero rows give null.
                if (dt.Rows.Count == 1)
                {
                    faxque = setClass(dt.Rows[0], fIncBlob);
                }
            }

            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return faxque;
        }
        /// <summary>
        /// Finds an entry by phone number and message uid together, and returns null unless exactly
        /// one row matches.
        /// </summary>
        public faxque Read (string phone_, string messageUid, bool fIncBlob = false)
        {
            MySQLHelper dbSQL = null;
            faxque faxque = null;

            try
            {
                dbSQL = new MySQLHelper();

                string query = "Select * from faxque Where fax_phone = @Phone And fax_messageUid = @MessageUid";

                clearParameters(dbSQL);

                dbSQL.command.Parameters.AddWithValue("@Phone", phone_);
                dbSQL.command.Parameters.AddWithValue("@MessageUid", messageUid);

                DataTable dt = dbSQL.dtQuery(query);

                if (dt.Rows.Count == 1)
                {
                    faxque = setClass(dt.Rows[0], fIncBlob);
                }
            }

            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return faxque;
        }
        /// <summary>
        /// Pages through the queue newest first, optionally limited to a set of statuses, and
        /// always copies the blob. A null status or limits throws inside the try, so the call logs
        /// the error and returns an empty list.
        /// </summary>
        public List<faxque> Read (DSQueueLimit limits, string[] status)
        {
        	string statusString = string.Empty;
            MySQLHelper dbSQL = null;
            List<faxque> faxlist = new List<faxque>();

            try
            {
                dbSQL = new MySQLHelper();

                clearParameters(dbSQL);

                // An empty status array adds no WHERE clause, so every status is included.
                if (status.Length > 0)
                {
                    string statuses = string.Empty;
                    for (int i = 0; i < status.Length; i++)
                    {
                        // One numbered parameter per status: {"Queued","Failed"} gives
                        // "@Status0,@Status1" and the clause "Where fax_status
                        // IN(@Status0,@Status1) ".
                        string paramName = "@Status" + i;
                        dbSQL.command.Parameters.AddWithValue(paramName, status[i]);

                        if (string.IsNullOrEmpty(statuses))
                            statuses = paramName;
                        else
                            statuses = statuses + "," + paramName;
                    }

                    statusString = "Where fax_status IN(" + statuses + ") ";
                }

                // Offset and limit are formatted into the text, not bound, and the order is DESC
                // here, unlike ReadAll, which is ASC.
                DataTable dt = dbSQL.dtQuery("SELECT * FROM faxque " + statusString + " " + string.Format("ORDER BY fax_dt DESC LIMIT {0},{1} ", limits.offset, limits.limit));

                foreach (DataRow dr in dt.Rows)
                {
                    faxlist.Add(setClass(dr, true));
                }
            }

            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return faxlist;
        }
        /// <summary>
        /// Copies an entry into archive_faxque with its blob replaced by the output of
        /// Compression.Compress.
        /// </summary>
        public void InsertArchive (faxque que_)
        {
            MySQLHelper dbSQL = null;

            // This runs outside the try, so an exception from Compress reaches the caller. It also
            // replaces the caller's fax_data, so the object keeps the compressed bytes afterwards.
            que_.fax_data = Compression.Compress(que_.fax_data);

            try
            {
                dbSQL = new MySQLHelper();
                String query = setupQueQuery("Insert Into archive_faxque", true);
                setParameters(dbSQL, que_);
                // The object's idx is overwritten with the value InsertQuery returns.
                que_.idx = dbSQL.InsertQuery(query);

            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }
        /// <summary>
        /// Inserts the entry into faxque and stores the value returned by InsertQuery in que_.idx.
        /// </summary>
        public void Write(faxque que_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                String query = setupQueQuery("Insert Into faxque", true);
                setParameters(dbSQL, que_);
                que_.idx = dbSQL.InsertQuery(query);

            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }
        /// <summary>
        /// Rewrites every column of the row whose idx equals que_.idx; the NonQuery result is not
        /// checked.
        /// </summary>
        public void Update(faxque que_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                String query = setupQueQuery("Update faxque ", false);
                setParameters(dbSQL, que_);
                dbSQL.NonQuery(query);

            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        /// <summary>
        /// Removes the row with que_.idx; the int is formatted straight into the statement text.
        /// </summary>
        public void Delete(faxque que_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                dbSQL.NonQuery(string.Format("Delete From faxque Where idx = {0}", que_.idx));

            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        /// <summary>
        /// Maps a row to a new faxque through direct casts, so a DBNull in any of these columns
        /// throws InvalidCastException inside the caller's try.
        /// </summary>
        private faxque setClass(DataRow row, bool fIncBlob = false)
        {
            faxque fq = new faxque() { idx = (int)row["idx"], fax_status = (string)row["fax_status"],
                                                            fax_dt = (DateTime)row["fax_dt"], fax_phone = (string)row["fax_phone"], 
                                                            fax_sid = (int)row["fax_sid"], fax_destdevice = (string)row["fax_destdevice"], 
                                                            fax_message = (string)row["fax_message"], fax_messageUid = (string)row["fax_messageUid"]}; 
            // The column is unboxed as int, narrowed to byte and then cast to kvPriority; for
            // example, a stored 3 becomes (kvPriority)3.
            fq.fax_priority = (kvPriority)((byte)(int)row["fax_priority"]);

            if (fIncBlob)
            {
                // The blob is copied into a new array rather than kept as the row's own byte
                // array.
                int blobLength = ((byte[])row["fax_data"]).Length;
                fq.fax_data = new byte[blobLength];
                Buffer.BlockCopy(((byte[])row["fax_data"]), 0, fq.fax_data, 0, blobLength);
            }
            return fq;
        }

        /// <summary>
        /// Builds the MySQL "SET" form for both inserts and updates from the given verb and table.
        /// newflag true binds fax_data directly; newflag false wraps it in COALESCE and adds the
        /// idx condition.
        /// </summary>
        private string setupQueQuery(string select, bool newflag)
        {

            string query = select + " set fax_status = @Status,fax_priority = @Priority,fax_dt = @DT,fax_phone = @Phone,fax_sid = @Sid,fax_destdevice = @DestDev," +
                                        "fax_message = @Message,fax_messageUid = @MessageUid,fax_data = " + (newflag ? "@Data" : "COALESCE(@Data, fax_data)");

            if (!newflag)
                query += " Where idx = @IDX";

            return query;
        }

        /// <summary>
        /// Replaces the command's parameters with every field of que_, in the names setupQueQuery
        /// uses.
        /// </summary>
        private void setParameters(MySQLHelper dbSQL, faxque que_)
        {
            clearParameters(dbSQL);

            dbSQL.command.Parameters.AddWithValue("@Status", que_.fax_status);
            dbSQL.command.Parameters.AddWithValue("@Priority", que_.fax_priority);
            dbSQL.command.Parameters.AddWithValue("@DT", que_.fax_dt);
            dbSQL.command.Parameters.AddWithValue("@Phone", que_.fax_phone);
            dbSQL.command.Parameters.AddWithValue("@Sid", que_.fax_sid);
            dbSQL.command.Parameters.AddWithValue("@DestDev", que_.fax_destdevice);
            dbSQL.command.Parameters.AddWithValue("@Message", que_.fax_message);
            dbSQL.command.Parameters.AddWithValue("@MessageUid", que_.fax_messageUid);
            // fax_data is always bound; an Update keeps the stored data when this value is null.
            dbSQL.command.Parameters.AddWithValue("@Data", que_.fax_data);

            // @IDX is bound on every call, though only the update text refers to it.
            dbSQL.command.Parameters.AddWithValue("@IDX", que_.idx);
        }


        private void clearParameters(MySQLHelper dbSQL)
        {
            // Reads the count once and removes index 0 that many times, which empties the
            // collection as it shrinks.
            int count = dbSQL.command.Parameters.Count;

            for (int i = 0; i < count; i++)
                dbSQL.command.Parameters.RemoveAt(0);
        }
    }

}
