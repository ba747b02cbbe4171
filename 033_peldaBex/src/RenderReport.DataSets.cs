/*
 * Builds the typed report DataSets for one sample: the patient, sample, prescribed-medication and
 * specimen-validity sections, and the result and test rows for either a general sample report or a
 * drug-screen report. Each builder fills its sections in a set order: header, prescribed
 * medications, patient, sample. It then queries the sample's verified results and turns each row
 * into report rows, and adds the header and footer last. The setup methods read shared class state
 * (m_Patient, m_Sample, parm, parms, xlReportParams). Both builders return null when the query
 * finds no rows, and getDsSample also returns null on any exception. Several thin entry points per
 * report kind forward to the same builder.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Collections.Generic;

using MySql.Data.MySqlClient;
using Reporting;

using xEngine.Framework;
using System.Drawing;


namespace peldaBex
{
    public partial class RenderReport
    {
        #region original
        /// <summary>
        /// Adds exactly one row to the Patient table, built from the class's m_Patient and the
        /// class-level parm options.
        /// </summary>
        private void SetupReportPatient(DataSet ds, int? sid)
        {

            DataRow prow = ds.Tables["Patient"].NewRow();

            // With last name Doe, first name Jane and initial A, this gives "Doe,Jane A" (no space
            // after the comma), while the else branch gives "Jane A Doe".
            if (parm.lastNameFirst)
            {
                prow["PatientName"] = m_Patient.pt_lname.Get() + "," + m_Patient.pt_fname.Get() + " " + m_Patient.pt_mi.Get();
            }
            else
            {
                prow["PatientName"] = m_Patient.pt_fname.Get() + " " + m_Patient.pt_mi.Get() + " " + m_Patient.pt_lname.Get();
            }

            DateTimeHandler dtH = new DateTimeHandler();
            prow["PatientDOB"] = dtH.convertdbDate2str(m_Patient.pt_dob.Get());

            prow["PatientSex"] = m_Patient.pt_sex.Get();
            prow["PatientMRN"] = m_Patient.pt_mrn.Get();
            // The raw patient comments and the configured patient comment count go to makeComment,
            // which produces the text stored in the row.
            prow["PatientComment"] = makeComment(m_Patient.pt_comments.Get(), parm.numPatComments);
            // Every section row built in this file gets Link 1, so each section's rows share the
            // same link value.
            prow["Link"] = 1;


            // The defaults are passed as strings ("9", "Arial") and are used when the report
            // parameter is absent.
            prow["FontSize"] = xlReportParams.ParamInt("patient_font_size", "9");
            prow["Font"] = xlReportParams.ParamString("patient_font", "Arial");

            ds.Tables["Patient"].Rows.Add(prow);
        }

        /// <summary>
        /// Adds one row to the Sample table from m_Sample: accession, ordering doctor and location,
        /// practice details, four timestamps, comments, fasting state and a composed copy-to block.
        /// </summary>
        private void SetupReportSample(DataSet ds, int? sid)
        {

            DateTimeHandler dtH = new DateTimeHandler();

            DataRow srow = ds.Tables["Sample"].NewRow();
            srow["SampleAccession"] = m_Sample.s_accno.Get();

            PhysicianHelper phh = new PhysicianHelper();
            srow["SampleRequestDoc"] = phh.makePhysicianName(m_Sample.s_orderphysician.Get());

            LocationsHelper locH = new LocationsHelper();
            srow["SampleRequestLoc"] = locH.makeLocation(m_Sample.s_orderlocation.Get());

            Practice prac = null;
            // A practice is looked up only when use_practiceName is "yes" in any letter case.
            // parm.reportPractice chooses the practice of the ordering location over that of the
            // ordering physician.
            if (xlReportParams.ParamString("use_practiceName", "no").ToUpper() == "YES")
            {
                if (parm.reportPractice)
                {
                    prac = locH.makePracticeInfo(m_Sample.s_orderlocation.Get());
                }
                else
                {
                    prac = phh.makePhyPracticeInfo(m_Sample.s_orderphysician.Get());
                }
            }

            // When no lookup ran, or the lookup gave null, an empty Practice is used so that the
            // practice fields below can still be read.
            if (prac == null) prac = new Practice();

            srow["PracticeName"] = prac.practice_Name;
            srow["PracticeAddr"] = prac.practice_address;
            srow["PracticeAddr2"] = prac.practice_addr2;
            srow["PracticeCityStateZip"] = prac.practice_CityStZip;

            srow["SampleOrderDT"] = dtH.convertdbDateTime2str(m_Sample.s_dtordered.Get(), false);
            srow["SampleCollectedDT"] = dtH.convertdbDateTime2str(m_Sample.s_dtcollected.Get(), false);
            srow["SampleReceivedDT"] = dtH.convertdbDateTime2str(m_Sample.s_dtreceived.Get(), false);
            // sid.Value throws InvalidOperationException when sid is null, so callers must pass a
            // sample id.
            srow["SampleReportedDT"] = dtH.convertdbDateTime2str(getReportedDateTime(m_devid, sid.Value), false);

            srow["SampleComment"] = makeComment(m_Sample.s_comments.Get(), parm.numSampComments);

            // The sample type is always written as "Urine", whatever the sample.
            srow["SampleType"] = "Urine";

            if (m_Sample.s_fasting.Get())
            {
                srow["SampleFasting"] = "Fasting";
            }
            else
            {
                srow["SampleFasting"] = "Non-Fasting";
            }

            srow["Link"] = 1;

            // copyTo collects up to three blocks through AppendString: practice name, practice
            // address, and the copy-to doctors.
            string copyTo = string.Empty;

            // This check reads parms rather than xlReportParams. It defaults to "yes" and compares
            // case-sensitively, so "YES" here does not enable the line.
            if (parms.ParamString("use_practiceName", "yes") == "yes")
            {
                copyTo = AppendString(copyTo, "Practice Name: " + prac.practice_Name);

            }

            // The address block is added only when the trimmed address has at least two
            // characters. The city line is indented by nine spaces, the length of "Address: ", so
            // that it lines up under the address text.
            if (parms.ParamString("use_practiceAddr", "yes") == "yes" && prac.practice_address.Trim().Length > 1)
            {
                string tmpAddr = "Address: " + prac.practice_address + "\n";
                string prefix = new string(' ', "Address: ".Length);
                tmpAddr += prefix + prac.practice_CityStZip;

                copyTo = AppendString(copyTo, tmpAddr);
            }

            string tmpcpyTo;


            // Add other CC Docs if applicable

            tmpcpyTo = string.Empty;

            // Copy-to doctor names are joined with " and ". For doctors X, Y and Z the block
            // becomes "Copy To: X and Y and Z". With no doctors, nothing is appended.
            if (parms.ParamString("use_copyto", "yes") == "yes")
            {
                foreach (DOCSELECT cp in m_Sample.copyTo)
                {
                    if (string.IsNullOrEmpty(tmpcpyTo))
                    {
                        tmpcpyTo = cp.doc_name;
                    }
                    else
                    {
                        tmpcpyTo += " and " + cp.doc_name;
                    }
                }

                if (!string.IsNullOrEmpty(tmpcpyTo))
                {
                    tmpcpyTo = "Copy To: " + tmpcpyTo;
                    copyTo = AppendString(copyTo, tmpcpyTo);
                }
            }

            srow["CopyTo"] = copyTo;

            // End of cc


            srow["FontSize"] = xlReportParams.ParamInt("sample_font_size", "9");
            srow["Font"] = xlReportParams.ParamString("sample_font", "Arial");


            // The requester text has its own font settings, separate from the sample fields.
            srow["RequesterFontSize"] = xlReportParams.ParamInt("requester_font_size", "9");
            srow["RequesterFont"] = xlReportParams.ParamString("requester_font", "Arial");

            ds.Tables["Sample"].Rows.Add(srow);


        }

        /// <summary>
        /// For each specimen-validity definition, this finds the sample's result with the same
        /// result id. A match yields one row with the test name, measured value, reference range,
        /// normal or abnormal outcome, and interpretation comment. Definitions with no matching
        /// result add nothing.
        /// </summary>
        private void SetupReportSpecimenValidity(DataSet ds, xParamDictionary sv_, xParamDictionary head_)
        {

            PatientHelper toph = new PatientHelper();
            PMHelper pmh = new PMHelper();
            TestHelper toh = new TestHelper();


            List<SpecimenValidity> lc = pmh.readSpecimenValidity();
            List<DResult> lr = toph.readResults4SampleID(m_Sample.s_id.Get());

            foreach (SpecimenValidity x in lc)
            {
                // z stays "None" when no interpretation range contains the measured value.
                string z = "None";
                // Get().Value requires every definition to carry a result id, or it throws.
                int rsid = x.dsv_rsid.Get().Value;

                // List.Find returns the first result whose result id matches, or null.
                DResult y = lr.Find(res => { return res.r_rsid.Get() == x.dsv_rsid.Get(); });

                if (y != null)
                {
                    DataRow row = ds.Tables["SpecimenValidity"].NewRow();
                    row["Test"] = toh.returnResultNameById(y.r_rsid.Get());

                    numericResult ores = getResultInfo(y);

                    // The ranges are half-open, and the first one that matches wins. With low 20
                    // and high 200, a value of 20 matches but a value of 200 does not.
                    foreach (SpecimeValidityInterp si in x.interpretation)
                    {
                        if (ores.dResult >= si.dsvi_rnglow.Get() && ores.dResult < si.dsvi_rnghigh.Get())
                        {
                            z = si.dsvi_comment.Get();
                            break;
                        }
                    }

                    // The outcome depends only on whether the result has a reference flag, not on
                    // the interpretation ranges.
                    if (string.IsNullOrEmpty(y.r_refflag.Get()))
                    {
                        row["Outcome"] = "NORMAL";
                    }
                    else
                    {
                        row["Outcome"] = "ABNORMAL";
                    }

                    row["Measured"] = ores.sResult;

                    row["RefRange"] = y.r_range.Get();



                    row["Comment"] = z;
                    row["Link"] = 1;

                    row["HeaderText"] = sv_.ParamString("specimenvalidity_text", "SPECIMEN VALIDITY");
                    row["HeaderColors"] = head_.ParamString("specimenvalidity_Colors", "145,217,255|0,0,0");


                    ds.Tables["SpecimenValidity"].Rows.Add(row);
                }

            }

            // When no definition matched, a single placeholder row with Supress set keeps the
            // table non-empty and marks the section to be hidden.
            if (ds.Tables["SpecimenValidity"].Rows.Count == 0)
            {
                DataRow row = ds.Tables["SpecimenValidity"].NewRow();
                row["Supress"] = true;
                row["Link"] = 1;
                ds.Tables["SpecimenValidity"].Rows.Add(row);
            }

        }

        /// <summary>
        /// Adds one Prescribed row listing the sample's medications, comma-joined, each with an
        /// hours tag.
        /// </summary>
        private void SetupReportPrescribed(DataSet ds, xParamDictionary Prescribed_, xParamDictionary head_)
        {
            PatientHelper toph = new PatientHelper();
            PMHelper pmh = new PMHelper();
            DateTimeHandler dtH = new DateTimeHandler();

            string drgstr = string.Empty;

            List<Medications> meds = new List<Medications>();
            // Medications are read for m_Sid, the class's sample id.
            List<SampleDrugs> drg = toph.readSampleMeds(m_Sid);

            foreach (SampleDrugs sp in drg)
            {
                // Medication links that readMedication cannot resolve (null) are skipped and add
                // nothing to the list.
                Medications md = pmh.readMedication(sp.sd_mid.Get());

                if (md != null)
                {

                    // A "0" from returnAge becomes " [Same Day]", any other non-empty value X
                    // becomes " [X]", and an empty value adds no suffix.
                    string hrs = TestHelper.returnAge(sp.sd_hrs.Get(), true);
                    if (!String.IsNullOrEmpty(hrs))
                    {
                        if (hrs == "0")
                            hrs = " [Same Day]";
                        else
                            hrs = " [" + hrs + "]";
                    }

                    meds.Add(md);
                    // For medication A taken at hour "0" and medication B with no hours, this
                    // gives "A [Same Day],B".
                    if (drgstr == string.Empty)
                    {
                        drgstr = md.name + hrs;
                    }
                    else
                    {
                        drgstr += "," + md.name + hrs;
                    }
                }
            }

            DataRow irow = ds.Tables["Prescribed"].NewRow();

            irow["Link"] = 1;
            irow["medications"] = drgstr;

            irow["HeaderText"] = Prescribed_.ParamString("prescribed_text", "REPORTED CLINICAL HISTORY - PRESCRIBED MEDICATIONS");
            irow["HeaderColors"] = head_.ParamString("prescribed_Colors", "255,255,255|0,0,0");

            // The section is shown only when at least one medication was listed and
            // include_prescribed is true (its default is "false").
            if (String.IsNullOrWhiteSpace(drgstr) || !Prescribed_.ParamBool("include_prescribed", "false"))
            {
                irow["Supress"] = true;
            }
            else
            {
                irow["Supress"] = false;
            }

            ds.Tables["Prescribed"].Rows.Add(irow);

        }
        #endregion


        /// <summary>
        /// sample, ds_sample and pm_sample all return the same general sample report, built by
        /// getDsSample.
        /// </summary>
        private crSampleReport sample(int? sid, string reportType)
        {
            return getDsSample(sid, reportType);
        }

        private crSampleReport ds_sample(int? sid, String reportType)
        {
            return getDsSample(sid, reportType);
        }


        private crSampleReport pm_sample(int? sid, String reportType)
        {
            return getDsSample(sid, reportType);
        }
        /// <summary>
        /// Builds the general sample report: setup sections, then one Result row for every verified
        /// non-drug result and one Test row each time the test name changes. Returns null when
        /// there are no results or when anything in the query loop throws.
        /// </summary>
        private crSampleReport getDsSample(int? sid, String reportType)
        {
            // This locally read parm drives shading, flag keys, tech display, verified dates and
            // sample types in the loop below. The setup methods read the class's own parm instead.
            ReportOptions ro = new ReportOptions();
            ReportOptionParms parm = ro.readReportOptions();

            ComboReport combo = new ComboReport();
            crSampleReport ds = new crSampleReport();

            DataTable dtsub = new DataTable("SubReport");

            DataTable dtorders = new DataTable();
            DataTable dtresult = new DataTable("Result");
            DataTable dttest = new DataTable("Test");
            DataTable dtheader = new DataTable("Header");
            DataTable dtPatient = new DataTable("Patient");
            DataTable dtsample = new DataTable("Sample");
            DataTable dtFooter = new DataTable("Footer");

            ParamSysHelper psh = new ParamSysHelper();
            DateTimeHandler dtH = new DateTimeHandler();
            PatientHelper toph = new PatientHelper();

            xParamDictionary Header_ = psh.readParamSys("sample_header");
            xParamDictionary Prescribed_ = psh.readParamSys("sample_prescribed");

            // The header, prescribed, patient and sample rows are added before the query, so a
            // null return discards them together with ds.
            SetupReportHeader(ds, reportType, Header_);

            SetupReportPrescribed(ds, Prescribed_, Header_);

            // m_Sid is passed here, and SetupReportSample takes its .Value, so m_Sid must be set
            // before this runs.
            SetupReportPatient(ds, m_Sid);
            SetupReportSample(ds, m_Sid);

            IntCmtHelper ich = new IntCmtHelper();

            // sql is declared outside the try so that the finally block can disconnect it on every
            // exit, including the early return null.
            MySQLHelper sql = null;

            try
            {
                sql = new MySQLHelper();

                TestHelper th = new TestHelper();

                // Whether the default parameter carries an integer decides the query. With one,
                // results are ordered through the per-profile ordering tables keyed by that
                // integer. Without one, the plain test-to-result mapping is used.
                Parms P = sysparms.getParms(sysparms.SYSDefaultPO);

                string cmd = string.Empty;
                if (P.sys_int.Get().HasValue)
                {
                    // Only verified ('V') orders and results are taken, and result types D and TH
                    // are left out for the drug report. A result ordinal of -1 or less hides a
                    // result, as does a test marked no-report. Rows are ordered by profile test
                    // order, then test id, then result order.
                    cmd = string.Format(@"SELECT r_id, r_rsid, ts_id, rs_id, rs_type, rs_name, r_units, r_comment, r_verifiedby, r_dtverified,ts_id, r_refflag, r_range, r_raw, ts_name, rs_dp, o_dtverified,o_verifiedby FROM orders " +
                                                       "LEFT JOIN teststatic ON ts_id = o_testid " +
                                                       "LEFT JOIN xtspo ON x_pts = ts_id AND x_pid={0} " +
                                                       "LEFT JOIN xrspr ON x_poid={0} AND x_tspid = ts_id " +
                                                       "LEFT JOIN results ON r_sid = {1} AND r_status = 'V' AND r_rsid = x_rs " +
                                                       "LEFT JOIN resultstatic ON rs_id = r_rsid " +
                                                       "LEFT JOIN resulttypesstatic ON rts_id = rs_type " +
                                                       "WHERE o_sid = {1} AND o_status = 'V' AND rs_id IS NOT NULL AND x_rsord > -1 AND rts_code NOT IN ('D','TH') AND ts_noreport IS FALSE " +
                                                       "ORDER BY x_ptsorder, ts_id, x_rsord", Convert.ToInt32(P.sys_int.Get()), sid);

                }
                else  // just use the test results
                {
                    // The fallback uses inner joins and DISTINCT and orders alphabetically by test
                    // name and then result name.
                    cmd = string.Format(@"SELECT DISTINCT r_id, r_rsid, rs_id, r_comment, rs_type, rs_name, r_units, r_verifiedby, r_dtverified,ts_id, r_refflag, r_range, r_raw, ts_name,rs_dp, o_dtverified,o_verifiedby " +
                                            "FROM  xlab.xtsrs " +
                                            "INNER JOIN xlab.orders ON (xtsrs.x_ts = orders.o_testid AND o_sid={0}) " +
                                            "INNER JOIN xlab.teststatic ON (orders.o_testid = teststatic.ts_id) " +
                                            "INNER JOIN xlab.resultstatic ON (xtsrs.x_rs = resultstatic.rs_id) " +
                                            "INNER JOIN xlab.results ON (results.r_rsid = resultstatic.rs_id) " +
                                            "LEFT JOIN xlab.xtspo ON x_pts = ts_id " +
                                            "Left JOIN resulttypesstatic ON rts_id = rs_type " +
                                            "WHERE (results.r_sid ={0}  AND results.r_status = 'V') " +
                                            "AND rts_code NOT IN ('D','TH')AND ts_noreport IS FALSE " +
                                            "ORDER BY ts_name, rs_name ", sid);
                }

                dttest.Columns.Add("TestName");
                dttest.Columns.Add("ts_id", typeof(int));


                dtresult.Columns.Add("ts_id", typeof(int));
                dtresult.Columns.Add("rs_name");
                dtresult.Columns.Add("rs_units");
                dtresult.Columns.Add("rs_resNorm");
                dtresult.Columns.Add("rs_resAbn");
                dtresult.Columns.Add("rs_flag");
                dtresult.Columns.Add("rs_range");
                dtresult.Columns.Add("rs_tech");

                dtorders = sql.dtQuery(cmd);

                // With no verified results the method returns null, and the finally block still
                // disconnects.
                if (dtorders.Rows.Count == 0)
                {
                    return null;
                }

                // curtest holds the last test name written, and count drives alternating shading.
                string curtest = string.Empty;
                int count = 0;

                foreach (DataRow row in dtorders.Rows)
                {
                    string techcode = string.Empty;
                    string resultdate = dtH.convertdbDateTime2str(row["r_dtverified"].ToString(), false);

                    DataRow dtr = ds.Tables["Result"].NewRow();

                    if (parm.useShading)
                    {
                        // count only advances when shading is on: rows 0, 2, 4 are unshaded and
                        // rows 1, 3, 5 are shaded.
                        if (count++ % 2 == 0)
                        {
                            dtr["shadeLine"] = false;
                        }
                        else
                        {
                            dtr["shadeLine"] = true;
                        }
                    }
                    else
                    {
                        dtr["shadeLine"] = false;
                    }


                    dtr["ts_id"] = Convert.ToInt32(row["ts_id"]);
                    dtr["rs_name"] = row["rs_name"].ToString();
                    dtr["rs_units"] = row["r_units"].ToString();

                    // Every "I" is removed from the flag, so "HI" becomes "H" and "I" becomes
                    // empty. It is written back into the row so that the checks below see the
                    // cleaned flag.
                    string cleanflag = row["r_refflag"].ToString();
                    cleanflag = cleanflag = cleanflag.Replace("I", "");
                    row["r_refflag"] = cleanflag;

                    // Codes TH, D, N, A and C get a display string from returnDisplayableResult.
                    // T, I, P and any other code leave ores empty.
                    string res = th.returnResultType(Convert.ToInt32(row["rs_type"]));
                    string ores = string.Empty;

                    switch (res)
                    {
                        case "TH":
                            numericResult tr = th.returnDisplayableResult(Convert.ToInt32(row["rs_id"]), row["r_raw"].ToString(), row["r_refflag"].ToString());
                            // For TH the range becomes "<" followed by the cutoff, so a cutoff of
                            // 50 shows "<50".
                            row["r_range"] = "<" + tr.cutOff;
                            if (tr.sResult == "Positive")
                            {
                                tr.flag = "H";
                            }
                            ores = tr.sResult;
                            break;


                        case "D":
                            numericResult x = th.returnDisplayableResult(Convert.ToInt32(row["rs_id"]), row["r_raw"].ToString(), row["r_refflag"].ToString());
                            ores = x.sResult;
                            break;


                        case "N":
                            numericResult p = th.returnDisplayableResult(Convert.ToInt32(row["rs_id"]), row["r_raw"].ToString(), row["r_refflag"].ToString());
                            ores = p.sResult;
                            break;

                        case "A":
                            numericResult pp = th.returnDisplayableResult(Convert.ToInt32(row["rs_id"]), row["r_raw"].ToString(), row["r_refflag"].ToString());
                            ores = pp.sResult;
                            break;

                        case "C":
                            numericResult e = th.returnDisplayableResult(Convert.ToInt32(row["rs_id"]), row["r_raw"].ToString(), row["r_refflag"].ToString());
                            ores = e.sResult;
                            break;

                        case "T":

                            break;


                        case "I":

                            break;

                        case "P":
                            break;
                    }

                    // An empty flag puts the value in the normal column, and any flag puts it in
                    // the abnormal column.
                    if (row["r_refflag"].ToString() == "")
                    {
                        dtr["rs_resNorm"] = ores;
                    }
                    else
                    {
                        dtr["rs_resAbn"] = ores;
                    }

                    // The match ignores case: CH and CL take the critical key, L and H take the
                    // abnormal key, and any other flag gets no key.
                    switch (row["r_refflag"].ToString().ToUpper())
                    {
                        case "CH":
                        case "CL":
                            dtr["rs_flagkey"] = parm.criticalResults;
                            break;

                        case "L":
                        case "H":
                            dtr["rs_flagkey"] = parm.abnormalResults;
                            break;

                        default:
                            dtr["rs_flagkey"] = string.Empty;
                            break;
                    }

                    dtr["rs_flag"] = th.returnDispFlag4Code(row["r_refflag"].ToString());

                    dtr["rs_range"] = row["r_range"].ToString();

                    // techcode is reset to empty for each row at the top of the loop, so rows
                    // without a verifier leave it empty. It is set here even when the tech is not
                    // shown on the result row, because the test row may use it.
                    if (row["r_verifiedby"] != DBNull.Value)
                    {
                        techcode = toph.returnTechCode(Convert.ToInt32(row["r_verifiedby"]));
                        if (parm.bodyTech == eRoReportTech.Result)
                        {
                            dtr["rs_tech"] = techcode;
                        }
                        else
                        {
                            dtr["rs_tech"] = string.Empty;
                        }
                    }

                    // The result comment is built from the stored comment, the result's static id
                    // and the result id. A non-null interpretation is then appended on a new line.
                    dtr["rs_comment"] = ProcessResultComment(row["r_comment"].ToString(), Convert.ToInt32(row["r_rsid"]), Convert.ToInt32(row["r_id"]));

                    // This uses the patient's first sample and first visit, so both lists must be
                    // non-empty or the indexer throws, which the catch turns into a null report.
                    string interpret = ich.makeInterpComment(m_Patient, m_Patient.samplist[0], m_Patient.visits[0], Convert.ToInt32(row["r_rsid"]));
                    if (interpret != null)
                        dtr["rs_comment"] += Environment.NewLine + interpret;

                    dtr["FontSize"] = xlReportParams.ParamInt("result_font_size", "9");
                    dtr["Font"] = xlReportParams.ParamString("result_font", "Arial");

                    dtr["CommentFontSize"] = xlReportParams.ParamInt("comment_font_size", "9");
                    dtr["CommentFont"] = xlReportParams.ParamString("comment_font", "Arial");

                    // The result row is added before the test row it belongs to. Rows are tied to
                    // their test by ts_id, not by position.
                    ds.Tables["Result"].Rows.Add(dtr);

                    // Because rows come out grouped by test, a new Test row starts only when the
                    // name changes. The group's first result row supplies its id, dates and tech.
                    if (curtest != row["ts_name"].ToString())
                    {
                        DataRow dtt = ds.Tables["Test"].NewRow();
                        curtest = row["ts_name"].ToString();
                        dtt["TestName"] = curtest;
                        dtt["ts_id"] = Convert.ToInt32(row["ts_id"]);

                        dtt["FontSize"] = xlReportParams.ParamInt("test_font_size", "9");
                        dtt["Font"] = xlReportParams.ParamString("test_font", "Arial");

                        if (parm.testVerifiedDT)
                        {
                            // o_dtverified is cast directly to DateTime. DateTime.MinValue counts
                            // as unset and falls back to the first result's verified time.
                            if ((DateTime)row["o_dtverified"] != DateTime.MinValue)
                            {
                                dtt["VerifiedDT"] = dtH.convertdbDateTime2str(row["o_dtverified"].ToString(), false);
                            }
                            else
                            {
                                dtt["VerifiedDT"] = resultdate;
                            }
                        }

                        if (parm.bodyTech == eRoReportTech.Test)
                        {
                            if (row["o_verifiedby"] == DBNull.Value)
                            {
                                // When the order has no verifier, the test row shows the tech of
                                // the result that started the group.
                                dtt["VerifiedTech"] = techcode;
                            }
                            else
                            {
                                dtt["VerifiedTech"] = toph.returnTechCode(Convert.ToInt32(row["o_verifiedby"]));
                            }
                        }

                        if (parm.testSampleType)
                        {
                            dtt["SampleType"] = th.GetSampleType(Convert.ToInt32(row["ts_id"]));
                        }

                        dtt["Link"] = 1;
                        ds.Tables["Test"].Rows.Add(dtt);
                    }
                }
            }
            catch (Exception ex)
            {
                // A database failure is logged, and null is returned so that an incomplete report
                // is not printed.
                logger.logEvnt(xLogger.ErrorType.Database, "RenderReport-FillDSNew", ex.Message.ToString());
                return null;
            }
            finally
            {
                // Disconnect runs after both successful and failed queries.
                if (sql != null)
                {
                    sql.Disconnect();
                 
                }
            }

            // The header and footer are added only when the loop completed, because both failure
            // paths have already returned.
            SetupReportHeaderFooter(ds, "sample");

            return ds;
        }

        /// <summary>
        /// ds_screen and ds_screencon both return the drug-screen report built by ds_DrugScreen.
        /// </summary>
        private crPMReport ds_screen(int? sid, String reportType)
        {
            return ds_DrugScreen(sid, reportType);
        }

        private crPMReport ds_screencon(int? sid, String reportType)
        {
            return ds_DrugScreen(sid, reportType);
        }


        /// <summary>
        /// Builds the drug-screen report. It fills the same setup sections from the screen_
        /// parameter groups, queries only D and TH results, and classifies each one as positive or
        /// negative against its cutoff. It writes one result row per result under a single
        /// DrugFamily row, then adds the header, footer and specimen validity.
        /// </summary>
        private crPMReport ds_DrugScreen(int? sid, String reportType)
        {
            ReportOptions ro = new ReportOptions();
            ReportOptionParms parm = ro.readReportOptions();

            crPMReport ds = new crPMReport();

            DataTable dtorders = new DataTable();
            DataTable dtresult = new DataTable("Result");
            DataTable dttest = new DataTable("Test");
            DataTable dtheader = new DataTable("Header");
            DataTable dtPatient = new DataTable("Patient");
            DataTable dtsample = new DataTable("Sample");
            DataTable dtmed = new DataTable("Medications");

            PatientHelper toph = new PatientHelper();
            PMHelper pmh = new PMHelper();

            List<Medications> meds = new List<Medications>();
            List<SampleDrugs> drg = toph.readSampleMeds(sid);

            string drgstr = string.Empty;
            ParamSysHelper psh = new ParamSysHelper();

            xParamDictionary Header_ = psh.readParamSys("screen_header");
            xParamDictionary Prescribed_ = psh.readParamSys("screen_prescribed");

            // SV supplies the specimen-validity header text, and RT supplies the labels for the
            // Screen and Confirmation result types.
            xParamDictionary SV = psh.readParamSys("screen_specimenValidity");
            xParamDictionary RT = psh.readParamSys("screen_type");

            SetupReportHeader(ds, reportType, Header_);

            SetupReportPrescribed(ds, Prescribed_, Header_);

            SetupReportPatient(ds, sid);
            SetupReportSample(ds, sid);

            IntCmtHelper ich = new IntCmtHelper();

            Parms P = sysparms.getParms(sysparms.SYSDefaultPO);

            string cmd = string.Empty;
            PatientHelper qh = new PatientHelper();

            if (P.sys_int.Get().HasValue)
            {
                // This matches the sample report query but keeps only types D and TH. It hides a
                // result only at ordinal -1 exactly and also selects rs_techrnglow, rts_code and
                // rs_units.
                cmd = string.Format(@"SELECT r_id, r_rsid, ts_id, rs_id, rs_type, rs_name, r_units, r_comment, r_verifiedby, r_dtverified,ts_id, r_refflag, r_range, r_raw, ts_name, rs_dp, o_dtverified,o_verifiedby, rs_techrnglow, rts_code, rs_units FROM orders " +
                                               "LEFT JOIN teststatic ON ts_id = o_testid " +
                                               "LEFT JOIN xtspo ON x_pts = ts_id AND x_pid={0} " +
                                               "LEFT JOIN xrspr ON x_poid={0} AND x_tspid = ts_id " +
                                               "LEFT JOIN results ON r_sid = {1} AND r_status = 'V' AND r_rsid = x_rs " +
                                               "LEFT JOIN resultstatic ON rs_id = r_rsid " +
                                               " Left JOIN resulttypesstatic ON rts_id = rs_type " +
                                               "WHERE o_sid = {1} AND o_status = 'V' AND rs_id IS NOT NULL AND rts_code IN ('D','TH') AND x_rsord != -1  AND ts_noreport IS FALSE " +
                                               "ORDER BY x_ptsorder, ts_id, x_rsord", Convert.ToInt32(P.sys_int.Get()), sid);

            }
            else  // just use the test results
            {
                cmd = string.Format(@"SELECT DISTINCT r_id, r_rsid, rs_id, r_comment, rs_type, rs_name, r_units, r_verifiedby, r_dtverified,ts_id, r_refflag, r_range, r_raw, ts_name,rs_dp, o_dtverified,o_verifiedby , rs_techrnglow, rts_code, rs_units " +
                                        "FROM  xlab.xtsrs " +
                                        "INNER JOIN xlab.orders ON (xtsrs.x_ts = orders.o_testid AND o_sid={0}) " +
                                        "INNER JOIN xlab.teststatic ON (orders.o_testid = teststatic.ts_id) " +
                                        "INNER JOIN xlab.resultstatic ON (xtsrs.x_rs = resultstatic.rs_id) " +
                                        "INNER JOIN xlab.results ON (results.r_rsid = resultstatic.rs_id) " +
                                        "LEFT JOIN xlab.xtspo ON x_pts = ts_id " +
                                        "Left JOIN resulttypesstatic ON rts_id = rs_type " +
                                        "WHERE (results.r_sid ={0}  AND results.r_status = 'V') " +
                                        "AND rts_code IN ('D','TH') AND ts_noreport IS FALSE " +
                                        "ORDER BY ts_name, rs_name ", sid);
            }

            DataTable dt = qh.genericDtQuery(cmd);

            int collected_hours = qh.returnHourDiff(m_Sample.s_dtcollected.Get(), DateTime.Now);

            TestHelper th = new TestHelper();

            List<Tresults> tres = new List<Tresults>();

            // With no drug results the method returns null, and the setup rows already added are
            // discarded with ds.
            if (dt.Rows.Count == 0)
            {
                return null;
            }

            foreach (DataRow row in dt.Rows)
            {
                string cleanflag = row["r_refflag"].ToString();
                cleanflag = cleanflag = cleanflag.Replace("I", "");
                row["r_refflag"] = cleanflag;

                // The direct int casts require rs_dp, r_rsid and r_id to be non-null integers.
                // Nothing in this method catches the cast failure.
                Tresults tr = new Tresults
                {
                    result = row["rs_name"].ToString(),
                    dp = (int)row["rs_dp"],
                    resultType = row["rts_code"].ToString(),
                    units = row["rs_units"].ToString(),
                    raw = row["r_raw"].ToString(),
                    r_comment = row["r_comment"].ToString(),
                    r_rsid = (int)row["r_rsid"],
                    r_id = (int)row["r_id"],
                    ores = th.returnDisplayableResult(Convert.ToInt32(row["rs_id"]), row["r_raw"].ToString(), row["r_refflag"].ToString())
                };

                tr.cutoff = tr.ores.cutOff;

                // A zero value is always NEGATIVE. Otherwise the value is compared to the cutoff:
                // with cutoff 300, 250 is NEGATIVE and 300 is POSITIVE. Positives are marked
                // Inconsistent and present.
                if ((tr.ores.dResult == 0.0M) || (tr.ores.dResult < tr.ores.dCutOff))
                {
                    tr.interpretation = "NEGATIVE";
                    tr.present = false;
                }
                else
                {
                    tr.interpretation = "POSITIVE";
                    tr.consistent = eSection.Inconsistent;
                    tr.present = true;
                }

                tres.Add(tr);
            }


            //score screen or screen/screencon or singe drug
            List<MedicationSection> screening = new List<MedicationSection>();
            // Each prescribed medication that resolves gets a MedicationSection, and its
            // metabolites are matched against the drug results.
            foreach (SampleDrugs sd in m_Sample.sampleMeds)
            {
                Medications md = pmh.readMedication(sd.sd_mid.Get());
                if (md != null)
                {
                    MedicationSection ms = new MedicationSection
                    {
                        medicationIdx = md.idx.Value,
                        medicationName = md.name,
                        allMetabolites = md.pmed_all.Get(),

                    };

                    screening.Add(ms);

                    foreach (MedToMetabolite met in md.medToMetabolite)
                    {
                        // A single metabolite with no matching result marks the whole section "NOT
                        // REPORTED", even if other metabolites matched. Matched results are marked
                        // present.
                        Tresults res = tres.Find(tr => tr.sdrug_idx == met.met);
                        if (res == null)
                        {
                            ms.section = "NOT REPORTED";
                        }
                        else
                        {
                            ms.results.Add(res);
                            res.present = true;         // mark for extra's display
                        }
                    }

                }

            }

            int count = 0;


            // All result rows below use FamilyIdx 1, which places them in this single "Drug
            // Screen" family row.
            DataRow r1 = ds.Tables["DrugFamily"].NewRow();
            r1["FamilyName"] = "Drug Screen"; // single drug screen
            r1["link"] = 1; // temp linking value
            r1["FamilyIdx"] = 1; // assume the first one
            r1["Order"] = 1;
            count = 0;
            ds.Tables["DrugFamily"].Rows.Add(r1);

            // crset numbers the result rows 1, 2, 3 in the order the query returned them.
            int crset = 1;

            foreach (Tresults tr in tres)
            {
                DataRow dtr = ds.Tables["Result"].NewRow();

                string comment = string.Empty;

                dtr["order"] = crset++;
                dtr["FamilyIdx"] = 1;

                dtr["rs_name"] = tr.result;
                // name like ethanol, amiphepaima+ caps...


                dtr["rs_units"] = tr.units;

                // The flag key starts empty. It gets the screen flag for a positive TH result or
                // for a D result with a non-empty consistency comment.
                dtr["rs_flagkey"] = string.Empty;

                string res = string.Empty;

                numericResult ores = new numericResult();

                switch (tr.resultType)
                {

                    case "TH":

                        // r_rsid is passed where the classification loop passed rs_id. The query
                        // joins the two, so they are equal. The flag is passed empty.
                        ores = th.returnDisplayableResult(tr.r_rsid, tr.raw, string.Empty);
                        res = ores.sResult;

                        dtr["ResultType"] = RT.ParamString("screen", "Screen");

                        // The positive check ignores case.
                        if (res.ToUpper() == "POSITIVE")
                        {
                            dtr["rs_flagkey"] = parm.screenFlags;
                        }


                        //Implement Screen/Confirm

                        Parms P2 = sysparms.getParms(sysparms.SysScreenConsistency);


                        // The consistency comment is added only when the SysScreenConsistency
                        // parameter exists and its boolean is true.
                        if ((P2 != null) && P2.sys_bool.Get())
                        {
                            dtr["Comment"] = ScreenConsistency(res, tr.r_rsid);
                        }


                        break;

                    case "D":


                        ores = th.returnDisplayableResult(tr.r_rsid, tr.raw, string.Empty);
                        res = ores.sResult;

                        dtr["ResultType"] = RT.ParamString("confirmation", "Confirmation");

                        // Positive results were set to Inconsistent during classification, and
                        // negatives keep the value Tresults starts with.
                        switch (tr.consistent)
                        {
                            case eSection.None:
                                dtr["Comment"] = string.Empty;
                                break;
                            case eSection.Consistent:
                                dtr["Comment"] = "Consistent";
                                break;
                            case eSection.Inconsistent:
                                dtr["Comment"] = "Inconsistent";
                                break;
                        }

                        // A cell left unset is DBNull, whose ToString is empty, so it adds no flag
                        // key.
                        if (!string.IsNullOrEmpty(dtr["Comment"].ToString()))
                        {
                            dtr["rs_flagkey"] = parm.screenFlags;
                        }

                        break;


                    default:
                        break;

                }

                // The display string always goes in the normal column, and D and TH results also
                // put drugResult in the abnormal column. Other types leave res empty.
                dtr["rs_resNorm"] = res;

                if (tr.resultType == "D")
                {
                    dtr["rs_resAbn"] = ores.drugResult;
                }
                else if (tr.resultType == "TH")
                {
                    dtr["rs_resAbn"] = ores.drugResult;
                }

                dtr["CutOff"] = tr.cutoff;
                dtr["rs_comment"] = ProcessResultComment(tr.r_comment, tr.r_rsid, tr.r_id);

                // This reads the same first sample and visit, and passes the result id, as the
                // sample report does.
                string interpret = ich.makeInterpComment(m_Patient, m_Patient.samplist[0], m_Patient.visits[0], tr.r_rsid);
                if (interpret != null)
                    dtr["rs_comment"] += Environment.NewLine + interpret;

                // Shading alternates as in the sample report. When shading is off, shadeLine is
                // left unset here rather than set to false.
                if (parm.useShading)
                {
                    if (count++ % 2 == 0)
                    {
                        dtr["shadeLine"] = false;
                    }
                    else
                    {
                        dtr["shadeLine"] = true;
                    }
                }

                ds.Tables["Result"].Rows.Add(dtr);
            }

            // Here the header and footer come before the specimen-validity section.
            SetupReportHeaderFooter(ds, "screen");

            // Only the screen report adds specimen validity. Its text comes from SV and its colors
            // from the screen header group.
            SetupReportSpecimenValidity(ds, SV, Header_);

            return ds;
        }

        #region drug

        /// <summary>
        /// pm_drugs and pm_screencon both return whatever getPainManagement builds for the given
        /// sample and report type.
        /// </summary>
        public crPMReport pm_drugs(int? sid, String reportType)
        {
            return getPainManagement(sid, reportType);
        }

        public crPMReport pm_screencon(int? sid, String reportType)
        {
            return getPainManagement(sid, reportType);
        }
        #endregion drug



    }
}
