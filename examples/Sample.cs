/*
 * Enters an order end to end for a fixed test patient, Jane Doe. The caches are loaded and user 1
 * is signed in at the location's facility. A visit and a sample with one order per test code are
 * then built in memory. Only when every test is accepted are the patient, the visit and the sample
 * written, in that order, and each write's status is checked. The stored sample is then locked by
 * user 1, refused to user 2 and released. PrintRows reads each table back through one
 * MySqlClientProxy, and the later queries share its @Sid parameter.
 */
using System;
using System.Data;
using MySqlClient;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// sample &lt;location code&gt; &lt;test code&gt;...: order entry through the query server named in
        /// xQueryClient.xml. After the caches load, a new patient with one visit and one sample
        /// collected at the location gets the tests as orders (SampleModel.AddOrderToSample: results,
        /// containers, cups); PatientModel, VisitModel and SampleModel write them, taking the MRN,
        /// visit, accession, container and cup numbers from AutoNumberModel. Then the
        /// sample is locked and read back by user 1 (LockingModel.LockAndReadSample), user 2's lock
        /// is refused, the lock is released, and the stored rows are printed.
        /// </summary>
        public static int Sample(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe sample <location code> <test code>...");
                return 1;
            }
            // Loads the caches before any of the lookups by code below.
            BuildPersistent.ReadAllPersistent();
            LocationDto location = LocationModel.FromCode(args[1]);
            if (location == null)
            {
                Console.WriteLine("no location " + args[1]);
                return 2;
            }
            // Signed in as user 1 at the location's facility.
            GlobalData.Instance.mUID = 1;
            GlobalData.Instance.Facility = location.loc_facility;
            SysParamsModel.BuildFacilityPersistent(location.loc_facility);

            PatientDto patient = new PatientDto { pt_lname = "Doe", pt_fname = "Jane", pt_sex = "F", pt_dob = new DateTime(1980, 5, 6), pt_dtcreate = DateTime.Now, pt_facility = location.loc_facility, status = eStatus.New };
            VisitDto visit = VisitModel.AddNewVisit(patient);
            // "<AUTO>" is left in the visit id and the accession for the writes to replace with
            // AutoNumberModel numbers. The printout after the writes shows the values they got.
            visit.v_id = "<AUTO>";
            visit.v_dtadmit = DateTime.Now;
            visit.Status = eStatus.New;
            SampleDto sample = SampleModel.AddNewSample(visit);
            sample.s_accno = "<AUTO>";
            sample.s_orderlocation = location.loc_id;
            sample.s_dtcreate = sample.s_dtordered = sample.s_dtcollected = sample.s_dtreceived = DateTime.Now;
            sample.s_collected = true;
            sample.s_status = "O";
            sample.Status = eStatus.New;
            // Test codes start at args[2]. The first unknown code or refused order exits 2 before
            // the patient, visit or sample is written.
            for (int i = 2; i < args.Length; i++)
            {
                TestsDto test = TestModel.FromTcode(args[i]);
                if (test == null)
                {
                    Console.WriteLine("no test " + args[i]);
                    return 2;
                }
                eAddTestErrors err = SampleModel.AddOrderToSample(sample, test.ts_id.Value, location.loc_facility);
                if (err != eAddTestErrors.None)
                {
                    Console.WriteLine("test {0} not added: {1}", args[i], err);
                    return 2;
                }
            }

            // The MRN is taken only after all tests are accepted. An empty string means
            // AutoNumberModel failed, and its Status holds the reason.
            patient.pt_mrn = AutoNumberModel.GetNextMRN();
            if (patient.pt_mrn == string.Empty)
            {
                Console.WriteLine(AutoNumberModel.Status.Message);
                return 2;
            }
            if (!PatientModel.InsertOrUpdate(patient, true))
            {
                Console.WriteLine(PatientModel.Status.Message);
                return 2;
            }
            // The visit refers to the new MRN, so the patient has to be numbered and stored before
            // the visit is.
            visit.v_ptmrn = patient.pt_mrn;
            if (!VisitModel.InsertOrUpdate(visit))
            {
                Console.WriteLine(VisitModel.Status.Message);
                return 2;
            }
            // UpdateSample reports through SampleModel.Status rather than a return value, so only
            // an Error status stops the run here.
            SampleModel.UpdateSample(sample, true);
            if (SampleModel.Status.Status == eDbStatus.Error)
            {
                Console.WriteLine(SampleModel.Status.Message);
                return 2;
            }
            Console.WriteLine("mrn {0}, visit {1}, accession {2}", patient.pt_mrn, visit.v_id, sample.s_accno);
            foreach (SampleContainerDto c in sample.containerList)
                Console.WriteLine("container {0}", c.cont_id);
            foreach (CupDto c in sample.cuplist)
                Console.WriteLine("cup {0}", c.cup_id);

            // User 1 locks the stored sample by its accession and gets back the patient, the
            // sample and the lock as read. A refusal exits 2.
            if (!LockingModel.LockAndReadSample(sample.s_accno, new UserDto { UID = 1 }, out PatientDto read, out SampleDto readSample, out LockingDto held))
            {
                Console.WriteLine("lock refused: " + LockingModel.Status.Message);
                return 2;
            }
            Console.WriteLine("locked by user 1 (lock {0}): {1}, {2} orders", held.Lockid, read.FullName, readSample.orders.Count);
            // A second lock by user 2 must be refused, and a success makes the run fail with 2. On
            // refusal, refused holds the lock already in place, and its Lockedby names the holder.
            if (LockingModel.LockAndReadSample(sample.s_accno, new UserDto { UID = 2 }, out read, out readSample, out LockingDto refused))
            {
                Console.WriteLine("user 2 locked it too");
                return 2;
            }
            Console.WriteLine("user 2 refused: locked by user {0}", refused.Lockedby);
            LockingModel.releaseLock(held);
            // Prints whether the sample still counts as locked once the lock is released.
            Console.WriteLine("released: locked {0}", LockingModel.IsLocked(sample.s_accno, LockType.LSample));

            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                // The first three queries add @Mrn, @Vid and @Sid with SetAndAdd and put its
                // return into the SQL text. The queries after them name @Sid without adding it, so
                // they depend on it staying set on this same proxy and on running after the
                // samples query.
                PrintRows(dbSQL, "SELECT pt_mrn, pt_lname, pt_fname FROM patient WHERE pt_mrn = " + dbSQL.SetAndAdd("@Mrn", patient.pt_mrn, dbSQL));
                PrintRows(dbSQL, "SELECT v_id, v_ptmrn FROM visit WHERE v_id = " + dbSQL.SetAndAdd("@Vid", visit.v_id, dbSQL));
                PrintRows(dbSQL, "SELECT s_id, s_accno, s_visit, s_status FROM samples WHERE s_id = " + dbSQL.SetAndAdd("@Sid", sample.s_id, dbSQL));
                PrintRows(dbSQL, "SELECT so_devid, so_outtype, so_dt FROM soutlist WHERE so_sid = @Sid");
                PrintRows(dbSQL, "SELECT o_id, o_vid, o_testid, o_containerid, o_status FROM orders WHERE o_sid = @Sid");
                PrintRows(dbSQL, "SELECT cont_idx, cont_id, cont_contid FROM container WHERE cont_sid = @Sid");
                PrintRows(dbSQL, "SELECT r_id, r_rsid, r_status FROM results WHERE r_sid = @Sid");
                PrintRows(dbSQL, "SELECT cup_idx, cup_id, cup_wid, cup_status FROM cups WHERE cup_sid = @Sid");
                PrintRows(dbSQL, "SELECT ct_cup, ct_oid, ct_tsid FROM ctests WHERE ct_cup IN (SELECT cup_idx FROM cups WHERE cup_sid = @Sid)");
                PrintRows(dbSQL, "SELECT cr_cup, cr_rid, cr_rsid FROM cresults WHERE cr_cup IN (SELECT cup_idx FROM cups WHERE cup_sid = @Sid)");
            }
            return 0;
        }

        /// <summary>
        /// Prints each row as the table name followed by column=value pairs, and prints nothing for
        /// an empty result. The table name is the word after the first " FROM ", so the ctests
        /// query, despite its nested SELECT, is labelled ctests.
        /// </summary>
        private static void PrintRows(MySqlClientProxy dbSQL_, string query_)
        {
            DataTable dt = dbSQL_.DtQuery(query_);
            string table = query_.Substring(query_.IndexOf(" FROM ") + 6).Split(' ')[0];
            foreach (DataRow dr in dt.Rows)
            {
                Console.Write(table);
                foreach (DataColumn col in dt.Columns)
                    Console.Write(" {0}={1}", col.ColumnName, dr[col]);
                Console.WriteLine();
            }
        }
    }
}
