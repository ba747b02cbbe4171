/*
 * Runs DSDBUpdate.exe with a port argument against a test MySQL database named in xDataServer.xml.
 * Checks that the data server registers itself in the xDataServer table, and that it exits with 3
 * when the database cannot be reached.
 */
using System;
using System.IO;
using System.Net;
using Enterprise.Tests;
using Xunit;

namespace LisTools.Tests
{
    public class DsdbUpdateTests
    {
        /// <summary>
        /// A ds section that DbXml puts ahead of the db section.
        /// </summary>
        const string Ds = "<ds><dsip>127.0.0.1</dsip><dsport>8080</dsport></ds>";

        /// <summary>
        /// Application.id is the installed data server's own (other tests renew it): the test
        /// writes one only where it is missing and leaves it in place.
        /// </summary>
        static void EnsureApplicationId()
        {
            string id = Path.Combine(TestUtil.CommonAppData, "TORSALOR", "xDataServer", "Application.id");
            if (!File.Exists(id) || File.ReadAllText(id).Trim() == "")
                SettingsFile.Write(id, System.Text.Encoding.ASCII.GetBytes(Guid.NewGuid() + "\n"));
        }

        [Fact]
        public void RegistersTheDataServer()
        {
            EnsureApplicationId();
            using (var tdb = TestDb.XLab("t002"))
            using (new SettingsFile("TORSALOR", "xDataServer", "xDataServer.xml", SettingsFile.DbXml("xDataServer", tdb.Name, ds_: Ds)))
            {
                var r = TestUtil.Run("DSDBUpdate.exe", new[] { "8090" });
                Assert.True(r.ExitCode == 0, r.ToString());
                string host = Dns.GetHostName();
                // This expects one row: the Application.id GUID, with or without braces; this
                // machine's host name as both address and name; the port 8090 from the argument;
                // and a creation time within the last five minutes, which MySQL gives as 1.
                Assert.Matches("^\\{?[0-9a-fA-F-]{36}\\}?\\|" + host + "\\|8090\\|" + host + "\\|1$",
                    (string)tdb.Scalar("SELECT CONCAT_WS('|', xds_guid, xds_ip, xds_port, xds_name, xds_dtcreated > NOW() - INTERVAL 5 MINUTE) FROM xDataServer"));
            }
        }

        [Fact]
        public void UnreachableDatabaseExits3()
        {
            EnsureApplicationId();
            // The db section points at port 1 of the local host, where no server answers, so the
            // connection fails and the tool must exit with 3.
            using (new SettingsFile("TORSALOR", "xDataServer", "xDataServer.xml", SettingsFile.DbXml("xDataServer", "xlab", 1, Ds)))
            {
                Assert.Equal(3, TestUtil.Run("DSDBUpdate.exe", new[] { "8090" }).ExitCode);
            }
        }
    }
}
