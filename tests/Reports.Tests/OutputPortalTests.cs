/*
 * Runs the Examples.exe fax, print and portal jobs against the lab schema loaded into the
 * query-server fixture's database, then checks their console output, the rows they leave and the
 * files they write. xUnit shares the class fixture across the tests of this class but builds a new
 * instance per test. So the constructor loads xlab.sql and the seed rows only while faxque is
 * absent, and it rewrites the report template file each time because Dispose deletes it. Tests
 * that add rows or rename a physician remove or undo them, so later tests see the same seed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Enterprise.Tests;
using peldaBex;
using QueryPath.Tests;
using Xunit;

namespace Reports.Tests
{
    /// <summary>
    /// The final report of a sample faxed and printed as the data server outputs it, and a
    /// location set up as a web portal client. The database is the query server's (FaxQueueModel
    /// reads the fax queue through it) with xlab.sql's tables: sample A100 is verified for the
    /// validated fax of its ordering physician and of its copy-to physician, A200 for a physician whose fax is not validated,
    /// A300 is not verified yet.
    /// </summary>
    public class OutputPortalTests : IClassFixture<QueryServerFixture>, IDisposable
    {
        /// <summary>
        /// Serializes the table check and the schema load below, so the seed goes in at most once
        /// per fixture database.
        /// </summary>
        private static readonly object s_sync = new object();
        /// <summary>
        /// Static, so one name serves the whole process: the paramsys row inserted once points at
        /// it, and every later instance writes the file under this same name.
        /// </summary>
        private static readonly string s_template = "ds_sample_" + Guid.NewGuid().ToString("N") + ".rpt";
        private readonly QueryServerFixture m_fx;
        /// <summary>
        /// The same cache folder ReportTests writes to; the GUID in each template name keeps their
        /// files apart.
        /// </summary>
        private readonly string m_cache = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "ReportCache");

        public OutputPortalTests(QueryServerFixture fx_)
        {
            m_fx = fx_;
            Directory.CreateDirectory(m_cache);
            File.WriteAllText(Path.Combine(m_cache, s_template), "subreport Sample.rpt\n");
            lock (s_sync)
            {
                // Scalar gives null when SHOW TABLES finds no match, so a non-null value means an
                // earlier test already loaded the schema and the seed.
                if (m_fx.Db.Scalar("SHOW TABLES LIKE 'faxque'") != null)
                    return;
                // The fixture's own locking and autonum tables are dropped before xlab.sql runs
                // against the same database.
                m_fx.Db.Exec("DROP TABLE locking, autonum");
                m_fx.Db.LoadScript(Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "xlab.sql"));
                // Seeds three samples on visit V1 with one glucose order and result each: A100 and
                // A200 verified ('V'), A300 pending ('P'). A100 is ordered by physician 3 (fax
                // validated) with physician 9 as copy-to through xsamptodoc, and A200 by physician
                // 5 (fax not validated). The fax flags value 416 is 32 + 128 + 256, that is 0x20 +
                // 0x80 + 0x100. The soutlist rows give A100 a pending output on devices 7, 8 and 9
                // with the placeholder date 0001-01-01.
                m_fx.Db.Exec(
                    "INSERT INTO sysparms (sys_key, sys_string, sys_int) VALUES ('DateFormat', 'MM/dd/yyyy', NULL), ('TimeFormat', '24 hour', NULL), ('ReportOption', '0~1|1|0~0~0|0~L~C|1', NULL), ('DefaultPO', NULL, 1);" +
                    "INSERT INTO printorder (po_id, po_name) VALUES (1, 'Default'); INSERT INTO xtspo (x_pid, x_pts, x_ptsorder) VALUES (1, 1, 1); INSERT INTO xrspr (x_poid, x_tspid, x_rs, x_rsord) VALUES (1, 1, 1, 1);" +
                    "INSERT INTO paramsys (`type`, `key`, `value`, report) VALUES ('Drug_Screen', 'Drug_Screen', 'True', NULL), ('report_type', 'ds_sample', 'True', '" + s_template + "'), ('report_order', 'ds_sample', '1', NULL);" +
                    "INSERT INTO facilities (fid, fcode, fname, ftype, fobs) VALUES (1, 'LAB', 'Main Lab', 0, 0);" +
                    "INSERT INTO locations (loc_id, loc_code, loc_name, loc_city, loc_state, loc_fax, loc_faxvalidate, loc_guid) VALUES (4, 'NORTH', 'North Clinic', 'Springfield', 'IL', '555-0104', 0, '{4e4e4e4e-0000-4000-8000-000000000004}'), (6, 'SOUTH', 'South Clinic', 'Salem', 'IL', NULL, 0, '{56565656-0000-4000-8000-000000000006}');" +
                    "INSERT INTO physicians (doc_id, doc_code, doc_fname, doc_middlename, doc_lname, doc_upin, doc_fax, doc_faxvalidate, doc_location) VALUES (3, 'D3', 'Ann', 'B', 'Smith', 'U333', '555-0103', 1, 4), (5, 'D5', 'Bob', 'C', 'Jones', 'U555', '555-0105', 0, 4), (9, 'D9', 'Cy', NULL, 'Copper', 'U999', '555-0109', 1, NULL);" +
                    "INSERT INTO xsamptodoc (x_sid, x_docid) VALUES (1, 9);" +
                    "INSERT INTO patient (pt_mrn, pt_fname, pt_lname, pt_sex, pt_dob) VALUES ('M1', 'Jo', 'Doe', 'F', '1980-05-06'); INSERT INTO visit (v_id, v_ptmrn, v_dtadmit) VALUES ('V1', 'M1', NOW());" +
                    "INSERT INTO samples (s_id, s_accno, s_visit, s_dtordered, s_dtcollected, s_dtreceived, s_status, s_orderphysician, s_orderlocation) VALUES (1, 'A100', 'V1', NOW(), NOW(), NOW(), 'V', 3, 4), (2, 'A200', 'V1', NOW(), NOW(), NOW(), 'V', 5, 4), (3, 'A300', 'V1', NOW(), NOW(), NOW(), 'P', 3, 4);" +
                    "INSERT INTO teststatic (ts_id, ts_code, ts_name, ts_noreport) VALUES (1, 'GLU', 'Glucose', 0), (2, 'NA', 'Sodium', 0); INSERT INTO resulttypesstatic (rts_id, rts_code) VALUES (1, 'N');" +
                    "INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_units, rs_type, rs_dp) VALUES (1, 'GLU', 'Glucose', 'mg/dL', 1, 0); INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 1);" +
                    "INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status, o_dtordered, o_dtverified, o_dtcollected) VALUES (1, 1, 'V1', 1, 'V', NOW(), NOW(), NOW()), (2, 2, 'V1', 1, 'V', NOW(), NOW(), NOW()), (3, 3, 'V1', 1, 'P', NOW(), NULL, NOW());" +
                    "INSERT INTO results (r_id, r_sid, r_rsid, r_status, r_type, r_raw, r_units, r_refflag, r_range, r_dtverified) VALUES (1, 1, 1, 'V', 0, '105', 'mg/dL', 'H', '70-100', NOW()), (2, 2, 1, 'V', 0, '90', 'mg/dL', '', '70-100', NOW()), (3, 3, 1, 'P', 0, '95', 'mg/dL', '', '70-100', NULL);" +
                    // A local and a remote report printer (type 2) and a fax (type 4) for the ordering and copy-to physician
                    // and the ordering location (flags 0x20, 0x80, 0x100); the sample's final report is due on each.
                    "INSERT INTO devices (dev_id, dev_guid, dev_name, dev_type, dev_location) VALUES (7, '{77777777-0000-4000-8000-000000000007}', 'FrontDesk', 2, 1), (8, '{88888888-0000-4000-8000-000000000008}', 'LabFax', 4, 1), (9, '{99999999-0000-4000-8000-000000000009}', 'Branch', 2, 2);" +
                    "INSERT INTO reportprinters (rpd_devid, rpd_auto, rpd_flags, rpd_dt) VALUES (7, 1, 0, NOW()), (9, 1, 0, NOW()); INSERT INTO faxes (fax_devid, fax_auto, fax_flags, fax_dt) VALUES (8, 1, 416, NOW());" +
                    "INSERT INTO soutlist (so_sid, so_devid, so_dt, so_outtype, so_rpttype) VALUES (1, 7, '0001-01-01', 2, 0), (1, 8, '0001-01-01', 2, 0), (1, 9, '0001-01-01', 2, 0);" +
                    "INSERT INTO xportalrequireddefault (clientUid, screen, field_description, field_tag, field_default, field_required) VALUES ('', 'patient', 'Sex', 'pt_sex', 'U', 1);");
            }
        }

        [Fact]
        public void FaxJobQueuesTheReportForTheValidatedFaxesOfTheOrderingAndCopyToPhysicians()
        {
            // Arguments are job, accession number, device id and connection string; device 8 is
            // LabFax.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "fax", "A100", "8", m_fx.Db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            // The location's fax is not validated: an entry per physician, read back by FaxQueueModel.
            Assert.Matches(@"(?m)^fax \d+ new to '555-0103': \d+ bytes PDF $", r.Output);
            // One queue entry per validated physician fax: 555-0103 is physician 3 and 555-0109 is
            // copy-to physician 9, while location 4's 555-0104 gets none.
            Assert.Matches(@"(?m)^fax \d+ new to '555-0109': \d+ bytes PDF $", r.Output);
            Assert.Contains("2 faxes queued for A100", r.Output);
            // DISTINCT over sample 1's entries yields a single value, so every entry names device
            // 8's guid.
            Assert.Equal("{88888888-0000-4000-8000-000000000008}", m_fx.Db.Scalar("SELECT DISTINCT fax_destdevice FROM faxque WHERE fax_sid = 1"));
            // Device 8's soutlist row started at 0001-01-01; no row left before 2000 shows the job
            // stamped its date.
            Assert.Equal(0L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM soutlist WHERE so_devid = 8 AND so_dt < '2000-01-01'")));
        }

        [Fact]
        public void FaxJobQueuesAFailureWhenNoFaxNumberIsValidated()
        {
            // A200's ordering physician 5 and location 4 both have fax validation 0 and the sample
            // has no copy-to physician.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "fax", "A200", "8", m_fx.Db.Connection });

            Assert.True(r.ExitCode == 2, r.ToString());
            // With nothing to send to, the job queues one Failed entry with an empty number and
            // exits 2.
            Assert.Matches(@"(?m)^fax \d+ Failed to '': \d+ bytes PDF No Validated Fax Numbers for sample$", r.Output);
        }

        [Fact]
        public void DeletingAFaxPrinterKeepsTheQueuedFaxesOfAnotherFax()
        {
            // A second fax device; each fax has a fax waiting in the queue.
            m_fx.Db.Exec(
                "INSERT INTO devices (dev_id, dev_guid, dev_name, dev_type, dev_location) VALUES (10, '{aaaaaaaa-0000-4000-8000-00000000000a}', 'SpareFax', 4, 1); INSERT INTO faxes (fax_devid, fax_auto, fax_flags, fax_dt) VALUES (10, 1, 0, NOW());" +
                "INSERT INTO faxque (fax_status, fax_dt, fax_phone, fax_sid, fax_destdevice) VALUES ('new', NOW(), '555-0808', 0, '{88888888-0000-4000-8000-000000000008}'), ('new', NOW(), '555-1010', 0, '{aaaaaaaa-0000-4000-8000-00000000000a}');");
            // xDeviceHelper runs in this process rather than through Examples.exe, so the
            // connection string is set on readXML.Instance first.
            readXML.Instance.connstr = m_fx.Db.Connection;
            xDeviceHelper dh = new xDeviceHelper();

            // Picks device 10's fax out of all fax printers and deletes it.
            dh.deleteFaxPrinter(dh.readFaxPrinterAll().Find(f => f.fax_devid.Get() == 10));

            Assert.Null(m_fx.Db.Scalar("SELECT dev_id FROM devices WHERE dev_id = 10"));
            // GROUP_CONCAT joins the phones left under fax_sid 0; only device 8's 555-0808 may
            // remain, so device 10's queued fax went with its device.
            Assert.Equal("555-0808", m_fx.Db.Scalar("SELECT GROUP_CONCAT(fax_phone) FROM faxque WHERE fax_sid = 0"));
            // fax_sid 0 kept these helper rows apart from sample 1's; removing the survivor leaves
            // only sample entries in the shared faxque.
            m_fx.Db.Exec("DELETE FROM faxque WHERE fax_sid = 0");
        }

        [Fact]
        public void PrintJobSpoolsTheReportToTheLocalPrinter()
        {
            string spool = TestUtil.NewTempDir();

            // PRINTER_SPOOL is set only in the child's environment; the job spools into a
            // subfolder named after the device, FrontDesk for device 7.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "print", "A100", "7", m_fx.Db.Connection }, new Dictionary<string, string> { { "PRINTER_SPOOL", spool } });

            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Matches(@"(?m)^dsqueue \d+ PrintSampleReport Complete$", r.Output);
            // Assert.Single fails unless exactly one job file was spooled.
            string job = Assert.Single(Directory.GetFiles(Path.Combine(spool, "FrontDesk")));
            Assert.StartsWith("%PDF", File.ReadAllText(job));
            // As with the fax job, no placeholder-dated soutlist row may remain for device 7.
            Assert.Equal(0L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM soutlist WHERE so_devid = 7 AND so_dt < '2000-01-01'")));
        }

        [Fact]
        public void PrintJobQueuesThePdfForARemotePrinter()
        {
            // Device 9 (Branch, location 2) is the remote printer: the job leaves its dsqueue
            // entry New and queues the PDF for the device's guid.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "print", "A100", "9", m_fx.Db.Connection });

            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Matches(@"(?m)^dsqueue \d+ PrintSampleReport New$", r.Output);
            Assert.Matches(@"(?m)^xwmResults to \{99999999-0000-4000-8000-000000000009\}: \d+ bytes PDF$", r.Output);
        }

        [Fact]
        public void PrintJobPrintsNothingWhileTheSampleIsNotVerified()
        {
            string spool = TestUtil.NewTempDir();

            // A300 is still 'P', so nothing may reach the spool folder.
            RunResult r = TestUtil.Run("Examples.exe", new[] { "print", "A300", "7", m_fx.Db.Connection }, new Dictionary<string, string> { { "PRINTER_SPOOL", spool } });

            Assert.True(r.ExitCode == 2, r.ToString());
            Assert.Contains("sample A300 is not ready for a final report", r.Output);
            // Not even a device subfolder may be created.
            Assert.Empty(Directory.GetFileSystemEntries(spool));
        }

        [Fact]
        public void PortalJobSetsUpTheClientAndSavesItsPhysiciansInItsPortalDatabase()
        {
            // Two extra databases: the portal's base database listing clients, and the client
            // database it maps NORTH to.
            using (TestDb portal = new TestDb("portalbase"))
            using (TestDb client = new TestDb("portalclient"))
            {
                string[] files = WritePortalFolder(portal);
                client.LoadScript(Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "WpClientDefault.sql"));
                // client_uid is location 4's loc_guid; db_name is the generated name of the client
                // TestDb.
                portal.Exec("INSERT INTO clients (client_id, client_uid, db_name) VALUES ('NORTH', '{4e4e4e4e-0000-4000-8000-000000000004}', '" + client.Name + "')");
                try
                {
                    RunResult r = TestUtil.Run("Examples.exe", new[] { "portal", "NORTH", m_fx.Db.Connection });
                    // Renaming physician 3 between runs shows whether the second run updates the
                    // client's existing row or adds another.
                    m_fx.Db.Exec("UPDATE physicians SET doc_lname = 'Smyth' WHERE doc_id = 3");
                    RunResult again = TestUtil.Run("Examples.exe", new[] { "portal", "NORTH", m_fx.Db.Connection });

                    Assert.True(r.ExitCode == 0, r.ToString());
                    Assert.Matches(@"(?m)^client \d+ NORTH 'North Clinic' Springfield, IL$", r.Output);
                    // Multi-line pattern: the two compendium lines must be adjacent.
                    Assert.Matches(@"(?m)^compendium 1: test 1\ncompendium 2: test 2$", r.Output);
                    Assert.Contains("required patient pt_sex default 'U' required", r.Output);
                    Assert.Contains("physician 3 D3 Smith Ann B", r.Output);
                    // Lines prefixed with the client database name list rows as stored there,
                    // numbered by that database rather than by doc_id.
                    Assert.Contains(client.Name + ": physician 1 D3 Smith, Ann B", r.Output);
                    // The second run updates the portal's rows instead of adding new ones.
                    Assert.True(again.ExitCode == 0, again.ToString());
                    Assert.Contains(client.Name + ": physician 1 D3 Smyth, Ann B", again.Output);
                    Assert.Contains(client.Name + ": physician 2 D5 Jones, Bob C", again.Output);
                    // After two runs the client still holds two physicians, D3 and D5, each stored
                    // once.
                    Assert.Equal(2L, Convert.ToInt64(client.Scalar("SELECT COUNT(*) FROM physicians")));
                    // The single seeded xportalrequireddefault row, the pt_sex default shown
                    // above, yields one xportalrequired row in the lab database after both runs.
                    Assert.Equal(1L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM xportalrequired")));
                }
                finally
                {
                    // Runs even when an assertion failed, so the next portal test writes the
                    // folder afresh.
                    Array.ForEach(files, File.Delete);
                    // Restores the seed's last name for later tests sharing the fixture.
                    m_fx.Db.Exec("UPDATE physicians SET doc_lname = 'Smith' WHERE doc_id = 3");
                }
            }
        }

        [Fact]
        public void PortalJobStopsWhenTheClientHasNoPortalDatabase()
        {
            using (TestDb portal = new TestDb("portalbase"))
            {
                string[] files = WritePortalFolder(portal);
                try
                {
                    // SOUTH is location 6, which has no row in the portal's clients table.
                    RunResult r = TestUtil.Run("Examples.exe", new[] { "portal", "SOUTH", m_fx.Db.Connection });

                    Assert.True(r.ExitCode == 2, r.ToString());
                    // The job exits 2 and names location 6's loc_guid.
                    Assert.Contains("no portal database for client {56565656-0000-4000-8000-000000000006}", r.Output);
                }
                finally
                {
                    Array.ForEach(files, File.Delete);
                }
            }
        }

        /// <summary>
        /// TorsaLor/xPortalWeb: Database.xml naming the portal's base database (made from
        /// PortalDefault.sql) and the two schemas DatabaseXML.Read loads. Returns the files written.
        /// </summary>
        private static string[] WritePortalFolder(TestDb portal_)
        {
            string sql = Path.Combine(TestUtil.Root, "033_peldaBex", "sql");
            string dir = Path.Combine(TestUtil.CommonAppData, "TorsaLor", "xPortalWeb");
            Directory.CreateDirectory(dir);
            // The base database gets PortalDefault.sql's schema; callers then insert client rows
            // into it.
            portal_.LoadScript(Path.Combine(sql, "PortalDefault.sql"));
            // Overwriting lets repeated calls replace files an earlier test left behind.
            File.Copy(Path.Combine(sql, "PortalDefault.sql"), Path.Combine(dir, "PortalDefault.sql"), true);
            File.Copy(Path.Combine(sql, "WpClientDefault.sql"), Path.Combine(dir, "WpClientDefault.sql"), true);
            // Database.xml points at the same server as the TestDb instances and names portal_'s
            // database.
            File.WriteAllText(Path.Combine(dir, "Database.xml"), string.Format(
                "<xPortalWeb><db><url>{0}</url><user>{1}</user><port>{2}</port><password>{3}</password><database>{4}</database></db><uri>http://127.0.0.1/</uri></xPortalWeb>",
                TestDb.Host, TestDb.User, TestDb.Port, TestDb.Password, portal_.Name));
            // Full paths, for the caller's finally block to delete.
            return Array.ConvertAll(new[] { "Database.xml", "PortalDefault.sql", "WpClientDefault.sql" }, f => Path.Combine(dir, f));
        }

        public void Dispose()
        {
            // Removes this test's template file; the next constructor writes it again.
            File.Delete(Path.Combine(m_cache, s_template));
        }
    }
}
