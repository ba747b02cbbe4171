/*
 * Loads one row of a client's insurance table by idx into a new WebInsurance, copying each column
 * into the property of the same name through SetClass. Read is an instance method but returns a
 * separate object instead of filling the one it is called on.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using xEngine.Framework;

namespace peldaBex
{
    public class WebInsurance
    {
        public int idx { get; set; }
        public string name { get; set; }
        public string addr1 { get; set; }
        public string addr2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string phone { get; set; }
        public string fax { get; set; }
        public string contact { get; set; }

        /// <summary>
        /// Returns null when no row matches or anything fails, including a connection error. If
        /// several rows match, the last one wins, because each pass of the loop overwrites p.
        /// </summary>
        public WebInsurance Read(string client, int idx_)
        {
            MySQLHelper dbSql = null;
            WebInsurance p = null;
            try
            {
                dbSql = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                DataTable dt = dbSql.dtQuery(String.Format("Select * from insurance Where idx ={0} ", idx_));
                foreach (DataRow row in dt.Rows)
                {
                    p = SetClass(row);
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
        private WebInsurance SetClass(DataRow row_)
        {
            // idx is read with .Value, so a row with a null idx throws here, and Read then returns
            // null.
            WebInsurance p = new WebInsurance()
            {
                idx = row_.ToInt("idx").Value,
                name = row_.ToDbString("name"),
                addr1 = row_.ToDbString("addr1"),
                addr2 = row_.ToDbString("addr2"),
                city = row_.ToDbString("city"),
                state = row_.ToDbString("state"),
                zip = row_.ToDbString("zip"),
                phone = row_.ToDbString("phone"),
                fax = row_.ToDbString("fax"),
                contact = row_.ToDbString("contact"),                
            };

            return p;
        }
    }
}
