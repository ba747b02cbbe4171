/*
 * Reads one row of a client's visit table into a WebVisit, looked up either by the numeric idx key
 * or by the visitid string, with the client string used as the database name. Each read opens a
 * MySQLHelper and disconnects it in finally. It returns null when no row matches or any exception
 * is thrown, including one raised while mapping the row.
 */
using System;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    public class WebVisit
    {
        /// <summary>
        /// Returns an object containing the matching visit data.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="idx_"></param>
        /// <returns></returns>
        public WebVisit Read(string client, int idx_)
        {
            MySQLHelper dbSQL = null;
            WebVisit Result = null;
            try
            {
                dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                // idx_ is an int, so it is formatted in without quotes; e.g. 7 gives "Select *
                // from visit Where idx = 7".
                System.Data.DataTable dt = dbSQL.dtQuery(string.Format("Select * from visit Where idx = {0}", idx_));
                if (dt.Rows.Count > 0)
                {
                    Result = SetClass(dt.Rows[0]);
                }
            }
            catch (Exception )
            {

            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return Result;
        }


        public WebVisit Read(string client, string vid_)
        {
            MySQLHelper dbSQL = null;
            WebVisit Result = null;
            try
            {
                dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                // visitid is text, so the value is escaped and single-quoted, and a null vid_ is
                // searched as the empty string.
                System.Data.DataTable dt = dbSQL.dtQuery("Select * from visit Where visitid = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(vid_ ?? string.Empty) + "'");
                if (dt.Rows.Count > 0)
                {
                    Result = SetClass(dt.Rows[0]);
                }
            }
            catch (Exception )
            {

            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return Result;
        }

        public bool InsertOrUpdate(string client, WebVisit visit)
        {
            MySQLHelper dbSQL = null;

            try
            {
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return true;
        }

        /// <summary>
        /// Builds a new WebVisit from the first row. idx, sid, patientid, insurance and billingcode
        /// take .Value of a nullable int, so a null in any of them throws and the caller's catch
        /// returns null. height and weight stay strings, with their units in separate string
        /// columns.
        /// </summary>
        private WebVisit SetClass(System.Data.DataRow row_)
        {
            WebVisit info = new WebVisit
            {
                idx = row_.ToInt("idx", true).Value,
                height = row_.ToDbString("height"),
                weight = row_.ToDbString("weight"),
                heightunits =  row_.ToDbString("heightunits"),
                weightunits = row_.ToDbString("weightunits"),
                sid = row_.ToInt("sid",false).Value,
                patientid = row_.ToInt("patientid", false).Value,
                insurance = row_.ToInt("insurance", false).Value,
                createdatetime = row_.ToDbDateTime("createdatetime"),
                billingcode = row_.ToInt("billingcode", false).Value,
                admitdatetime = row_.ToDbDateTime("admitdatetime"),
                visitid = row_.ToDbString("visitid")
            };
            return info;
        }
        public int idx { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string weightunits { get; set; }
        public int sid { get; set; }
        public int patientid { get; set; }
        public int insurance { get; set; }
        public DateTime createdatetime { get; set; }
        public int billingcode { get; set; }
        public DateTime admitdatetime { get; set; }
        public string visitid { get; set; }
        public string heightunits { get; set; }

    }
}
