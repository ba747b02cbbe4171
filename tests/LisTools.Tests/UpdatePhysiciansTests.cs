/*
 * Runs UpdatePhysicians.exe on a test xLab database and checks the phytolocs links it makes from
 * each physician's doc_location. Also checks exit code 1 when xLab.xml is missing.
 */
using Enterprise.Tests;
using Xunit;

namespace LisTools.Tests
{
    [Collection("xLab.xml")]
    public class UpdatePhysiciansTests
    {
        [Fact]
        public void LinksPhysiciansToTheirLocationsOnce()
        {
            using (var tdb = TestDb.XLab("t029"))
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", tdb.Name)))
            {
                tdb.Exec("INSERT INTO locations (loc_id, loc_code, loc_name) VALUES (1, 'A', 'Alpha'), (2, 'B', 'Beta'), (3, 'C', 'Gamma')");
                // 10 works everywhere, 11 at location 2, 12 at a location that does not exist.
                tdb.Exec("INSERT INTO physicians (doc_id, doc_location) VALUES (10, -1), (11, 2), (12, 99)");
                // The tool runs twice, and the link list at 706 has no duplicates, so a second run
                // must add nothing.
                for (int i = 0; i < 2; i++)
                {
                    var r = TestUtil.Run("UpdatePhysicians.exe", new string[0]);
                    Assert.True(r.ExitCode == 0, r.ToString());
                }

                // Physician 10, at location -1, is linked to all three locations; 11 only to 2;
                // and 12, at the missing location 99, to none.
                Assert.Equal("10-1,10-2,10-3,11-2",
                    tdb.Scalar("SELECT GROUP_CONCAT(docId, '-', locId ORDER BY docId, locId) FROM phytolocs"));
            }
        }

        [Fact]
        public void MissingXmlExits1()
        {
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", null))
            {
                var r = TestUtil.Run("UpdatePhysicians.exe", new string[0]);
                Assert.Equal(1, r.ExitCode);
                Assert.Contains("xLab.xml", r.Error + r.Output);
            }
        }
    }
}
