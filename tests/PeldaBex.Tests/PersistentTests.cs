/*
 * Exercises the peldaBex model classes against a database that persists between tests. The
 * constructor loads the schema and seed rows once and fills every model's static cache, behind a
 * static lock and a check for the billingtype table. Tests then read those caches through
 * reflection on each model's static Persistent and Status fields. They save rows through
 * InsertOrUpdate, compare the database with the cached objects, and read or save patients, samples
 * and cups. The database and caches are never reset, so each test uses its own ids, codes and
 * accession numbers. The helpers AddTest, ReadPatient and ReadPatientWithCup insert rows keyed by
 * a small id, then refresh the caches or read the patient back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests;
using peldaBex;
using QueryPath.Tests;
using Xunit;

namespace PeldaBex.Tests
{
    /// <summary>
    /// peldaBex's models through the query-server stand-in, on a database made from
    /// 033_peldaBex/sql/xlab.sql and the rows of PersistentRows.sql.
    /// </summary>
    public class PersistentTests : IClassFixture<QueryServerFixture>
    {
        /// <summary>
        /// Static, so every instance of the class shares it; the table check and the load inside
        /// the lock cannot run twice at once.
        /// </summary>
        private static readonly object s_sync = new object();
        private readonly QueryServerFixture m_fx;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; only the
        /// first run finds the schema missing and loads it.
        /// </summary>
        public PersistentTests(QueryServerFixture fx_)
        {
            m_fx = fx_;
            lock (s_sync)
            {
                // billingtype exists only once xlab.sql has been loaded, so finding it means the
                // schema, the rows and the caches are already in place.
                if (m_fx.Db.Scalar("SHOW TABLES LIKE 'billingtype'") != null)
                    return;
                // The schema brings its own locking table, the one the query server checks records out in,
                // and its own autonum.
                m_fx.Db.Exec("DROP TABLE locking, autonum");
                // The schema goes first, because the rows script inserts into its tables.
                m_fx.Db.LoadScript(Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "xlab.sql"));
                m_fx.Db.LoadScript(Path.Combine(TestUtil.Root, "tests", "PeldaBex.Tests", "PersistentRows.sql"));
                // Loaded once per process, as the application does at start.
                BuildPersistent.ReadAllPersistent();
            }
        }

        [Fact]
        public void ReadAllPersistentLoadsEveryCache()
        {
            // The expected count is the number of models registered for the full read; registering
            // a model or removing one changes it.
            Assert.Equal(50, BuildPersistent.m_ModelDict.Count);
            foreach (var entry in BuildPersistent.m_ModelDict)
            {
                // Each dictionary value is a delegate, and the type that declares its method is
                // the model class whose static fields are checked below.
                Type model = entry.Value.Method.DeclaringType;
                // Some models keep no Status; they only log their errors.
                var status = model.GetField("Status")?.GetValue(null) as DataBaseStatus;
                Assert.True(status == null || status.Status != eDbStatus.Error, status?.Message);
                // The cast to ICollection reads the count whatever the element type of the model's
                // list.
                var rows = (ICollection)model.GetField("Persistent").GetValue(null);
                Assert.True(rows.Count > 0, model.Name + " loaded no rows");
            }

            // The caches are joined up: a test with its results and their ranges, a host with its
            // parameters, maps and device.
            TestsDto test = TestModel.Persistent.Find(t => t.ts_code == "GLU");
            // Sorting the codes makes the comparison independent of the order in which results
            // were cached.
            Assert.Equal(new[] { "CAL", "GLU" }, test.resultsList.Select(r => r.rs_code).OrderBy(c => c));
            ResultsDto glu = ResultsModel.Persistent.Find(r => r.rs_code == "GLU");
            // Assert.Single checks that there is exactly one range and returns it, so the high
            // limit is read from that one range.
            Assert.Equal(110m, Assert.Single(glu.referenceRangeList).refrng_high);
            Assert.Equal("[GLU]*2", ResultsModel.Persistent.Find(r => r.rs_code == "CAL").calculation.calc_calc);
            Assert.Equal("Yellow", Assert.Single(ResultsModel.Persistent.Find(r => r.rs_code == "COL").alphaResultList).ars_desc);
            // The seed data has one host, and its parameter, order, doctor and location maps must
            // all hang off that single cached object.
            HostDto host = Assert.Single(HostModel.Persistent);
            Assert.Equal("utf8", host.parms.hostparmencoding);
            Assert.Equal("G", Assert.Single(host.x_order).hxo_code);
            Assert.Equal("D", Assert.Single(host.x_doctor).hxd_code);
            Assert.Equal("L", Assert.Single(host.x_location).code);
            Assert.Equal("Host", host.dev_name);
        }

        [Fact]
        public void BillingTypeInsertOrUpdateRoundTrip()
        {
            // Status New makes InsertOrUpdate insert a row rather than update one.
            var dto = new BillingTypeDto { bt_code = "RT", bt_description = "Round trip", Status = eStatus.New };
            // The model's Status message is shown if the save reports failure.
            Assert.True(BillingTypeModel.InsertOrUpdate(dto), BillingTypeModel.Status.Message);
            // The insert writes the new key back into the dto.
            Assert.True(dto.bt_id > 0);
            Assert.Equal(eStatus.Existing, dto.Status);
            Assert.Equal("Round trip", m_fx.Db.Scalar("SELECT bt_description FROM billingtype WHERE bt_id = " + dto.bt_id));
            // Assert.Same shows that the cache holds this very object, so later edits to dto are
            // the cached row.
            Assert.Same(dto, BillingTypeModel.FromCode("RT"));

            dto.bt_description = "Changed";
            // Dirty selects the update path for the same row.
            dto.Status = eStatus.Dirty;
            Assert.True(BillingTypeModel.InsertOrUpdate(dto), BillingTypeModel.Status.Message);
            Assert.Equal("Changed", m_fx.Db.Scalar("SELECT bt_description FROM billingtype WHERE bt_id = " + dto.bt_id));
            // After the update there must still be one cached entry for RT, not a second one
            // beside the first.
            Assert.Single(BillingTypeModel.Persistent, b => b.bt_code == "RT");

            // Delete removes the row from the table and, as the checks below require, from the
            // cache as well.
            dto.Status = eStatus.Delete;
            Assert.True(BillingTypeModel.InsertOrUpdate(dto), BillingTypeModel.Status.Message);
            Assert.Null(m_fx.Db.Scalar("SELECT bt_id FROM billingtype WHERE bt_id = " + dto.bt_id));
            Assert.Null(BillingTypeModel.FromCode("RT"));
        }

        [Fact]
        public void ReadPersistentAgainKeepsOneCopyOfEachRow()
        {
            // A second read fetches again the rows stamped at the newest lastmodified (here each
            // table's only row): they replace their cached copies rather than being added beside them.
            var grown = new List<string>();
            // ReadAgain records the model if its cache was empty before or changed size after the
            // second read.
            ReadAgain(grown, typeof(AlphaResultsModel), () => AlphaResultsModel.ReadPersistent());
            ReadAgain(grown, typeof(AlphaStaticModel), () => AlphaStaticModel.ReadPersistent());
            ReadAgain(grown, typeof(BillingTypeModel), () => BillingTypeModel.ReadPersistent());
            ReadAgain(grown, typeof(CalculatedModel), () => CalculatedModel.ReadPersistent());
            ReadAgain(grown, typeof(ClientModel), () => ClientModel.ReadPersistent());
            ReadAgain(grown, typeof(CommonLabModel), () => CommonLabModel.ReadPersistent());
            ReadAgain(grown, typeof(ContainerModel), () => ContainerModel.ReadPersistent());
            ReadAgain(grown, typeof(PainManagementModel), () => PainManagementModel.ReadPersistent());
            ReadAgain(grown, typeof(EmailServerModel), () => EmailServerModel.ReadPersistent());
            ReadAgain(grown, typeof(FaxReceipentModel), () => FaxReceipentModel.ReadPersistent());
            ReadAgain(grown, typeof(GroupModel), () => GroupModel.ReadPersistent());
            ReadAgain(grown, typeof(IcdModel), () => IcdModel.ReadPersistent());
            ReadAgain(grown, typeof(InstrumentModel), () => InstrumentModel.ReadPersistent());
            ReadAgain(grown, typeof(InsuranceCompanyModel), () => InsuranceCompanyModel.ReadPersistent());
            ReadAgain(grown, typeof(MenuModel), () => MenuModel.ReadPersistent());
            ReadAgain(grown, typeof(OETestModel), () => OETestModel.ReadPersistent());
            ReadAgain(grown, typeof(InterpCommentModel), () => InterpCommentModel.ReadPersistent());
            ReadAgain(grown, typeof(MedicationModel), () => MedicationModel.ReadPersistent());
            // The failure message names every model whose cache grew, not only the first one.
            Assert.True(grown.Count == 0, string.Join("; ", grown));
        }

        [Fact]
        public void OrderEntryBatchStoppedByAFailedInsertReportsIt()
        {
            // The first code is longer than its column, so its insert fails before the second
            // entry is reached.
            var batch = new List<OETestDto>
            {
                new OETestDto { xoe_tscode = "A CODE LONGER THAN THE COLUMN", xoe_facility = 1, Status = eStatus.New },
                new OETestDto { xoe_tscode = "NA", xoe_facility = 1, Status = eStatus.New }
            };
            // A failure in any entry makes the whole call return false.
            Assert.False(OETestModel.InsertOrUpdate(batch));
            // The second entry keeps Status New, which shows the batch stopped at the failure and
            // never wrote it.
            Assert.Equal(eStatus.New, batch[1].Status);
        }

        [Fact]
        public void WritesWithoutADatabaseFail()
        {
            // The configured connection string is kept so the finally block can put it back.
            string connstr = readXML.Instance.connstr;
            // FreePort gives a port with nothing listening, so every connection these helpers try
            // is refused.
            readXML.Instance.connstr = "server=" + TestDb.Host + ";port=" + TestUtil.FreePort() + ";user=" + TestDb.User + ";password=" + TestDb.Password;
            try
            {
                var container = new CONTAINERS { status = eStatus.New };
                container.cs_code.Set("RT");
                // Each helper must return false when its connection fails, rather than throwing.
                Assert.False(new ContainerHelper().writeContainer(container));
                Assert.False(new QAHelper().saveQCM(new QCM { status = eStatus.New }));
                Assert.False(new QAHelper().saveQCCup(new QCCUP { status = eStatus.New }));
            }
            finally
            {
                // Restored in finally, so later tests reach the real database even if an assertion
                // above throws.
                readXML.Instance.connstr = connstr;
            }
        }

        /// <summary>
        /// Reads the count of the model's static Persistent list, runs read_, and reads the count
        /// again. A model with no rows is flagged too, because an empty cache cannot show whether
        /// rows are duplicated. For example, 1 row before and 2 after adds "ClientModel: 1 rows,
        /// then 2" to grown_.
        /// </summary>
        private static void ReadAgain(List<string> grown_, Type model_, Action read_)
        {
            int before = ((ICollection)model_.GetField("Persistent").GetValue(null)).Count;
            read_();
            int after = ((ICollection)model_.GetField("Persistent").GetValue(null)).Count;
            if (before == 0 || before != after)
                grown_.Add(model_.Name + ": " + before + " rows, then " + after);
        }

        [Fact]
        public void InstrumentWithATestMappingButNoResultMappingIsRead()
        {
            // Instrument 7 gets a test mapping in testequate but no result mapping, which is the
            // case being read.
            m_fx.Db.Exec("INSERT INTO instruments (inst_id,inst_devid,inst_type,inst_wstype,inst_referenceby,inst_attributes,lastmodified) VALUES (7,1,1,1,0,0,NOW());"
                + "INSERT INTO testequate (instid,tsid,icode,download) VALUES (7,1,'GLU7',1);");

            // A partial read picks up the instrument stamped NOW(), since it is newer than the
            // rest.
            InstrumentModel.ReadPersistent();

            Assert.True(InstrumentModel.Status.Status != eDbStatus.Error, InstrumentModel.Status.Message);
            InstrumentDto inst = Assert.Single(InstrumentModel.Persistent, i => i.inst_id == 7);
            Assert.Equal("GLU7", Assert.Single(inst.TestEqu).icode);
            // The missing result mapping gives empty lists, on the test mapping and on the
            // instrument, rather than an error.
            Assert.Empty(Assert.Single(inst.TestEqu).resultEquate);
            Assert.Empty(inst.ResultEqu);
        }

        [Fact]
        public void ReferenceRangeIsShownForANumberButNotForText()
        {
            var patient = new PatientDto { pt_sex = "B", pt_dob = new DateTime(1980, 5, 6) };
            var sample = new SampleDto { s_dtcollected = new DateTime(2024, 1, 2) };
            // Result id 1 is numeric, and the cached reference range for it has a high limit of
            // 110.
            var result = new DResultDto { r_rsid = 1, r_type = ResultTypes.Numeric, rs_dp = 0 };

            // The raw value 95 parses as a number, so the cached range for this patient and sample
            // is shown.
            ReferenceRangeView view = DResultsModel.CalculateReferenceRange(patient, sample, result, "95");
            Assert.Equal("70 110", view.rlow + " " + view.rhigh);
            view = DResultsModel.CalculateReferenceRange(patient, sample, result, "HEMOLYZED");
            // Text that is not a number gets an empty flag, low and high, so the joined string is
            // one space.
            Assert.Equal(" ", view.rflag + view.rlow + " " + view.rhigh);
        }

        [Fact]
        public void PanelInsertOrUpdateRoundTrip()
        {
            var dto = new PanelDto { pan_code = "RTP", pan_name = "Round trip", facility = 1, Status = eStatus.New };
            // PanelModel.InsertOrUpdate returns the row's id rather than a bool; a null id makes
            // the comparison false.
            int? id = PanelModel.InsertOrUpdate(dto);
            Assert.True(id > 0, PanelModel.Status.Message);
            Assert.Equal(eStatus.Existing, dto.Status);
            Assert.Equal("Round trip", m_fx.Db.Scalar("SELECT pan_name FROM panels WHERE pan_id = " + id));
            Assert.Same(dto, PanelModel.FromCode("RTP"));

            dto.pan_name = "Changed";
            dto.Status = eStatus.Dirty;
            // An update returns the same id it was given.
            Assert.Equal(id, PanelModel.InsertOrUpdate(dto));
            Assert.Equal("Changed", m_fx.Db.Scalar("SELECT pan_name FROM panels WHERE pan_id = " + id));

            dto.Status = eStatus.Delete;
            // A delete also returns the id, and removes both the table row and the cached entry.
            Assert.Equal(id, PanelModel.InsertOrUpdate(dto));
            Assert.Null(m_fx.Db.Scalar("SELECT pan_id FROM panels WHERE pan_id = " + id));
            Assert.Null(PanelModel.FromCode("RTP"));
        }

        [Fact]
        public void PhysicianExistsFindsLoadedCodes()
        {
            // The check is made against codes loaded by the full read in the constructor.
            Assert.True(PhysicianModel.PhysicianExists("D1"));
            Assert.False(PhysicianModel.PhysicianExists("NONE"));
        }

        [Fact]
        public void WorkstationSavedTwiceIsWrittenOnce()
        {
            // A workstation with one test, so the cross-reference table should hold exactly one
            // row for it.
            var ws = new WorkstationDto { Code = "W9", Name = "Saved twice", InstrumentId = 1, WsFacility = 1, Status = eStatus.New };
            ws.testlist.Add(new WorkstationTestsDto { TestId = 1 });
            Assert.True(WorkstationModel.InsertOrUpdate(ws), WorkstationModel.Status.Message);
            // The first save moves Status to Existing, so the second save below has to update, not
            // insert.
            Assert.Equal(eStatus.Existing, ws.Status);
            // Saving again must not insert a second workstation or a second test link.
            Assert.True(WorkstationModel.InsertOrUpdate(ws), WorkstationModel.Status.Message);
            Assert.Equal(1L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM workstations WHERE w_code = 'W9'")));
            Assert.Equal(1L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM xref_wstotest WHERE x_wid = " + ws.Id)));
            Assert.Single(WorkstationModel.Persistent, w => w.Code == "W9");

            // Delete removes the table row and the cached entry.
            WorkstationModel.Delete(ws);
            Assert.Null(m_fx.Db.Scalar("SELECT w_id FROM workstations WHERE w_id = " + ws.Id));
            Assert.DoesNotContain(WorkstationModel.Persistent, w => w.Code == "W9");
        }

        [Fact]
        public void LabelPrinterEditIsSaved()
        {
            // The printer is the cached object itself, so the edit is made in place before it is
            // saved.
            LabelPrinterDto printer = LabelPrinterModel.Persistent.First();
            printer.lpd_model = "EPL";
            printer.Status = eStatus.Dirty;
            // InsertOrUpdate returns the printer's id on success.
            Assert.Equal(printer.lpd_id, LabelPrinterModel.InsertOrUpdate(printer));
            Assert.Equal("EPL", m_fx.Db.Scalar("SELECT lpd_model FROM labels WHERE lpd_id = " + printer.lpd_id));
        }

        [Fact]
        public void LabelScriptSaveStampsItsRowAndMissesNoOtherChange()
        {
            // Every stored script is stamped an hour back, so the newest stamp the cache holds
            // after the read is an hour old.
            m_fx.Db.Exec("UPDATE lblscript SET lastmodified = NOW() - INTERVAL 1 HOUR");
            // Reset clears the cache, so the read below starts over from these back-dated rows.
            LabelScriptModel.Reset();
            LabelScriptModel.ReadPersistent();
            // Another client saves a script after this read.
            m_fx.Db.Exec("INSERT INTO lblscript (lbl_name,lbl_model,lbl_script,lbl_facility,lastmodified) VALUES ('Other','ZPL','^XA',1,NOW() - INTERVAL 30 MINUTE)");

            // The dto carries a stale lastmodified; the save itself must stamp the row with the
            // current time.
            var dto = new LabelScriptDto { lbl_name = "Mine", lbl_model = "ZPL", lbl_script = "^XA", lbl_facility = 1, lastmodified = DateTime.Now.AddDays(-1), Status = eStatus.New };
            Assert.True(LabelScriptModel.InsertOrUpdate(dto), LabelScriptModel.Status.Message);
            dto.lbl_script = "^XA^XZ";
            dto.lastmodified = DateTime.Now.AddDays(-1);
            dto.Status = eStatus.Dirty;
            // The edit is saved as an update of the row that was just inserted.
            Assert.True(LabelScriptModel.InsertOrUpdate(dto), LabelScriptModel.Status.Message);

            // The saved row's stamp is within the last ten minutes, so the save set it rather than
            // keeping the dto's stale value.
            Assert.Equal(1L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM lblscript WHERE lbl_id = " + dto.lbl_id + " AND lastmodified > NOW() - INTERVAL 10 MINUTE")));
            // Other was stamped half an hour back, between the cached newest stamp and the save.
            // The follow-up read still has to fetch it, and Single shows it is cached once.
            LabelScriptModel.ReadPersistent();
            Assert.Single(LabelScriptModel.Persistent, l => l.lbl_name == "Other");
        }

        [Fact]
        public void FaxQueueReadAllByDatesAlone()
        {
            // Two faxes, one inside the range asked for below and one outside it.
            m_fx.Db.Exec("INSERT INTO faxque (fax_status,fax_dt,fax_phone,fax_facility) VALUES ('New','2024-03-04 10:00:00','555-0304',1), ('New','2024-05-06 10:00:00','555-0506',1)");

            // With no first argument and FacilityDto.None as the facility, only the dates filter
            // the rows.
            List<FaxQueueDto> faxes = FaxQueueModel.ReadAll(null, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), false, FacilityDto.None.fid);
            Assert.Equal("555-0304", Assert.Single(faxes).fax_phone);
            // Passing the faxes' own facility gives the same single row.
            faxes = FaxQueueModel.ReadAll(null, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), false, 1);
            Assert.Equal("555-0304", Assert.Single(faxes).fax_phone);
        }

        [Fact]
        public void LockAndReadSampleLocksOnceAndReadsThePatient()
        {
            // One patient and visit with two samples; only the first sample has an order and
            // results.
            m_fx.Db.Exec("INSERT INTO patient (pt_mrn, pt_lname, pt_fname, pt_facility) VALUES ('M1', 'Doe', 'Jane', 1);"
                + "INSERT INTO visit (v_id, v_ptmrn) VALUES ('V1', 'M1');"
                + "INSERT INTO samples (s_id, s_accno, s_visit, s_status) VALUES (41, 'A1', 'V1', 'O'), (42, 'A2', 'V1', 'O');"
                + "INSERT INTO soutlist (so_sid, so_devid, so_outtype, so_rpttype) VALUES (41, 1, 0, 0), (42, 1, 0, 0);"
                + "INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status) VALUES (51, 41, 'V1', 1, 'O');"
                + "INSERT INTO results (r_id, r_sid, r_rsid, r_type, r_raw) VALUES (61, 41, 1, 1, '95'), (62, 41, 3, 3, '190');");
            // The default print order is looked up from the facility's settings, as at sign-in.
            SysParamsModel.BuildFacilityPersistent(1);

            // User 7 takes the lock on accession A1 and receives the patient, the sample and the
            // lock it holds.
            Assert.True(LockingModel.LockAndReadSample("A1", new UserDto { UID = 7 }, out PatientDto patient, out SampleDto sample, out LockingDto held));
            Assert.Equal("Doe", patient.pt_lname);
            Assert.Equal("V1", Assert.Single(patient.Visits).v_id);
            Assert.Equal("A1", sample.s_accno);
            OrderDto order = Assert.Single(sample.orders);
            Assert.Equal("GLU", order.TestCode);
            // Sorting by length puts 95 before 190, whatever order the results were read in.
            Assert.Equal(new[] { "95", "190" }, order.Results.Select(r => r.r_raw).OrderBy(r => r.Length));
            Assert.Equal("Doe", PatientModel.Read("M1", ePatientRead.Mrn).pt_lname);
            // A read by MRN returns both samples of the visit.
            Assert.Equal(2, PatientModel.Read("M1", ePatientRead.Mrn).Visits[0].Samples.Count);

            Assert.True(LockingModel.IsLocked("A1", LockType.LSample));
            // While user 7 holds the lock, user 8 is refused, and the lock that is returned names
            // the holder.
            Assert.False(LockingModel.LockAndReadSample("A1", new UserDto { UID = 8 }, out patient, out sample, out LockingDto refused));
            Assert.Equal(7, refused.Lockedby);
            // Once released, the sample is free and user 8 can take it.
            LockingModel.releaseLock(held);
            Assert.False(LockingModel.IsLocked("A1", LockType.LSample));
            Assert.True(LockingModel.LockAndReadSample("A1", new UserDto { UID = 8 }, out patient, out sample, out held));
        }

        /// <summary>
        /// A test of one result, in the default print order, taken into the caches.
        /// </summary>
        private void AddTest(int tsid_, string code_, int rsid_)
        {
            // Adds the test, maps it to the result, and places both in print order 1, with the
            // test id doubling as the test's position.
            m_fx.Db.Exec($"INSERT INTO teststatic (ts_id,ts_code,ts_name,ts_type,ts_primarycontainer,ts_lastmodified) VALUES ({tsid_},'{code_}','{code_}',1,1,NOW());"
                + $"INSERT INTO xtsrs (x_ts,x_rs) VALUES ({tsid_},{rsid_});"
                + $"INSERT INTO xtspo (x_pid,x_pts,x_ptsorder) VALUES (1,{tsid_},{tsid_});"
                + $"INSERT INTO xrspr (x_poid,x_tspid,x_rs,x_rsord) VALUES (1,{tsid_},{rsid_},1);");
            // Both caches are read again so the new test and its print order can be found.
            TestModel.ReadPersistent();
            PrintOrderModel.ReadPersistent();
        }

        /// <summary>
        /// Stores patient M&lt;sid_&gt; with visit V&lt;sid_&gt;, sample sid_ (status C) and rows_, and
        /// reads the patient back as the sample screens do.
        /// </summary>
        private PatientDto ReadPatient(int sid_, string rows_)
        {
            // The ids are built from sid_, so M81, V81 and A81 belong to sample 81 and never clash
            // with another test's rows.
            m_fx.Db.Exec($"INSERT INTO patient (pt_mrn,pt_lname,pt_fname,pt_facility) VALUES ('M{sid_}','Doe','Jo',1);"
                + $"INSERT INTO visit (v_id,v_ptmrn) VALUES ('V{sid_}','M{sid_}');"
                + $"INSERT INTO samples (s_id,s_accno,s_visit,s_status) VALUES ({sid_},'A{sid_}','V{sid_}','C');" + rows_);
            // The facility settings are loaded before the read, which takes its default print
            // order from them.
            SysParamsModel.BuildFacilityPersistent(1);
            return PatientModel.Read("M" + sid_, ePatientRead.Mrn);
        }

        [Fact]
        public void TwoOrdersSharingAResultAreBothRead()
        {
            // GLF (test 8) shares result 1 with GLU (test 1), so both orders below claim the same
            // result row.
            AddTest(8, "GLF", 1);
            SampleDto sample = ReadPatient(71, "INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status) VALUES (72,71,'V71',1,'C'),(73,71,'V71',8,'C');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_raw) VALUES (74,71,1,1,'95'),(75,71,3,3,'190');").Visits[0].Samples[0];

            // Each order is read, even though they share a result.
            Assert.Equal(new[] { "GLF", "GLU" }, sample.orders.Select(o => o.TestCode).OrderBy(c => c));
        }

        [Fact]
        public void OrderMissingOneOfItsResultsIsRead()
        {
            // Only the result with id 3 is stored for test 1's order; the read must still build
            // the order from what exists.
            SampleDto sample = ReadPatient(151, "INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status) VALUES (152,151,'V151',1,'C');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_raw) VALUES (153,151,3,3,'190');").Visits[0].Samples[0];

            // The order holds just the one stored result.
            Assert.Equal("GLU: 190", string.Join(";", sample.orders.Select(o => o.TestCode + ": " + string.Join(" ", o.Results.Select(r => r.r_raw)))));
        }

        [Fact]
        public void EachSampleOfAVisitIsReadWithItsOwnResultsAndOutputs()
        {
            // A second sample in the same visit, each with one output and its own two results.
            PatientDto patient = ReadPatient(121, "INSERT INTO samples (s_id,s_accno,s_visit,s_status) VALUES (122,'A122','V121','C');"
                + "INSERT INTO soutlist (so_sid,so_devid,so_outtype,so_rpttype) VALUES (121,1,0,0),(122,1,0,0);"
                + "INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status) VALUES (123,121,'V121',1,'C'),(124,122,'V121',1,'C');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_raw) VALUES (125,121,1,1,'95'),(126,121,3,3,'190'),(127,122,1,1,'80'),(128,122,3,3,'160');");

            // The raw values sort as strings, so 190 comes before 95 and 160 before 80; each
            // sample lists only its own results.
            Assert.Equal(new[] { "1: 190 95", "1: 160 80" }, patient.Visits[0].Samples.Select(
                s => s.soutList.Count + ": " + string.Join(" ", s.resultList.Select(r => r.r_raw).OrderBy(r => r))));
        }

        [Fact]
        public void PreviousResultsAreAllTheResultsOfTheNewestOtherSample()
        {
            // Two other samples of the patient are verified, 132 ordered after 133; the sample
            // A131 from ReadPatient is the current one.
            ReadPatient(131, "INSERT INTO samples (s_id,s_accno,s_visit,s_status,s_dtordered) VALUES (132,'A132','V131','V','2024-01-02'),(133,'A133','V131','V','2024-01-01');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_raw,r_status) VALUES (134,132,1,1,'95','V'),(135,132,3,3,'190','V'),(136,133,1,1,'80','V');");

            // The current accession is passed, so it is left out of the search.
            SampleDto previous = SampleModel.PreviousResults("M131", "A131");

            // The newest other sample is A132, returned with both of its results and not the older
            // sample's.
            Assert.Equal("A132: 190 95", previous.s_accno + ": " + string.Join(" ", previous.resultList.Select(r => r.r_raw).OrderBy(r => r)));
        }

        [Fact]
        public void SaveGivesEachTestOfACupTheStatusOfItsOwnResults()
        {
            // Test 9 (CLR) has result 2, so one cup can hold a verified test and a test that is
            // only collected.
            AddTest(9, "CLR", 2);
            SampleDto sample = ReadPatient(81, "INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status) VALUES (82,81,'V81',1,'C'),(83,81,'V81',9,'C');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_status) VALUES (84,81,1,1,'V'),(85,81,3,3,'V'),(86,81,2,2,'C');").Visits[0].Samples[0];
            // One cup holds the verified glucose and the colour, only collected.
            var cup = new CupDto { cup_idx = 87, cup_sid = 81, cup_wid = 1, cup_status = "C", Status = eStatus.Existing };
            // cr_ctest ties each cup result to its test: results 1 and 3 to test 1, result 2 to
            // test 9.
            cup.ctlist.Add(new CtestsDto { ct_tsid = 1, ct_oid = 82, ct_wid = 1 });
            cup.ctlist.Add(new CtestsDto { ct_tsid = 9, ct_oid = 83, ct_wid = 1 });
            cup.crlist.Add(new CresultsDto { cr_rsid = 1, cr_rid = 84, cr_ctest = 1, cr_wid = 1, cr_rstatus = "V" });
            cup.crlist.Add(new CresultsDto { cr_rsid = 3, cr_rid = 85, cr_ctest = 1, cr_wid = 1, cr_rstatus = "V" });
            cup.crlist.Add(new CresultsDto { cr_rsid = 2, cr_rid = 86, cr_ctest = 9, cr_wid = 1, cr_rstatus = "C" });
            sample.cuplist.Add(cup);

            // Saving the sample also sets each order's status from its cup results.
            SampleModel.UpdateSample(sample);

            // Ordered by o_id: order 82 gets V from its verified results and order 83 gets C.
            Assert.Equal("V C", m_fx.Db.Scalar("SELECT GROUP_CONCAT(o_status ORDER BY o_id SEPARATOR ' ') FROM orders WHERE o_sid = 81"));
        }

        [Fact]
        public void SaveKeepsTheVerifierOfAnOrderVerifiedBefore()
        {
            // The order was verified earlier by user 5, at a time stored with it.
            SampleDto sample = ReadPatient(161, "INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status,o_verifiedby,o_dtverified) VALUES (162,161,'V161',1,'V',5,'2024-01-02 03:04:05');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_status) VALUES (163,161,1,1,'V'),(164,161,3,3,'V');").Visits[0].Samples[0];
            var cup = new CupDto { cup_idx = 165, cup_sid = 161, cup_wid = 1, cup_status = "V", Status = eStatus.Existing };
            cup.ctlist.Add(new CtestsDto { ct_tsid = 1, ct_oid = 162, ct_wid = 1 });
            cup.crlist.Add(new CresultsDto { cr_rsid = 1, cr_rid = 163, cr_ctest = 1, cr_wid = 1, cr_rstatus = "V" });
            sample.cuplist.Add(cup);

            // The save must keep the stored verifier and time rather than overwrite them.
            SampleModel.UpdateSample(sample);

            Assert.Equal("5 2024-01-02 03:04:05", m_fx.Db.Scalar("SELECT CONCAT(o_verifiedby, ' ', o_dtverified) FROM orders WHERE o_id = 162"));
        }

        [Fact]
        public void SampleThatCannotBeStoredWritesNoContainers()
        {
            // INSERT IGNORE adds the container counter only if it is missing, since the database
            // is shared by every test.
            m_fx.Db.Exec("INSERT IGNORE INTO autonum (an_id,an_num,an_max,an_start,an_wrap) VALUES ('CONTAINER','300','99999','300',0)");
            // The accession is longer than its column.
            var sample = new SampleDto { s_accno = new string('1', 40), s_status = "C", Status = eStatus.New };
            // A new container waits to be written with the sample.
            sample.containerList.Add(new SampleContainerDto { cont_contid = 7, Status = eStatus.New });

            SampleModel.UpdateSample(sample);

            // The failed sample insert leaves the model in Error.
            Assert.Equal(eDbStatus.Error, SampleModel.Status.Status);
            // Because the sample could not be stored, its container is never written.
            Assert.Equal(0L, Convert.ToInt64(m_fx.Db.Scalar("SELECT COUNT(*) FROM container WHERE cont_contid = 7")));
        }

        [Fact]
        public void NewContainerIsOrderedWhenTheSampleWas()
        {
            // The ordered and received times differ, so the assertion can tell which one the
            // container takes.
            var sample = new SampleDto { s_dtordered = new DateTime(2024, 1, 1, 8, 0, 0), s_dtreceived = new DateTime(2024, 1, 2, 9, 0, 0), Status = eStatus.New };
            // W1 comes from the workstations cached at startup, together with its instrument's
            // facility.
            WorkstationDto ws = WorkstationModel.Persistent.Find(w => w.Code == "W1");

            SampleContainerDto container = SampleModel.CreateContainer(TestModel.FromTcode("GLU"), sample, ws, ws.Instrument.dev_facility);

            // The container takes the sample's ordered time, not its received time.
            Assert.Equal(sample.s_dtordered, container.cont_dtordered);
        }

        [Fact]
        public void SaveFlagsEachCupByItsOwnResults()
        {
            SampleDto sample = ReadPatient(91, "INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status) VALUES (92,91,'V91',1,'C');"
                + "INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_status) VALUES (93,91,1,1,'R'),(94,91,3,3,'R');").Visits[0].Samples[0];
            // Glucose on two workstations: high in the first cup, normal in the second.
            for (int wid = 1; wid <= 2; wid++)
            {
                // Each cup gets a distinct index, 95 and 96, on workstations 1 and 2.
                var cup = new CupDto { cup_idx = 94 + wid, cup_sid = 91, cup_wid = wid, cup_status = "C", Status = eStatus.Existing };
                cup.ctlist.Add(new CtestsDto { ct_tsid = 1, ct_oid = 92, ct_wid = wid });
                // The first cup's result is flagged H and the second is not flagged.
                cup.crlist.Add(new CresultsDto { cr_rsid = 1, cr_rid = 93, cr_ctest = 1, cr_wid = wid, cr_rstatus = "R", cr_resflag = wid == 1 ? "H" : "" });
                sample.cuplist.Add(cup);
            }

            SampleModel.UpdateSample(sample);

            // Each cup's composite comes from its own results only: the flagged cup gives A and
            // the unflagged one gives N.
            Assert.Equal("A N", sample.cuplist[0].res_composit + " " + sample.cuplist[1].res_composit);
        }

        /// <summary>
        /// Sample sid_ with its glucose order (sid_ + 1), the order's results and the stored test
        /// (sid_ + 4) of cup sid_ + 5, the cup as the sample screens hold it.
        /// </summary>
        private PatientDto ReadPatientWithCup(int sid_)
        {
            // With sid_ 101: order 102, results 103 and 104, cup test 105 in cup 106. Only the
            // cup's test row is stored, not the cup.
            PatientDto patient = ReadPatient(sid_, $"INSERT INTO orders (o_id,o_sid,o_vid,o_testid,o_status) VALUES ({sid_ + 1},{sid_},'V{sid_}',1,'C');"
                + $"INSERT INTO results (r_id,r_sid,r_rsid,r_type,r_status) VALUES ({sid_ + 2},{sid_},1,1,'C'),({sid_ + 3},{sid_},3,3,'C');"
                + $"INSERT INTO ctests (ct_idx,ct_cup,ct_oid,ct_tsid,ct_wid,ct_status) VALUES ({sid_ + 4},{sid_ + 5},{sid_ + 1},1,1,'C');");
            // The cup is built in memory and marked Existing, as if it had been read from the
            // database.
            var cup = new CupDto { cup_idx = sid_ + 5, cup_sid = sid_, cup_wid = 1, cup_status = "C", Status = eStatus.Existing };
            cup.ctlist.Add(new CtestsDto { ct_idx = sid_ + 4, ct_tsid = 1, ct_oid = sid_ + 1, ct_wid = 1, ct_status = "C", Status = eStatus.Existing });
            cup.crlist.Add(new CresultsDto { cr_rsid = 1, cr_rid = sid_ + 2, cr_ctest = 1, cr_wid = 1, cr_rstatus = "C", Status = eStatus.Existing });
            // The cup goes on the patient's first visit and first sample, the one the test
            // inspects.
            patient.Visits[0].Samples[0].cuplist.Add(cup);
            return patient;
        }

        [Fact]
        public void DeletedCupsTestAndOrderAreSavedCancelled()
        {
            // Gives order 102, cup test 105 and cup 106.
            PatientDto patient = ReadPatientWithCup(101);
            SampleDto sample = patient.Visits[0].Samples[0];

            // The cup is deleted through the model, which also has to cancel its test and the
            // order behind it.
            CupModel.DeleteCup(sample.cuplist[0], patient);
            SampleModel.UpdateSample(sample);

            // Cup test 105 (101 + 4) and order 102 both end as D.
            Assert.Equal("D D", m_fx.Db.Scalar("SELECT CONCAT(ct_status, ' ', o_status) FROM ctests JOIN orders ON o_id = ct_oid WHERE ct_idx = 105"));
        }

        [Fact]
        public void RemovedOrderAndItsCupTestAreSavedCancelled()
        {
            // Gives order 112 and cup test 115.
            SampleDto sample = ReadPatientWithCup(111).Visits[0].Samples[0];

            // Removing the order for test 1 must also cancel the cup test that holds it.
            SampleModel.RemoveOrderFromSample(sample, 1);
            SampleModel.UpdateSample(sample);

            // Cup test 115 (111 + 4) and its order both end as D.
            Assert.Equal("D D", m_fx.Db.Scalar("SELECT CONCAT(ct_status, ' ', o_status) FROM ctests JOIN orders ON o_id = ct_oid WHERE ct_idx = 115"));
        }

        [Fact]
        public void NewCupAfterAVerifiedOneIsSavedLinkedToItsResult()
        {
            // Gives results 143 (id 1) and 144 (id 3), order 142, cup test 145.
            SampleDto sample = ReadPatientWithCup(141).Visits[0].Samples[0];
            // The stored cup is verified, and a new cup takes the same test on another workstation.
            sample.cuplist[0].crlist[0].cr_rstatus = "V";
            // The new cup has no index and no Status, and is referenced by accession, so its cup
            // id comes from the sample.
            var cup = new CupDto { cup_wid = 2, cup_status = "C", cup_referenceby = (int)WorkstationRefBy.Accession };
            cup.ctlist.Add(new CtestsDto { ct_tsid = 1, ct_wid = 2 });
            // No result row id is given; the save has to link this result to the stored result
            // 144, which has the same result id 3.
            cup.crlist.Add(new CresultsDto { cr_rsid = 3, cr_ctest = 1, cr_wid = 2, cr_rstatus = "C" });
            sample.cuplist.Add(cup);
            // Marking the sample dirty makes the save write its new cup.
            sample.Status = eStatus.Dirty;

            SampleModel.UpdateSample(sample);

            // The new cup takes the sample's accession A141 as its id, and its result row points
            // at 144.
            Assert.Equal("A141 144", m_fx.Db.Scalar("SELECT CONCAT(cup_id, ' ', cr_rid) FROM cups JOIN cresults ON cr_cup = cup_idx WHERE cup_sid = 141"));
        }
    }
}
