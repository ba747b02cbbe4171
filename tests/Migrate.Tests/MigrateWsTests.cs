/*
 * Drives the MigrateWsTo20 program end to end through its window. Each test writes run.sh from
 * Script and starts it under setsid, xvfb-run and unshare, so the program gets a private display
 * and a private mount namespace. The test then reads the display and X authority file from the
 * first line the script prints. Progress is watched through the log files the program writes under
 * u/BrameNias/installLog, and most wizard steps are driven with xdotool keys and clicks once the
 * log or a written file shows that the previous step is done. Files written under /usr/share land
 * in the overlay's upper folder u/, and files written relative to the working folder land in ws/,
 * so the final assertions read them there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Enterprise.Tests;
using Xunit;

namespace Migrate.Tests
{
    /// <summary>
    /// Runs MigrateWsTo20 as a user would, on a display of its own and in a mount namespace whose
    /// /usr/share is an overlay (what it writes there lands in u/); the downloads come from
    /// python3's http.server through http_proxy.
    /// </summary>
    public class MigrateWsTests
    {
        /// <summary>
        /// Run by sh inside the new mount namespace, with T set to the test folder and BIN to the
        /// build output. The overlay leaves the real /usr/share untouched, and the rm and mkdir
        /// give each run the same tree: an xLab.xml, and in the working folder ws a folder
        /// literally named C:\ holding Program Files/BrameNias/xLab/bin/xLab.exe. The echoed
        /// "$DISPLAY $XAUTHORITY" is the first line the tests read. set +e lets a failing mono
        /// still reach the mv, which renames C:\ to C, and the program's exit code is then passed
        /// on.
        /// </summary>
        private const string Script = @"set -e
mount -t overlay overlay -o lowerdir=/usr/share,upperdir=$T/u,workdir=$T/w /usr/share
rm -rf /usr/share/TorsaLor /usr/share/BrameNias /usr/share/xLabDataBackup /usr/share/xLabProgramBackup
mkdir -p /usr/share/TorsaLor/xLab 'C:\/Program Files/BrameNias/xLab/bin'
echo '<xLab/>' > /usr/share/TorsaLor/xLab/xLab.xml
echo old > 'C:\/Program Files/BrameNias/xLab/bin/xLab.exe'
echo $DISPLAY $XAUTHORITY
set +e
mono ""$BIN/MigrateWsTo20.exe""
rc=$?
mv 'C:\' C
exit $rc
";

        /// <summary>
        /// Writes a new zip at file_ with the single entry entry_ holding text_, creating the
        /// parent folders first; Create mode expects file_ not to exist yet.
        /// </summary>
        private static void Zip(string file_, string entry_, string text_)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file_));
            using (var archive = ZipFile.Open(file_, ZipArchiveMode.Create))
            using (var w = new StreamWriter(archive.CreateEntry(entry_).Open()))
                w.Write(text_);
        }

        /// <summary>
        /// Runs one xdotool command on the display described by display_, whose first word becomes
        /// DISPLAY and second XAUTHORITY. The command must end within 60 s, and with exit code 0
        /// unless checked_ is false; on a timeout ExitCode is never read because &amp;&amp; stops
        /// first.
        /// </summary>
        private static void Xdo(string display_, string args_, bool checked_ = true)
        {
            var psi = new ProcessStartInfo("xdotool", args_) { UseShellExecute = false };
            psi.EnvironmentVariables["DISPLAY"] = display_.Split(' ')[0];
            psi.EnvironmentVariables["XAUTHORITY"] = display_.Split(' ')[1];
            using (var p = Process.Start(psi))
                Assert.True(p.WaitForExit(60000) && (p.ExitCode == 0 || !checked_), "xdotool " + args_);
        }

        /// <summary>
        /// Polls done_ every 250 ms, at most 240 times (about 60 s), then checks it once more so a
        /// timeout fails with what_ as the message; after success the next key or click is delayed
        /// by a further 1.5 s.
        /// </summary>
        private static void WaitFor(Func<bool> done_, string what_)
        {
            for (int i = 0; i < 240 && !done_(); i++)
                Thread.Sleep(250);
            Assert.True(done_(), what_);
            Thread.Sleep(1500);
        }

        /// <summary>
        /// Joins the text of every file in the program's log folder, found in the overlay's upper
        /// folder because the program writes it under /usr/share; until the first log exists the
        /// result is empty, so Contains checks on it are simply false.
        /// </summary>
        private static string Log(string t_)
        {
            string dir = Path.Combine(t_, "u", "BrameNias", "installLog");
            return Directory.Exists(dir) ? string.Join("", Directory.GetFiles(dir).Select(File.ReadAllText)) : "";
        }

        [Fact]
        public void UpgradesTheWorkstationAfterAServerThatDoesNotAnswer()
        {
            // u and w are the overlay's upper and work folders, ws is the program's working folder
            // and svc the SERVICE_MANAGER_DIR that Start passes on.
            string t = TestUtil.NewTempDir();
            foreach (string d in new[] { "u", "w", "ws", "svc" })
                Directory.CreateDirectory(Path.Combine(t, d));
            // Through the proxy python's server sees http://downloads.example/downloads/..., which it
            // maps to the folder http:/downloads.example/downloads/.
            string dl = Path.Combine(t, "dl", "http:", "downloads.example", "downloads");
            // Each zip holds one entry with a known text, so the final asserts can tell which file
            // was unpacked where; bin.zip's entry lib/xLab.exe ends up as bin/lib/xLab.exe.
            Zip(Path.Combine(dl, "xInstallUtils", "Version20", "Release", "utils.zip"), "utils.txt", "utils 20");
            Zip(Path.Combine(dl, "xLab", "Version20", "Release", "bin.zip"), "lib/xLab.exe", "xLab 20");
            Zip(Path.Combine(dl, "xLab", "Version20", "Release", "xUpdate.zip"), "xUpdate.exe", "updater 20");
            File.WriteAllText(Path.Combine(t, "run.sh"), Script);
            int httpPort = TestUtil.FreePort();
            // Nothing in the test listens on deadPort, so the program's connection to it fails.
            int deadPort = TestUtil.FreePort();

            // python3 serves t/dl, and Start passes its address as http_proxy, so the program's
            // download requests reach it and are answered from the folders set up above.
            var http = Process.Start(new ProcessStartInfo("python3", "-m http.server " + httpPort + " --bind 127.0.0.1 --directory " + Path.Combine(t, "dl"))
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            var app = Start(t, "http://127.0.0.1:" + httpPort);
            try
            {
                // The script's first output line, "$DISPLAY $XAUTHORITY", which Xdo and Window
                // split.
                string display = app.StandardOutput.ReadLine();
                WaitFor(() => Log(t).Contains("We will be installing"), "confirmation screen");
                // search --sync waits until a window named Form1 exists and %1 is the first one
                // found; Tab then space confirms the install screen.
                Xdo(display, "search --sync --name Form1 key --window %1 Tab space");
                // The updater zip in redistributables is the sign that the downloads have
                // finished.
                WaitFor(() => File.Exists(Path.Combine(t, "u", "BrameNias", "redistributables", "xLab", "Updater", "xUpdate.zip")), "downloads");

                // Server URL, a port where nothing listens, the DataServer port, Next.
                Xdo(display, "mousemove --window %1 330 130 click 1 type 127.0.0.1".Replace("%1", Window(display)));
                // The line above clicked the server field and typed the address; each Tab moves to
                // the next field.
                Xdo(display, "key Tab type " + deadPort);
                Xdo(display, "key Tab type 10000");
                Xdo(display, "key Tab space");
                // The log line is the sign that the attempt on deadPort failed, and the missing
                // xml shows nothing was saved for a server that did not answer.
                WaitFor(() => Log(t).Contains("Failed!"), "connection failure");
                Assert.Contains("Connection to 127.0.0.1 on Port " + deadPort + " Failed!", Log(t));
                Assert.False(File.Exists(Path.Combine(t, "u", "TorsaLor", "xQueryClient", "xQueryClient.xml")));

                // The database port of MariaDB, Next, then Done.
                Xdo(display, "mousemove --window %1 330 130 click 1 key Tab ctrl+a BackSpace type 3306".Replace("%1", Window(display)));
                // The line above clicked the server field again, tabbed to the port and cleared
                // deadPort before typing 3306; two Tabs from there skip the DataServer field,
                // which keeps 10000, and reach Next.
                Xdo(display, "key Tab Tab space");
                // Both the connection message and the written xQueryClient.xml are awaited, since
                // the xml files are what is checked after the run.
                WaitFor(() => Log(t).Contains("Connected to xLab Server") && File.Exists(Path.Combine(t, "u", "TorsaLor", "xQueryClient", "xQueryClient.xml")), "xml files");
                // Clicks Done; xdotool's exit code is not checked for this click.
                Xdo(display, "mousemove --window %1 900 277 click 1".Replace("%1", Window(display)), false);
                Assert.True(app.WaitForExit(30000), "Done closes the program");
                Assert.Equal(0, app.ExitCode);
            }
            finally
            {
                // Runs only when the program is still up. setsid in Start made the started process
                // lead its own process group, so kill with the negative id stops the display
                // server and the program along with it.
                if (!app.HasExited)
                    Process.Start("kill", "-- -" + app.Id).WaitForExit();
                http.Kill();
            }

            // The settings were written under /usr/share/TorsaLor, so they are read from u/.
            string client = File.ReadAllText(Path.Combine(t, "u", "TorsaLor", "xQueryClient", "xQueryClient.xml"));
            Assert.Contains("<qsip>127.0.0.1</qsip>", client);
            // qsport is 10010 in both files, not the 10000 typed into the DataServer field.
            Assert.Contains("<qsport>10010</qsport>", client);
            string xlab = File.ReadAllText(Path.Combine(t, "u", "TorsaLor", "xLab", "xLab.xml"));
            Assert.Contains("<url>127.0.0.1</url>", xlab);
            Assert.Contains("<port>3306</port>", xlab);
            Assert.Contains("<qsport>10010</qsport>", xlab);
            // The program files were written under the working folder's C:\, which the script
            // renamed to C.
            string programs = Path.Combine(t, "ws", "C", "Program Files", "BrameNias", "xLab");
            Assert.Equal("xLab 20", File.ReadAllText(Path.Combine(programs, "bin", "lib", "xLab.exe")));
            Assert.Equal("updater 20", File.ReadAllText(Path.Combine(programs, "Updater", "xUpdate.exe")));
            Assert.Equal("utils 20", File.ReadAllText(Path.Combine(t, "u", "BrameNias", "redistributables", "utils", "utils.txt")));
            // The backups land in u/ as well; echo added the trailing newline to each file the
            // script created.
            Assert.Equal("old\n", File.ReadAllText(Path.Combine(t, "u", "xLabProgramBackup", "xLab", "bin", "xLab.exe")));
            Assert.Equal("<xLab/>\n", File.ReadAllText(Path.Combine(t, "u", "xLabDataBackup", "xLab", "xLab.xml")));
            // Reached only when every assertion passed, so a failing run leaves t on disk.
            Directory.Delete(t, true);
        }

        [Fact]
        public void StopsWhenTheBackupOfASubfolderFails()
        {
            string t = TestUtil.NewTempDir();
            foreach (string d in new[] { "u", "w", "ws", "svc" })
                Directory.CreateDirectory(Path.Combine(t, d));
            // A backup left from an earlier run: the copy of xLab/xLab.xml finds its file there.
            File.WriteAllText(Path.Combine(t, "run.sh"), Script.Replace("echo $DISPLAY", "mkdir -p /usr/share/xLabDataBackup/xLab\necho kept > /usr/share/xLabDataBackup/xLab/xLab.xml\necho $DISPLAY"));
            // An empty http_proxy; no download server is started for this test.
            var app = Start(t, "");
            try
            {
                string display = app.StandardOutput.ReadLine();
                WaitFor(() => Log(t).Contains("We will be installing"), "confirmation screen");
                Xdo(display, "search --sync --name Form1 key --window %1 Tab space");
                // After the failed backup the program must stop: the log may not reach the copy of
                // the program folder.
                WaitFor(() => Log(t).Contains("Exception Cloning Directory"), "the backup error");
                Assert.DoesNotContain("Copying BrameNias Program Directory", Log(t));
            }
            finally
            {
                if (!app.HasExited)
                    Process.Start("kill", "-- -" + app.Id).WaitForExit();
            }
            // The backup file left from the earlier run was not overwritten.
            Assert.Equal("kept\n", File.ReadAllText(Path.Combine(t, "u", "xLabDataBackup", "xLab", "xLab.xml")));
            TestUtil.Sh("rm -rf \"$0\"", t);
        }

        [Fact]
        public void ConfirmDoesNothingWithoutTheWorkstation()
        {
            string t = TestUtil.NewTempDir();
            foreach (string d in new[] { "u", "w", "ws", "svc" })
                Directory.CreateDirectory(Path.Combine(t, d));
            // Dropping the echo leaves bin/ without xLab.exe, which the test expects the program
            // to report as a missing workstation.
            File.WriteAllText(Path.Combine(t, "run.sh"), Script.Replace("echo old > 'C:\\/Program Files/BrameNias/xLab/bin/xLab.exe'\n", ""));
            var app = Start(t, "");
            try
            {
                string display = app.StandardOutput.ReadLine();
                // The program logs the missing workstation before the confirmation is pressed.
                WaitFor(() => Log(t).Contains("xLab Workstation does not exist"), "the missing workstation");
                Xdo(display, "search --sync --name Form1 key --window %1 Tab space");
                // Nothing is logged when nothing happens, so there is no line to wait for; a fixed
                // 3 s pause comes before checking that no copy step was logged.
                Thread.Sleep(3000);
                Assert.DoesNotContain("Copying", Log(t));
            }
            finally
            {
                if (!app.HasExited)
                    Process.Start("kill", "-- -" + app.Id).WaitForExit();
            }
            TestUtil.Sh("rm -rf \"$0\"", t);
        }

        /// <summary>
        /// Runs t_/run.sh in its own mount namespace on a display of its own, from t_/ws.
        /// </summary>
        private static Process Start(string t_, string httpProxy_)
        {
            // setsid gives the chain its own session and process group for the kill in the tests,
            // xvfb-run -a picks a free display number, and unshare -m keeps the overlay mount made
            // in run.sh inside sh's own mount namespace.
            var psi = new ProcessStartInfo("setsid", "xvfb-run -a unshare -m sh " + Path.Combine(t_, "run.sh"))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Path.Combine(t_, "ws") };
            // run.sh reads T and BIN; http_proxy is empty when a test starts no download server.
            psi.EnvironmentVariables["T"] = t_;
            psi.EnvironmentVariables["BIN"] = TestUtil.Bin;
            psi.EnvironmentVariables["MONO_IOMAP"] = "";
            psi.EnvironmentVariables["http_proxy"] = httpProxy_;
            psi.EnvironmentVariables["SERVICE_MANAGER_DIR"] = Path.Combine(t_, "svc");
            return Process.Start(psi);
        }

        /// <summary>
        /// Returns the id of the first Form1 window on the display. Commands without a search of
        /// their own get %1 replaced by this id, since they have nothing else to fill %1.
        /// </summary>
        private static string Window(string display_)
        {
            var psi = new ProcessStartInfo("xdotool", "search --name Form1") { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["DISPLAY"] = display_.Split(' ')[0];
            psi.EnvironmentVariables["XAUTHORITY"] = display_.Split(' ')[1];
            using (var p = Process.Start(psi))
                return p.StandardOutput.ReadToEnd().Split('\n')[0].Trim();
        }
    }
}
