/*
 * Wraps one MySqlConnection and a reusable MySqlCommand for each instance. Both constructors open
 * the connection at once and throw if it fails, and the query helpers then set command.CommandText
 * and run it. Most helpers share that one command, so any parameters a caller adds to `command`
 * are sent with the next query and remain until they are cleared. Failures come back through
 * dbError, dbstrError, a ref or out error string, or a sentinel result (-1, 0, an empty string, an
 * empty table) rather than as exceptions. Most failure paths also log through xLogger, and callers
 * end with Disconnect.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.IO;

namespace peldaBex
{
    public class MySQLHelper
    {
        private readXML readxml = readXML.Instance;
        xLogger logger = xLogger.Instance;
        /// <summary>
        /// Tracks whether this wrapper has opened the connection, so that Connect does not reopen
        /// it and Disconnect does not close it twice.
        /// </summary>
        bool isConnected { get; set; }
        public MySqlConnection connection { get; set; }
        public MySqlCommand command { get; set; }
        public bool dbError { get; set; }
        public string dbstrError { get; set; }

        public static void clearParameters(MySQLHelper dbSQL)
        {
            int inHowMany = dbSQL.command.Parameters.Count;
            for (int i = 0; i < inHowMany; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        /// <summary>
        /// constructor with a specific connection string. Useful
        /// for operations like connecting for drop/create database
        /// </summary>
        /// <param name="connection_"></param>
        public MySQLHelper(String connection_)
        {
            connection = new MySqlConnection(connection_);
            // On failure Connect has already filled dbstrError, which becomes the message of the
            // plain Exception thrown here.
            if (Connect() == true)
            {
                command = connection.CreateCommand();
            }
            else
            {
                throw new System.Exception(dbstrError);
            }

        }
        public MySQLHelper()
        {
            // readxml.connstr supplies the connection string when none is given.
            connection = new MySqlConnection(readxml.connstr);
            if (Connect() == true)
            {
                command = connection.CreateCommand();
            }
            else
            {
                throw new System.Exception(dbstrError);
            }
        }
        /// <summary>
        /// Only MySqlException is caught; other exception types from Open pass through to the
        /// constructor's caller.
        /// </summary>
        private bool Connect()
        {
            if (isConnected == false)
            {
                try
                {
                    connection.Open();
                }
                catch (MySqlException e)
                {
                    isConnected = false;
                    dbstrError = "Error opening connectionto MySQL.  Error: " + e.Message;
                    dbError = true;
                    return false;
                }

            }
            dbError = false;
            isConnected = true;
            return isConnected;

        }

        public void Disconnect()
        {
            if (isConnected == true)
            {
                connection.Close();
                isConnected = false;
            }
        }


        /// <summary>
        /// On a MySqlException it returns the empty or partly filled table with dbError set, so a
        /// caller that checks only Rows.Count cannot tell an error from no rows. Any parameters on
        /// the shared command are sent too.
        /// </summary>
        public DataTable dtQuery(string qString)
        {
            dbError = false;
            DataTable dt = new DataTable();
            MySqlDataAdapter mda = new MySqlDataAdapter();

            command.CommandText = qString;
            try
            {
                mda.SelectCommand = command;
                mda.Fill(dt);
            }
            catch (MySqlException ex)
            {
                dbstrError = "Error Quering Database Error: " + ex.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "dtQuery", ex.Message.ToString());
                dbError = true;
            }

            return dt;
        }

        /// <summary>
        /// Fills the caller's table, adding to whatever it already holds, and returns false only on
        /// a MySqlException.
        /// </summary>
        public bool dtQueryClone(string qString,DataTable dt)
        {
            MySqlDataAdapter mda = new MySqlDataAdapter();

            command.CommandText = qString;
            try
            {
                mda.SelectCommand = command;
                mda.Fill(dt);
            }
            catch (MySqlException e)
            {
                dbstrError = "Error Quering Database Error: " + e.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "dtQueryClone", e.Message.ToString());
                dbError = true;
                return false;
            }

            dbError = false;
            return true;
        }


        /// <summary>
        /// Uses a fresh command from the connection, so parameters on `command` are not sent. When
        /// tblname is null, Fill(ds) uses the adapter's default table names. Unlike the other
        /// helpers, it also catches non-MySQL exceptions.
        /// </summary>
        public bool dsQuery(string qString, DataSet ds, string tblname)
        {

            MySqlDataAdapter mda = new MySqlDataAdapter();
            MySqlCommand cmnd = connection.CreateCommand();
            dbError = false;

            cmnd.CommandText = qString;
            try
            {
                mda.SelectCommand = cmnd;
                if (tblname == null)
                {
                    mda.Fill(ds);
                }
                else
                {
                    mda.Fill(ds, tblname);
                }
            }
            catch (MySqlException e)
            {
                dbstrError = "Error Quering Database Error: " + e.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "dsQuery", e.Message.ToString());
                dbError = true;
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "dsQuery", e.Message.ToString());
                dbError = true;
            }

            // Returns true on success and false when the query failed, as dtQueryClone does.
            return !dbError;
        }



        /// <summary>
        /// Runs with whatever parameters are on the shared command, which is how InsertQuery's
        /// callers pass values. A success leaves dbError as it was.
        /// </summary>
        public bool NonQueryParams(string query)
        {
            command.CommandText = query;

            try
            {
                command.ExecuteNonQuery();
            }
            catch (MySqlException ex)
            {
                dbstrError = string.Format("Error executing command: {0} MySQL error:{1}", query, ex.Message);
                logger.logEvnt(xLogger.ErrorType.Database, "NonQueryParms", ex.Message.ToString());
                dbError = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports the error only through sDbError and does not log or set dbError; exceptions
        /// other than MySqlException propagate.
        /// </summary>
        public bool NonQuery(string strQuery, ref string sDbError)
        {
            command.CommandText = strQuery;
            sDbError = string.Empty;
            try
            {
                command.ExecuteNonQuery();
            }
            catch (MySqlException e)
            {
                sDbError = "Error executing command: " + strQuery + "MySQL error: " + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets dbError, then logs and flags a failure returned by the ref overload.
        /// </summary>
        public bool NonQuery(string strQuery)
        {
            dbError = false;
            string psDbError = string.Empty;

            if (NonQuery(strQuery, ref psDbError) == false)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "NonQuery", psDbError);
                dbError = true;
                return false;

            }
            return true;

        }

        /// <summary>
        /// Returns the new auto-increment id, or -1 if the insert or the id lookup fails. MySQL's
        /// last_insert_id() is kept per connection, so it reads the id from the insert just run on
        /// this connection.
        /// </summary>
        public int InsertQuery(string strQuery)
        {

            if (NonQueryParams(strQuery) == false)
            {
                return -1;
            }

            dbError = false;
            int newID;
            command.CommandText = "Select last_insert_id()";
            try
            {
                newID = Convert.ToInt32(command.ExecuteScalar());
            }
            catch (MySqlException e)
            {
                dbstrError = "Error executing command: " + strQuery + "MySQL error: " + e.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "InsertQuery", dbstrError);
                dbError = true;
                return -1;
            }

            return newID;
        }

        /// <summary>
        /// Counts rows by fetching the whole result set; an error returns 0, the same as an empty
        /// result, and sets dbError.
        /// </summary>
        public int RetRowCount(string strQuery)
        {

            DataTable dt = new DataTable();
            MySqlDataAdapter mda = new MySqlDataAdapter();

            command.CommandText = strQuery;
            try
            {

                mda.SelectCommand = command;
                mda.Fill(dt);
            }
            catch (MySqlException ex)
            {
                dbstrError = "Error Quering Database Error: " + ex.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "RetRowCount", dbstrError);
                dbError = true;
                return 0;
            }
            dbError = false;
            return dt.Rows.Count;

        }
        /// <summary>
        /// Parses the first column of the first row. A value outside the int range makes int.Parse
        /// throw OverflowException, which is not caught here.
        /// </summary>
        public int getId(string strQuery)
        {

            int id = -1;

            DataTable dt = new DataTable();
            MySqlDataAdapter mda = new MySqlDataAdapter();

            command.CommandText = strQuery;
            try
            {
                // A null or non-numeric result makes int.Parse throw FormatException, which leaves
                // id at -1.
                id = int.Parse(command.ExecuteScalar()?.ToString() ?? "");
            }
            catch (MySqlException ex)
            {
                dbstrError = "Error Quering Database Error: " + ex.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "getID", dbstrError);
                dbError = true;
            }
            catch (FormatException)
            {
                id = -1;
            }
            return id;
        }

        /// <summary>
        /// Returns an empty string for no row or an error. A non-null result is the ToString of a
        /// second ExecuteScalar call, and DBNull.Value converts to an empty string.
        /// </summary>
        public string GetScalerString(string strQuery, out string sDbError)
        {

            sDbError = string.Empty;
            dbError = false;
            string s = string.Empty;

            command.CommandText = strQuery;

            try
            {
                object obj = command.ExecuteScalar();
                if (obj != null)
                {
                    s = command.ExecuteScalar().ToString();
                }
            }
            catch (MySqlException e)
            {
                sDbError = "Error executing command: " + strQuery + "MySQL error: " + e.Message;
                dbError = true;
            }

            return s;
        }

        /// <summary>
        /// An empty result is ambiguous here, so dbError is what separates a failed query from an
        /// empty value.
        /// </summary>
        public string getScalarString(string strQuery)
        {
            dbError = false;
            string s = string.Empty;
            string psDbError = string.Empty;

            s = GetScalerString(strQuery, out psDbError);
            if (!string.IsNullOrEmpty(psDbError))
            {
                logger.logEvnt(xLogger.ErrorType.Database, "getScalarString", psDbError);
                dbError = true;
            }

            return s;
        }

        /// <summary>
        /// Returns -1 for no row, DBNull or a MySqlException. Convert.ToInt32 rounds numeric
        /// values, so 2.5 gives 2. A non-numeric text value throws FormatException, which is not
        /// caught.
        /// </summary>
        public int GetScalarInt(string strQuery, ref string sDbError)
        {

            dbError = false;
            int intReturn = -1;
            sDbError = string.Empty;

            command.CommandText = strQuery;

            try
            {
                object obj = command.ExecuteScalar();

                if (obj != null)
                {
                    if (obj != DBNull.Value)
                    {
                        intReturn = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (MySqlException e)
            {
                sDbError = "Error executing command: " + strQuery + "MySQL error: " + e.Message;
                dbError = true;
            }

            return intReturn;
        }

        /// <summary>
        /// IsLocked relies on this method: -1 means no row, and errors are logged and flagged
        /// instead of thrown.
        /// </summary>
        public int getScalarInt(string strQuery)
        {
            dbError = false;
            int i = -1;
            string psDbError = string.Empty;
            i = GetScalarInt(strQuery, ref psDbError);
            if (!string.IsNullOrEmpty(psDbError))
            {
                logger.logEvnt(xLogger.ErrorType.Database, "getScalarInt", psDbError);
                dbError = true;
            }
            return i;
        }

        /// <summary>
        /// Returns null as DBNull.Value and anything else as its formatted string; for example, 42
        /// becomes "42".
        /// </summary>
        public object Convert2DB(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            string svalue = string.Format("{0}", value);
            return svalue;
        }

        public bool xLabBackup(string companyname, string productname)
        {

            try
            {
                DateTime nowdt = DateTime.Now;
                int year = nowdt.Year;
                int month = nowdt.Month;
                int day = nowdt.Day;
                int hour = nowdt.Hour;
                int minute = nowdt.Minute;
                int second = nowdt.Second;
                int millisec = nowdt.Millisecond;

                String backupDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                backupDir = string.Format("{0}\\{1}", backupDir, companyname);
                backupDir = string.Format("{0}\\{1}\\{2}", backupDir, productname, "Backup");

                string sqlFile = string.Format("{0}{1}.SQL", productname, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-fff"));
                
                // Specify full path to file holding backup of database.
                backupDir = string.Format("\"{0}\\{1}\"",backupDir,sqlFile);
                string filespec = string.Format("{0}\\{1}",backupDir,sqlFile); 

                string progfiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (Environment.Is64BitOperatingSystem == true)
                {
                    progfiles = progfiles.Replace(" (x86)","");
                }
                progfiles = string.Format("{0}\\MySQL\\MySQL Server 5.5\\bin\\mysqldump.exe", progfiles);

            }
            catch (IOException ex)
            {
                dbstrError = "Error Quering Database Error: " + ex.Message;
                logger.logEvnt(xLogger.ErrorType.Database, "dtQueryClone", ex.Message.ToString());
                dbError = true;
                return false;
            }

            return true;


        }

        /// <summary>
        /// Script is a file path whose whole text runs on this helper's open connection; read and
        /// execution errors propagate to the caller.
        /// </summary>
        public void execScript(string Script)
        {
            MySqlScript mys = new MySqlScript(connection, File.ReadAllText(Script));
            mys.Execute();
        }
    }
}
