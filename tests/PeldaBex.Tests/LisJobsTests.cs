/*
 * Runs the reflag and calc jobs of Examples.exe, and SampleFix in process, against a test
 * database. The jobs find that database through an xLab.xml settings file written by the
 * constructor, so these runs pass no connection string. The constructor also adds the system
 * parameters, result types, result definitions, the patient M1 and the visit V1 that every test
 * builds on. Each test then adds its own samples, orders and results and checks the rows the job
 * leaves.
 */
using System;
using Enterprise.Tests;
using LisTools.Tests;
using peldaBex;
using Xunit;

namespace PeldaBex.Tests
{
    /// <summary>
    /// The reflag and calc jobs of the examples program, on a database made from xlab.sql and
    /// named in xLab.xml.
    /// </summary>
    public class LisJobsTests : IDisposable
    {
        private readonly TestDb m_db = TestDb.XLab("lisjobs");
        private readonly SettingsFile m_settings;

        public LisJobsTests()
        {
            // Written before any job runs, since the jobs read their database from this file.
            m_settings = new SettingsFile("TorsaLor", "xLab", "xLab.xml", SettingsFile.DbXml("xLab", m_db.Name));
            // Results 1 (GLU) and 3 (A1C) are of type 1 and required; result 2 (GL2) is of type 3
            // and not required, with A1C kept to one decimal place.
            m_db.Exec(
                "INSERT INTO sysparms (sys_key, sys_string, sys_bool) VALUES ('DateFormat', 'MM/dd/yyyy', NULL), ('TimeFormat', '24 hour', NULL), ('UseRefRng', NULL, 1);" +
                "INSERT INTO resulttypesstatic (rts_id, rts_code) VALUES (1, 'N'), (3, 'C');" +
                "INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_type, rs_dp, rs_resultrequired) VALUES (1, 'GLU', 'Glucose', 1, 0, 1), (2, 'GL2', 'Glucose x2', 3, 0, 0), (3, 'A1C', 'HbA1c', 1, 1, 1);" +
                "INSERT INTO patient (pt_mrn, pt_fname, pt_lname, pt_sex, pt_dob) VALUES ('M1', 'Jo', 'Doe', 'F', '1980-05-06');" +
                "INSERT INTO visit (v_id, v_ptmrn, v_dtadmit) VALUES ('V1', 'M1', NOW());");
        }

        [Fact]
        public void ReflagFlagsResultsBelowInsideAboveAndAboveTheCriticalLimit()
        {
            // One range for result 1 and sex U: 70 to 110 with a critical high of 250, using flags
            // L, H and CH shown as LO, HI and HH.
            m_db.Exec(
                "INSERT INTO flagstatic (rfs_code, rfs_disp) VALUES ('L', 'LO'), ('H', 'HI'), ('CH', 'HH');" +
                "INSERT INTO refrngnum (refrng_id, refrng_rsid, refrng_sex, refrng_low, refrng_high, refrng_criticalhigh) VALUES (7, 1, 'U', 70, 110, 250);" +
                "INSERT INTO xrsref (x_rs, x_refrng) VALUES (1, 7);" +
                "INSERT INTO samples (s_id, s_accno, s_visit, s_dtcollected, s_status) VALUES (1, 'R1', 'V1', NOW(), 'R'), (2, 'R2', 'V1', NOW(), 'R'), (3, 'R3', 'V1', NOW(), 'R'), (4, 'R4', 'V1', NOW(), 'R');" +
                "INSERT INTO results (r_sid, r_rsid, r_type, r_raw, r_status, r_resultrequired, r_ancil) VALUES (1, 1, 1, '50', 'R', 1, 5), (2, 1, 1, '85', 'R', 1, 5), (3, 1, 1, '120', 'R', 1, 5), (4, 1, 1, '300', 'R', 1, 5);");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "reflag", "M1" });

            Assert.True(r.ExitCode == 0, r.ToString());
            // Traced: 50 is below 70 so LO, 85 lies inside so the flag is empty and only the space
            // remains, 120 is above 110 so HI, and 300 is above 250 so HH. Filtering on r_range
            // shows each result also got the range text.
            Assert.Equal("50 LO,85 ,120 HI,300 HH", m_db.Scalar("SELECT GROUP_CONCAT(r_raw, ' ', r_refflag ORDER BY r_sid) FROM results WHERE r_range = '70 to 110'"));
            // Writing a result back keeps what the row held.
            Assert.Equal(4L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM results WHERE r_resultrequired = 1 AND r_ancil = 5")));

            // An unknown patient fails with exit code 2, and no row may be left in the locking
            // table.
            r = TestUtil.Run("Examples.exe", new[] { "reflag", "NOSUCH" });
            Assert.True(r.ExitCode == 2, r.ToString());
            Assert.Contains("no patient NOSUCH", r.Output);
            Assert.Equal(0L, Convert.ToInt64(m_db.Scalar("SELECT COUNT(*) FROM locking")));
        }

        /// <summary>
        /// Blank-sex ranges, used when no range has the patient's sex or U; and a U band with no
        /// upper age limit, which covers an adult.
        /// </summary>
        [Theory]
        [InlineData("''", "2000000")]
        [InlineData("'U'", "NULL")]
        public void ReflagPicksTheAgeBandThatCoversAnAdult(string sex_, string agehigh_)
        {
            // Two bands for result 1: ages 0 to 8760 with 40 to 60, and from 8760 up with 70 to
            // 110; the patient born in 1980 must fall in the second.
            m_db.Exec(
                $"INSERT INTO refrngnum (refrng_id, refrng_rsid, refrng_sex, refrng_agelow, refrng_agehigh, refrng_low, refrng_high) VALUES (8, 1, {sex_}, 0, 8760, 40, 60), (9, 1, {sex_}, 8760, {agehigh_}, 70, 110);" +
                "INSERT INTO xrsref (x_rs, x_refrng) VALUES (1, 8), (1, 9);" +
                "INSERT INTO samples (s_id, s_accno, s_visit, s_dtcollected, s_status) VALUES (1, 'R1', 'V1', NOW(), 'R');" +
                "INSERT INTO results (r_sid, r_rsid, r_type, r_raw, r_status) VALUES (1, 1, 1, '85', 'R');");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "reflag", "M1" });

            Assert.True(r.ExitCode == 0, r.ToString());
            // 70 to 110 shows the upper band was chosen for both the blank-sex rows and the U rows
            // with no upper age.
            Assert.Equal("70 to 110", m_db.Scalar("SELECT r_range FROM results WHERE r_sid = 1"));
        }

        [Fact]
        public void CalcComputesAddsTheReflexOrderWithItsResultAndComments()
        {
            // Result 2 is twice GLU; the reflex orders test HBA, whose result is A1C, when GLU is
            // above 200, and the comment has the same condition.
            m_db.Exec(
                "INSERT INTO calcustatic (calc_rsid, calc_calc) VALUES (2, 'Result(''GLU'')*2');" +
                "INSERT INTO teststatic (ts_id, ts_code, ts_name) VALUES (1, 'GLU', 'Glucose'), (2, 'HBA', 'HbA1c');" +
                "INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 1), (1, 2), (2, 3);" +
                "INSERT INTO reflex (name, script) VALUES ('high', 'Result(''GLU'') > 200 THEN Order(''HBA'')');" +
                "INSERT INTO interpcomments (ic_script, ic_text, ic_rsid) VALUES ('Result(''GLU'') > 200', 'HbA1c added', 1);" +
                "INSERT INTO samples (s_id, s_accno, s_visit, s_dtcollected, s_status) VALUES (5, 'C1', 'V1', NOW(), 'R');" +
                "INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status) VALUES (8, 5, 'V1', 1, 'R');" +
                "INSERT INTO results (r_sid, r_rsid, r_type, r_raw, r_status) VALUES (5, 1, 1, '250', 'V'), (5, 2, 3, '', 'O');");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "calc", "C1" });

            Assert.True(r.ExitCode == 0, r.ToString());
            // GLU is 250, so the calculation gives 500 with no error, and 250 > 200 fires both the
            // comment and the reflex.
            Assert.Contains("calculation 2 needs 1: result '500' error ''", r.Output);
            Assert.Contains("comment 1: 'HbA1c added'", r.Output);
            // The reflexed order for test 2 has status O, and its A1C result is marked required,
            // as rs_resultrequired is for A1C.
            Assert.Equal("O 1", m_db.Scalar("SELECT CONCAT(o_status, ' ', r_resultrequired) FROM orders JOIN results ON r_sid = o_sid AND r_rsid = 3 WHERE o_testid = 2"));
        }

        [Fact]
        public void CalcKeepsTheScriptBeforeALineCommentOnItsLastLine()
        {
            m_db.Exec(
                "INSERT INTO calcustatic (calc_rsid, calc_calc) VALUES (2, 'Result(''GLU'')*2 // twice the glucose');" +
                "INSERT INTO teststatic (ts_id, ts_code, ts_name) VALUES (1, 'GLU', 'Glucose');" +
                "INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 1), (1, 2);" +
                "INSERT INTO samples (s_id, s_accno, s_visit, s_dtcollected, s_status) VALUES (6, 'C2', 'V1', NOW(), 'R');" +
                "INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status) VALUES (9, 6, 'V1', 1, 'R');" +
                "INSERT INTO results (r_sid, r_rsid, r_type, r_raw, r_status) VALUES (6, 1, 1, '150', 'V'), (6, 2, 3, '', 'O');");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "calc", "C2" });

            Assert.True(r.ExitCode == 0, r.ToString());
            // GLU is 150, so 300 shows that the script before // was kept and the text after it
            // ignored.
            Assert.Contains("calculation 2 needs 1: result '300' error ''", r.Output);
        }

        [Fact]
        public void FixSampleMarksASampleWithoutALiveOrderD()
        {
            // The order's only result was deleted, so the order and then the sample have nothing
            // live left.
            m_db.Exec(
                "INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 1);" +
                "INSERT INTO samples (s_id, s_accno, s_visit, s_dtcollected, s_status) VALUES (7, 'F1', 'V1', NOW(), 'S');" +
                "INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status) VALUES (10, 7, 'V1', 1, 'S');" +
                "INSERT INTO results (r_sid, r_rsid, r_type, r_raw, r_status, r_dtresultin) VALUES (7, 1, 1, '', 'D', NOW());");
            // Loads the same settings file in the test process, so the in-process SampleFix works
            // on this test's database.
            readXML.Instance.readDBxml("TorsaLor", "xLab", "xLab.xml");

            SampleFix.FixSample(7);

            // With its only result deleted, the order ends as D, and so does the sample.
            Assert.Equal("D D", m_db.Scalar("SELECT CONCAT(s_status, ' ', o_status) FROM samples JOIN orders ON o_sid = s_id WHERE s_id = 7"));
        }

        public void Dispose()
        {
            m_settings.Dispose();
            m_db.Dispose();
        }
    }
}
