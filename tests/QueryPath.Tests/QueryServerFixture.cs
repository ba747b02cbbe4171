using System;
using System.Diagnostics;
using System.IO;
using Enterprise.Tests;
using MySqlClient;

namespace QueryPath.Tests
{
    /// <summary>
    /// A database of its own, the query-server stand-in on a free loopback port serving it, and
    /// xQueryClient.xml at the path MySqlClient reads pointing at that port.
    /// </summary>
    public sealed class QueryServerFixture : IDisposable
    {
        public readonly TestDb Db = new TestDb("querypath");
        public readonly int Port = TestUtil.FreePort();
        private readonly Process m_server;

        public QueryServerFixture()
        {
            Db.Exec("CREATE TABLE locking (lockid INT AUTO_INCREMENT PRIMARY KEY, lockrectype INT, lockrecno INT NULL, lockrecid VARCHAR(50) NULL, lockedby INT, lockdt DATETIME, lockguid VARCHAR(40))");
            Db.Exec("CREATE TABLE autonum (an_type INT PRIMARY KEY, an_next INT)");
            Db.Exec("CREATE TABLE notes (id INT AUTO_INCREMENT PRIMARY KEY, txt VARCHAR(50), n INT NULL, d DATETIME NULL, amt DECIMAL(8,2) NULL, flag TINYINT(1) NULL, data LONGBLOB NULL)");

            m_server = Db.StartQueryServer(Port);
            WriteClientXml(Port);
            // The first proxy builds the process-wide socket pool from the file just written.
            new MySqlClientProxy().Dispose();
        }

        /// <summary>
        /// /usr/share/TorsaLor/xQueryClient/xQueryClient.xml naming 127.0.0.1 and the given port.
        /// </summary>
        public static void WriteClientXml(int port_)
        {
            string dir = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "xQueryClient");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "xQueryClient.xml"),
                "<xQueryClient><qs><qsip>127.0.0.1</qsip><qsport>" + port_ + "</qsport></qs></xQueryClient>");
        }

        public void Dispose()
        {
            if (!m_server.HasExited)
                m_server.Kill();
            m_server.WaitForExit(5000);
            Db.Dispose();
        }
    }
}
