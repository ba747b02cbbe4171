/*
 * Saves one required-field setting for a client to the requiredfields table, identified by its
 * tag. InsertOrUpdate first looks the tag up, then builds the insert or update text with SetQuery
 * and binds all six values with SetParameters before running it. The connection is disconnected in
 * finally.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using xEngine.Framework;

namespace peldaBex
{
    public class WebRequiredFields
    {
        
        public int idx { get; set; }
        public string fdto { get; set; }
        public string ftag { get; set; }
        public string fdefault { get; set; }
        public bool frequired { get; set; }
        public bool fvisible { get; set; }
        public string fid { get; set; }

        /// <summary>
        /// Upsert keyed on ftag rather than idx: an existing row with the same tag is overwritten.
        /// Errors are passed on to the caller, so a failed save is not mistaken for a successful one.
        /// </summary>
        public void InsertOrUpdate(string client,WebRequiredFields p_)
        {
            MySQLHelper dbSql = null;
            try
            {
                dbSql = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                MySQLHelper.clearParameters(dbSql);
                dbSql.command.Parameters.AddWithValue("@Tag", p_.ftag);
                // Any existing row with the tag leads to an update, and because the WHERE clause
                // matches on ftag, every row sharing that tag is overwritten.
                DataTable dt = dbSql.dtQuery("Select * from requiredfields where ftag=@Tag");
                if (dt.Rows.Count == 0)
                {                    
                    string query = SetQuery("Insert Into requiredfields ",true);
                    SetParameters(p_, dbSql);
                    // Only the insert path sets p_.idx. An update leaves idx as the caller passed
                    // it and ignores NonQuery's result.
                    p_.idx = dbSql.InsertQuery(query);
                }
                else
                {
                    String query = SetQuery("Update requiredfields ");
                    // SetParameters clears the @Tag bound for the lookup and binds it again with
                    // the other values, because the update uses @Tag in both SET and WHERE.
                    SetParameters(p_, dbSql);
                    dbSql.NonQuery(query);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbSql != null) dbSql.Disconnect();
            }
        }

        private string SetQuery(string query, Boolean fNew = false)
        {
            query += " Set fdto = @Fdto, ftag=@Tag, fdefault=@Default,frequired=@Required,\r\n" +
                "fvisible = @Fvisible, fid = @Fid";
            if (!fNew) query += " Where ftag=@Tag";
            return query;

        }

        private void SetParameters(WebRequiredFields p_, MySQLHelper dbSQL)
        {
            MySQLHelper.clearParameters(dbSQL);            
            dbSQL.command.Parameters.AddWithValue("@Fdto", p_.fdto);
            dbSQL.command.Parameters.AddWithValue("@Tag", p_.ftag);
            dbSQL.command.Parameters.AddWithValue("@Default", p_.fdefault);
            dbSQL.command.Parameters.AddWithValue("@Required", p_.frequired);
            dbSQL.command.Parameters.AddWithValue("@Fvisible", p_.fvisible);
            dbSQL.command.Parameters.AddWithValue("@Fid", p_.fid);
        }
    }
}
