/*
 * Runs the patient table's database work through MySqlClientProxy. Read pulls a patient with its
 * joined visits, samples, orders and results and builds the record through Init and
 * VisitModel.Initialize. MrnList lists every mrn, and InsertOrUpdate writes one patient row. Each
 * method replaces the shared static Status on entry. On an exception it logs the error, records it
 * in Status and returns a fallback value instead of throwing, so callers must read Status right
 * after the call, before another call resets it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// A patient read for editing (Dto) and the results of a patient search (lFpDvo).
    /// </summary>
    public class PatientModel
    {
        public PatientDto Dto { get; set; }
        /// <summary>
        /// Filled by the FindInit extension; PatientModel's own methods never read it.
        /// </summary>
        public List<FindByPatientDvo> lFpDvo { get; set; } = new List<FindByPatientDvo>();

        /// <summary>
        /// Static and shared by every caller and thread. It holds the outcome of the most recent
        /// call only.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Reads the patient found by key_ (an mrn, visit id, sample id, accession number or
        /// placer number, as read_ says) with the visits and samples the flags ask for, through the
        /// same joins as SampleModel.Read. A key that matches nothing gives a new PatientDto
        /// (status New); an error gives one too, with the error in Status.
        /// </summary>
        public static PatientDto Read(object key_, ePatientRead read_, eModelFlags flags_ = eModelFlags.All)
        {
            try
            {
                // Reset first so an error from an earlier call is not reported for this one.
                Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sWhere;
                    // Only this fixed set of column names is ever placed in the SQL; the key
                    // itself goes in through SetAndAdd. Any other read_ value throws, and the
                    // catch below turns it into a Status error and a New record.
                    switch (read_)
                    {
                        case ePatientRead.Mrn: sWhere = "pt.pt_mrn"; break;
                        case ePatientRead.Visit: sWhere = "vs.v_id"; break;
                        case ePatientRead.SampleId: sWhere = "s.s_id"; break;
                        case ePatientRead.SampleAccno: sWhere = "s.s_accno"; break;
                        case ePatientRead.VisitPlacer: sWhere = "vs.v_placerVisit"; break;
                        case ePatientRead.SamplePlacer: sWhere = "s.s_placersample"; break;
                        default: throw new Exception("Cannot read a patient by " + read_);
                    }

                    // A patient read by one of its samples or visits comes with that sample or
                    // visit only; read by mrn it comes with all of them.
                    string sQuery =
                        $@"Select *
                            From patient pt
                            Left Join visit vs on vs.v_ptmrn = pt.pt_mrn
                            Left Join visitins vi on vi.vins_vid = vs.v_id
                            Left Join samples s on s.s_visit = vs.v_id
                            Left Join soutlist so on so.so_sid = s.s_id
                            Left Join orders o On o.o_sid = s.s_id
                            LEFT JOIN ooutlist oo ON oo.oo_oid = o.o_id
                            Left Join container c on c.cont_sid = s.s_id
                            Left Join xtsrs xts on xts.x_ts = o.o_testid
                            Left Join results rsl on rsl.r_rsid = xts.x_rs AND rsl.r_sid = s.s_id
                            LEFT JOIN xsamptodoc xs ON xs.x_sid = s.s_id
                            Where {sWhere} = {dbSQL.SetAndAdd("@Key", key_, dbSQL)}
                            Order By vs.v_id,s.s_accno,o.o_testid,rsl.r_rsid";

                    // Each row is one combination of the patient with a visit, sample, order, test
                    // mapping and result. The Order By keeps each visit's rows together, and
                    // within it each sample's rows.
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count == 0)
                        return new PatientDto { status = eStatus.New };

                    PatientModel model = new PatientModel();
                    // The patient columns are taken from the first row; the full table is then
                    // passed on for the visits.
                    model.Dto = model.Init(dt.Rows[0]);
                    // The joins run whatever the flags are; the flags decide only what is built
                    // from the rows.
                    if (flags_.HasFlag(eModelFlags.Visit))
                        model.Dto.Visits.AddRange(VisitModel.Initialize(dt, flags_));
                    return model.Dto;
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PatientModel-Read", Exc.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PatientModel-Read, " + Exc.Message;
                // An error returns a New record like a missed key does. Only Status tells the two
                // apart.
                return new PatientDto { status = eStatus.New };
            }
        }

        /// <summary>
        /// The mrn of every patient; empty on an error, with the error in Status.
        /// </summary>
        public static List<string> MrnList()
        {
            // Created before the try so the method still has a list to return when the query
            // throws.
            List<string> mrns = new List<string>();
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // Sorted by mrn, so the list comes back in the database's text order.
                    foreach (DataRow dr in dbSQL.DtQuery("Select pt_mrn From patient Order By pt_mrn").Rows)
                        mrns.Add(dr.ToDbString("pt_mrn"));
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PatientModel-MrnList", Exc.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PatientModel-MrnList, " + Exc.Message;
            }
            return mrns;
        }

        /// <summary>
        /// Writes the patient row: inserts a New patient, updates a Dirty one by its mrn, and
        /// marks it Existing. Only the patient row is written (patientOnly_; callers pass true),
        /// not its visits or samples. Returns false on an error, with the error in Status.
        /// </summary>
        public static bool InsertOrUpdate(PatientDto dto_, bool patientOnly_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // Only New and Dirty records are written. Existing or any other status returns
                    // true without touching the database.
                    bool fNew = dto_.status == eStatus.New;
                    if (!fNew && dto_.status != eStatus.Dirty)
                        return true;
                    // An insert puts the mrn in its own Set list and ends with a comma. An update
                    // writes the mrn only in the Where clause, so "@Mrn" is added once either way
                    // and an update never changes the mrn. For an insert the text begins "Insert
                    // Into patient Set pt_mrn = …, pt_ssn = …"; for an update it begins "Update
                    // patient Set pt_ssn = …".
                    string sQuery = fNew ? "Insert Into patient Set pt_mrn = " + dbSQL.SetAndAdd("@Mrn", dto_.pt_mrn, dbSQL) + "," : "Update patient Set";
                    // Every later column leads with its own comma, so this first one must not have
                    // one.
                    sQuery += " pt_ssn = " + dbSQL.SetAndAdd("@Ssn", dto_.pt_ssn, dbSQL);
                    sQuery += " ,pt_emrmrn = " + dbSQL.SetAndAdd("@EmrMrn", dto_.pt_emrmrn, dbSQL);
                    sQuery += " ,pt_fname = " + dbSQL.SetAndAdd("@Fname", dto_.pt_fname, dbSQL);
                    sQuery += " ,pt_lname = " + dbSQL.SetAndAdd("@Lname", dto_.pt_lname, dbSQL);
                    sQuery += " ,pt_mi = " + dbSQL.SetAndAdd("@Mi", dto_.pt_mi, dbSQL);
                    sQuery += " ,pt_sex = " + dbSQL.SetAndAdd("@Sex", dto_.pt_sex, dbSQL);
                    sQuery += " ,pt_dob = " + dbSQL.SetAndAdd("@DTDob", dto_.pt_dob, dbSQL);
                    sQuery += " ,pt_tob = " + dbSQL.SetAndAdd("@DTTob", dto_.pt_tob, dbSQL);
                    sQuery += " ,pt_dtcreate = " + dbSQL.SetAndAdd("@DTCreate", dto_.pt_dtcreate, dbSQL);
                    sQuery += " ,pt_createby = " + dbSQL.SetAndAdd("@CreateBy", dto_.pt_createby, dbSQL);
                    sQuery += " ,pt_addr1 = " + dbSQL.SetAndAdd("@Addr1", dto_.pt_addr1, dbSQL);
                    sQuery += " ,pt_addr2 = " + dbSQL.SetAndAdd("@Addr2", dto_.pt_addr2, dbSQL);
                    sQuery += " ,pt_city = " + dbSQL.SetAndAdd("@City", dto_.pt_city, dbSQL);
                    sQuery += " ,pt_city2 = " + dbSQL.SetAndAdd("@City2", dto_.pt_city2, dbSQL);
                    sQuery += " ,pt_state = " + dbSQL.SetAndAdd("@State", dto_.pt_state, dbSQL);
                    sQuery += " ,pt_zip = " + dbSQL.SetAndAdd("@Zip", dto_.pt_zip, dbSQL);
                    sQuery += " ,pt_country = " + dbSQL.SetAndAdd("@Country", dto_.pt_country, dbSQL);
                    sQuery += " ,pt_hphone = " + dbSQL.SetAndAdd("@Hphone", dto_.pt_hphone, dbSQL);
                    sQuery += " ,pt_wphone = " + dbSQL.SetAndAdd("@Wphone", dto_.pt_wphone, dbSQL);
                    sQuery += " ,pt_email = " + dbSQL.SetAndAdd("@Email", dto_.pt_email, dbSQL);
                    sQuery += " ,pt_cell = " + dbSQL.SetAndAdd("@Cell", dto_.pt_cell, dbSQL);
                    sQuery += " ,pt_race = " + dbSQL.SetAndAdd("@Race", dto_.pt_race, dbSQL);
                    sQuery += " ,pt_species = " + dbSQL.SetAndAdd("@Species", dto_.pt_species, dbSQL);
                    sQuery += " ,pt_comments = " + dbSQL.SetAndAdd("@Comments", dto_.pt_comments, dbSQL);
                    sQuery += " ,pt_maidenname = " + dbSQL.SetAndAdd("@MaidenName", dto_.pt_maidenname, dbSQL);
                    sQuery += " ,pt_primaryphysician = " + dbSQL.SetAndAdd("@PrimaryPhysician", dto_.pt_primaryphysician, dbSQL);
                    sQuery += " ,pt_primarylocation = " + dbSQL.SetAndAdd("@PrimaryLocation", dto_.pt_primarylocation, dbSQL);
                    sQuery += " ,pt_placermrn = " + dbSQL.SetAndAdd("@PlacerMrn", dto_.pt_placermrn, dbSQL);
                    sQuery += " ,pt_fillermrn = " + dbSQL.SetAndAdd("@FillerMrn", dto_.pt_fillermrn, dbSQL);
                    sQuery += " ,pt_facility = " + dbSQL.SetAndAdd("@Facility", dto_.pt_facility, dbSQL);
                    if (!fNew)
                        sQuery += " Where pt_mrn = " + dbSQL.SetAndAdd("@Mrn", dto_.pt_mrn, dbSQL);
                    // An insert goes through NonQuery and an update through Update. A false result
                    // leaves status as it was, so the record stays New or Dirty.
                    if (fNew ? !dbSQL.NonQuery(sQuery) : !dbSQL.Update(sQuery))
                        return false;
                    // Marking the record Existing makes a repeat call a no-op until something sets
                    // it Dirty again.
                    dto_.status = eStatus.Existing;
                    return true;
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PatientModel-InsertOrUpdate", Exc.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PatientModel-InsertOrUpdate, " + Exc.Message;
                return false;
            }
        }
    }
}
