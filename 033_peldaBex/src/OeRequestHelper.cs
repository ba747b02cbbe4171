using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace peldaBex
{
    public class OeRequestHelper
    {
        xLogger logger = xLogger.Instance;
        /// <summary>
        /// Replaces the whole xoets table with the list; an empty list leaves the table empty.
        /// </summary>
        public void saveXoe(List<xOets> list)
        {
            MySQLHelper dbHelper = null;

            string cmd = string.Empty;

            try
            {
                dbHelper = new MySQLHelper();

                cmd = "DELETE FROM xoets";
                // NonQuery returns false on error instead of throwing, so a failed delete or
                // insert is only logged and the loop goes on, possibly leaving a partial table.
                dbHelper.NonQuery(cmd);
                foreach (xOets xoe in list)
                {
                    cmd = "INSERT INTO xoets Set xoe_tscode = @tscode, xoe_order = @order";
                    // The shared command keeps parameters between inserts, so the old ones are
                    // cleared first.
                    clearParameters(dbHelper);
                    dbHelper.command.Parameters.AddWithValue("@tscode", xoe.xoe_tscode);
                    dbHelper.command.Parameters.AddWithValue("@order", xoe.xor_order);
                    dbHelper.NonQuery(cmd);

                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "OeRequestHelper", ex.Message.ToString());
                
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
