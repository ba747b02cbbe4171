using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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
        private readonly StringBuilder m_log = new StringBuilder();

        public QueryServerFixture()
        {
            Db.Exec("CREATE TABLE locking (lockid INT AUTO_INCREMENT PRIMARY KEY, lockrectype INT, lockrecno INT NULL, lockrecid VARCHAR(50) NULL, lockedby INT, lockdt DATETIME, lockguid VARCHAR(40))");
            Db.Exec("CREATE TABLE autonum (an_type INT PRIMARY KEY, an_next INT)");
            Db.Exec("CREATE TABLE notes (id INT AUTO_INCREMENT PRIMARY KEY, txt VARCHAR(50), n INT NULL, d DATETIME NULL, amt DECIMAL(8,2) NULL, flag TINYINT(1) NULL, data LONGBLOB NULL)");

            string xml = Path.Combine(TestUtil.NewTempDir(), "xQueryServer.xml");
            File.WriteAllText(xml, string.Format("<xQueryServer><qs><qsport>{0}</qsport></qs><db><url>{1}</url><database>{2}</database><user>{3}</user><port>{4}</port><password>{5}</password></db></xQueryServer>",
                Port, TestDb.Host, Db.Name, TestDb.User, TestDb.Port, TestDb.Password));
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestUtil.Bin, "QueryServer.exe") + "\" \"" + xml + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            m_server = Process.Start(psi);
            m_server.OutputDataReceived += (s, e) => { lock (m_log) m_log.AppendLine(e.Data); };
            m_server.ErrorDataReceived += (s, e) => { lock (m_log) m_log.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            m_server.BeginErrorReadLine();
            if (!TestUtil.WaitForPort(Port, m_server))
                throw new InvalidOperationException("QueryServer did not start: " + m_log);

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
