// Query-server stand-in: replaces the product's QueryServer service (not in this repository),
// which MySqlClient (part 025) calls through xEngine.Connector.ClientSocket. It listens on
// 127.0.0.1, reads xwmQueryServerRequest frames, runs each request on MariaDB with MySql.Data
// (parameters bound) and answers with an xwmQueryServerResponse frame.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using MySql.Data.MySqlClient;

namespace QueryServer
{
    /// <summary>
    /// mono bin/QueryServer.exe [settings.xml]: the settings file has the shape of xQueryServer.xml
    /// (qs/qsport; db/url, db/port, db/database, db/user, db/password), by default
    /// &lt;CommonAppData&gt;/TorsaLor/xQueryServer/xQueryServer.xml. Runs until it is stopped.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string xmlPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "xQueryServer", "xQueryServer.xml");
            int port;
            MySqlConnectionStringBuilder db;
            try
            {
                XElement root = XElement.Load(xmlPath);
                XElement qs = root.Element("qs") ?? new XElement("qs");
                XElement dbx = root.Element("db") ?? new XElement("db");
                port = int.Parse((string)qs.Element("qsport") ?? "10010");
                db = new MySqlConnectionStringBuilder
                {
                    Server = (string)dbx.Element("url") ?? "127.0.0.1",
                    Port = uint.Parse((string)dbx.Element("port") ?? "3306"),
                    Database = (string)dbx.Element("database") ?? "",
                    UserID = (string)dbx.Element("user") ?? "",
                    Password = (string)dbx.Element("password") ?? "",
                    SslMode = MySqlSslMode.Disabled,
                    AllowUserVariables = false,
                    ConvertZeroDateTime = true,
                    AllowBatch = true,
                    CharacterSet = "utf8mb4"
                };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("QueryServer: cannot read " + xmlPath + ": " + ex.Message);
                return 2;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("QueryServer: cannot listen on 127.0.0.1:" + port + ": " + ex.Message);
                return 3;
            }

            QueryRunner runner = new QueryRunner(db.ConnectionString);
            Console.WriteLine("QueryServer listening on 127.0.0.1:" + port + ", database " + db.Database + " on " + db.Server + ":" + db.Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => runner.Serve(client)) { IsBackground = true }.Start();
            }
        }
    }
}
