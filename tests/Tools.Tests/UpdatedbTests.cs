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
            Host.Sh("cd '" + app + "' && chmod +x Update.bat && ln -s \"$(command -v sqlite3)\" Sqlite3.exe");
            return Path.Combine(app, "Updatedb.exe");
        }

        [Fact]
        public void AppliesEveryScriptOfTheFolder()
        {
            string dir = TestUtil.NewTempDir(), exe = MakeApp(dir);
            Directory.CreateDirectory(Path.Combine(dir, "db"));
            Directory.CreateDirectory(Path.Combine(dir, "sql"));
            Host.Sh("sqlite3 '" + dir + "/db/xEmr.db' 'create table info(name text)'");
            File.WriteAllText(Path.Combine(dir, "sql", "a.sql"), "insert into info values('a');");
            File.WriteAllText(Path.Combine(dir, "sql", "b.sql"), "insert into info values('b');");

            var r = TestUtil.Run(exe, new[] { "db", "sql" }, workDir: dir);

            Assert.Equal(0, r.ExitCode);
            Host.Sh("sqlite3 '" + dir + "/db/xEmr.db' 'select name from info order by name' > '" + dir + "/out.txt'");
            Assert.Equal("a\nb\n", File.ReadAllText(Path.Combine(dir, "out.txt")));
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
