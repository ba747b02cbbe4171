/*
 * Holds MySQL connection settings as strings, filled by readXML.doReadXML from the first db
 * element.
 */
namespace peldaBex
{
    public class MYSQLCONN
    {
        public string url { get; set; }
        public string user { get; set; }
        public string database { get; set; }
        public string port { get; set; }
        public string password { get; set; }
    }
}
