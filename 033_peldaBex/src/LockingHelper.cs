/*
 * Keeps record locks as rows in a MySQL `locking` table, keyed by a lock type plus either a string
 * record id or an integer record number. lockRecord builds a lookup query and passes it to
 * recordLock. Under LOCK TABLES WRITE, recordLock either inserts a new row stamped with the
 * current user id and this process's GUID, or reads the existing row into a Locking through
 * setLockClass. IsLocked only checks that a row exists, releaseLock deletes one row by lockid, and
 * the releaseAllLocks overloads delete by GUID, optionally for one user only. Each public method
 * opens its own MySQLHelper and disconnects in finally, and database errors are logged rather than
 * thrown.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
namespace peldaBex
{
    public class LockingHelper
    {
        xLogger logger = xLogger.Instance;
        SysParms sysparms = SysParms.Instance;
        /// <summary>
        /// global supplies mUID and xLabGUID, which are stamped on each new lock row and used again
        /// by releaseAllLocks to find this process's rows.
        /// </summary>
        GlobalData global = GlobalData.Instance;

        /// <summary>
        /// recordID must be a string or a boxed int; any other type fails the (int) cast before a
        /// query runs, and a null recordID throws at GetType.
        /// </summary>
        public Locking lockRecord(object recordID, LockType type)
        {
            string cmd = string.Empty;

            // String ids are matched on lockrecid and escaped for the quoted literal. For example,
            // a type whose value is 3 and the id "A12" give "... lockrectype=3 And lockrecid =
            // 'A12'".
            if (recordID.GetType() == typeof(string))
            {
                cmd = string.Format("Select * From locking Where lockrectype={0} And lockrecid = '{1}'"
                        , (int)type
                        , MySqlHelper.EscapeString((string)recordID));
            }
            else
            {
                // Integer ids are matched on lockrecno; the cast is an unboxing, so it accepts
                // only a boxed int.
                cmd = string.Format("Select * From locking Where lockrectype={0} And lockrecno = {1}"
                        , (int)type
                        , (int)recordID);
            }
            // Returns null if the connection or the table lock fails; otherwise a Locking whose
            // lockstatus is LockOK (new lock inserted) or IsLocked (existing row, returned as
            // found, or a failed insert).
            return recordLock(cmd, recordID, type);
        }

        /// <summary>
        /// Returns true when a lockid is found. getScalarInt returns -1 for no row, a NULL value or
        /// a query error, and a failed connection is caught below, so every failure also reads as
        /// not locked.
        /// </summary>
        public bool IsLocked(object recordID, LockType type)
        {
            string cmd = string.Empty;
            int id = -1;

            if (recordID.GetType() == typeof(string))
            {
                cmd = string.Format("Select lockid From locking Where lockrectype={0} And lockrecid = '{1}'"
                        , (int)type
                        , MySqlHelper.EscapeString((string)recordID));
            }
            else
            {
                // Here recordID is formatted without a cast, so any non-string type goes into the
                // SQL as its ToString text.
                cmd = string.Format("Select lockid From locking Where lockrectype={0} And lockrecno = {1}"
                         , (int)type
                        , recordID);
            }

            MySQLHelper dbHelper = null;
            try
            {
                dbHelper = new MySQLHelper();
                id = dbHelper.getScalarInt(cmd);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LockingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }
            }

            if (id != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Relies on thisLock.lockid having been set by lockRecord or setLockClass; a lock whose
        /// lockid is -1 deletes nothing.
        /// </summary>
        public void releaseLock(Locking thisLock)
        {
            MySQLHelper dbHelper = null;
            string cmd = string.Empty;

            try
            {
                dbHelper = new MySQLHelper();

                //Can't do transactions
                cmd = "LOCK TABLES locking WRITE;";
                // The table lock orders this delete against recordLock's check-then-insert on
                // other connections. NonQuery reports errors by return value rather than by
                // throwing, so UNLOCK TABLES still runs after a failed delete.
                dbHelper.NonQuery(cmd);

                cmd = string.Format("Delete From locking Where lockid={0}", thisLock.lockid.Get());
                dbHelper.NonQuery(cmd);

                cmd = "UNLOCK TABLES;";
                dbHelper.NonQuery(cmd);

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LockingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }
            }
        }

        /// <summary>
        /// Deletes only rows that carry this process's GUID and the given user id; locks held by
        /// other processes are left alone.
        /// </summary>
        public void releaseAllLocks(int uid)
        {
            MySQLHelper dbHelper = null;
            string cmd = string.Empty;

            try
            {
                dbHelper = new MySQLHelper();

                //Can't do transactions
                cmd = "LOCK TABLES locking WRITE;";
                dbHelper.NonQuery(cmd);

                cmd = string.Format("Delete From locking Where lockguid='{0}' And lockedby={1}", global.xLabGUID, uid);
                dbHelper.NonQuery(cmd);

                cmd = "UNLOCK TABLES;";
                dbHelper.NonQuery(cmd);

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LockingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }
            }
        }
        /// <summary>
        /// Deletes every lock row stamped with this process's GUID, whichever user took it.
        /// </summary>
        public void releaseAllLocks()
        {
            MySQLHelper dbHelper = null;
            string cmd = string.Empty;

            try
            {
                dbHelper = new MySQLHelper();

                //Can't do transactions
                cmd = "LOCK TABLES locking WRITE;";
                dbHelper.NonQuery(cmd);

                cmd = string.Format("Delete From locking Where lockguid='{0}'", global.xLabGUID);
                dbHelper.NonQuery(cmd);

                cmd = "UNLOCK TABLES;";
                dbHelper.NonQuery(cmd);

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LockingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }
            }
        }

        /// <summary>
        /// squery must select whole rows, because setLockClass reads the columns by name. Returns
        /// null when the connection or the table lock fails.
        /// </summary>
        private Locking recordLock(string squery, object id, LockType type)
        {
            MySQLHelper dbHelper = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            Locking thisLock = null;
            string cmd;

            try
            {
                dbHelper = new MySQLHelper();

                // Holding the write lock makes the lookup and the insert one step for every client
                // that also locks the table; without it, two clients could both find no row and
                // both insert one.
                cmd = "LOCK TABLES locking WRITE;";
                dbHelper.NonQuery(cmd);
                // This inner catch swallows any failure so that UNLOCK TABLES below still runs.
                // thisLock is then returned as it stood when the exception occurred, which may be
                // null.
                try
                {
                    dt = dbHelper.dtQuery(squery);
                    // dtQuery returns an empty table when the select raises a MySqlException, so a
                    // failed lookup also takes this insert branch.
                    if (dt.Rows.Count == 0)
                    {
                        //Nobody has it locked then insert because nobody is locking it
                        thisLock = new Locking();
                        thisLock.lockdt.Set(DateTime.Now);
                        thisLock.lockedby.Set(global.mUID);
                        thisLock.locguid.Set(global.xLabGUID);

                        thisLock.lockrectype = type;
                        // Only the field that matches the id's type is set, mirroring the choice
                        // of column in lockRecord.
                        if (id.GetType() == typeof(string))
                        {
                            thisLock.locrecid.Set((string)id);
                        }
                        else
                        {
                            thisLock.lockrecno.Set((int)id);
                        }

                        cmd = "Insert Into locking ";
                        // With newflag true, setLockQuery appends the SET list and no WHERE
                        // clause, giving a MySQL INSERT ... SET statement.
                        cmd = setLockQuery(cmd, true);
                        // The parameters go onto dbHelper.command, the same command object that
                        // InsertQuery runs, so they must be added after the text is built and
                        // before the insert.
                        setLockParameters(thisLock, dbHelper);
                        // InsertQuery returns -1 on failure; the lock is then reported as held,
                        // so the caller does not edit a record that has no lock row.
                        var newLockId = dbHelper.InsertQuery(cmd);
                        thisLock.lockid.Set(newLockId);
                        if (newLockId == -1)
                        {
                            thisLock.lockstatus = LockStatus.IsLocked;
                        }
                        else
                        {
                            thisLock.status = eStatus.Existing;
                            thisLock.lockstatus = LockStatus.LockOK;
                        }
                    }
                    else
                    {
                        //Someone is using the data the client will have to decide what to do
                        thisLock = setLockClass(dt.Rows[0]);
                        thisLock.lockstatus = LockStatus.IsLocked;

                    }

                }
                catch (Exception)
                {
                    //database is locked or not accessible
                }

                cmd = "UNLOCK TABLES;";
                dbHelper.NonQuery(cmd);

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LockingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }
            }

            return thisLock;
        }

        private string setLockQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set Lockrectype = @LockRecType,", query);
            query = string.Format("{0} lockrecno=@RecNo,", query);
            query = string.Format("{0} lockedby=@LockedBy,", query);
            query = string.Format("{0} lockdt = @LockDT,", query);
            query = string.Format("{0} lockguid = @GUID,", query);
            query = string.Format("{0} lockrecid=@LockRecId", query);

            if (!newflag)
            {
                query = string.Format("{0} Where lockid=@Locid", query);
            }
            return query;
        }

        private void setLockParameters(Locking locking,MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@LockRecType", (int)locking.lockrectype);
            dbSQL.command.Parameters.AddWithValue("@RecNo", locking.lockrecno.Get());
            dbSQL.command.Parameters.AddWithValue("@LockedBy", locking.lockedby.Get());
            dbSQL.command.Parameters.AddWithValue("@LockDT", locking.lockdt.Get());
            dbSQL.command.Parameters.AddWithValue("@LockRecId", locking.locrecid.Get());
            dbSQL.command.Parameters.AddWithValue("@Locid", locking.lockid.Get());
            dbSQL.command.Parameters.AddWithValue("@GUID", locking.locguid.Get());

        }

        /// <summary>
        /// Copies a locking row into a new Locking marked Existing. The lockrectype cast unboxes
        /// the column value, so the row must hold an int there.
        /// </summary>
        private Locking setLockClass(DataRow dr)
        {
            Locking lockRec = new Locking();

            lockRec.lockdt.Set(dr["lockdt"]);
            lockRec.lockedby.Set(dr["lockedby"]);
            lockRec.lockid.Set(dr["lockid"]);
            lockRec.lockrecno.Set(dr["lockrecno"]);
            lockRec.locrecid.Set(dr["lockrecid"]);
            lockRec.lockrectype = (LockType)dr["lockrectype"];
            lockRec.locguid.Set(dr["lockguid"]);
            lockRec.status = eStatus.Existing;

            return lockRec;
        }
        /// <summary>
        /// Removing index 0 as many times as the starting count empties the collection.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int inHowMany = dbSQL.command.Parameters.Count;
            for (int i = 0; i < inHowMany; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

    }
}
