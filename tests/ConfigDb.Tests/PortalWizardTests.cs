/*
 * End-to-end tests of xPortalInstallUI.exe, run on a virtual X display and driven with xdotool.
 * The TlsListener class fixture gives every test of the class one openssl server and one
 * certificate store. xUnit makes a new instance for each test, so each test gets its own folder
 * m_t. RunWizard builds SQLite databases under an overlay-mounted /usr/share and starts the
 * wizard, then hands control to the test's drive action. Every step waits through WaitFor, which
 * polls window titles and the wizard's log. After the wizard exits, the test checks the databases,
 * the log and the service file left under m_t.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Enterprise.Tests;
using Xunit;

namespace ConfigDb.Tests
{
    /// <summary>
    /// A loopback TLS listener (openssl s_server) with a self-signed certificate for localhost,
    /// trusted by Mono in a private store (XDG_CONFIG_HOME, filled by cert-sync --user).
    /// </summary>
    public sealed class TlsListener : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Dir and Port are ready when
        /// openssl needs them.
        /// </summary>
        public readonly string Dir = TestUtil.NewTempDir();
        public readonly int Port = TestUtil.FreePort();
        private readonly Process m_server;

        public TlsListener()
        {
            // Dir is passed as $0. This makes a key and a one-day self-signed certificate for
            // localhost, then adds the certificate to Mono's user store under Dir/cfg. RunWizard
            // points XDG_CONFIG_HOME there, so the wizard trusts the handshake. Sh throws if any
            // step fails.
            TestUtil.Sh("cd \"$0\" && openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost " +
                "-addext subjectAltName=DNS:localhost -keyout portal.key -out portal.crt 2>/dev/null && " +
                "XDG_CONFIG_HOME=\"$0/cfg\" cert-sync --user portal.crt", Dir);
            m_server = Process.Start(new ProcessStartInfo("openssl", "s_server -www -accept 127.0.0.1:" + Port + " -cert portal.crt -key portal.key")
                { UseShellExecute = false, WorkingDirectory = Dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            Assert.True(TestUtil.WaitForPort(Port, m_server), "openssl s_server");
        }

        public void Dispose()
        {
            // The server is waited for so that it has exited before its folder is deleted.
            m_server.Kill();
            m_server.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Runs xPortalInstallUI.exe as a user would, on a display of its own and in a mount namespace
    /// whose /usr/share is an overlay (what it writes there lands in u/), and drives it with xdotool:
    /// Test against the TLS listener, Next, the folder picked in the folder dialog, Finish or Cancel.
    /// </summary>
    public class PortalWizardTests : IClassFixture<TlsListener>
    {
        /// <summary>
        /// Stored in MariaDB and in the ini with braces. The assertions compare the databases
        /// against it with the braces trimmed.
        /// </summary>
        private const string Client = "{6b1f3c2a-5d4e-4f60-9a7b-8c9d0e1f2a3b}";
        /// <summary>
        /// The ini's client lines without a ClientUID line. Each test appends a ClientUID line or
        /// leaves it out.
        /// </summary>
        private const string Ini = "ClientId=C1\nClientName=Clinic\nClientAddr1=1 Main St\nClientAddr2=Suite 2\nClientCity=Springfield\nClientState=IL\nClientZip=62701\n";

        // xPortal.db from 003's schema (plus $SQL), xEngine.db with the portal client module and its socket connector.
        private const string Script = @"set -e
mount -t overlay overlay -o lowerdir=/usr/share,upperdir=$T/u,workdir=$T/w /usr/share
rm -rf /usr/share/TorsaLor/xPortal
mkdir -p /usr/share/TorsaLor/xPortal/xEngine
(cat $ROOT/003_xPortalDbConfig/sql/xPortal.sql; echo ""$SQL"") | sqlite3 /usr/share/TorsaLor/xPortal/xPortal.db
(cat $ROOT/035_xEngine/sql/xEngine.sql; echo ""$XENGINE"") | sqlite3 /usr/share/TorsaLor/xPortal/xEngine/xEngine.db
echo $DISPLAY $XAUTHORITY
set +e
mono $ROOT/bin/xPortalInstallUI.exe
";
        /// <summary>
        /// The module rows start with a zero UID and the old host and port 1. AssertNothingWritten
        /// expects exactly these afterwards; the successful run expects them replaced.
        /// </summary>
        private const string XEngine = @"insert into module values ('tpmxPortalClient','00000000-0000-0000-0000-000000000000','tpm','xPortalClient'),
            ('cnxPortalClient','11111111-1111-1111-1111-111111111111','connector','socket');
            insert into param values ('cnxPortalClient','host_name','old.example'),('cnxPortalClient','port_number','1');";

        private readonly TlsListener m_tls;
        /// <summary>
        /// Holds u and w (the overlay's upper and work folders), svc (the service files) and home.
        /// </summary>
        private readonly string m_t = TestUtil.NewTempDir();
        /// <summary>
        /// The script's first output line: the display name, a space, then the XAUTHORITY path.
        /// RunWizard sets it and Xdo reads it.
        /// </summary>
        private string m_display;

        public PortalWizardTests(TlsListener tls_)
        {
            m_tls = tls_;
            foreach (string d in new[] { "u", "w", "svc", "home/Desktop/setup" })
                Directory.CreateDirectory(Path.Combine(m_t, d));
            // Written in the key=value format ServiceTable reads, with Status=Running.
            // SERVICE_MANAGER_DIR points at svc, so the successful run can check that the wizard
            // left the service Stopped.
            File.WriteAllText(Path.Combine(m_t, "svc", "xPortalxEngine.service"), "DisplayName=xPortal xEngine\nExePath=/opt/xPortal/xEngine.exe\nArguments=\nStatus=Running\n");
        }

        [Fact]
        public void TestThenNextConfiguresTheClientFromTheFolder()
        {
            using (var db = TestDb.XLab("portalwiz"))
            {
                // The rows the compendium command reads for client C1: two tests, one row each of
                // race, billing type, relationship, medication, ICD code and physician.
                db.Exec("INSERT INTO sysparms (sys_key, sys_string) VALUES ('DateFormat', 'MM/dd/yyyy'), ('TimeFormat', '24 hour');" +
                    "INSERT INTO teststatic (ts_id, ts_code, ts_name) VALUES (1, 'GLU', 'Glucose'), (2, 'NA', 'Sodium');" +
                    "INSERT INTO racestatic (sr_code, sr_desc, sr_type) VALUES ('W', 'White', 0);" +
                    "INSERT INTO billingtype (bt_code, bt_description) VALUES ('INS', 'Insurance');" +
                    "INSERT INTO relationships (rel_code) VALUES ('Self');" +
                    "INSERT INTO medication (pmed_name) VALUES ('Aspirin');" +
                    "INSERT INTO xPortalClient (ClientId, ServerUid, ClientUid) VALUES ('C1', '{0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d}', '" + Client + "');" +
                    "INSERT INTO xPortalClientCompendium (clientUid, testid, `order`) VALUES ('" + Client + "', 2, 2), ('" + Client + "', 1, 1);" +
                    "INSERT INTO xportalphysicians (clientUid, PhysicianId, PhysicianCode, PhysicianLastName) VALUES ('" + Client + "', 7, 'D7', 'Doe');" +
                    "INSERT INTO xportalicd (ClientUid, Code, Description) VALUES ('" + Client + "', 'E11', 'Diabetes');");
                // Examples.exe compendium writes into the setup folder that PickFolder later
                // chooses. A nonzero exit fails the test with the program's output.
                RunResult c = TestUtil.Run("Examples.exe", new[] { "compendium", Path.Combine(m_t, "home", "Desktop", "setup"), db.Connection });
                Assert.True(c.ExitCode == 0, c.ToString());
            }
            // Written after the compendium run, with the ClientUID line, into the same folder.
            File.WriteAllText(Path.Combine(m_t, "home", "Desktop", "setup", "xPortalClient_Install.ini"), Ini + "ClientUID=" + Client + "\n");
            // Nothing listens here, so the first Test must be refused.
            int deadPort = TestUtil.FreePort();

            int rc = RunWizard("", () =>
            {
                // A port where nothing listens: the socket's error, and no Next.
                Test(deadPort, true);
                // The log line names the address and the socket's error text. Next stays hidden
                // after the refusal.
                WaitFor(() => Log().Contains("Error Message: 127.0.0.1:" + deadPort + ": Connection refused"), "refused");
                Assert.Empty(Visible("^Next$"));
                // No first_ here, because after a Test the focus is already on the Test button.
                Test(m_tls.Port);
                WaitFor(() => Visible("^Next$").Any(), "Next after the TLS handshake");
                Click("^Next$");
                PickFolder();
                WaitFor(() => Visible("^Finish$").Any(), "Finish");
                // Finish ends the program, so xdotool's exit status is not checked.
                Click("^Finish$", true);
            });

            Assert.True(rc == 0, Log());
            // Files the wizard writes to /usr/share land in the overlay's upper folder u. The
            // script made both databases after the mount, so they are read from there.
            string xp = Path.Combine(m_t, "u", "TorsaLor", "xPortal", "xPortal.db");
            string xe = Path.Combine(m_t, "u", "TorsaLor", "xPortal", "xEngine", "xEngine.db");
            // The ini's seven client values, in column order.
            Assert.Equal("C1|Clinic|1 Main St|Suite 2|Springfield|IL|62701", Sqlite.Exec(xp, "select * from ClientInfo;"));
            Assert.Equal(Client.Trim('{', '}'), Sqlite.Info(xp, "xPortal_Uid"));
            // The setup folder sets the starting MRN and visit ID from the client ID C1.
            Assert.Equal("is_initialized=true,last_seq=1,starting_mrn=C1-2000001,starting_visitId=C1-2000001",
                Sqlite.Exec(xp, "select group_concat(name||'='||value) from (select * from param where module_name='xPortal' order by name);"));
            Assert.Equal("1 GLU,2 NA", Sqlite.Exec(xp, "select group_concat(ts_order||' '||ts_code) from (select * from systests order by ts_order);"));
            Assert.Equal("INS|W|Self|Aspirin|E11|7 Doe", Sqlite.Exec(xp, "select (select group_concat(code) from billingtype)||'|'||(select group_concat(sr_code) from races)||'|'||" +
                "(select group_concat(code) from relationships)||'|'||(select group_concat(med_name) from medications)||'|'||(select group_concat(icd_code) from icd)||'|'||" +
                "(select group_concat(physician_id||' '||physician_lname) from physicians);"));
            Assert.Equal(Client.Trim('{', '}'), Sqlite.Exec(xe, "select module_uid from module where module_name='tpmxPortalClient';"));
            // The connector now points at localhost and the TLS port, the last one tested, not the
            // refused one.
            Assert.Equal("host_name=localhost,port_number=" + m_tls.Port, Sqlite.Exec(xe, "select group_concat(name||'='||value) from (select * from param order by name);"));
            // The file started as Running, so this shows the wizard stopped the service.
            Assert.Contains("Status=Stopped", File.ReadAllText(Path.Combine(m_t, "svc", "xPortalxEngine.service")));
            Directory.Delete(m_t, true);
        }

        [Fact]
        public void IniWithoutClientUidStoresNothing()
        {
            // Written without a ClientUID line.
            File.WriteAllText(Path.Combine(m_t, "home", "Desktop", "setup", "xPortalClient_Install.ini"), Ini);
            int rc = RunWizard("", () =>
            {
                Test(m_tls.Port, true);
                WaitFor(() => Visible("^Next$").Any(), "Next");
                Click("^Next$");
                PickFolder();
                WaitFor(() => Log().Contains("Exception: "), "the ini's error");
                // Next again reads the folder again.
                Click("^Next$");
                PickFolder();
                // Two lines ending in the read message prove the second Next read the folder
                // again.
                WaitFor(() => Log().Split('\n').Count(l => l.EndsWith("Reading xPortalClient_Install.ini File")) == 2, "the ini read again");
                Click("^Cancel$", true);
            });

            // Cancel makes the wizard exit with 1.
            Assert.True(rc == 1, Log());
            AssertNothingWritten("");
        }

        [Fact]
        public void NextOnceClientInfoExistsWritesNothing()
        {
            // Put into xPortal.db through $SQL before the wizard starts, so the client already has
            // a ClientInfo row.
            const string sql = "insert into ClientInfo(clientId) values('C1');";
            int rc = RunWizard(sql, () =>
            {
                Test(m_tls.Port, true);
                WaitFor(() => Visible("^Next$").Any(), "Next");
                Click("^Next$");
                WaitFor(() => Log().Contains("This xPortal Client has already been initialized"), "already initialized");
                // No folder dialog opens for an initialized client.
                Assert.Empty(Visible("^Browse.For.Folder$"));
                Click("^Cancel$", true);
            });

            Assert.True(rc == 1, Log());
            // Only the client ID from the SQL above, with its other columns empty.
            AssertNothingWritten("C1||||||");
        }

        [Fact]
        public void FolderWithoutCompendiumLeavesNoClientInfo()
        {
            // The setup folder has the ini but no compendium run, so updating the configuration
            // fails.
            File.WriteAllText(Path.Combine(m_t, "home", "Desktop", "setup", "xPortalClient_Install.ini"), Ini + "ClientUID=" + Client + "\n");
            int rc = RunWizard("", () =>
            {
                Test(m_tls.Port, true);
                WaitFor(() => Visible("^Next$").Any(), "Next");
                Click("^Next$");
                PickFolder();
                WaitFor(() => Log().Contains("Failed to Update Configuration"), "the missing compendium");
                // Next again asks for the folder again, not "already initialized", and comes to the
                // same step.
                Click("^Next$");
                PickFolder();
                WaitFor(() => Log().Split('\n').Count(l => l.Contains("Failed to Update Configuration")) == 2, "the same step again");
                Click("^Cancel$", true);
            });

            Assert.True(rc == 1, Log());
            // The failed update leaves ClientInfo empty.
            Assert.Equal("", Sqlite.Exec(Path.Combine(m_t, "u", "TorsaLor", "xPortal", "xPortal.db"), "select * from ClientInfo;"));
            Directory.Delete(m_t, true);
        }

        /// <summary>
        /// The ClientInfo rows are as given, param is empty, the uid info is still Guid.Empty, and
        /// the xEngine rows are exactly as XEngine inserted them. The folder is deleted only when
        /// every assertion holds.
        /// </summary>
        private void AssertNothingWritten(string clientInfo_)
        {
            string xp = Path.Combine(m_t, "u", "TorsaLor", "xPortal", "xPortal.db");
            Assert.Equal(clientInfo_, Sqlite.Exec(xp, "select * from ClientInfo;"));
            Assert.Equal("", Sqlite.Exec(xp, "select * from param;"));
            Assert.Equal(Guid.Empty.ToString(), Sqlite.Info(xp, "xPortal_Uid"));
            Assert.Equal("host_name=old.example,port_number=1|00000000-0000-0000-0000-000000000000", Sqlite.Exec(Path.Combine(m_t, "u", "TorsaLor", "xPortal", "xEngine", "xEngine.db"),
                "select group_concat(name||'='||value)||'|'||(select module_uid from module where module_name='tpmxPortalClient') from (select * from param order by name);"));
            Directory.Delete(m_t, true);
        }

        /// <summary>
        /// Starts the wizard, runs drive_ against its window, and returns its exit code.
        /// </summary>
        private int RunWizard(string sql_, Action drive_)
        {
            File.WriteAllText(Path.Combine(m_t, "run.sh"), Script);
            // setsid puts the run in a new process group, which the finally block kills as a
            // whole. xvfb-run -a picks a free display number. unshare -m gives a private mount
            // namespace, so the overlay exists only for this run.
            var psi = new ProcessStartInfo("setsid", "xvfb-run -a unshare -m sh " + Path.Combine(m_t, "run.sh"))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            // T, ROOT, SQL and XENGINE are read by the script.
            psi.EnvironmentVariables["T"] = m_t;
            psi.EnvironmentVariables["ROOT"] = TestUtil.Root;
            psi.EnvironmentVariables["SQL"] = sql_;
            psi.EnvironmentVariables["XENGINE"] = XEngine;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The folder dialog's Desktop is then m_t/home/Desktop, whose last folder is setup.
            psi.EnvironmentVariables["HOME"] = Path.Combine(m_t, "home");
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(m_tls.Dir, "cfg");
            psi.EnvironmentVariables["SERVICE_MANAGER_DIR"] = Path.Combine(m_t, "svc");
            var app = Process.Start(psi);
            try
            {
                // This is the script's echo line. set -e stops the script before it if the mount
                // or a database step fails.
                m_display = app.StandardOutput.ReadLine();
                WaitFor(() => Visible("^xPortal.Configuration.Wizard$").Any(), "the wizard");
                drive_();
                // The wizard must close within 30 s after the drive action ends.
                Assert.True(app.WaitForExit(30000), "the wizard closes");
                return app.ExitCode;
            }
            finally
            {
                // Kills the whole group, for example after an assertion inside drive_ throws. The
                // negative id names the process group.
                if (!app.HasExited)
                    Process.Start("kill", "-- -" + app.Id).WaitForExit();
            }
        }

        /// <summary>
        /// Host localhost and the port in their boxes, then Test. The wizard opens with the focus in
        /// the host box; after a Test the focus is on Test, and the port box comes before the host box.
        /// </summary>
        private void Test(int port_, bool first_ = false)
        {
            Xdo("windowfocus --sync " + Visible("^xPortal.Configuration.Wizard$")[0]);
            if (first_)
                Xdo("key Tab");
            // ctrl+a and BackSpace clear the box before typing.
            Xdo("key shift+Tab ctrl+a BackSpace type localhost");
            Xdo("key shift+Tab ctrl+a BackSpace type " + port_);
            Click("^Test$");
        }

        /// <summary>
        /// In the folder dialog: a click in the folder tree, End (the last folder on the Desktop,
        /// HOME/Desktop/setup), OK.
        /// </summary>
        private void PickFolder()
        {
            WaitFor(() => Visible("^Browse.For.Folder$").Any(), "the folder dialog");
            // A click inside the dialog at 150,200 focuses the folder tree so End acts on it. The
            // sleeps let the dialog update before the next key.
            Xdo("mousemove --window " + Visible("^Browse.For.Folder$")[0] + " 150 200 click 1");
            Thread.Sleep(500);
            Xdo("key End");
            Thread.Sleep(500);
            Click("^OK$");
        }

        /// <summary>
        /// Clicks the button; one that ends the program leaves xdotool without its window (exit 1).
        /// </summary>
        private void Click(string name_, bool closes_ = false)
        {
            // %1 is the first window the search found.
            Xdo("search --onlyvisible --name " + name_ + " mousemove --window %1 10 10 click 1", !closes_);
        }

        private string[] Visible(string name_)
        {
            // Unchecked, because xdotool search exits nonzero when it finds nothing; the result is
            // then an empty array. Otherwise it has one window id per line.
            return Xdo("search --onlyvisible --name " + name_, false).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private string Xdo(string args_, bool checked_ = true)
        {
            var psi = new ProcessStartInfo("xdotool", args_) { UseShellExecute = false, RedirectStandardOutput = true };
            // The first word of the script's echo line is DISPLAY, the second is XAUTHORITY.
            psi.EnvironmentVariables["DISPLAY"] = m_display.Split(' ')[0];
            psi.EnvironmentVariables["XAUTHORITY"] = m_display.Split(' ')[1];
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                // A run that takes longer than 60 s fails the assertion. A nonzero exit fails it
                // only when checked_ is true.
                Assert.True(p.WaitForExit(60000) && (p.ExitCode == 0 || !checked_), "xdotool " + args_);
                return output;
            }
        }

        private string Log()
        {
            string log = Path.Combine(m_t, "u", "TorsaLor", "xPortal", "xPortal.log");
            // Empty until the wizard creates the log under u.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        private static void WaitFor(Func<bool> done_, string what_)
        {
            // At most 120 polls 250 ms apart, so about 30 s. A failed wait asserts with what_.
            for (int i = 0; i < 120 && !done_(); i++)
                Thread.Sleep(250);
            Assert.True(done_(), what_);
            // The pause gives the window time to settle before the next key or click.
            Thread.Sleep(500);
        }
    }
}
