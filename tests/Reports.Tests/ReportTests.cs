/*
 * Runs the Examples.exe report, email and hl7 jobs on sample A100, then checks the rendered PDF
 * text, the delivered mail and the HL7 segments printed to the console. xUnit makes a new instance
 * per test, so each test gets its own XLab database and its own GUID-named template in the shared
 * ReportCache folder, and Dispose removes both. The constructor seeds one verified glucose result
 * of 105 mg/dL, flagged H against 70-100. RenderBeside adds a second report and its rows for the
 * multi-report tests. PdfText turns the output PDF back into text the assertions can search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Tests;
using Xunit;

namespace Reports.Tests
{
    /// <summary>
    /// The final report of a sample, rendered by RenderReport through the Crystal Reports stand-in,
    /// sent by e-mail and to an HL7 host. The lab reports in the order of a print-order profile
    /// (DefaultPO).
    /// </summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// A new database for each test, dropped in Dispose.
        /// </summary>
        private readonly TestDb m_db = TestDb.XLab("reports");
        private readonly string m_template;

        public ReportTests()
        {
            // The report file the lab keeps for ds_sample: the stand-in renders the data it is given,
            // here with the Sample.rpt subreport.
            string cache = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "ReportCache");
            Directory.CreateDirectory(cache);
            // The GUID keeps this file apart from OutputPortalTests' template and from other
            // instances' files in the same folder.
            m_template = "ds_sample_" + Guid.NewGuid().ToString("N") + ".rpt";
            File.WriteAllText(Path.Combine(cache, m_template), "subreport Sample.rpt\n");
            // DefaultPO's sys_int 1 selects print order 1, which xtspo and xrspr use to place test
            // 1 and result 1 first; the ds_sample report_type row names the template just written.
            m_db.Exec(
                "INSERT INTO sysparms (sys_key, sys_string, sys_int) VALUES ('DateFormat', 'MM/dd/yyyy', NULL), ('TimeFormat', '24 hour', NULL), ('ReportOption', '0~1|1|0~0~0|0~L~C|1', NULL), ('DefaultPO', NULL, 1);" +
                "INSERT INTO printorder (po_id, po_name) VALUES (1, 'Default'); INSERT INTO xtspo (x_pid, x_pts, x_ptsorder) VALUES (1, 1, 1); INSERT INTO xrspr (x_poid, x_tspid, x_rs, x_rsord) VALUES (1, 1, 1, 1);" +
                "INSERT INTO paramsys (`type`, `key`, `value`, report) VALUES ('Drug_Screen', 'Drug_Screen', 'True', NULL), ('report_type', 'ds_sample', 'True', '" + m_template + "'), ('report_order', 'ds_sample', '1', NULL);" +
                "INSERT INTO facilities (fid, fcode, fname, fcity, fstate, fzip, ftype, fobs) VALUES (1, 'LAB', 'Main Lab', 'Springfield', 'IL', '62701', 0, 0);" +
                "INSERT INTO patient (pt_mrn, pt_emrmrn, pt_fname, pt_lname, pt_sex, pt_dob) VALUES ('M1', 'E1', 'Jo', 'Doe', 'F', '1980-05-06');" +
                "INSERT INTO visit (v_id, v_ptmrn, v_dtadmit) VALUES ('V1', 'M1', NOW());" +
                "INSERT INTO physicians (doc_id, doc_code, doc_fname, doc_lname, doc_email, doc_password) VALUES (3, 'D3', 'Ann', 'Smith', 'ann@clinic.test', 'pw1');" +
                "INSERT INTO samples (s_id, s_accno, s_visit, s_dtordered, s_dtcollected, s_dtreceived, s_status, s_orderphysician) VALUES (1, 'A100', 'V1', NOW(), NOW(), NOW(), 'V', 3);" +
                "INSERT INTO teststatic (ts_id, ts_code, ts_name, ts_noreport) VALUES (1, 'GLU', 'Glucose', 0);" +
                "INSERT INTO resulttypesstatic (rts_id, rts_code) VALUES (1, 'N');" +
                "INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_units, rs_type, rs_dp) VALUES (1, 'GLU', 'Glucose', 'mg/dL', 1, 0);" +
                "INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 1);" +
                "INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status, o_dtordered, o_dtverified, o_dtcollected) VALUES (1, 1, 'V1', 1, 'V', NOW(), NOW(), NOW());" +
                "INSERT INTO results (r_id, r_sid, r_rsid, r_status, r_type, r_raw, r_units, r_refflag, r_range, r_dtverified) VALUES (1, 1, 1, 'V', 0, '105', 'mg/dL', 'H', '70-100', NOW());");
        }

        [Fact]
        public void ReportJobRendersTheVerifiedResultsOfASample()
        {
            // A fresh temp folder per run, so the PDF path starts out empty.
            string pdf = Path.Combine(TestUtil.NewTempDir(), "A100.pdf");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "report", "A100", pdf, m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            // PdfText joins every shown string with spaces, so field names and their values can be
            // matched in sequence.
            string text = PdfText(File.ReadAllBytes(pdf));
            Assert.Contains("Doe,Jo", text);
            Assert.Contains("A100", text);
            Assert.Matches("rs_name Glucose rs_units mg/dL rs_resAbn 105 .*rs_flag H rs_range 70-100", text);
        }

        [Fact]
        public void ReportJobRendersTheCumulativeReportWithATextResult()
        {
            // The patient cumulative report beside the sample report, for a sample that also has a
            // verified text result.
            string cum;
            // The added rows give A100 a second, text-type result (rts_code 'T'), placed second in
            // print order 1.
            string text = RenderBeside("patient_cum5", "CumReportDetail5.rpt",
                "INSERT INTO resulttypesstatic (rts_id, rts_code) VALUES (2, 'T');" +
                "INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_type, rs_dp) VALUES (2, 'NOTE', 'Specimen note', 2, 0);" +
                "INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 2); INSERT INTO xrspr (x_poid, x_tspid, x_rs, x_rsord) VALUES (1, 1, 2, 2);" +
                "INSERT INTO results (r_id, r_sid, r_rsid, r_status, r_type, r_raw, r_dtverified) VALUES (2, 1, 2, 'V', 0, 'Hemolyzed', NOW());", out cum);

            // The second report's generated file name must appear in the rendered text.
            Assert.Contains(cum, text);
            Assert.Contains("acc1 A100", text);
            Assert.Matches("rs_name Glucose .*Value1 105", text);
            Assert.Contains("rs_name Specimen note", text);
        }

        [Fact]
        public void ReportJobPutsTheInterpretiveCommentOfTheScreenResultOnItsRow()
        {
            // The drug screen report beside the sample report; the screen result has an
            // interpretive comment of its own.
            string screen;
            // The interpretive comment is tied to THC (ic_rsid 5), but its script tests glucose:
            // 105 > 100 makes it true. Doubled single quotes escape the quotes inside the SQL
            // literal.
            string text = RenderBeside("ds_screen", "SR_pm_drugs_body.rpt",
                "INSERT INTO resulttypesstatic (rts_id, rts_code) VALUES (11, 'TH');" +
                "INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_units, rs_type, rs_dp, rs_techrnglow) VALUES (5, 'THC', 'Cannabinoids', 'ng/mL', 11, 0, 50);" +
                "INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 5); INSERT INTO xrspr (x_poid, x_tspid, x_rs, x_rsord) VALUES (1, 1, 5, 2);" +
                "INSERT INTO results (r_id, r_sid, r_rsid, r_status, r_type, r_raw, r_dtverified) VALUES (5, 1, 5, 'V', 0, '80', NOW());" +
                "INSERT INTO interpcomments (ic_script, ic_text, ic_rsid) VALUES ('Result(''GLU'') > 100', 'Confirm by LC-MS', 5);", out screen);

            Assert.Contains(screen, text);
            // [^:]* allows text between rs_comment and the comment as long as it holds no colon.
            Assert.Matches("rs_name Cannabinoids .*rs_comment[^:]*Confirm by LC-MS", text);
        }

        [Fact]
        public void ReportJobHeadsTheInconsistentSectionOfThePainSummaryAsInconsistent()
        {
            // The pain management summary, with no section headings set in paramsys.
            string summary;
            // Only the Pain_Management switch is added; no paramsys heading rows are set for the
            // summary.
            string text = RenderBeside("pm_summary", "S-CresultsInConsistent.rpt",
                "INSERT INTO paramsys (`type`, `key`, `value`, report) VALUES ('Pain_Management', 'Pain_Management', 'True', NULL);", out summary);

            // The NotConsistent row follows the InConsistentResults row, whose last column is DetectionWindow.
            Assert.Matches(@"DetectionWindow DataLink \d+ Rcount 0 Medication None .*?HeaderText POSITIVE INCONSISTENT - ", text);
        }

        /// <summary>
        /// Renders sample A100 with report key_ second beside the sample report: a cached report
        /// file named after key_ holding subreport_, and rows_. Returns the PDF's text, and the
        /// file's name in report_.
        /// </summary>
        private string RenderBeside(string key_, string subreport_, string rows_, out string report_)
        {
            // The GUID keeps the cache file unique; report_order 2 places this report after
            // ds_sample's order 1.
            report_ = key_ + "_" + Guid.NewGuid().ToString("N") + ".rpt";
            string path = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "ReportCache", report_);
            File.WriteAllText(path, "subreport " + subreport_ + "\n");
            try
            {
                // The paramsys rows and rows_ run as one multi-statement SQL batch.
                m_db.Exec("INSERT INTO paramsys (`type`, `key`, `value`, report) VALUES ('report_type', '" + key_ + "', 'True', '" + report_ + "'), ('report_order', '" + key_ + "', '2', NULL);" + rows_);
                string pdf = Path.Combine(TestUtil.NewTempDir(), "A100.pdf");

                RunResult r = TestUtil.Run("Examples.exe", new[] { "report", "A100", pdf, m_db.Connection });

                Assert.True(r.ExitCode == 0, r.ToString());
                return PdfText(File.ReadAllBytes(pdf));
            }
            finally
            {
                // The cache file is deleted even when rendering fails; the paramsys rows go away
                // with the per-test database.
                File.Delete(path);
            }
        }

        [Fact]
        public void NoReportWhileTheResultIsNotVerified()
        {
            // With every result pending, A100 has nothing verified to report.
            m_db.Exec("UPDATE results SET r_status = 'P'");

            RunResult r = TestUtil.Run("Examples.exe", new[] { "report", "A100", Path.Combine(TestUtil.NewTempDir(), "A100.pdf"), m_db.Connection });

            Assert.True(r.ExitCode == 2, r.ToString());
        }

        [Fact]
        public void EmailJobSendsTheReportEncryptedForTheOrderingPhysician()
        {
            string mailbox = Path.Combine(TestUtil.NewTempDir(), "box");
            // The SMTP sink listens on a free port, which the emailserver row below names.
            int port = TestUtil.FreePort();
            // The e-mail device sends to the ordering physician (attribute 1) through the SMTP sink.
            m_db.Exec(
                "INSERT INTO devices (dev_id, dev_guid, dev_name, dev_type, dev_location) VALUES (9, '{9d4c1b2a-0000-4000-8000-000000000009}', 'Mailer', 17, 0);" +
                "INSERT INTO email (email_devid, email_attributes, email_auto) VALUES (9, 1, 1);" +
                "INSERT INTO emailserver (device_id, name, emailaddress, server, port, username, password, `ssl`) VALUES (9, 'Mailer', 'lab@lab.test', '127.0.0.1', " + port + ", 'u', 'p', 0);");
            // aiosmtpd's Mailbox handler stores each message in a Maildir at mailbox, so delivered
            // mail lands in its new subfolder; -n stops it from switching user.
            using (Process sink = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + mailbox) { UseShellExecute = false }))
            {
                try
                {
                    // The job must not start before the sink listens.
                    Assert.True(TestUtil.WaitForPort(port, sink), "the SMTP sink did not start");
                    RunResult r = TestUtil.Run("Examples.exe", new[] { "email", "A100", m_db.Connection });

                    Assert.True(r.ExitCode == 0, r.ToString());
                    Assert.Equal(6L, Convert.ToInt64(m_db.Scalar("SELECT dsq_status FROM dsqueue")));
                    // Exactly one message must have been delivered.
                    string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "new"))));
                    // The Cc address is physician 3's doc_email from the seed.
                    Assert.Contains("Cc: ann@clinic.test", message);
                    Assert.Contains("filename=A100.pdf", message);
                    // The base64 attachment body runs from the filename header to the next MIME
                    // boundary line, and line breaks are stripped before decoding. Latin-1 (28591)
                    // maps each byte to one char, so %PDF and /Encrypt can be searched as text.
                    string pdf = Encoding.GetEncoding(28591).GetString(Convert.FromBase64String(
                        Regex.Match(message, "filename=A100.pdf\\s+(.*?)\\s+--", RegexOptions.Singleline).Groups[1].Value.Replace("\n", "").Replace("\r", "")));
                    Assert.StartsWith("%PDF", pdf);
                    // /Encrypt marks a PDF encryption dictionary, so the attachment is encrypted.
                    Assert.Contains("/Encrypt", pdf);
                }
                finally
                {
                    // Killed even when an assertion fails, so the sink does not outlive the test.
                    sink.Kill();
                }
            }
        }

        [Fact]
        public void Hl7JobQueuesTheResultsForAResultsHost()
        {
            // A results host (device type HL7) with its parameters, defaults and code maps.
            m_db.Exec(
                "INSERT INTO devices (dev_id, dev_guid, dev_name, dev_type, dev_location) VALUES (11, '{0b0b0b0b-0000-4000-8000-00000000000b}', 'EMR', 5, 2);" +
                "INSERT INTO hosts (host_id, host_devid, host_type, host_dir, host_attributes, host_auto) VALUES (1, 11, 0, 0, 0, 1);" +
                "INSERT INTO hostparameters (hostparmhostid, hostparmencoding, hostparmsendapp, hostparmsendfacility, hostparmrecapp, hostparmrecfacility, hostparmtest, hostparmack, hostparmAttrib) VALUES (1, '|^~\\\\&', 'xLab', 'LAB', 'EMR', 'CLINIC', 'P', 1, 0);" +
                "INSERT INTO hostparam (param_host, param_key, param_Value) VALUES (1, 'account_num', 'ACC9');" +
                "INSERT INTO hxorder (hxo_host, hxo_tsid, hxo_code) VALUES (1, 1, 'G100'); INSERT INTO hxresults (hxr_host, hxr_rsid, hxr_code) VALUES (1, 1, 'R100');");

            // Device 11 is the EMR results host. The C# text '|^~\\\\&' becomes |^~\\& in the SQL,
            // which MySQL reads as |^~\&, the separators the MSH pattern expects.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "hl7", "A100", "11", m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("xwmResults New to {0b0b0b0b-0000-4000-8000-00000000000b}", r.Output);
            // \d{14} matches the message timestamp.
            Assert.Matches(@"(?m)^MSH\|\^~\\&\|xLab\|LAB\|EMR\|CLINIC\|\d{14}.*\|\|ORU\^R01\|", r.Output);
            // PID carries pt_emrmrn E1, pt_mrn M1, name Doe^Jo, the birth date 1980-05-06 as
            // 19800506000000, and ACC9 from hostparam account_num at the end.
            Assert.Matches(@"(?m)^PID\|1\|E1\|M1\|\|Doe\^Jo\|\|19800506000000.*\|ACC9$", r.Output);
            // G100 and R100 come from the host's hxorder and hxresults code maps for test 1 and
            // result 1.
            Assert.Matches(@"(?m)^OBR\|1\|\|A100\|G100\^Glucose\^L\|", r.Output);
            // NM for the numeric result, then value 105, units mg/dL, range 70-100 and flag H.
            Assert.Matches(@"(?m)^OBX\|1\|NM\|R100\^Glucose\^L\^\^\^LN\|\|105\|mg/dL\|70-100\|H\|", r.Output);
        }

        [Fact]
        public void Hl7JobSendsBothFacilityAddressLinesInZps()
        {
            // A results host that asks for a ZPS segment (host bit 0x40000), from a lab with two
            // address lines.
            m_db.Exec(
                "UPDATE facilities SET faddr1 = '1 Main St', faddr2 = 'Suite 200', fmnemonic = 'ML' WHERE fid = 1;" +
                "INSERT INTO devices (dev_id, dev_guid, dev_name, dev_type, dev_location) VALUES (11, '{0b0b0b0b-0000-4000-8000-00000000000b}', 'EMR', 5, 2);" +
                "INSERT INTO hosts (host_id, host_devid, host_type, host_dir, host_attributes, host_auto) VALUES (1, 11, 0, 0, 0, 1);" +
                "INSERT INTO hostparameters (hostparmhostid, hostparmencoding, hostparmsendapp, hostparmsendfacility, hostparmrecapp, hostparmrecfacility, hostparmtest, hostparmack, hostparmAttrib) VALUES (1, '|^~\\\\&', 'xLab', 'LAB', 'EMR', 'CLINIC', 'P', 1, 262144);" +
                "INSERT INTO hostparam (param_host, param_key, param_Value) VALUES (1, 'account_num', 'ACC9');" +
                "INSERT INTO hxorder (hxo_host, hxo_tsid, hxo_code) VALUES (1, 1, 'G100'); INSERT INTO hxresults (hxr_host, hxr_rsid, hxr_code) VALUES (1, 1, 'R100');");

            // hostparmAttrib 262144 is 0x40000, the bit named above; faddr1, faddr2 and fmnemonic
            // were set just before.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "hl7", "A100", "11", m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            // ZPS joins both address lines, city, state and zip as components separated by ^.
            Assert.Matches(@"(?m)^ZPS\|1\|ML\|Main Lab\|1 Main St\^Suite 200\^Springfield\^IL\^62701", r.Output);
        }

        [Fact]
        public void Hl7JobQueuesAnAdtMessageForAnAdtHost()
        {
            // An ADT host (device type ADT) with its parameters.
            m_db.Exec(
                "INSERT INTO devices (dev_id, dev_guid, dev_name, dev_type, dev_location) VALUES (12, '{0c0c0c0c-0000-4000-8000-00000000000c}', 'ADT', 11, 2);" +
                "INSERT INTO hosts (host_id, host_devid, host_type, host_dir, host_attributes, host_auto) VALUES (2, 12, 0, 0, 0, 1);" +
                "INSERT INTO hostparameters (hostparmhostid, hostparmencoding, hostparmsendapp, hostparmsendfacility, hostparmrecapp, hostparmrecfacility, hostparmtest, hostparmack, hostparmAttrib) VALUES (2, '|^~\\\\&', 'xLab', 'LAB', 'HIS', 'CLINIC', 'P', 1, 0);");

            // Device 12 is type 11, the ADT host, so the job queues xwmADT instead of xwmResults.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "hl7", "A100", "12", m_db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("xwmADT New to {0c0c0c0c-0000-4000-8000-00000000000c}", r.Output);
            // The message type is ADT^A08 rather than ORU^R01.
            Assert.Matches(@"(?m)^MSH\|\^~\\&\|xLab\|LAB\|HIS\|CLINIC\|\d{14}.*\|\|ADT\^A08\|", r.Output);
            Assert.Matches(@"(?m)^PID\|1\|E1\|M1\|\|Doe\^Jo\|", r.Output);
        }

        /// <summary>
        /// The text shown by a PDF's compressed content streams, one space between strings.
        /// </summary>
        private static string PdfText(byte[] pdf_)
        {
            var parts = new List<string>();
            // Latin-1 keeps each byte as one char, so stream bodies can be cut out by regex and
            // turned back into the same bytes.
            string raw = Encoding.GetEncoding(28591).GetString(pdf_);
            // Lazy match from each stream keyword to the nearest endstream.
            foreach (Match m in Regex.Matches(raw, "stream\r?\n(.*?)\r?\nendstream", RegexOptions.Singleline))
            {
                byte[] data = Encoding.GetEncoding(28591).GetBytes(m.Groups[1].Value);
                // Streams that are not deflate data throw InvalidDataException and are skipped.
                try
                {
                    // Skips the 2-byte zlib header, because DeflateStream expects raw deflate
                    // data.
                    using (var z = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                    using (var sr = new StreamReader(z, Encoding.GetEncoding(28591)))
                    {
                        // Strings shown by Tj operators, kept in stream order.
                        foreach (Match t in Regex.Matches(sr.ReadToEnd(), @"\((.*?)\)\s*Tj"))
                            parts.Add(t.Groups[1].Value);
                    }
                }
                catch (InvalidDataException)
                {
                }
            }
            // Empty when no stream yields text.
            return string.Join(" ", parts);
        }

        public void Dispose()
        {
            // Drops this test's database.
            m_db.Dispose();
            // Deletes the template the constructor wrote.
            File.Delete(Path.Combine(TestUtil.CommonAppData, "TorsaLor", "ReportCache", m_template));
        }
    }
}
