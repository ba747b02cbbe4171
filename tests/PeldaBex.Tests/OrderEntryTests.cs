/*
 * Runs the Examples.exe sample and login jobs as child processes against a seeded database and a
 * query server, then checks both what they print and the rows they leave behind. The constructor
 * loads the seed rows and then starts the server. Each Run call starts a fresh shell whose client
 * config only that child sees. Dispose stops the server and drops the database. xUnit builds a new
 * instance for each test, so every test gets its own database and port.
 */
using System;
using System.Diagnostics;
using System.IO;
using Enterprise.Tests;
using Xunit;

namespace PeldaBex.Tests
{
    /// <summary>
    /// The examples' sample and login jobs (mono bin/Examples.exe) through the query-server stand-in,
    /// on a database made from 033_peldaBex/sql/xlab.sql, PersistentRows.sql and OrderEntryRows.sql.
    /// Each run has a /usr/share of its own (an overlay in its own mount namespace) whose
    /// xQueryClient.xml names this test's server.
    /// </summary>
    public sealed class OrderEntryTests : IDisposable
    {
        /// <summary>
        /// set -e stops the script if the mount or the config write fails, so Examples.exe never
        /// runs against the shared /usr/share. exec replaces the shell, so the exit code the test
        /// reads is the program's own.
        /// </summary>
        private const string Script = @"set -e
mount -t overlay overlay -o lowerdir=/usr/share,upperdir=$T/u,workdir=$T/w /usr/share
mkdir -p /usr/share/TorsaLor/xQueryClient
echo ""<xQueryClient><qs><qsip>127.0.0.1</qsip><qsport>$QSPORT</qsport></qs></xQueryClient>"" > /usr/share/TorsaLor/xQueryClient/xQueryClient.xml
exec mono ""$BIN/Examples.exe"" ""$@""
";
        private readonly TestDb m_db = TestDb.XLab("orderentry");
        /// <summary>
        /// The same port is given to the server and, through QSPORT, to the client config each run
        /// writes.
        /// </summary>
        private readonly int m_port = TestUtil.FreePort();
        private readonly Process m_server;

        public OrderEntryTests()
        {
            // PersistentRows.sql loads before OrderEntryRows.sql, and the server starts last, so
            // it serves an already seeded database.
            m_db.LoadScript(Path.Combine(TestUtil.Root, "tests", "PeldaBex.Tests", "PersistentRows.sql"));
            m_db.LoadScript(Path.Combine(TestUtil.Root, "tests", "PeldaBex.Tests", "OrderEntryRows.sql"));
            m_server = m_db.StartQueryServer(m_port);
        }

        /// <summary>
        /// Gives each run its own temp dir holding the overlay's upper and work directories plus
        /// the script, starts it under unshare -m, and waits up to 120 seconds. The arguments are
        /// joined with plain spaces and no quoting, so an argument must not contain a space.
        /// args_[0] labels the result.
        /// </summary>
        private RunResult Run(params string[] args_)
        {
            string t = TestUtil.NewTempDir();
            Directory.CreateDirectory(Path.Combine(t, "u"));
            Directory.CreateDirectory(Path.Combine(t, "w"));
            File.WriteAllText(Path.Combine(t, "run.sh"), Script);
            var psi = new ProcessStartInfo("unshare", "-m sh " + Path.Combine(t, "run.sh") + " " + string.Join(" ", args_))
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // T, BIN and QSPORT are the variables the script expands. MONO_IOMAP=all lets Mono
            // resolve file paths regardless of case or separator style.
            psi.EnvironmentVariables["T"] = t;
            psi.EnvironmentVariables["BIN"] = TestUtil.Bin;
            psi.EnvironmentVariables["QSPORT"] = m_port.ToString();
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // Closing stdin makes any prompt read end-of-file at once instead of waiting for
                // the timeout.
                p.StandardInput.Close();
                return TestUtil.Finish(p, "Examples.exe " + args_[0], 120000);
            }
        }

        private string Scalar(string sql_)
        {
            // Converting to a string lets every check compare text, for example COUNT(*) = 2
            // becomes "2".
            return Convert.ToString(m_db.Scalar(sql_));
        }

        [Fact]
        public void SampleIsEnteredNumberedAndLockedOnce()
        {
            RunResult r = Run("sample", "L1", "GLU", "NA");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("mrn 5001, visit 701, accession 1001", r.Output);
            Assert.Contains("container 301\ncontainer 302\ncup 11\ncup 12\n", r.Output);
            Assert.Contains("locked by user 1", r.Output);
            Assert.Contains("user 2 refused: locked by user 1", r.Output);
            Assert.Contains("released: locked False", r.Output);
            // Beyond the printed output, these queries confirm the sample is tied to visit 701,
            // both orders got containers, and the lock row was removed on release.
            Assert.Equal("701", Scalar("SELECT s_visit FROM samples WHERE s_accno = '1001'"));
            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM orders WHERE o_vid = '701' AND o_containerid IS NOT NULL"));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM soutlist"));
            Assert.Equal("3", Scalar("SELECT COUNT(*) FROM cresults WHERE cr_rid IS NOT NULL"));
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM locking"));

            // A test ordered twice is refused before anything is written.
            r = Run("sample", "L1", "NA", "NA");
            // Exit code 2 signals refusal, and the single patient row shows the second run wrote
            // nothing.
            Assert.Equal(2, r.ExitCode);
            Assert.Contains("test NA not added: DuplicateTest", r.Output);
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM patient"));
        }

        [Fact]
        public void NumbersAlreadyInUseAreSkipped()
        {
            // Counters behind the stored numbers, as after an import.
            m_db.Exec("INSERT INTO visit (v_id) VALUES ('701'); INSERT INTO container (cont_id) VALUES ('301');"
                + "INSERT INTO cups (cup_id, cup_wid) VALUES ('11', 1)");
            // Only GLU is ordered, so one container and one cup are needed. The pre-inserted 701,
            // 301 and 11 are taken, so 702, 302 and 12 are issued, and the CUP counter ends at 12.
            RunResult r = Run("sample", "L1", "GLU");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("mrn 5001, visit 702, accession 1001", r.Output);
            Assert.Contains("container 302\ncup 12\n", r.Output);
            Assert.Equal("12", Scalar("SELECT an_num FROM autonum WHERE an_id = 'CUP'"));
        }

        [Fact]
        public void SavedUserSignsInWithItsOwnPassword()
        {
            RunResult r = Run("login", "jo", "s3cret", "1", "save", "2", "1");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("saved user 2", r.Output);
            Assert.Contains("signed in: user 2 JO", r.Output);
            // The stored password differs from the one typed, so it is not kept as plain text.
            Assert.NotEqual("s3cret", Scalar("SELECT UPassword FROM users WHERE ULogin = 'jo'"));

            // A second run with the same password succeeds and lists the saved user's menu rights.
            r = Run("login", "jo", "s3cret", "1");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("menu 1 mi: yes\nmenu 2 cResults: no\n", r.Output);

            // A wrong password ends with exit code 2 and the error message.
            r = Run("login", "jo", "secret", "1");
            Assert.Equal(2, r.ExitCode);
            Assert.Contains("Invalid User ID or Password", r.Output);
        }

        public void Dispose()
        {
            // Kill is called only if the server is still running. Waiting up to 5 seconds lets it
            // exit before its database is dropped.
            if (!m_server.HasExited)
                m_server.Kill();
            m_server.WaitForExit(5000);
            m_db.Dispose();
        }
    }
}
