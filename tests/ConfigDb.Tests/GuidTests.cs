/*
 * Runs the model and GUID tools as separate processes against SQLite databases that Sqlite.Create
 * builds from shipped schema files, at each tool's fixed path under CommonAppData, then reads the
 * info table back through sqlite3. Most tests rebuild or delete their file first, so what an
 * assertion sees is set up by the test itself. The exit codes checked are 1 for a missing
 * argument, 3 for a missing database and 4 for an unknown product.
 */
using System.IO;
using Enterprise.Tests;
using Xunit;

namespace ConfigDb.Tests
{
    public class GuidTests
    {
        private const string xEngineSql = "035_xEngine/sql/xEngine.sql";
        private const string xEmrSql = "035_xEngine/sql/xEmr.sql";
        private const string xPortalSql = "003_xPortalDbConfig/sql/xPortal.sql";

        [Fact]
        public void UpdateModelStoresTheEdition()
        {
            // Create deletes any earlier file, so the edition read back at 340 can only have been
            // written by this run; the tool is given only the edition name and has to find xEmr.db
            // at its fixed place.
            string db = Sqlite.Create(Sqlite.Under("TorsaLor", "xEmr", "xEmr.db"), xEmrSql);
            var r = TestUtil.Run("UpdateModel.exe", new[] { "xEmrPlus" });
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Equal("xEmrPlus", Sqlite.Info(db, "xEmr_Model"));
        }

        [Fact]
        public void UpdateModelWithoutDatabaseExits3()
        {
            // Deleting the file without recreating it leaves the tool nothing to open, and the
            // expected answer is exit code 3 rather than an exception.
            File.Delete(Sqlite.Under("TorsaLor", "xEmr", "xEmr.db"));
            Assert.Equal(3, TestUtil.Run("UpdateModel.exe", new[] { "xEmr" }).ExitCode);
        }

        /// <summary>
        /// Each row gives the product argument, the database path below the company folder, the
        /// schema it is built from, and the info key that must end up holding a GUID.
        /// </summary>
        [Theory]
        [InlineData("xEngine", "xEngine/xEngine.db", xEngineSql, "xEngine_Uid")]
        [InlineData("xEmr", "xEmr/xEmr.db", xEmrSql, "xEmr_Uid")]
        public void GetGuidGivesTheProductDatabaseANewGuid(string product_, string db_, string schema_, string key_)
        {
            string db = Sqlite.Create(Sqlite.Under("TorsaLor", db_), schema_);
            var r = TestUtil.Run("getGUID.exe", new[] { product_ });
            Assert.True(r.ExitCode == 0, r.ToString());
            Sqlite.AssertNewGuid(Sqlite.Info(db, key_));
        }

        [Fact]
        public void GetGuidWritesApplicationIdOfAnInstalledProduct()
        {
            // This folder is spelled TORSALOR in capitals, unlike the other tests. Application.id
            // is deleted first, so the GUID read at 369 must come from this run.
            string dir = Sqlite.Under("TORSALOR", "xDataServer");
            Directory.CreateDirectory(dir);
            File.Delete(Path.Combine(dir, "Application.id"));
            var r = TestUtil.Run("getGUID.exe", new[] { "xDataServer" });
            Assert.True(r.ExitCode == 0, r.ToString());
            Sqlite.AssertNewGuid(File.ReadAllText(Path.Combine(dir, "Application.id")).Trim());
        }

        [Fact]
        public void GetGuidOfUnknownProductExits4()
        {
            Assert.Equal(4, TestUtil.Run("getGUID.exe", new[] { "xFoo" }).ExitCode);
        }

        [Fact]
        public void WriteGuidUpdatesTheNamedDatabase()
        {
            string db = Sqlite.Create(Sqlite.Under("TorsaLor", "xEngine", "xEngine.db"), xEngineSql);
            var r = TestUtil.Run("WriteGuid.exe", new[] { "xEngine", "xEngine.db" });
            Assert.True(r.ExitCode == 0, r.ToString());
            Sqlite.AssertNewGuid(Sqlite.Info(db, "xEngine_Uid"));
            // The same tool run with the product name alone, without the database file name, must
            // refuse with exit code 1.
            Assert.Equal(1, TestUtil.Run("WriteGuid.exe", new[] { "xEngine" }).ExitCode);
        }

        [Fact]
        public void UpdateGuidUpdatesADatabaseGivenByPath()
        {
            // The database sits in a fresh temporary folder rather than at a product's place, and
            // the product argument is the unmatched word "any", so the tool has to reach it
            // through the path argument alone.
            string db = Sqlite.Create(Path.Combine(TestUtil.NewTempDir(), "cfg.db"), xEngineSql);
            var r = TestUtil.Run("UpdateGuid.exe", new[] { "any", db });
            Assert.True(r.ExitCode == 0, r.ToString());
            Sqlite.AssertNewGuid(Sqlite.Info(db, "xEngine_Uid"));
        }

        /// <summary>
        /// The product name does not always match the folder: xEmrPlus writes into xEmr/xEmr.db,
        /// and xDpiPrint into xDPIDirectPrint/xDpiDirectPrint.db, which is built from the xEngine
        /// schema and keeps its key as xEngine_Uid.
        /// </summary>
        [Theory]
        [InlineData("xPortal", "xPortal/xPortal.db", xPortalSql, "xPortal_Uid")]
        [InlineData("xEmrPlus", "xEmr/xEmr.db", xEmrSql, "xEmr_Uid")]
        [InlineData("xDpiPrint", "xDPIDirectPrint/xDpiDirectPrint.db", xEngineSql, "xEngine_Uid")]
        public void UpdateGuidGivesTheProductDatabaseANewGuid(string product_, string db_, string schema_, string key_)
        {
            string db = Sqlite.Create(Sqlite.Under("TorsaLor", db_), schema_);
            var r = TestUtil.Run("UpdateGuid.exe", new[] { product_ });
            Assert.True(r.ExitCode == 0, r.ToString());
            Sqlite.AssertNewGuid(Sqlite.Info(db, key_));
        }

        [Fact]
        public void UpdateGuidWithoutDatabaseExits3()
        {
            // xEmrCorexEngine is expected to open xEmrCore/xEngine/xEngine.db. With that file
            // deleted, the run must end with exit code 3.
            File.Delete(Sqlite.Under("TorsaLor", "xEmrCore", "xEngine", "xEngine.db"));
            Assert.Equal(3, TestUtil.Run("UpdateGuid.exe", new[] { "xEmrCorexEngine" }).ExitCode);
        }
    }
}
