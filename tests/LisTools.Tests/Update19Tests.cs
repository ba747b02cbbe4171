/*
 * Drives the Update19 form end to end under a virtual X display. Each test writes a settings file
 * that points the program at the local test server, then prepares a database and a CSV of
 * commands. RunForm starts the program from a bash script that clicks and types into the form with
 * xdotool. The tests then check tables and constraints in the database, or the log files under
 * CommonAppData. Variants of the driver are made by string replacement on Driver, adding steps
 * after the Process click at (798, 55).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Enterprise.Tests;
using Xunit;

namespace LisTools.Tests
{
    /// <summary>
    /// Classes that share this collection name run one after another. Each of these tests rewrites
    /// the same fixed settings path through SettingsFile.
    /// </summary>
    [Collection("xLab.xml")]
    public class Update19Tests
    {
        // Starts Update19 on a display of its own, types the CSV path ($1) and the database ($2) into
        // the form, clicks Process and then Done; positions are the designer's, scaled to the shown form.
        const string Driver = @"
timeout 90 mono ""$BIN/Update19.exe"" & pid=$!
timeout 60 xdotool search --sync --onlyvisible --name '^Form1$' >/dev/null
eval $(xdotool getwindowgeometry --shell $(xdotool search --onlyvisible --name '^Form1$' | head -1))
sleep 1
at() { xdotool mousemove $(awk ""BEGIN{print int($X + $WIDTH * $1 / 1008), int($Y + $HEIGHT * $2 / 729)}"") click 1; }
at 407 56; xdotool type --delay 5 ""$1""
at 270 82; xdotool key End $(printf 'BackSpace %.0s' $(seq 10)); xdotool type --delay 5 ""$2""
at 798 55; at 943 162
wait $pid
";

        /// <summary>
        /// The driver is saved beside the CSV as drive.sh and run with xvfb-run -a, which picks a
        /// free display. The CSV path becomes $1 and the database name $2. The script ends with
        /// wait $pid, so bash's exit code is the program's own, or timeout's 124 once the 90
        /// seconds run out.
        /// </summary>
        static int RunForm(string csv_, string database_, string driver_ = Driver)
        {
            // The script goes into the test's temporary folder, so deleting that folder at the end
            // removes it too.
            string script = Path.Combine(Path.GetDirectoryName(csv_), "drive.sh");
            File.WriteAllText(script, driver_);
            var psi = new ProcessStartInfo("xvfb-run", "-a bash \"" + script + "\" \"" + csv_ + "\" " + database_) { UseShellExecute = false };
            psi.EnvironmentVariables["BIN"] = TestUtil.Bin;
            // The program runs with MONO_IOMAP=all, which is why SettingsFile writes its files
            // through the shell.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // There is no timeout here; the driver's own limits of 60 s for the window and 90
                // s for the program bound the run.
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void AppliesTheCsvCommands()
        {
            string dir = TestUtil.NewTempDir();
            using (var tdb = new TestDb("t028"))
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", "xLab")))
            {
                // Child 12 points at parent 3, which does not exist, and child 13 has a null p_id.
                // This gives the FK command one orphan to delete and one null key to leave alone.
                tdb.Exec("CREATE TABLE parent (p_id int PRIMARY KEY, name varchar(20)); INSERT INTO parent VALUES (1, 'a'), (2, 'b');" +
                    "CREATE TABLE child (c_id int PRIMARY KEY, p_id int, note varchar(20)); INSERT INTO child VALUES (11, 1, 'x'), (12, 3, 'orphan'), (13, NULL, 'none');");
                File.WriteAllText(Path.Combine(dir, "s.sql"), "CREATE TABLE scripted (i int); INSERT INTO scripted VALUES (7);");
                string csv = Path.Combine(dir, "update.csv");
                // ADDCOLUMN appears twice, so the run meets a column that already exists and must
                // still end with exit 0. Commands that contain commas are quoted as CSV fields.
                // RUNSCRIPT names s.sql, written into the same folder as the CSV.
                File.WriteAllLines(csv, new[]
                {
                    "Command,constraint_name,unique_constraint_name,match_option,update_rule,delete_rule,table_name,reference_table_name,tableColumn,refcol",
                    "FK,fk_child,PRIMARY,NONE,CASCADE,CASCADE,child,parent,p_id,p_id",
                    "ADDCOLUMN,ALTER TABLE child ADD extra int",
                    "ADDCOLUMN,ALTER TABLE child ADD extra int",
                    "CREATEINDEX,\"CREATE INDEX ix_note ON child (note, c_id)\"",
                    "ADDCONSTRAINT,ALTER TABLE parent ADD CONSTRAINT uq_name UNIQUE (name)",
                    "CHANGECOLUMN,ALTER TABLE child CHANGE note note varchar(40)",
                    "RUNSCRIPT,s.sql",
                    "UPDATE,UPDATE parent SET name = 'bb' WHERE p_id = 2",
                    "INSERT,\"INSERT INTO parent (p_id, name) VALUES (5, 'e')\"",
                });
                // The form's exit code is 0 when the run completes.
                Assert.Equal(0, RunForm(csv, tdb.Name));

                // The orphan (12) is gone, the row without a parent key (13) stays.
                Assert.Equal("11,13", tdb.Scalar("SELECT GROUP_CONCAT(c_id ORDER BY c_id) FROM child"));
                // The new foreign key must carry CASCADE for both update and delete.
                Assert.Equal("CASCADE/CASCADE", tdb.Scalar("SELECT CONCAT(UPDATE_RULE, '/', DELETE_RULE) FROM information_schema.referential_constraints WHERE constraint_schema = DATABASE() AND constraint_name = 'fk_child'"));
                // CONCAT_WS skips NULLs. A missing column, a missing index, an unchanged note type
                // or a missing constraint each drops its part, and the string no longer matches.
                Assert.Equal("extra,ix_note,note varchar(40),uq_name", tdb.Scalar(
                    "SELECT CONCAT_WS(',', (SELECT column_name FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'child' AND column_name = 'extra')," +
                    " (SELECT DISTINCT index_name FROM information_schema.statistics WHERE table_schema = DATABASE() AND index_name = 'ix_note')," +
                    " (SELECT CONCAT('note ', column_type) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'child' AND column_name = 'note')," +
                    " (SELECT constraint_name FROM information_schema.table_constraints WHERE table_schema = DATABASE() AND constraint_name = 'uq_name'))"));
                // Expected value: 2 is renamed bb by UPDATE, 5 is added by INSERT, and 7 comes
                // from the table that s.sql created.
                Assert.Equal("1:a,2:bb,5:e|7", tdb.Scalar("SELECT CONCAT((SELECT GROUP_CONCAT(p_id, ':', name ORDER BY p_id) FROM parent), '|', (SELECT i FROM scripted))"));
            }
            // Reached only when every assert passes; a failure leaves the folder behind.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MissingCsvIsLoggedAsAnError()
        {
            string dir = TestUtil.NewTempDir();
            string csv = Path.Combine(dir, "missing.csv");
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", "xLab")))
            {
                // The program still exits 0 when the CSV is missing; the error appears only in a
                // log file.
                Assert.Equal(0, RunForm(csv, "xlab"));
            }
            string logs = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "logs");
            // The logs folder is never cleared, so this looks for any FkErrorLog file that
            // mentions this exact missing path.
            Assert.Contains(Directory.GetFiles(logs, "FkErrorLog-*.txt"), f => File.ReadAllText(f).Contains(csv + " does not exist"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AShortRowIsLoggedAsAnError()
        {
            string dir = TestUtil.NewTempDir();
            string name;
            using (var tdb = new TestDb("t028mig"))
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", "xLab")))
            {
                name = tdb.Name;
                tdb.Exec("CREATE TABLE t (v int)");
                string csv = Path.Combine(dir, "update.csv");
                // The first row qualifies the table with this run's database name, which lets its
                // log be picked out below; the second row, UPDATE,x, is the failing one.
                File.WriteAllLines(csv, new[] { "Command,sql", "UPDATE,UPDATE " + name + ".t SET v = 1", "UPDATE,x" });
                // Return answers the "Failed to import" box.
                Assert.Equal(0, RunForm(csv, name, Driver.Replace("at 798 55;", "at 798 55; sleep 3; xdotool key Return;")));
            }
            string logs = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "logs");
            // Single fails if no FKLog file, or more than one, mentions this run's table being
            // updated.
            string log = Directory.GetFiles(logs, "FKLog-*.txt").Select(File.ReadAllText).Single(l => l.Contains(name + ".t Updated"));
            Assert.Contains("There were errors updating", log);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProcessAfterAMissingCsvRunsOnTheDatabaseTypedThen()
        {
            string dir = TestUtil.NewTempDir();
            using (var first = new TestDb("t028mig"))
            using (var second = new TestDb("t028mig"))
            using (new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", "xLab")))
            {
                first.Exec("CREATE TABLE t (v int)");
                second.Exec("CREATE TABLE t (v int)");
                string csv = Path.Combine(dir, "update.csv");
                // The INSERT names no database, so the row lands in whichever database the form is
                // using at the time.
                File.WriteAllLines(csv, new[] { "Command,sql", "INSERT,\"INSERT INTO t (v) VALUES (1)\"" });
                // Process on update.csvx, which does not exist, with the first database; then on
                // update.csv with the second.
                Assert.Equal(0, RunForm(csv + "x", first.Name, Driver.Replace("at 798 55;", "at 798 55; at 407 56; xdotool key End BackSpace;" +
                    " at 270 82; xdotool key End $(printf 'BackSpace %.0s' $(seq 20)); xdotool type --delay 5 " + second.Name + "; at 798 55;")));
                // A row in the second database shows that the second Process used the name typed
                // just before it.
                Assert.Equal("1", second.Scalar("SELECT GROUP_CONCAT(v) FROM t"));
            }
            Directory.Delete(dir, true);
        }
    }
}
