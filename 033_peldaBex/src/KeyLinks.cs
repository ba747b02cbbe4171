/*
 * Reads rows of the links table, each holding an idx, client id, client uid and database name,
 * through the connection that DatabaseXML.Get returns for a fixed key. Read fetches one record by
 * client uid and ReadAll fetches every record. Each opens its own MySQLHelper and disconnects it
 * in finally, and neither lets an exception reach the caller.
 */
using System;
using System.Data;
using xEngine.Framework;
using System.Collections.Generic;
using System.Linq;

namespace peldaBex
{
    public class KeyLinks
    {
        public Int32? idx { get; set; }
        public string clientId { get; set; }
        public string clientUid { get; set; }
        public string database { get; set; }

        /// <summary>
        /// Returns null both when the uid is missing and when the query fails. The not-found case
        /// is raised as an exception that the empty catch swallows, so callers cannot tell the two
        /// apart.
        /// </summary>
        public KeyLinks Read(string clientUid_)
        {
            MySQLHelper dbSql = null;
            KeyLinks p = null;
            try
            {
                dbSql = new MySQLHelper(DatabaseXML.Get("999999").connection);
                // Parameters are cleared before @ClientUid is bound, so no binding left on the
                // helper's command carries into this query.
                MySQLHelper.clearParameters(dbSql);
                dbSql.command.Parameters.AddWithValue("@ClientUid", clientUid_);
                DataTable dt = dbSql.dtQuery("Select * from links Where clientuid=@ClientUid");
                if(dt.Rows.Count == 0) throw new Exception("ClientUid " + clientUid_ + " Was not found");
                // If the uid appears in more than one row, only the first row returned is used.
                DataRow row = dt.Rows[0];
                p = new KeyLinks()                
                {
                    idx = row.ToInt("idx"),   
                    clientId = row.ToDbString("clientid"),
                    clientUid = row.ToDbString("clientuid"),
                    database = row.ToDbString("database")
                };
            }
            catch (Exception)
            {
            }
            finally
            {
                if (dbSql != null) dbSql.Disconnect();
            }
            return p;
        }

        /// <summary>
        /// Never returns null. On an error it returns the rows mapped before the failure, which may
        /// be none, so a partial list looks the same as a complete one.
        /// </summary>
        public List<KeyLinks> ReadAll()
        {
            List<KeyLinks> p = new List<KeyLinks>();
            MySQLHelper dbSql = null;
            try
            {
                dbSql = new MySQLHelper(DatabaseXML.Get("999999").connection);
                DataTable dt = dbSql.dtQuery("Select * from links ");                
                foreach (DataRow row in dt.Rows)
                {
                    KeyLinks link = new KeyLinks()
                    {
                        idx = row.ToInt("idx"),
                        clientId = row.ToDbString("clientid"),
                        clientUid = row.ToDbString("clientuid"),
                        database = row.ToDbString("database")
                    };
                    p.Add(link);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (dbSql != null) dbSql.Disconnect();
            }
            return p;
        }
    }
}
