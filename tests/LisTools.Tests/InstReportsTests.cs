/*
 * Runs InstReports.exe on a folder of report files against a test xLab database named in xLab.xml.
 * Checks that files found are stored by item type, that a second run replaces them, and that a
 * missing xLab.xml stops the tool with exit code 1.
 */
using System.IO;
using Enterprise.Tests;
using Xunit;

namespace LisTools.Tests
{
    /// <summary>
    /// xUnit runs no two tests of one collection at the same time; every test here rewrites the
    /// same xLab.xml.
    /// </summary>
    [Collection("xLab.xml")]
    public class InstReportsTests
    {
        [Fact]
        public void StoresTheReportFilesAndReplacesThemOnTheNextRun()
        {
            string dir = TestUtil.NewTempDir();
            // The InstallLog folder is created before any run.
            TestUtil.Sh("mkdir -p $0", Path.Combine(TestUtil.CommonAppData, "TorsaLor", "InstallLog"));
            using (var tdb = TestDb.XLab("t027"))
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", tdb.Name)))
            {
                File.WriteAllText(Path.Combine(dir, "samplereport.rpt"), "sample v1");
                File.WriteAllText(Path.Combine(dir, "logo.jpg"), "logo v1");
                Assert.Equal(0, TestUtil.Run("InstReports.exe", new[] { dir }).ExitCode);
                // Only the logo changes between the two runs, so the single row per item type at
                // 611 shows the second run replaced the stored item rather than adding one.
                File.WriteAllText(Path.Combine(dir, "logo.jpg"), "logo v2");
                Assert.Equal(0, TestUtil.Run("InstReports.exe", new[] { dir }).ExitCode);

                // itemType: 1 Logo, 3 SampleReport; the missing cumreport.rpt and signature.jpg store nothing.
                Assert.Equal("1=logo v2,3=sample v1",
                    tdb.Scalar("SELECT GROUP_CONCAT(itemType, '=', CAST(item AS CHAR) ORDER BY itemType) FROM reports"));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MissingXmlStopsBeforeTheDatabase()
        {
            string dir = TestUtil.NewTempDir();
            File.WriteAllText(Path.Combine(dir, "logo.jpg"), "logo");
            TestUtil.Sh("mkdir -p $0", Path.Combine(TestUtil.CommonAppData, "TorsaLor", "InstallLog"));
            // A null text removes xLab.xml for this block, and Dispose puts the earlier file back.
            // No test database is made here, so the tool has to fail on the missing file with exit
            // code 1 and name it in its output.
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", null))
            {
                var r = TestUtil.Run("InstReports.exe", new[] { dir });
                Assert.Equal(1, r.ExitCode);
                Assert.Contains("xLab.xml", r.Error + r.Output);
            }
            Directory.Delete(dir, true);
        }
    }
}
