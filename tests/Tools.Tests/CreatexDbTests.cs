/*
 * Runs CreatexDB.exe with a launcher script and a sqlite3 link in a temporary folder, then checks
 * the database the script built and that a second run is refused.
 */
using System.IO;
using Enterprise.Tests;
using Xunit;

namespace Tools.Tests
{
    public class CreatexDbTests
    {
        [Fact]
        public void CreatesTheDatabaseFromTheScriptOnce()
        {
            // Host programs: sqlite/sqlite3.exe (a link to sqlite3) and launch.bat, which runs its first
            // argument (a backslash path) on the database with the script.
            string dir = TestUtil.NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            Directory.CreateDirectory(Path.Combine(dir, "sqlite"));
            File.WriteAllText(Path.Combine(dir, "launch.bat"), "#!/bin/sh\n\"$(echo \"$1\" | tr '\\\\' /)\" \"$2\" \".read $3\"\n");
            File.WriteAllText(Path.Combine(dir, "init.sql"), "create table info(name text); insert into info values('v');");
            // $0 is the folder, and the link named sqlite3.exe points at the sqlite3 found on
            // PATH.
            TestUtil.Sh("cd \"$0\" && chmod +x launch.bat && ln -s \"$(command -v sqlite3)\" sqlite/sqlite3.exe", dir);
            // The argument order is: output folder, database file name, SQL script, sqlite folder,
            // launcher.
            string[] args = { dir + "/out", "xEmr.db", dir + "/init.sql", dir + "/sqlite", dir + "/launch.bat" };

            Assert.Equal(0, TestUtil.Run("CreatexDB.exe", args).ExitCode);
            // The query prints the one inserted value followed by a newline.
            Assert.Equal("v\n", TestUtil.Sh("sqlite3 \"$0\" 'select name from info'", dir + "/out/xEmr.db"));

            // With xEmr.db already present, the same arguments exit 2.
            Assert.Equal(2, TestUtil.Run("CreatexDB.exe", args).ExitCode);
        }
    }
}
