/*
 * Runs the migration program end to end inside a sandbox. NewRun builds a temporary folder holding
 * the shell script, the two settings files and fake service entries. Start runs that script under
 * setsid, xvfb-run and unshare -m, so the overlay on /usr/share is visible only to that process
 * tree. The script's first output line gives DISPLAY and XAUTHORITY, which the tests pass to Xdo
 * to press keys or click in the program's window. WaitFor polls the install log in the overlay's
 * upper folder, and Stop ends the run. Afterwards the tests check the database through MySql.Data
 * and the files under u/, ws/ and svc/.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Enterprise.Tests;
using MySql.Data.MySqlClient;
using Xunit;

namespace Migrate.Tests
{
    /// <summary>
    /// Runs MigrateToxLab20 as a user would, on a display of its own and in a mount namespace whose
    /// /usr/share is an overlay (what it writes there lands in u/); Program Files is the folder
    /// C:\/Program Files in ws/, the service table lies in svc/, the downloads come from python3's
    /// http.server through http_proxy. The upgrade test's xLab.xml names the database xLab and the
    /// user xLab, so only the upgrade test uses that database.
    /// </summary>
    public class MigrateToxLab20Tests
    {
        /// <summary>
        /// set -e stops the script at the first failing step. The rm -rf runs on the overlay, so it
        /// hides the real folders only inside this mount namespace. The program then starts with
        /// just the two settings files and an old program file. 'C:\/Program Files' is a relative
        /// path, so it is created under the working directory ws/. exec makes mono take the shell's
        /// place.
        /// </summary>
        private const string Script = @"set -e
mount -t overlay overlay -o lowerdir=/usr/share,upperdir=$T/u,workdir=$T/w /usr/share
rm -rf /usr/share/TorsaLor /usr/share/xLabDataBackup /usr/share/xLabProgramBackup
mkdir -p /usr/share/TorsaLor/xLab /usr/share/TorsaLor/xQueryServer 'C:\/Program Files/TorsaLor/xLab/bin'
cp $T/xLab.xml /usr/share/TorsaLor/xLab/
cp $T/xQueryServer.xml /usr/share/TorsaLor/xQueryServer/
echo old > 'C:\/Program Files/TorsaLor/xLab/bin/xLab.exe'
echo $DISPLAY $XAUTHORITY
exec mono ""$BIN/MigrateToxLab20.exe""
";

        // The old database: one facility, version 19.10, and beside each kept row one orphan
        // (key 2 or 3, pointing at a missing parent 99) for the clean-up.
        private const string Seed = @"
INSERT INTO facilities (fid, fname, ftype) VALUES (1, 'Main Lab', 1);
INSERT INTO versions (ver_dt, ver_who, ver_major, ver_minor) VALUES ('2020-01-01', 'install', '19', '10');
INSERT INTO samples (s_id) VALUES (1);
INSERT INTO container (cont_idx, cont_sid) VALUES (1, 1), (2, 99);
INSERT INTO drugspecimenvalidity (dsv_idx) VALUES (1);
INSERT INTO drugspecimeninterp (dsvi_idx, dsvi_dsv_idx) VALUES (1, 1), (2, 99);
INSERT INTO devices (dev_id) VALUES (1);
INSERT INTO orders (o_id) VALUES (1);
INSERT INTO ooutlist (oo_idx, oo_devid, oo_oid) VALUES (1, 1, 1), (2, 99, 1), (3, 1, 99);
INSERT INTO soutlist (so_idx, so_devid) VALUES (1, 1), (2, 99);
INSERT INTO resultstatic (rs_id) VALUES (1);
INSERT INTO xrspr (x_idx, x_rs) VALUES (1, 1), (2, 99);
INSERT INTO refrngnum (refrng_id) VALUES (1);
INSERT INTO xrsref (x_refrng, x_rs) VALUES (1, 1), (99, 1);
INSERT INTO teststatic (ts_id) VALUES (1);
INSERT INTO xtspo (x_idx, x_pts) VALUES (1, 1), (2, 99);
";

        /// <summary>
        /// Written unchanged, and later compared exactly to show the program keeps this file as it
        /// was.
        /// </summary>
        private const string QueryServerXml = "<xQueryServer><qs><qsport>10010</qsport></qs></xQueryServer>";

        private static string XLabXml(string user_, string database_, string password_)
        {
            return "<xLab><db><url>127.0.0.1</url><user>" + user_ + "</user><database>" + database_ +
                "</database><port>3306</port><password>" + password_ + "</password></db></xLab>";
        }

        /// <summary>
        /// u and w are the overlay's upper and work folders, ws is the working directory and svc
        /// holds the service table. Each service named gets a file with status Running and an empty
        /// ExePath. The return value is the run folder that Start, Log and the asserts use.
        /// </summary>
        private static string NewRun(string xlabXml_, params string[] services_)
        {
            string t = TestUtil.NewTempDir();
            foreach (string d in new[] { "u", "w", "ws", "svc" })
                Directory.CreateDirectory(Path.Combine(t, d));
            File.WriteAllText(Path.Combine(t, "run.sh"), Script);
            File.WriteAllText(Path.Combine(t, "xLab.xml"), xlabXml_);
            File.WriteAllText(Path.Combine(t, "xQueryServer.xml"), QueryServerXml);
            foreach (string s in services_)
                File.WriteAllText(Path.Combine(t, "svc", s + ".service"), "DisplayName=" + s + "\nExePath=\nArguments=\nStatus=Running\n");
            return t;
        }

        private static Process Start(string t_, string httpProxy_ = "")
        {
            // setsid gives the run its own process group, which lets Stop end xvfb-run, Xvfb and
            // mono together.
            var psi = new ProcessStartInfo("setsid", "xvfb-run -a unshare -m sh " + Path.Combine(t_, "run.sh"))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Path.Combine(t_, "ws") };
            psi.EnvironmentVariables["T"] = t_;
            psi.EnvironmentVariables["BIN"] = TestUtil.Bin;
            // Without MONO_IOMAP the relative C:\/Program Files stays one folder (see the README).
            psi.EnvironmentVariables["MONO_IOMAP"] = "";
            // When empty, no proxy is set; only the upgrade test serves downloads.
            psi.EnvironmentVariables["http_proxy"] = httpProxy_;
            psi.EnvironmentVariables["SERVICE_MANAGER_DIR"] = Path.Combine(t_, "svc");
            return Process.Start(psi);
        }

        private static void Stop(Process app_)
        {
            // A negative pid after -- makes kill signal the whole process group. The 10 s wait
            // then lets the exit be collected.
            if (!app_.HasExited)
                Process.Start("kill", "-- -" + app_.Id).WaitForExit();
            app_.WaitForExit(10000);
        }

        // The shell reads what lies in folders whose names hold a backslash (the tests run with MONO_IOMAP=all).
        private static string Cat(string pattern_, string t_)
        {
            // The pattern lies outside the quotes, so the shell expands it; callers use ? for the
            // backslash in folder names. The 2>/dev/null || true part turns a missing file into an
            // empty string, so polling never throws.
            return TestUtil.Sh("cat \"$0\"/" + pattern_ + " 2>/dev/null || true", t_);
        }

        private static string Log(string t_)
        {
            // All install logs are joined together; the result stays empty until the program
            // writes one.
            return Cat("u/TorsaLor?installLog/*", t_);
        }

        private static void Xdo(string display_, string args_)
        {
            var psi = new ProcessStartInfo("xdotool", args_) { UseShellExecute = false };
            // display_ is the script's first output line, "$DISPLAY $XAUTHORITY", split at the
            // space.
            psi.EnvironmentVariables["DISPLAY"] = display_.Split(' ')[0];
            psi.EnvironmentVariables["XAUTHORITY"] = display_.Split(' ')[1];
            using (var p = Process.Start(psi))
                Assert.True(p.WaitForExit(60000) && p.ExitCode == 0, "xdotool " + args_);
        }

        private static void WaitFor(Func<bool> done_, string what_)
        {
            // Polls every 250 ms, up to 480 times (about 2 minutes). The assert then checks once
            // more, so the final state decides.
            for (int i = 0; i < 480 && !done_(); i++)
                Thread.Sleep(250);
            Assert.True(done_(), what_);
        }

        private static void Run(string connection_, string sql_)
        {
            using (var cn = new MySqlConnection(connection_))
            {
                cn.Open();
                // MySqlScript splits the text on its delimiter and runs each statement, which is
                // why the schema file plus Seed can go in one call.
                new MySqlScript(cn, sql_).Execute();
            }
        }

        private static string Scalar(string sql_)
        {
            // Always queries the xLab database that the upgrade test creates.
            using (var cn = new MySqlConnection(TestDb.ServerConnection + ";database=xLab"))
            {
                cn.Open();
                return Convert.ToString(new MySqlCommand(sql_, cn).ExecuteScalar());
            }
        }

        private static void Zip(string file_, string entry_, string text_)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file_));
            // ZipArchiveMode.Create builds a new archive holding one text entry. Each run uses a
            // fresh folder, so no file exists there yet.
            using (var archive = ZipFile.Open(file_, ZipArchiveMode.Create))
            using (var w = new StreamWriter(archive.CreateEntry(entry_).Open()))
                w.Write(text_);
        }

        [Fact]
        public void UpgradesTheServerAndItsDatabaseToVersion20()
        {
            // The database and the user that the upgrade test's xLab.xml names.
            string password = "CHANGE_ME";
            Run(TestDb.ServerConnection, "DROP DATABASE IF EXISTS xLab; CREATE DATABASE xLab;" +
                "CREATE OR REPLACE USER 'xLab'@'localhost' IDENTIFIED BY '" + password + "';" +
                "CREATE OR REPLACE USER 'xLab'@'127.0.0.1' IDENTIFIED BY '" + password + "';" +
                "GRANT ALL ON xLab.* TO 'xLab'@'localhost'; GRANT ALL ON xLab.* TO 'xLab'@'127.0.0.1';");
            // Loads the shipped schema and then Seed into the new database.
            Run(TestDb.ServerConnection + ";database=xLab", File.ReadAllText(Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "xlab.sql")) + Seed);

            // These services are listed as Running when the program starts.
            string t = NewRun(XLabXml("xLab", "xLab", password), "MYSQL_TORSALOR", "xEngine", "xDataServer");
            // Through the proxy python's server sees http://www.updates.example/downloads/..., which
            // it maps to the folder http:/www.updates.example/downloads/.
            string dl = Path.Combine(t, "dl", "http:", "www.updates.example", "downloads");
            // Each item reads "folder/zip:entry". For example, "xEngine/bin.zip:xEngine.exe" gives
            // dl/.../xEngine/Version20/Release/bin.zip, holding xEngine.exe with the text "xEngine
            // bin.zip 20". The asserts below look for that same text in the installed folders.
            foreach (var z in new[] { "xInstallUtils/utils.zip:utils.txt", "xQueryServer/xQueryServer.zip:QueryServer.exe",
                "xQueryServer/xUpdate.zip:xUpdate.exe", "xEngine/bin.zip:xEngine.exe", "xEngine/xUpdate.zip:xUpdate.exe",
                "xDataServer/DataServer.zip:DataServer.exe", "xLab/bin.zip:xLab.exe", "xLab/xUpdate.zip:xUpdate.exe" })
            {
                // Splitting on both '/' and ':' gives exactly three parts: folder, zip name and
                // entry name.
                string[] p = z.Split('/', ':');
                Zip(Path.Combine(dl, p[0], "Version20", "Release", p[1]), p[2], p[0] + " " + p[1] + " 20");
            }
            int httpPort = TestUtil.FreePort();
            var http = Process.Start(new ProcessStartInfo("python3", "-m http.server " + httpPort + " --bind 127.0.0.1 --directory " + Path.Combine(t, "dl"))
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // The proxy sends the program's download requests to the python server started above.
            var app = Start(t, "http://127.0.0.1:" + httpPort);
            try
            {
                // This line must be read before any Xdo call, because it carries the display and X
                // authority the program uses.
                string display = app.StandardOutput.ReadLine();
                WaitFor(() => Log(t).Contains("We will be installing Version 20 Workstation"), "confirmation screen");
                Thread.Sleep(1500);
                // Confirm: at (898, 261) in gb_Migration at (14, 36).
                Xdo(display, "search --sync --name \"^Migrate to xLab Version 20$\" mousemove --window %1 950 308 click 1");
                // The wait also ends on any Exception in the log, so a failed upgrade does not use
                // up the full polling time.
                WaitFor(() => Log(t).Contains("CLICK NEXT") || Log(t).Contains("Exception"), "end of the upgrade");
            }
            finally
            {
                // Runs even when a wait or click fails, so neither the program nor the HTTP server
                // is left running.
                Stop(app);
                http.Kill();
            }
            string log = Log(t);
            Assert.Contains("CLICK NEXT", log);
            Assert.DoesNotContain("Exception", log);

            // The newest version row must be 20.0.
            Assert.Equal("20.0", Scalar("SELECT CONCAT(ver_major, '.', ver_minor) FROM versions ORDER BY ver_dt DESC LIMIT 1"));
            // The seeded row has ver_id 1 (19.10), so ver_id 2 shows that a 19.11 row was added
            // before 20.0.
            Assert.Equal("19.11", Scalar("SELECT CONCAT(ver_major, '.', ver_minor) FROM versions WHERE ver_id = 2"));
            // Each table keeps only its row with key 1, which means the orphans were deleted. The
            // table name is part of both values, so a failure shows which table was wrong.
            foreach (string table in new[] { "container", "drugspecimeninterp", "ooutlist", "soutlist", "xrspr", "xrsref", "xtspo" })
                Assert.Equal(table + " 1", table + " " + Scalar("SELECT COUNT(*) FROM " + table));

            // The backup zip (moved into the data backup), the two backups, the downloads.
            string backup = Path.Combine(t, "u", "xLabDataBackup");
            // [0] throws if no backup zip was made.
            string zip = Directory.GetFiles(backup, "xLab-*.zip")[0];
            using (var archive = ZipFile.OpenRead(zip))
            using (var r = new StreamReader(archive.GetEntry("xLab.sql").Open()))
                Assert.Contains("INSERT INTO `versions` VALUES ('1','2020-01-01 00:00:00.000000','install','19','10'", r.ReadToEnd());
            Assert.Empty(Directory.GetFiles(Path.Combine(t, "u", "TorsaLor"), "*.zip"));
            Assert.Contains("<database>xLab</database>", File.ReadAllText(Path.Combine(backup, "xLab", "xLab.xml")));
            // The program backup keeps the old executable's content unchanged.
            Assert.Equal("old\n", File.ReadAllText(Path.Combine(t, "u", "xLabProgramBackup", "xLab", "bin", "xLab.exe")));
            Assert.Equal("xInstallUtils utils.zip 20", Cat("u/TorsaLor?redistributables/utils/utils.txt", t));
            // Renames the folder named C:\ under ws/ to C, so the Path.Combine reads below never
            // pass through a name that holds a backslash.
            TestUtil.Sh("mv \"$0/ws/C:\\\\\" \"$0/ws/C\"", t);
            string programs = Path.Combine(t, "ws", "C", "Program Files", "TorsaLor");
            Assert.Equal("xQueryServer xQueryServer.zip 20", File.ReadAllText(Path.Combine(programs, "xQueryServer", "bin", "QueryServer.exe")));
            Assert.Equal("xQueryServer xUpdate.zip 20", File.ReadAllText(Path.Combine(programs, "xQueryServer", "Updater", "xUpdate.exe")));
            Assert.Equal("xEngine bin.zip 20", File.ReadAllText(Path.Combine(programs, "xEngine", "bin", "xEngine.exe")));
            Assert.Equal("xEngine xUpdate.zip 20", File.ReadAllText(Path.Combine(programs, "xEngine", "Updater", "xUpdate.exe")));
            Assert.Equal("xDataServer DataServer.zip 20", File.ReadAllText(Path.Combine(programs, "xDataServer", "bin", "DataServer.exe")));
            Assert.Equal("xLab bin.zip 20", File.ReadAllText(Path.Combine(programs, "xLab", "bin", "xLab.exe")));
            Assert.Equal("xLab xUpdate.zip 20", File.ReadAllText(Path.Combine(programs, "xLab", "Updater", "xUpdate.exe")));

            // The settings: xQueryServer.xml kept, the others written for this machine.
            string data = Path.Combine(t, "u", "TorsaLor");
            // The settings the program writes are expected to name this machine.
            string host = Environment.MachineName;
            // An exact match shows the program left xQueryServer.xml as it was.
            Assert.Equal(QueryServerXml, File.ReadAllText(Path.Combine(data, "xQueryServer", "xQueryServer.xml")));
            Assert.Contains("<qsip>" + host + "</qsip>", File.ReadAllText(Path.Combine(data, "xQueryClient", "xQueryClient.xml")));
            string dataServer = File.ReadAllText(Path.Combine(data, "xDataServer", "xDataServer.xml"));
            Assert.Contains("<dsport>10000</dsport>", dataServer);
            Assert.Contains("<url>" + host + "</url>", dataServer);
            string xlab = File.ReadAllText(Path.Combine(data, "xLab", "xLab.xml"));
            Assert.Contains("<url>" + host + "</url>", xlab);
            Assert.Contains("<qsport>10010</qsport>", xlab);

            // The service QueryServer, installed and running.
            string service = File.ReadAllText(Path.Combine(t, "svc", "QueryServer.service"));
            // The service was registered with the same relative Program Files path the program
            // installed to.
            Assert.Contains("ExePath=C:\\/Program Files/TorsaLor/xQueryServer/bin/QueryServer.exe", service);
            Assert.Contains("Status=Running", service);
            // Cleanup runs only when every assert passes.
            TestUtil.Sh("rm -rf \"$0\"", t);
            Run(TestDb.ServerConnection, "DROP DATABASE xLab");
        }

        [Fact]
        public void FirstScreenExits1WithoutTheDatabaseServiceOrOnAVersion20Database()
        {
            // The database is already at version 20 and has one facility, so the only thing that
            // changes is whether the service is listed.
            using (var db = TestDb.XLab("upgrade023"))
            {
                db.Exec("INSERT INTO facilities (fid, fname, ftype) VALUES (1, 'Main Lab', 1)");
                db.Exec("INSERT INTO versions (ver_dt, ver_major, ver_minor) VALUES ('2021-01-01', '20', '0')");
                string xml = XLabXml(TestDb.User, db.Name, TestDb.Password + ";SslMode=Disabled");
                // The same run is tried first without MYSQL_TORSALOR in the service table, then
                // with it.
                foreach (bool service in new[] { false, true })
                {
                    string t = service ? NewRun(xml, "MYSQL_TORSALOR") : NewRun(xml);
                    ExitsOnTheErrorBox(t);
                    // Without the service the program stops before it reads the database.
                    Assert.Equal(service, Log(t).Contains("We will Update the current xLab DataBase to Version 20"));
                    TestUtil.Sh("rm -rf \"$0\"", t);
                }
            }
        }

        [Fact]
        public void FirstScreenExits1WhenTheDatabaseRefusesTheConnection()
        {
            // Appending -wrong to the password makes the server refuse the login. MYSQL_TORSALOR
            // is listed so the program gets past its service check.
            string t = NewRun(XLabXml(TestDb.User, "upgrade023_refused", TestDb.Password + "-wrong"), "MYSQL_TORSALOR");
            ExitsOnTheErrorBox(t);
            Assert.DoesNotContain("We will Update the current xLab DataBase to Version 20", Log(t));
            TestUtil.Sh("rm -rf \"$0\"", t);
        }

        /// <summary>
        /// Starts the program on run folder t_, answers its ERROR box with OK and expects exit 1.
        /// </summary>
        private static void ExitsOnTheErrorBox(string t_)
        {
            var app = Start(t_);
            try
            {
                string display = app.StandardOutput.ReadLine();
                // --sync waits for the ERROR window, and Return answers it with OK.
                Xdo(display, "search --sync --name ^ERROR$ key --window %1 Return");
                Assert.True(app.WaitForExit(30000), "OK ends the program");
                // Exit code 1 is what these first-screen failures must produce.
                Assert.Equal(1, app.ExitCode);
            }
            finally
            {
                // Skips the kill when the program has already exited, and only waits.
                Stop(app);
            }
        }
    }
}
