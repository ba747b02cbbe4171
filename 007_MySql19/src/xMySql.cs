/*
 * Wraps one MySQL connection and one reusable command object. The constructor opens the connection
 * and throws if that fails. After that, dtQuery and NonQuery each overwrite the shared command's
 * text and run it, catching MySqlException and reporting it through dbError and dbstrError.
 * clearParameters empties that command's parameters, and Disconnect closes the connection.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace MySql19
{
    /// <summary>
    /// This class is a wrapper for mySql
    /// </summary>
    public class xMySql
    {
        /// <summary>
        /// Lets Connect skip reopening an open connection and Disconnect skip closing one that is
        /// not open.
        /// </summary>
        private bool isConnected { get; set; }
        public MySqlConnection connection { get; set; }
        public MySqlCommand command { get; set; }
        public bool dbError { get; set; }
        public string dbstrError { get; set; }

        public static void clearParameters(xMySql dbSQL)
        {
            // Count is read once because each RemoveAt shrinks the collection; with 3 parameters,
            // removing index 0 three times leaves none.
            int paramCount = dbSQL.command.Parameters.Count;
            for (int i = 0; i < paramCount; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        public xMySql(string connection_)
        {
            connection = new MySqlConnection(connection_);
            if (Connect())
            {
                command = connection.CreateCommand();
            }
            else
            {
                // The message Connect stored becomes the exception text, so a failed open never
                // yields a usable instance.
                throw new Exception(dbstrError);
            }
        }

        private bool Connect()
        {
            if (!isConnected)
            {
                try
                {
                    connection.Open();
                }
                catch (MySqlException ex)
                {
                    isConnected = false;
                    dbstrError = "Error opening connectionto MySQL.  Error: " + ex.Message;
                    dbError = true;
                    return false;
                }
            }

            // The flag is cleared on a successful open; dtQuery and NonQuery clear it at the
            // start of each call and set it on failure.
            dbError = false;
            isConnected = true;
            return isConnected;
        }

        public void Disconnect()
        {
            if (isConnected)
            {
                connection.Close();
                isConnected = false;
            }
        }

        public DataTable dtQuery(string qString)
        {
            DataTable dt = new DataTable();
            MySqlDataAdapter da = new MySqlDataAdapter();
            command.CommandText = qString;
            dbError = false;
            try
            {
                da.SelectCommand = command;
                da.Fill(dt);
            }
            catch (MySqlException ex)
            {
                dbstrError = "Error Quering Database Error: " + ex.Message;
                dbError = true;
            }
            // The table is returned even after a caught error, so callers must check dbError to
            // tell a failure from an empty result.
            return dt;
        }
   
        public bool NonQuery(string query)
        {
            // The command is shared, so parameters added for an earlier call stay attached unless
            // clearParameters runs first.
            command.CommandText = query;
            dbError = false;

            try
            {
                command.ExecuteNonQuery();
            }
            catch (MySqlException ex)
            {
                dbstrError = string.Format("Error executing command: {0} MySQL error:{1}", query, ex.Message);
                dbError = true;
                return false;
            } 
            return true;
        }
    }
}
