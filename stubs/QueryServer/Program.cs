// Query-server stand-in: replaces the product's QueryServer service (not in this repository),
// which MySqlClient (part 025) calls through xEngine.Connector.ClientSocket. It listens on
// every address of this machine (as clients reach the real one by host name), reads xwmQueryServerRequest frames, runs each request on MariaDB with MySql.Data
// (parameters bound) and answers with an xwmQueryServerResponse frame.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AsyncTypes;
using MySql.Data.MySqlClient;
using xEngine.Framework;

namespace QueryServer
{
    /// <summary>
    /// mono bin/QueryServer.exe [settings.xml]: the settings file is xQueryServer.xml as
    /// ReadQueryServerParameters reads it (qs/qsport; db/url, db/port, db/database, db/user,
    /// db/password), by default &lt;CommonAppData&gt;/TorsaLor/xQueryServer/xQueryServer.xml. Runs
    /// until it is stopped.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string error = null;
            xParamDictionary settings = new ReadQueryServerParameters.ReadQueryServerParameters().ReadParameters(args.Length > 0 ? args[0] : null,
                (state_, message_, total_, done_) => { if (state_ == State.Error) error = message_; });
            int port;
            MySqlConnectionStringBuilder db;
            try
            {
                if (error != null)
                    throw new InvalidDataException(error);
                port = int.Parse(settings.ParamString("qsport", "10010"));
                db = new MySqlConnectionStringBuilder
                {
                    Server = settings.ParamString("url", "127.0.0.1"),
                    Port = uint.Parse(settings.ParamString("port", "3306")),
                    Database = settings.ParamString("database", ""),
                    UserID = settings.ParamString("user", ""),
                    Password = settings.ParamString("password", ""),
                    SslMode = MySqlSslMode.Disabled,
                    AllowUserVariables = false,
                    ConvertZeroDateTime = true,
                    AllowBatch = true,
                    CharacterSet = "utf8mb4"
                };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("QueryServer: cannot read the settings: " + ex.Message);
                return 2;
            }

            TcpListener listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("QueryServer: cannot listen on port " + port + ": " + ex.Message);
                return 3;
            }

            QueryRunner runner = new QueryRunner(db.ConnectionString);
            Console.WriteLine("QueryServer listening on port " + port + ", database " + db.Database + " on " + db.Server + ":" + db.Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => runner.Serve(client)) { IsBackground = true }.Start();
            }
        }
    }
}
