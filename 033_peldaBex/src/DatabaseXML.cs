/*
 * Loads portal settings from Database.xml under the common application data folder, builds a base
 * MySQL connection string from its db element, and caches the clients table as ClientDbInfo
 * records for lookup by idx, client id or client UID. Read must run first: it sets the static
 * Base* values that CreateClientConnectionString joins for every per-client database, loads the
 * two default SQL scripts and calls ReadSchemas. InsertOrUpdate writes one record and then reloads
 * the whole cache, so every lookup reflects the last ReadSchemas call. All of this state is static
 * and shared by every caller.
 */
using Dapper;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using xEngine.Framework;

namespace peldaBex
{
    public class DbDatabase
    {
        public string clientId { get; set; }
        public string dbName { get; set; }
        public string connection { get; set; }
    }
    /// <summary>
    /// One cached client row; ReadSchemas fills only idx, clientId, clientUid, databasename and
    /// status, so the licence and connection fields keep their defaults until a caller sets them.
    /// </summary>
    public class ClientDbInfo
    {
        public int? idx { get; set; }
        public string clientId { get; set; }
        public string clientUid { get; set; }
        public string databasename { get; set; }
        public DateTime licenseexpdate { get; set; }
        public bool validlicense { get; set; }
        public string connection { get; set; }
        /// <summary>
        /// InsertOrUpdate dispatches on this: New inserts, Dirty updates, and any other value
        /// writes nothing and returns true.
        /// </summary>
        public eStatus status { get; set; }
    }
    public class DatabaseXML
    {
        /// <summary>
        /// CreateConnectionString sets each of the four Base* values with a trailing semicolon, and
        /// that semicolon is what separates the keys when CreateClientConnectionString concatenates
        /// them.
        /// </summary>
        public static string BaseUrl { get; set; } =  string.Empty;
        public static string BaseUser { get; set; } = string.Empty;
        public static string BasePort { get; set; } = string.Empty;
        public static string BasePassword { get ;set; } = string.Empty;
        public static string Schema;
        public static string PortalSchema;
        public static string BaseConnection;

        public static string DsUrl { get; set; }
        public static string DsPort { get; set; }
        public static int DsMaxLog { get; set; }
        public static string DsLogLevel { get; set; }
        public static int DsQue_period { get; set; }

        public static string baseAddress;
        /// <summary>
        /// ReadSchemas replaces the contents wholesale, so objects already handed out by the Get
        /// methods are not updated by a reload.
        /// </summary>
        public static List<ClientDbInfo> schemas = new List<ClientDbInfo>();
        /// <summary>
        /// True only after ReadSchemas finished its query with no dbError; Read reports false
        /// otherwise.
        /// </summary>
        private static bool fSchemasRead;

        /// <summary>
        /// Returns true only if the XML parsed, both SQL scripts were read and the clients query
        /// succeeded. Loading the XML and reading its elements happen outside the try, so a missing
        /// file or a missing required element throws to the caller instead of returning false.
        /// </summary>
        public static bool Read()
        {
            string sAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string sFolder = Path.Combine(sAppData, "TorsaLor", "xPortalWeb");
            bool fRslt = true;
            string sFile = Path.Combine(sFolder, "Database.xml");
            WebStartup.m_log.Info("Reading Web Portal database.xml from " + sFile);
            XDocument doc = XDocument.Load(sFile);
            XElement root = doc?.Root;
            if (root == null)
                return false;
            // Logs the root with every element except db, so the database credentials stay out of
            // the log.
            WebStartup.m_log.Info($"xml Data {new XElement(root.Name, root.Elements().Where(e => e.Name != "db"))}");
            // The ?. short-circuits the whole chain, so with no ds element DsUrl is null and
            // Convert.ToInt32(null) makes DsMaxLog 0. A missing child under an existing ds still
            // throws.
            DsUrl = root.Element("ds")?.Element("dsip").Value;
            DsPort = root.Element("ds")?.Element("dsport").Value;
            DsMaxLog = Convert.ToInt32(root.Element("ds")?.Element("dsmaxlog").Value) ;
            DsLogLevel = root.Element("ds")?.Element("params")?.Element("loglevel").Value;
            DsQue_period = Convert.ToInt32(root.Element("ds")?.Element("params")?.Element("dsqueue_period").Value);
            // Must run before ReadSchemas below, which connects with BaseConnection, and before
            // any CreateClientConnectionString call.
            BaseConnection = CreateConnectionString(root.Element("db"));
            baseAddress = root.Element("uri").Value.ToString() ?? "";

            WebStartup.m_log.Info("DsUrl " + DsUrl);
            WebStartup.m_log.Info("DsPort " + DsPort);
            WebStartup.m_log.Info($"DsMaxLog {DsMaxLog}");
            WebStartup.m_log.Info("DsLogLevel " + DsLogLevel);
            WebStartup.m_log.Info($"DsQue_period {DsQue_period}");

            try
            {
                WebStartup.m_log.Info("reading WpClientDefault " + Path.Combine(sFolder,"WpClientDefault.sql"));
                // Any IO failure while reading either script falls to the catch, and Read returns
                // false.
                Schema = File.ReadAllText(Path.Combine(sFolder,"WpClientDefault.sql"));
                WebStartup.m_log.Info("reading PortalDefault " + Path.Combine(sFolder,"PortalDefault.sql"));
                PortalSchema = File.ReadAllText(Path.Combine(sFolder,"PortalDefault.sql"));
                ReadSchemas();
                if (!fSchemasRead)
                    fRslt = false;
            }
            catch
            {
                fRslt = false;
            }
            return fRslt;
        }

        public static void ReadSchemas()
        {
            // Clearing first means a failed query leaves the list empty, and Read returns false.
            schemas.Clear();
            fSchemasRead = false;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper(BaseConnection);
                // Each row becomes a ClientDbInfo marked Existing. idx is read with the flag true,
                // and the other columns are read as strings.
                DataTable dt = dbSQL.dtQuery("Select * From clients");
                foreach (DataRow dr in dt.Rows)
                {
                    ClientDbInfo info = new ClientDbInfo
                    {
                        idx = dr.ToInt("idx",true),
                        clientId = dr.ToDbString("client_id"),
                        clientUid = dr.ToDbString("client_uid"),
                        databasename = dr.ToDbString("db_name"),
                        status = eStatus.Existing,
                    };
                    schemas.Add(info);
                }
                // Marks the read as failed when the helper reports dbError, even if rows were
                // added to the list.
                fSchemasRead = !dbSQL.dbError;
            }
            catch
            {
            }
            finally
            {
                dbSQL?.Disconnect();
            }
        }

        /// <summary>
        /// Writes one record to the links table and refreshes the cache. The early false returns
        /// still pass through finally, so the connection is closed on every path. The refresh
        /// builds new objects, so info_ itself is not the instance that ends up in schemas.
        /// </summary>
        public static bool InsertOrUpdate(ClientDbInfo info_)
        {
            MySQLHelper dbSQL = null;
            bool fRslt = true;
            try
            {
                dbSQL = new MySQLHelper(BaseConnection);
                switch (info_.status)
                {
                    case eStatus.New:
                        // A negative idx from InsertQuery means the insert failed. On success the
                        // new key stays on info_ before it is marked Existing.
                        info_.idx = dbSQL.InsertQuery(SetQuery(info_, dbSQL, "Insert Into links ", true));
                        if (info_.idx < 0)
                            return false;
                        ReadSchemas();
                        info_.status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        if(!dbSQL.NonQuery(SetQuery(info_, dbSQL, "Update links ", false)))
                            return false;
                        ReadSchemas();
                        break;
                }
            }
            catch 
            {
                fRslt = false;
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return fRslt;
        }

        private static string SetQuery(ClientDbInfo info, MySQLHelper dbSQL, string sQuery, bool fNew)
        {
            string query = sQuery;
            query += " Set clientId=@ClientID, clientUid=@ClientUid,";
            query += " databasename=@DbName,licenseexpdate=@LicenseExp,validlicense=@ValidLicense";
            if (!fNew)
                query += " Where idx=@IDX";

            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@ClientID", info.clientId);
            dbSQL.command.Parameters.AddWithValue("@ClientUid", info.clientUid);
            dbSQL.command.Parameters.AddWithValue("@DbName", info.databasename);
            dbSQL.command.Parameters.AddWithValue("@LicenseExp", info.licenseexpdate);
            dbSQL.command.Parameters.AddWithValue("@ValidLicense", info.validlicense);
            dbSQL.command.Parameters.AddWithValue("@IDX", info.idx);
            return query;
        }

        public static string CreateClientConnectionString(string db_)
        {
            // Example: with url "host;", user "u;", port "3306;", password "p;" and db_ "x", the
            // result is "server=host;user=u;database=x;port=3306;password=p;". Usable only after
            // Read has set the Base* values.
            return "server=" + BaseUrl + "user=" + BaseUser + "database=" + db_ + ";port=" + BasePort + "password=" + BasePassword;
        }
        /// <summary>
        /// Reads url, user, port, password and database from the given element; each missing child
        /// throws, since Value is taken without a null check.
        /// </summary>
        private static string CreateConnectionString(XElement client)
        {
            BaseUrl = client.Element("url").Value.ToString()+";";
            BaseUser = client.Element("user").Value.ToString()+";";
            BasePort = client.Element("port").Value.ToString()+";";
            BasePassword = client.Element("password").Value.ToString()+";";
            return CreateClientConnectionString(client.Element("database").Value.ToString() ?? "");
        }

        /// <summary>
        /// Get the DB info for this idx.
        /// idx is the jey to the object
        /// </summary>
        /// <param name="idx_"></param>
        /// <returns></returns>
        public static ClientDbInfo Get(int idx_)
        {
            // Find returns the first match or null, and lookups see only the cache from the last
            // ReadSchemas.
            return schemas.Find(s => s.idx == idx_);
        }

        /// <summary>
        /// Get the DB info for this client.
        /// </summary>
        /// <param name="client_"></param>
        /// <returns></returns>
        public static ClientDbInfo Get(string client_)
        {
            // The string comparison is ordinal and case-sensitive; a null client_ matches only a
            // cached record whose clientId is null.
            return schemas.Find(s => s.clientId == client_);
        }

        /// <summary>
        /// Get the DB info from the client's UID.
        /// </summary>
        /// <param name="clientUid_"></param>
        /// <returns></returns>
        public static ClientDbInfo FromUid(string clientUid_)
        {
            return schemas.Find(s => s.clientUid == clientUid_);
        }
    }

    /// <summary>
    /// Single-letter status codes kept as string constants.
    /// </summary>
    public class eQueStatus
    {
        public const string Ordered = "O";
        public const string Collected = "C";
        public const string Sent = "S";
        public const string Error = "E";
    }
}
