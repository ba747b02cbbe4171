using System.IO;
using Enterprise.Tests;
using Xunit;

namespace Tools.Tests
{
    public class UpdatedbTests
    {
        /// <summary>
        /// Copies Updatedb.exe to a folder of its own with the host programs it starts beside it:
        /// Update.bat (a shell script running its first argument on the database with the script) and Sqlite3.exe.
        /// </summary>
        static string MakeApp(string dir_)
        {
            string app = Path.Combine(dir_, "app");
            Directory.CreateDirectory(app);
            foreach (string f in new[] { "Updatedb.exe", "Logging.dll", "xEngine.Framework.dll" })
                File.Copy(Path.Combine(TestUtil.Bin, f), Path.Combine(app, f));
            File.WriteAllText(Path.Combine(app, "Update.bat"), "#!/bin/sh\n\"$1\" \"$2\" \".read $3\" 2>/dev/null\n");
            TestUtil.Sh("cd \"$0\" && chmod +x Update.bat && ln -s \"$(command -v sqlite3)\" Sqlite3.exe", app);
            return Path.Combine(app, "Updatedb.exe");
        }

        [Fact]
        public void AppliesEveryScriptOfTheFolderInNameOrder()
        {
            string dir = TestUtil.NewTempDir(), exe = MakeApp(dir);
            Directory.CreateDirectory(Path.Combine(dir, "db"));
            Directory.CreateDirectory(Path.Combine(dir, "sql"));
            TestUtil.Sh("sqlite3 \"$0\" 'create table info(name text)'", dir + "/db/xEmr.db");
            // The folder lists these names in another order (here ext4 lists c, a, e, b, d).
            foreach (string name in new[] { "a", "b", "c", "d", "e" })
                File.WriteAllText(Path.Combine(dir, "sql", name + ".sql"), "insert into info values('" + name + "');");

            var r = TestUtil.Run(exe, new[] { "db", "sql" }, workDir: dir);

            Assert.Equal(0, r.ExitCode);
            Assert.Equal("a\nb\nc\nd\ne\n", TestUtil.Sh("sqlite3 \"$0\" 'select name from info order by rowid'", dir + "/db/xEmr.db"));
        }

        [Fact]
        public void MissingDatabaseExits2()
        {
            string dir = TestUtil.NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "sql"));
            Assert.Equal(2, TestUtil.Run(MakeApp(dir), new[] { "db", "sql" }, workDir: dir).ExitCode);
        }
    }
}
