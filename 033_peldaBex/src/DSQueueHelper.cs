/*
 * Reads, writes and deletes rows of the dsqueue table and maps each row to a DSQueue object. Most
 * public methods open their own MySQLHelper, run one statement, log any exception through the
 * shared logger instead of throwing, and disconnect in finally. On a database failure the caller
 * therefore gets a default result (0, an empty or partly filled list, null or -1) rather than an
 * exception. Rows become objects through setDSQueueClass, which marks them Existing. writeDSQueue
 * picks insert or update from the object's in-memory status and binds values through
 * setupDSQueueQuery and setupDSQueueParameters, whose parameter names must match. DSQueueLimit
 * carries the row window used by the paged reads.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace peldaBex
{
    /// <summary>
    /// Row window for the paged reads: offset is the number of ordered rows skipped and limit the
    /// most rows returned, placed into MySQL's "LIMIT offset,count".
    /// </summary>
    public class DSQueueLimit
    {

        /// <summary>
        /// Defaults start at the first row and allow up to 100000 rows, so a fresh instance reads
        /// effectively the whole table.
        /// </summary>
        public DSQueueLimit() {
            offset = 0;
            limit = 100000;
        }

        public int offset { get; set; }
        public int limit { get; set; }
    }

    public class DSQueueHelper
    {
        /// <summary>
        /// Shared logger instance; every catch block reports the exception message with
        /// ErrorType.Database and a fixed location tag.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        public DSQueueHelper()
        {
        }

        /// <summary>
        /// Returns the total number of rows in dsqueue. If anything throws, the message is logged
        /// and 0 is returned, which looks the same to the caller as an empty table.
        /// </summary>
        public int CountDsQueue() {
            int numrows = 0;
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                //Build counting query
                query = "Select Count(*) From dsqueue ";

                //Execute query
                numrows = dbSQL.getScalarInt(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                // The null check covers the case where constructing MySQLHelper itself threw,
                // leaving nothing to disconnect.
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return numrows;
        }

        /// <summary>
        /// Returns one page of rows, newest first by dsq_dtadd, with the blob included. An empty
        /// status array adds no WHERE clause, so all statuses are read. A null array throws at
        /// status.Length inside the try, so the error is logged and an empty list is returned.
        /// </summary>
        public List<DSQueue> readDSQueue(DSQueueLimit limits, int[] status) {
            string where = string.Empty;
            MySQLHelper dbSQL = null;
            List<DSQueue> queList = new List<DSQueue>();
            
            try
            {
                dbSQL = new MySQLHelper();

                if(status.Length > 0)
                {
                    // Builds a comma-separated list of the codes, for example {1,3,5} gives "1",
                    // then "1,3", then "1,3,5", which yields "Where dsq_status IN(1,3,5) ".
                    string merged = string.Empty;
                    foreach (int stat in status)
                    {
                        if (string.IsNullOrEmpty(merged))
                        {
                            merged = String.Format("{0}", stat);
                        }
                        else
                        {
                            merged = String.Format("{0},{1}", merged, stat);
                        }
                    }

                    where = "Where dsq_status IN(" + merged + ") ";
                }

                // With offset 200 and limit 100, MySQL skips the first 200 ordered rows and
                // returns rows 201 to 300. With the defaults it returns the newest 100000.
                DataTable dt = dbSQL.dtQuery("SELECT * FROM dsqueue " + where + " " + String.Format("ORDER BY dsq_dtadd DESC LIMIT {0},{1} ", limits.offset, limits.limit));

                // Mapping runs inside the try, so a row that fails to map is logged and the rows
                // mapped before it are still returned.
                foreach (DataRow dr in dt.Rows)
                {
                    queList.Add(setDSQueueClass(dr));
                }
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return queList;
        }

        /// <summary>
        /// Pages newest-first using "LIMIT n OFFSET m". Note that the argument order here is limit
        /// then offset, the reverse of DSQueueLimit's offset,limit. fIncData is passed on to
        /// setDSQueueClass so that it skips dsq_data when the narrow SELECT did not fetch it.
        /// </summary>
        public List<DSQueue> readQueueList(int limit, int offest, bool fIncData = true)
        {
            List<DSQueue> queList = new List<DSQueue>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                if (fIncData)
                {
                    query = String.Format("Select * From dsqueue Order By dsq_dtadd DESC LIMIT {0} OFFSET {1}",limit,offest);
                }
                else
                {
                    // Names every column setDSQueueClass reads except dsq_data. Any column added
                    // to the mapping must also be added here, or reading it from the row throws.
                    query = "SELECT dsq_id,dsq_status,dsq_dtadd,dsq_dtcomplete,dsq_type,dsq_destdevice,dsq_sourcedevice, dsq_datatype,dsq_typeid,dsq_dtdstry,dsq_messagetype,dsq_exceptions,dsq_sourceUID " +
                            String.Format("FROM dsqueue ORDER BY dsq_dtadd DESC LIMIT {0} OFFSET {1}", limit, offest);
                }
            
                //Execute query
                dt = dbSQL.dtQuery(query);

                // A mapping failure partway through is caught below, leaving queList with the rows
                // mapped so far.
                foreach (DataRow row in dt.Rows)
                {
                    queList.Add(setDSQueueClass(row, fIncData));
                }
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return queList;
        }

        /// <summary>
        /// Unpaged variant: reads the whole table newest first, with or without the dsq_data blob.
        /// </summary>
        public List<DSQueue> readQueueList(bool fIncData = true) {
            List<DSQueue> queList = new List<DSQueue>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                if(fIncData)
                {
                    query = "Select * From dsqueue Order By dsq_dtadd DESC";
                }
                else {
                    query = "SELECT dsq_id,dsq_status,dsq_dtadd,dsq_dtcomplete,dsq_type,dsq_destdevice,dsq_sourcedevice, dsq_datatype,dsq_typeid,dsq_dtdstry,dsq_messagetype,dsq_exceptions,dsq_sourceUID " +
                            "FROM dsqueue " + 
                            "ORDER BY dsq_dtadd DESC";
                }
 
                //Execute query
                dt = dbSQL.dtQuery(query);

                foreach(DataRow row in dt.Rows){
                    queList.Add(setDSQueueClass(row,fIncData));
                }
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return queList;
        }

        /// <summary>
        /// Loads the single row with the given dsq_id, or returns null if there is no such row or
        /// the query failed. Mapping happens after finally, outside the try, so an exception from
        /// setDSQueueClass reaches the caller.
        /// </summary>
        public DSQueue readDSQueue(int idx)
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            DSQueue thisQueue = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                //Build retreival query
                query = String.Format("Select * From dsqueue where dsq_id = {0}", idx);
            
                //Execute query
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            // dt starts as an empty DataTable, so when dtQuery throws the count is 0 and null is
            // returned rather than a null reference error.
            if (dt.Rows.Count > 0)
            {
                thisQueue = setDSQueueClass(dt.Rows[0]);
            }
            return thisQueue;
        }

        /// <summary>
        /// Returns Ready rows for the given dsq_parent, oldest first, leaving out rows whose
        /// destination and source device are the same. Mapping runs outside the try, so a mapping
        /// exception propagates to the caller, while a query failure yields an empty list.
        /// </summary>
        public List<DSQueue> readDSLocalQueue(String parent)
        {
            List<DSQueue> queList = new List<DSQueue>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                //Build retreival query
                query = String.Format("Select * From dsqueue where dsq_status = {0} and dsq_parent = '{1}' Order By dsq_dtadd ASC",(int)DSQStatus.Ready,parent);

                //Execute query
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ReadLocalQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            foreach (DataRow row in dt.Rows)
            {
                // Braces are removed before comparing, so "{ab-12}" and "ab-12" count as the same
                // device and that row is skipped.
                if (stripBraces(row["dsq_destdevice"].ToString()) != stripBraces(row["dsq_sourcedevice"].ToString()))
                {
                    queList.Add(setDSQueueClass(row));
                }
            }

            return queList;
        }

        /// <summary>
        /// Removes every '{' and '}' anywhere in the text, for example "{ab-12}" becomes "ab-12".
        /// </summary>
        private String stripBraces(String val)
        {
            String tmp = val.Replace("{", "");
            return tmp.Replace("}", "");
        }

        /// <summary>
        /// Returns the oldest Ready row (first by ascending dsq_dtadd), or null when none exist.
        /// All Ready rows are fetched but only the first is mapped.
        /// </summary>
        public DSQueue readDSQueue()
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            DSQueue thisQueue = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                //Build retreival query
                query = String.Format("Select * From dsqueue where dsq_status = {0} Order By dsq_dtadd ASC",(int)DSQStatus.Ready);
            
                //Execute query
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            if (dt.Rows.Count > 0)
            {
                thisQueue = setDSQueueClass(dt.Rows[0]);
            }
            return thisQueue;
        }

        /// <summary>
        /// Reads Ready or Partial rows oldest first within the window and maps only the first row
        /// of the page. This is the row at position offset, so offset 5 returns the sixth-oldest
        /// such row.
        /// </summary>
        public DSQueue readDSQueue(DSQueueLimit limits)
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            DSQueue thisQueue = null;

            try
            {
                dbSQL = new MySQLHelper();

                //Build retrieval query and execute
                dt = dbSQL.dtQuery(String.Format(
                            "SELECT * FROM dsqueue WHERE " +
                                                             "dsq_status = {0} OR dsq_status = {1} ORDER BY " + 
                                                             "dsq_dtadd ASC LIMIT {2},{3} ",
                                                             (int)DSQStatus.Ready,
                                                             (int)DSQStatus.Partial,
                                                             limits.offset, limits.limit));
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            if (dt.Rows.Count > 0)
            {
                thisQueue = setDSQueueClass(dt.Rows[0]);
            }
            return thisQueue;
        }

        /// <summary>
        /// Moves every row whose status equals from to to in a single UPDATE, for example turning
        /// all rows of one status back to Ready. Failures are only logged, and the caller is not
        /// told how many rows changed.
        /// </summary>
        public void resetDSQueue(DSQStatus from, DSQStatus to)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty; //ex: status=1 mean ready to be respond
            try
            {
                dbSQL = new MySQLHelper();

                //Build Update query
                query = String.Format("Update dsqueue set dsq_status={0} Where dsq_status={1}", (int)to, (int)from);
            
                //Execute query
                dbSQL.NonQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-reset", exc.Message.ToString());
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
        /// Two steps: the first looks up dsq_id by dsq_sourceUid on one connection, which is closed
        /// in finally. The second loads the full row through readDSQueue(int), which opens its own
        /// connection.
        /// </summary>
        public DSQueue readDSQueue(Guid Uid)
        {
            MySQLHelper dbSQL = null;
            int idx = -1;
            string query = string.Empty;

            //Build select query.
            query = String.Format("Select dsq_id From dsqueue Where dsq_sourceUid = '{0}'", Uid.ToString());

            try
            {
                dbSQL = new MySQLHelper();

                //Execute query to get dsqueue row id number.
                idx = dbSQL.getScalarInt(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueuHelper-ReadQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            // idx stays -1 when the lookup throws; any value below 1 is treated as not found and
            // returns null.
            if (idx < 1) return null;

            return readDSQueue(idx);
        }

        /// <summary>
        /// Inserts a row that sets only the status, to New, and returns the id InsertQuery gives
        /// back. It returns -1 when an exception is caught.
        /// </summary>
        public int insertBlankDSQueue()
        {
            int Idx = -1;
            string query = string.Empty;
            MySQLHelper dbSQL = null;

            //Build insert query
            query = String.Format("Insert Into dsQueue set dsq_status={0}", (int)DSQStatus.New );
            try
            {
                dbSQL = new MySQLHelper();

                //Execute Query
                Idx = dbSQL.InsertQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueueHelper-WriteQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return Idx;
        }

        /// <summary>
        /// Copies a queue item into archive_dsqueue with its payload compressed. Failures are
        /// logged, not thrown.
        /// </summary>
        public void insertArchive(DSQueue que_)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // This replaces dsq_data on the caller's object, so after the call that object
                // holds the compressed bytes, not the original payload.
                que_.dsq_data = Compression.Compress(que_.dsq_data);

                // Passing true builds the insert form, with no WHERE clause.
                query = setupDSQueueQuery("Insert Into archive_dsqueue", true); 
                setupDSQueueParameters(que_, dbSQL);

                dbSQL.InsertQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueueHelper-WriteQueue", exc.Message.ToString());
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
        /// Dispatches on the in-memory eStatus. New inserts a row and, on success, stores the new
        /// id and switches to Existing, so a second call will not insert again. Dirty updates the
        /// row matched by dsq_id and leaves the status Dirty. Any other status writes nothing.
        /// </summary>
        public void writeDSQueue(DSQueue thisQueue)
        {
            string query = string.Empty;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                
                switch(thisQueue.status)
                {
                    case eStatus.New:
                        query = "Insert Into dsqueue ";
                        query = setupDSQueueQuery(query, true);
                        setupDSQueueParameters(thisQueue, dbSQL);
                        int Idx = dbSQL.InsertQuery(query);
                        // -1 from InsertQuery is taken as failure; the object then keeps status
                        // New and no id.
                        if (Idx != -1)
                        {
                            thisQueue.dsq_id.Set(Idx);
                            thisQueue.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "update dsqueue ";
                        query = setupDSQueueQuery(query, false);
                        setupDSQueueParameters(thisQueue, dbSQL);
                        dbSQL.NonQuery(query);
                        break;
                    // Delete writes nothing here; rows are removed by deleteDSQueue or
                    // deleteDSQueueOlderThan.
                    case eStatus.Delete:
                        break;
                }
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueueHelper-WriteQueue", exc.Message.ToString());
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
        /// Deletes rows whose dsq_dtadd is strictly earlier than the cutoff, formatted with a
        /// 24-hour clock, so rows stamped exactly at the cutoff remain. addDsqExceptionNoRepete
        /// resets dsq_dtadd to now, which moves a row past any earlier cutoff.
        /// </summary>
        public void deleteDSQueueOlderThan(DateTime datetime_)
        {
            MySQLHelper dbSQL = null;
            string query = String.Format("Delete From dsqueue Where dsq_dtadd <'{0}'", datetime_.ToString("yyyy-MM-dd HH:mm:ss"));
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueueHelper-DeleteQueue", exc.Message.ToString());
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
        /// Deletes by the object's dsq_id; the in-memory object, including its eStatus, is left
        /// unchanged.
        /// </summary>
        public void deleteDSQueue(DSQueue thisQue)
        {
            MySQLHelper dbSQL = null;
            string query = String.Format("Delete From dsqueue Where dsq_id = {0}", thisQue.dsq_id.Get());
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery(query);
            }
            catch (Exception exc)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DSQueueHelper-DeleteQueue", exc.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        private string setupDSQueueQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set dsq_status = @Status,", query);
            query = string.Format("{0} dsq_type = @Type,", query);
            query = string.Format("{0} dsq_typeid = @Typeid,", query);
            query = string.Format("{0} dsq_dtadd = @DTadd,", query);
            query = string.Format("{0} dsq_dtdstry = @DTdstry,", query);
            query = string.Format("{0} dsq_dtcomplete = @DTcomplete,", query);
            query = string.Format("{0} dsq_destdevice = @DestDevice,", query);
            query = string.Format("{0} dsq_sourcedevice = @Sourcedevice,", query);
            query = string.Format("{0} dsq_datatype = @DataType,", query);
            query = string.Format("{0} dsq_messagetype = @MessageType,", query);
            query = string.Format("{0} dsq_exceptions = @Except,", query);
            query = string.Format("{0} dsq_sourceUID = @SourceUID,", query);
            query = string.Format("{0} dsq_data = @Data", query);
            // Only the update form gets a WHERE clause, keyed on @IDX.
            if (newflag == false) query = string.Format("{0} Where dsq_id=@IDX", query);

            return query;
        }

        /// <summary>
        /// Binds the 14 named parameters used by setupDSQueueQuery onto the shared command.
        /// Clearing first keeps a reused command from holding duplicate names.
        /// </summary>
        private void setupDSQueueParameters(DSQueue localQ, MySQLHelper dbSQL)
        {
            //robust against when a parameter aready added.
            clearParameters(dbSQL);

            dbSQL.command.Parameters.AddWithValue("@Status", localQ.dsq_status);
            dbSQL.command.Parameters.AddWithValue("@Type", localQ.dsq_type);
            dbSQL.command.Parameters.AddWithValue("@Typeid", localQ.dsq_typeid);
            dbSQL.command.Parameters.AddWithValue("@DTadd", localQ.dsq_dtadd.Get());
            dbSQL.command.Parameters.AddWithValue("@DTdstry", localQ.dsq_dtdstry.Get());
            dbSQL.command.Parameters.AddWithValue("@DTcomplete", localQ.dsq_dtcomplete.Get());
            dbSQL.command.Parameters.AddWithValue("@DestDevice", localQ.dsq_destdevice.Get());
            dbSQL.command.Parameters.AddWithValue("@Sourcedevice", localQ.dsq_sourcedevice.Get());
            dbSQL.command.Parameters.AddWithValue("@DataType", localQ.dsq_datatype);
            dbSQL.command.Parameters.AddWithValue("@Data", localQ.dsq_data);
            dbSQL.command.Parameters.AddWithValue("@MessageType", localQ.dsq_messagetype);
            
            // So that mariadb does not overflow. Limits the size of exceptions to 1024 bytes. 
            string exceptionstr = localQ.dsq_exceptions.Get();
            // Truncation counts characters and also rewrites the caller's object. For example,
            // 1500 characters of exception text keeps the first 1024, both in the database and in
            // memory.
            if (exceptionstr.Length > 1024)
            {
                localQ.dsq_exceptions.Set(exceptionstr.Substring(0, 1024));
            }

            dbSQL.command.Parameters.AddWithValue("@Except", localQ.dsq_exceptions.Get());//limit to 1024
            dbSQL.command.Parameters.AddWithValue("@SourceUID", localQ.dsq_sourceUID.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", localQ.dsq_id.Get());
        }

        /// <summary>
        /// Copies one DataRow into a new DSQueue. The direct enum casts unbox, so the column value
        /// must be boxed as the enum's underlying type or an InvalidCastException follows.
        /// dsq_typeid goes through Convert.ToInt32 and accepts any numeric type.
        /// </summary>
        private DSQueue setDSQueueClass(DataRow dr, bool fIncData = true)
        {
            DSQueue tmp = new DSQueue();

            tmp.dsq_id.Set(dr["dsq_id"]);
            tmp.dsq_status = (DSQStatus)dr["dsq_status"];
            tmp.dsq_dtadd.Set(dr["dsq_dtadd"]);
            tmp.dsq_dtdstry.Set(dr["dsq_dtdstry"]);
            tmp.dsq_dtcomplete.Set(dr["dsq_dtcomplete"]);
            tmp.dsq_destdevice.Set(dr["dsq_destdevice"]);
            tmp.dsq_sourcedevice.Set(dr["dsq_sourcedevice"]);
            tmp.dsq_datatype = (DSQDataType)dr["dsq_datatype"];
            tmp.dsq_typeid = Convert.ToInt32(dr["dsq_typeid"]);
            tmp.dsq_type = (DSQDirection)dr["dsq_type"];
            tmp.dsq_messagetype = (DSQMessageType)dr["dsq_messagetype"];
            tmp.dsq_exceptions.Set(dr["dsq_exceptions"]);
            tmp.dsq_sourceUID.Set( dr["dsq_sourceUID"]);

            // The blob is copied into a fresh array, so the DSQueue does not share the DataTable's
            // buffer. A NULL dsq_data makes the byte[] cast throw.
            if (fIncData)
            {
                Int32 length = ((byte[])dr["dsq_data"]).Length;
                tmp.dsq_data = new byte[length];
                Buffer.BlockCopy(((byte[])dr["dsq_data"]), 0, tmp.dsq_data, 0, length);
            }

            // Marking the object Existing means writeDSQueue ignores it until a caller sets Dirty.
            tmp.status = eStatus.Existing;

            return tmp;
        }

        private void clearParameters(MySQLHelper dbSQL)
        {
            // Count is captured before the loop because each RemoveAt(0) shrinks the collection.
            // Removing at index 0 that many times empties it.
            int count = dbSQL.command.Parameters.Count;

            for (int i = 0; i < count; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        /// <summary>
        /// Appends the exception text only if it is not already contained as a substring. When it
        /// is appended, the method also sets dsq_dtadd to now, sets the given status, marks the
        /// object Dirty and writes it at once. For example, "A" plus "B" gives "A\nB". An empty
        /// excp is always contained, so nothing changes and nothing is written, including the
        /// status.
        /// </summary>
        public void addDsqExceptionNoRepete(DSQueue que, string excp, DSQStatus qStatus)
        {
            if (!que.dsq_exceptions.Get().Contains(excp))
            {
                que.dsq_dtadd.Set(DateTime.Now);
                que.dsq_status = qStatus;
                if (String.IsNullOrEmpty(que.dsq_exceptions.Get()))
                {
                    que.dsq_exceptions.Set(excp);
                }
                else
                {
                    que.dsq_exceptions.Set(que.dsq_exceptions.Get() + "\n" + excp);
                }

                que.status = eStatus.Dirty;
                this.writeDSQueue(que);
            }
        }
    }

}
