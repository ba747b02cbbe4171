/*
 * Runs the examples program's qc, labels and astm jobs as separate processes against a test
 * database loaded from InstrumentJobsRows.sql, then checks both what each job prints and the rows
 * it leaves. xUnit builds a new instance of the class for each test, so the constructor loads the
 * rows before every test and Dispose disposes the database after it. Tests that need other data
 * change rows with Exec before running the job. Label output goes to a spool folder given through
 * PRINTER_SPOOL, or into dsqueue once a test sets the device's dev_location to 2. Two tests call
 * LabelHelper in process instead, after Labels fills the static settings objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Enterprise.Tests;
using peldaBex;
using Xunit;

namespace PeldaBex.Tests
{
    /// <summary>
    /// The qc, labels and astm jobs of Examples.exe on a database of their own with the rows of
    /// InstrumentJobsRows.sql.
    /// </summary>
    public class InstrumentJobsTests : IDisposable
    {
        private readonly TestDb m_db = TestDb.XLab("instjobs");

        public InstrumentJobsTests()
        {
            m_db.LoadScript(Path.Combine(TestUtil.Root, "tests", "PeldaBex.Tests", "InstrumentJobsRows.sql"));
        }

        public void Dispose()
        {
            m_db.Dispose();
        }

        [Fact]
        public void QcJobFlagsTheWestgardRulesARunBreaks()
        {
            // Mean 100, 1 SD 2: each value is judged against the runs stored before it.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "qc", "1", "1", "101,107,105,95,97.5,97,97.6,99,99.5,98,98.4,99.2,99.4", m_db.Connection });

            // The values are passed in one comma-separated argument and are judged in the order
            // given.
            Assert.True(r.ExitCode == 0, r.ToString());
            string[] lines = r.Output.Replace("\r", "").Trim().Split('\n');
            // 2 SD is twice the 1 SD of 2, so 4.
            Assert.Equal("Chem Level 1 lot L123 on instrument 1, result 1: mean 100, 2 SD 4", lines[0]);
            // 101 is 0.5 SD above the mean and breaks nothing; with no earlier value the cup SD is
            // shown as -.
            Assert.Matches(@"^101 .*\+1  cup SD -\s+in control$", lines[1]);
            // The cup's SD counts the new value with the one stored before it (101, 107).
            Assert.Matches(@"^107 .*cup SD 3\s+13S$", lines[2]);
            // Above, 107 is 3.5 SD out, hence 13S; its cup SD of 3 comes from 101 and 107 lying 3
            // either side of their mean of 104, dividing by the count of 2. Here 105 is 2.5 SD
            // above and follows 107, so it breaks 12S and, as the second value in a row beyond +2
            // SD, 22S.
            Assert.EndsWith(" 12S 22S", lines[3]);
            // 95 is 2.5 SD below the mean right after 105 at 2.5 SD above, a spread of 5 SD, so it
            // breaks R4S as well as 12S.
            Assert.EndsWith(" 12S R4S", lines[4]);
            // lines[7] is 97.6, the fourth value in a row more than 1 SD below the mean, after 95,
            // 97.5 and 97.
            Assert.EndsWith(" 41S", lines[7]);
            // -2 SD after runs within 1 SD of the mean breaks no 4-1s rule.
            Assert.Matches(@"^98 .*in control$", lines[10]);
            // 99.4 is the tenth value in a row below the mean, counting from 95, which gives 10X.
            Assert.EndsWith(" 10X", lines[13]);
            // One qccresults row per value, 13 in all.
            Assert.Equal(13L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM qccresults WHERE qccr_qccid = 1 AND qccr_rsid = 1")));
            // Several broken rules are stored in one column, joined by commas.
            Assert.Equal("12S,R4S", m_db.Scalar("SELECT qcr_wgviol FROM qcresults WHERE qcr_result = '95'"));
        }

        [Fact]
        public void QcJobFlagsARisingTrendOfEightRuns()
        {
            // Adds rule 7T and links it to instrument 1 in this test's database only.
            m_db.Exec("INSERT INTO wgrules (wg_id, wg_code) VALUES (7, '7T'); INSERT INTO qcwestgard (qcw_wgid, qcw_instid, qcw_qcmid) VALUES (7, 1, 1)");

            // Each run is a little higher than the one before it, all within 1 SD of the mean.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "qc", "1", "1", "100.2,100.4,100.6,100.8,101,101.2,101.4,101.6", m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            string[] lines = r.Output.Replace("\r", "").Trim().Split('\n');
            // lines[7] is the seventh value, 101.4, still in control; lines[8] is the eighth,
            // 101.6, the first flagged 7T.
            Assert.EndsWith(" in control", lines[7]);
            Assert.EndsWith(" 7T", lines[8]);
        }

        [Fact]
        public void QcJobStoresNothingForAValueThatIsNotANumber()
        {
            RunResult r = TestUtil.Run("Examples.exe", new[] { "qc", "1", "1", "high", m_db.Connection });

            // Exit code 2 marks the failure, and the count shows the bad value stored no qcresults
            // row.
            Assert.True(r.ExitCode == 2, r.ToString());
            Assert.Contains("not a number: high", r.Output);
            Assert.Equal(0L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM qcresults")));
        }

        [Fact]
        public void LabelsJobPrintsTheCupLabelOnTheLocalPrinter()
        {
            // A spool folder of its own for this test; the label is expected in its Zebra1
            // subfolder.
            string spool = TestUtil.NewTempDir();

            RunResult r = TestUtil.Run("Examples.exe", new[] { "labels", "A100", "LP1", m_db.Connection }, new Dictionary<string, string> { { "PRINTER_SPOOL", spool } });

            Assert.True(r.ExitCode == 0, r.ToString());
            // Assert.Single checks that exactly one label file was written.
            string label = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(spool, "Zebra1"))));
            // The job also prints the label text it sent.
            Assert.Contains(label, r.Output);
            Assert.StartsWith("^XA", label);
            Assert.Contains("^LH20,10", label);
            Assert.Contains("^FDDoe,Jo^FS", label);
            // The test codes after the sample number may come in either order, so both orders are
            // accepted.
            Assert.Matches(@"\^FDA100(\[NA\]\[GLU\]|\[GLU\]\[NA\])\^FS", label);
            Assert.Contains("^BY2,3.0^BCN,50,Y,N,Y^FD100012^FS", label);
        }

        [Fact]
        public void LabelsJobQueuesTheLabelForARemotePrinter()
        {
            // With dev_location 2 on device 21, the job is expected to queue the label rather than
            // spool it.
            m_db.Exec("UPDATE devices SET dev_location = 2 WHERE dev_id = 21");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "labels", "A100", "LP1", m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("xwmPrint New to {21212121-0000-4000-8000-000000000021}:", r.Output);
            Assert.Contains("^BCN,50,Y,N,Y^FD100012^FS", r.Output);
            // The queue row names the same destination device as the printed line.
            Assert.Equal("{21212121-0000-4000-8000-000000000021}", m_db.Scalar("SELECT dsq_destdevice FROM dsqueue"));
        }

        [Fact]
        public void LabelsJobReportsAScriptErrorAndPrintsNothing()
        {
            string spool = TestUtil.NewTempDir();
            // The doubled quotes are SQL escapes, so the stored script is PatName(20,'FULL').
            m_db.Exec("UPDATE lblscript SET lbl_script = 'PatName(20,''FULL'')'");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "labels", "A100", "LP1", m_db.Connection }, new Dictionary<string, string> { { "PRINTER_SPOOL", spool } });

            Assert.True(r.ExitCode == 2, r.ToString());
            Assert.Contains("FULL Parameter two is not a valid Keyword", r.Output);
            // Not even the printer's folder was created.
            Assert.False(Directory.Exists(Path.Combine(spool, "Zebra1")));
        }

        [Fact]
        public void LabelsJobReportsAFailedContainerThatALaterOneDoesNotHide()
        {
            string spool = TestUtil.NewTempDir();
            // An EDTA tube, listed before the serum tube, on an instrument whose script is bad.
            m_db.Exec(
                "INSERT INTO containerstatic (cs_id, cs_code, cs_name, cs_type, cs_labels) VALUES (2, 'EDTA', 'EDTA tube', 1, 1);" +
                "INSERT INTO container (cont_id, cont_sid, cont_contid) VALUES ('100013', 1, 2);" +
                "INSERT INTO instruments (inst_id, inst_devid, inst_type, inst_wstype, inst_referenceby) VALUES (2, 20, 2, 0, 2);" +
                "INSERT INTO cups (cup_idx, cup_sid, cup_container, cup_id, cup_wid, cup_instrument, cup_referenceby, cup_status) VALUES (2, 1, 2, '100013', 1, 2, 2, 'C');" +
                "INSERT INTO lblscript (lbl_name, lbl_model, lbl_inst, lbl_script) VALUES ('Haematology', 'ZPL', 2, 'PatName(20,''FULL'')')");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "labels", "A100", "LP1", m_db.Connection }, new Dictionary<string, string> { { "PRINTER_SPOOL", spool } });

            // The serum tube's label is still printed, yet the exit code stays 2 because of the
            // failed EDTA label.
            Assert.True(r.ExitCode == 2, r.ToString());
            Assert.Contains("FULL Parameter two is not a valid Keyword", r.Output);
            Assert.Contains("^FD100012^FS", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(spool, "Zebra1")))));
        }

        [Fact]
        public void LabelsJobPrintsTheDefaultScriptForACupWithNoInstrument()
        {
            string spool = TestUtil.NewTempDir();
            // Both the cup and every label script lose their instrument, so only a script without
            // an instrument can match.
            m_db.Exec("UPDATE cups SET cup_instrument = NULL; UPDATE lblscript SET lbl_inst = NULL");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "labels", "A100", "LP1", m_db.Connection }, new Dictionary<string, string> { { "PRINTER_SPOOL", spool } });

            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("^FDDoe,Jo^FS", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(spool, "Zebra1")))));
        }

        [Fact]
        public void SampleLabelsWithTheScriptAfterAllContainersReportNoError()
        {
            // Besides the remote printer, a Sample script with lbl_inst -1 is added; by the test's
            // name it runs after all containers.
            m_db.Exec("UPDATE devices SET dev_location = 2 WHERE dev_id = 21;" +
                "INSERT INTO lblscript (lbl_name, lbl_model, lbl_inst, lbl_script) VALUES ('Sample', 'ZPL', -1, 'LabNo(10,''LJ'')')");
            List<LabelsToPrint> scripts;

            // An empty string means no error was reported; two rows then sit in dsqueue.
            Assert.Equal(string.Empty, Labels().printSampleLabels(out scripts));
            Assert.Equal(2L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM dsqueue")));
        }

        [Fact]
        public void PrintLabelWithABadScriptThrowsAndQueuesNothing()
        {
            m_db.Exec("UPDATE devices SET dev_location = 2 WHERE dev_id = 21");
            LabelHelper labels = Labels();
            // A cup built by hand with the ids of the loaded cup 100012 on instrument 1.
            Cup cup = new Cup();
            cup.cup_idx.Set(1);
            cup.cup_sid.Set(1);
            cup.cup_id.Set("100012");
            cup.cup_instrument.Set(1);

            // The bad script is given to PrintLabel directly, which must throw before anything
            // reaches dsqueue.
            ArgumentException e = Assert.Throws<ArgumentException>(() => labels.PrintLabel(cup, labels.getLabelPrinter(), "PatName(20,'FULL')"));
            Assert.Contains("FULL Parameter two is not a valid Keyword", e.Message);
            Assert.Equal(0L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM dsqueue")));
        }

        /// <summary>
        /// The label helper of a workstation whose label printer is LP1, on sample A100 of this
        /// database, as the examples' labels job sets it up.
        /// </summary>
        private LabelHelper Labels()
        {
            // These are static singletons shared by the whole test process, so each call
            // overwrites what an earlier test set; they are filled before the LabelHelper is
            // built, with a new GUID each time.
            readXML.Instance.connstr = m_db.Connection;
            GlobalData.Instance.xClientFlags = GlobalData.Instance.XLABELS;
            GlobalData.Instance.xClientLabelPrinter = "LP1";
            GlobalData.Instance.xLabGUID = Guid.NewGuid().ToString();
            LabelHelper labels = new LabelHelper(LabelHelper.LabelState.Print);
            // The patient is loaded through sample A100, and that patient's first sample is used.
            labels.fThisPatient = new PatientHelper().readBySample("A100");
            labels.fThisSample = labels.fThisPatient.samplist[0];
            return labels;
        }

        [Fact]
        public void AstmJobQueuesTheWorkstationsCupOnceForItsInstrument()
        {
            RunResult r = TestUtil.Run("Examples.exe", new[] { "astm", "1", m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            // The job reports the order it queued for cup 1 and the instrument device it goes to.
            Assert.Contains("xwmOrder New for cup 1 to {20202020-0000-4000-8000-000000000020}:", r.Output);
            // The H, P, O and L lines are ASTM records with fields separated by |; the header ends
            // in a 14-digit timestamp, so only its form is checked.
            Assert.Matches(@"(?m)^H\|\\\^&\|\|\|xLab\|\|\|\|\|\|\|P\|\|\d{14}\r?$", r.Output);
            Assert.Matches(@"(?m)^P\|1\|M1\|M1\|\|Doe\^Jo\|\|19800506000000\|F\|\|\|\|\|U3\^Smith\^Ann\|", r.Output);
            // Glucose goes as a test of the instrument, sodium as a result.
            Assert.Matches(@"(?m)^O\|1\|100012\|\|\^\^\^GLU-A\\\^\^\^NA-A\|R\|20261201080000\|20261201083000\|\|\|\|N\|\|\|\|SER\|", r.Output);
            Assert.Matches(@"(?m)^L\|1\r?$", r.Output);
            // Every test of the cup now has ct_dtdwn set.
            Assert.Equal(0L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM ctests WHERE ct_dtdwn IS NULL")));

            // The cup's tests and results are stamped as sent: a second run has nothing to send.
            r = TestUtil.Run("Examples.exe", new[] { "astm", "1", m_db.Connection });
            // Exit code 2 and "0 of 1 cups" show the second run sent nothing, and dsqueue still
            // holds only the first run's row.
            Assert.True(r.ExitCode == 2, r.ToString());
            Assert.Contains("0 of 1 cups of workstation Chemistry queued", r.Output);
            Assert.Equal(1L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM dsqueue")));
        }
    }
}
