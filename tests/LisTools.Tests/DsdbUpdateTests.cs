using System;
using System.Net;
using Enterprise.Tests;
using Xunit;

namespace LisTools.Tests
{
    public class DsdbUpdateTests
    {
        const string Ds = "<ds><dsip>127.0.0.1</dsip><dsport>8080</dsport></ds>";

        [Fact]
        public void RegistersTheDataServer()
        {
            string guid = Guid.NewGuid().ToString();
            using (var tdb = SettingsFile.XLabDb("t002"))
            using (new SettingsFile("TORSALOR", "xDataServer", "Application.id", guid + "\n"))
            using (new SettingsFile("TORSALOR", "xDataServer", "xDataServer.xml", SettingsFile.DbXml("xDataServer", tdb.Name, ds_: Ds)))
            {
                var r = TestUtil.Run("DSDBUpdate.exe", new[] { "8090" });
                Assert.True(r.ExitCode == 0, r.ToString());
                string host = Dns.GetHostName();
                Assert.Equal(guid + "|" + host + "|8090|" + host + "|1",
                    tdb.Scalar("SELECT CONCAT_WS('|', xds_guid, xds_ip, xds_port, xds_name, xds_dtcreated > NOW() - INTERVAL 5 MINUTE) FROM xDataServer"));
            }
        }

        [Fact]
        public void UnreachableDatabaseExits3()
        {
            using (new SettingsFile("TORSALOR", "xDataServer", "Application.id", Guid.NewGuid() + "\n"))
            using (new SettingsFile("TORSALOR", "xDataServer", "xDataServer.xml", SettingsFile.DbXml("xDataServer", "xlab", 1, Ds)))
            {
                Assert.Equal(3, TestUtil.Run("DSDBUpdate.exe", new[] { "8090" }).ExitCode);
            }
        }
    }
}
