/*
 * Reads one row of a client's visitinsurance table into a WebVisitInsurance, using the client
 * string as the database name in the connection string from DatabaseXML. Read opens a MySQLHelper,
 * runs the query, maps the first row through SetClass and disconnects in finally. It returns null
 * when no row matches or any exception is thrown, including one from the mapping. Properties carry
 * the column names unchanged, grouped by their g, p and s prefixes.
 */
using System;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    public class WebVisitInsurance
    {
        /// <summary>
        /// Returns a web object containing the insurance data from the given visit.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="idx_"></param>
        /// <returns></returns>
        public WebVisitInsurance Read(string client, int idx_)
        {
            MySQLHelper dbSQL = null;
            WebVisitInsurance Result = null;
            try
            {
                dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                // The filter is on the row's own idx column, so idx_ must be a visitinsurance key;
                // e.g. 12 gives "Select * from visitinsurance Where idx = 12". The visit column is
                // only read into the visit property.
                System.Data.DataTable dt = dbSQL.dtQuery(string.Format("Select * from visitinsurance Where idx = {0}", idx_));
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

        /// <summary>
        /// The seven int columns (idx, visit, grelationship, pinsid, prelationship, sinsid,
        /// srelationship) take .Value of a nullable result, so a null in any of them throws and
        /// Read returns null instead of a partly filled object. The three date columns use
        /// ToDbDateTime, workmanscomp uses ToBool, and the rest are read as strings.
        /// </summary>
        private WebVisitInsurance SetClass(System.Data.DataRow row_)
        {
            WebVisitInsurance info = new WebVisitInsurance
            {
                idx = row_.ToInt("idx", true).Value,
                visit = row_.ToInt("visit", false).Value,
                glastname = row_.ToDbString("glastname"),
                gfirstname = row_.ToDbString("gfirstname"),
                gmi = row_.ToDbString("gmi"),
                gaddr1 = row_.ToDbString("gaddr1"),
                gaddr2 = row_.ToDbString("gaddr2"),
                gcity = row_.ToDbString("gcity"),
                gstate = row_.ToDbString("gstate"),
                gdob = row_.ToDbDateTime("gdob"),
                grelationship = row_.ToInt("grelationship",false).Value,
                gsex = row_.ToDbString("gsex"),
                gzip = row_.ToDbString("gzip"),
                pdob = row_.ToDbDateTime("pdob"),
                pfirstname = row_.ToDbString("pfirstname"),
                plastname = row_.ToDbString("plastname"),
                pgroupnumber = row_.ToDbString("pgroupnumber"),
                pinsid = row_.ToInt("pinsid", false).Value,
                pinsname = row_.ToDbString("pinsname"),
                pmi = row_.ToDbString("pmi"),
                pplancode = row_.ToDbString("pplancode"),
                ppolicynumber = row_.ToDbString("ppolicynumber"),
                prelationship = row_.ToInt("prelationship", false).Value,
                psex = row_.ToDbString("psex"),
                sdob = row_.ToDbDateTime("sdob"),
                sfirstname = row_.ToDbString("sfirstname"),
                slastname = row_.ToDbString("slastname"),
                sgroupnumber = row_.ToDbString("sgroupnumber"),
                sinsid = row_.ToInt("sinsid", false).Value,
                sinsname = row_.ToDbString("sinsname"),
                smi = row_.ToDbString("smi"),
                splancode = row_.ToDbString("splancode"),
                spolicynumber = row_.ToDbString("spolicynumber"),
                srelationship = row_.ToInt("srelationship", false).Value,
                ssex = row_.ToDbString("ssex"),
                workmanscomp = row_.ToBool("workmanscomp")
            };
            return info;
        }

        /// <summary>
        /// Properties match the table's columns one for one. Nothing maps them automatically, so a
        /// new column needs both a property here and a line in SetClass.
        /// </summary>
        public int idx { get; set; }
        public int visit { get; set; }
        public string glastname { get; set; }
        public string gfirstname { get; set; }
        public string gmi { get; set; }
        public DateTime gdob { get; set; }
        public string gsex { get; set; }
        public string gaddr1 { get; set; }
        public string gaddr2 { get; set; }
        public string gcity { get; set; }
        public string gstate { get; set; }
        public string gzip { get; set; }
        public int grelationship { get; set; }
        public bool workmanscomp { get; set; }
        public string pinsname { get; set; }
        public int pinsid { get; set; }
        public string pgroupnumber { get; set; }
        public string pplancode { get; set; }
        public string ppolicynumber { get; set; }
        public string pfirstname { get; set; }
        public string plastname { get; set; }
        public string pmi { get; set; }
        public DateTime pdob { get; set; }
        public string psex { get; set; }
        public int prelationship { get; set; }
        public string sinsname { get; set; }
        public int sinsid { get; set; }
        public string sgroupnumber { get; set; }
        public string splancode { get; set; }
        public string spolicynumber { get; set; }
        public string sfirstname { get; set; }
        public string slastname { get; set; }
        public string smi { get; set; }
        public DateTime sdob { get; set; }
        public string ssex { get; set; }
        public int srelationship { get; set; }
    }
}
