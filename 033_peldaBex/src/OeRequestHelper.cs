/*
 * Replaces the whole contents of the xoets table with the given list of code and order pairs
 * inside one MySQL transaction. On failure it logs, rolls back and rethrows to the caller.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace peldaBex
{
    public class OeRequestHelper
    {
        xLogger logger = xLogger.Instance;
        public void saveXoe(List<xOets> list)
        {
            MySQLHelper dbHelper = null;

            string cmd = string.Empty;

            try
            {
                // If the constructor throws, dbHelper stays null and the ROLLBACK below is skipped
                // through the null-conditional call.
                dbHelper = new MySQLHelper();

                // The delete and the inserts run in one transaction, so a failed save leaves the
                // table as it was.
                dbHelper.NonQuery("START TRANSACTION");
                cmd = "DELETE FROM xoets";
                // NonQuery returns false on error instead of throwing, so its result is checked
                // and a failed delete or insert stops the save.
                if (!dbHelper.NonQuery(cmd))
                    throw new Exception("Query failed: " + cmd);
                // An empty list still commits, which leaves the table empty.
                foreach (xOets xoe in list)
                {
                    cmd = "INSERT INTO xoets Set xoe_tscode = @tscode, xoe_order = @order";
                    // The command object is reused for every row, so the previous row's parameters
                    // are removed before the new ones are added.
                    clearParameters(dbHelper);
                    dbHelper.command.Parameters.AddWithValue("@tscode", xoe.xoe_tscode);
                    // xor_order is written to the xoe_order column.
                    dbHelper.command.Parameters.AddWithValue("@order", xoe.xor_order);
                    if (!dbHelper.NonQuery(cmd))
                        throw new Exception("Query failed: " + cmd);

                }
                cmd = "COMMIT";
                if (!dbHelper.NonQuery(cmd))
                    throw new Exception("Query failed: " + cmd);

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "OeRequestHelper", ex.Message.ToString());
                // The rollback runs before the rethrow; if the rollback itself fails, NonQuery
                // only logs the error.
                dbHelper?.NonQuery("ROLLBACK");
                throw;
            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }

            }
            

        }

        private void clearParameters(MySQLHelper dbSQL)
        {
            int inHowMany = dbSQL.command.Parameters.Count;
            for (int i = 0; i < inHowMany; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

    }

    public class xOets
    {
        public string xoe_tscode;
        public int xor_order;
    }
}
