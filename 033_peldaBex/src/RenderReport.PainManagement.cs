/*
 * Builds two pain-management report datasets for one sample from its verified drug results and its
 * prescribed medications. getPainManagement reads result rows, turns each into a Tresults with a
 * POSITIVE or NEGATIVE interpretation and links them to medication sections. It then writes
 * drug-family and result rows into a crPMReport, or returns null when no rows qualify.
 * getDsMillennium, reached through pm_millennium, follows the same read-and-link path but sorts
 * medications into not-reported, consistent and inconsistent sections and lists positive results
 * still marked present, with parent and child rows joined by one shared DataLink counter. Both
 * methods call CheckConsistency only after the medication sections are built, and read the sample
 * through the fields m_Sid, m_Sample and m_Patient.
 */
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public partial class RenderReport
    {
        /// <summary>
        /// Returns null when the query finds no qualifying result rows, otherwise a filled
        /// crPMReport. The sid argument is used only to read the sample's medications; the query
        /// and the patient and sample setup use m_Sid and m_Sample, so those fields must already
        /// refer to the same sample.
        /// </summary>
        private Reporting.crPMReport getPainManagement(int? sid, string reportType)
        {
            ReportOptions op = new ReportOptions();
            // parms supplies screenFlags, which is written as the flag key on flagged rows, and
            // useShading, which turns on alternate-line shading further down.
            ReportOptionParms parms = op.readReportOptions();
            var report = new Reporting.crPMReport();
            DataTable dtparms = new DataTable();
            DataTable dtRes = new DataTable("Result");
            DataTable dtTest = new DataTable("Test");
            DataTable dtHeader = new DataTable("Header");
            DataTable dtPatient = new DataTable("Patient");
            DataTable dtSample = new DataTable("Sample");
            DataTable dtMeds = new DataTable("Medications");
            PatientHelper pHelp = new PatientHelper();
            PMHelper pmHelp = new PMHelper();
            var pMed = new List<Medications>();

            // medicationList is only handed to CheckConsistency; the medication sections
            // themselves are built from m_Sample.sampleMeds.
            var medicationList = pHelp.readSampleMeds(sid);
            // SPECIMEN VALIDITY
            string _specimenValidity = String.Empty;

            ParamSysHelper psh = new ParamSysHelper();

            // Each call loads one named group of display parameters; paramType supplies the Screen
            // and Confirmation labels, and the other groups go to the setup helpers.
            xParamDictionary paramHeader = psh.readParamSys("screen_header");
            xParamDictionary paramPrescribed = psh.readParamSys("screen_prescribed");
            xParamDictionary paramSpecVal = psh.readParamSys("screen_specimenValidity");
            xParamDictionary paramType = psh.readParamSys("screen_type");

            this.SetupReportPrescribed(report, paramPrescribed, paramHeader);

            this.SetupReportHeader(report, reportType, paramHeader);
            this.SetupReportPatient(report, m_Sid);
            this.SetupReportSample(report, m_Sid);

            string sqlStr = string.Empty;

            PatientHelper helper = new PatientHelper();
            IntCmtHelper ihelper = new IntCmtHelper();

            // Selects verified ('V') results of this sample with result type 10 or 11 and drug
            // data, skipping tests marked ts_noreport and rows whose drug order is -1. The ORDER
            // BY on family order and then drug order is what lets the emit loop open a new family
            // row only when the family name changes.
            sqlStr = @"SELECT r_comment, rts_code, drgf_idx, drgf_name, drgf_order, `order`, rs_id, rs_name,rs_dp,rs_units,r_raw, r_refflag,rs_techrnglow,rs_techrnghigh, sdrug_idx, r_rsid, r_id ,sdrug_noana_rx, sdrug_norx_ana,sdrug_detectionwin, sdrug_hrs, sdrug_dectrnglow, sdrug_dectrngHigh FROM results INNER JOIN resultstatic ON rs_id = results.r_rsid LEFT JOIN drugstatic ON sdrug_rsid = results.r_rsid " +
                     "LEFT JOIN drugorder ON Metabolite_idx = sdrug_idx LEFT JOIN drugfamily ON drgf_idx = drugorder.class_idx LEFT JOIN resulttypesstatic ON rts_id = rs_type LEFT JOIN xtsrs ON x_rs = r_rsid LEFT JOIN teststatic ON ts_id = x_ts " +
                     "WHERE(results.r_sid = " + m_Sample.s_id.Get() + ") AND `order` != -1 AND results.r_status = 'V' AND resultstatic.rs_type IN (10, 11) AND sdrug_idx IS NOT NULL AND ts_noreport IS FALSE ORDER BY drgf_order,`order`";

            DataTable dt = helper.genericDtQuery(sqlStr);

            // Determine the hours difference between now and collection
            int hours = helper.returnHourDiff(m_Sample.s_dtcollected.Get(), DateTime.Now);

            TestHelper testHelper = new TestHelper();
            var screenResult = new List<Tresults>();

            // No Results still in processing
            if (dt.Rows.Count == 0)
            {
                // The caller gets null here rather than an empty report, so it has to check for
                // it.
                return null;
            }

            // UndefinedCnt hands out sequence numbers to rows without a drug order and is shared
            // by both fallback cases below; the first such row gets 0 and the second gets 1, in
            // query order.
            int UndefinedCnt = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // Every 'I' is stripped from the flag string and written back to the row before
                // use, so 'HI' reaches returnDisplayableResult as 'H'.
                string flags = dr["r_refflag"].ToString();
                flags = flags.Replace("I", "");

                dr["r_refflag"] = flags;

                // ores holds the parsed result; its dResult and dCutOff decide the interpretation
                // further down.
                Tresults iResult = new Tresults
                {
                    result = dr["rs_name"].ToString(),
                    dp = (int)dr["rs_dp"],
                    resultType = dr["rts_code"].ToString(),
                    units = dr["rs_units"].ToString(),
                    raw = dr["r_raw"].ToString(),
                    r_comment = dr["r_comment"].ToString(),
                    r_rsid = (int)dr["r_rsid"],
                    r_id = (int)dr["r_id"],
                    ores = testHelper.returnDisplayableResult(Convert.ToInt32(dr["rs_id"]), dr["r_raw"].ToString(), dr["r_refflag"].ToString())
                };

                // cutoff is the low technical range formatted to the result's decimal places; an
                // empty column is passed to returnRefRange as null.
                iResult.cutoff = TestHelper.returnRefRange(dr["rs_techrnglow"] == DBNull.Value ? null : (decimal?)dr["rs_techrnglow"], iResult.dp);


                // Without a drug index the result gets -1 and empty comment texts. Otherwise the
                // three comment texts come from the drug record, and the upper limit is the high
                // technical range formatted like the cutoff, or empty when the column is empty.
                if (dr["sdrug_idx"] == System.DBNull.Value)
                {
                    iResult.sdrug_idx = -1;
                    iResult.comment_Present = string.Empty;
                    iResult.comment_inconsistent = string.Empty;
                    iResult.comment_Window = string.Empty;
                }
                else
                {
                    iResult.sdrug_idx = (int)dr["sdrug_idx"];

                    iResult.comment_Present = dr["sdrug_norx_ana"].ToString();
                    iResult.comment_inconsistent = dr["sdrug_noana_rx"].ToString();
                    iResult.comment_Window = dr["sdrug_detectionwin"].ToString();
                    object objhigh = dr["rs_techrnghigh"];
                    if (objhigh == DBNull.Value)
                    {
                        iResult.upperlimit = string.Empty;
                    }
                    else
                    {
                        var high = (decimal?)objhigh;
                        iResult.upperlimit = TestHelper.returnRefRange(high, iResult.dp);
                    }
                }
                //IF ther is no order, just use class
                if (dr["drgf_name"] == System.DBNull.Value)
                {
                    // Rows with no drug family go under a fixed 'Class Not Specified' family with
                    // index 10000 and family order 999; the emit loop still follows the SQL row
                    // order, not these values.
                    iResult.drgf_name = "Class Not Specified";
                    iResult.drgf_idx = 10000;
                    iResult.drgf_order = 999;
                    iResult.sdrug_order = UndefinedCnt++;
                }
                else
                {
                    iResult.drgf_name = dr["drgf_name"].ToString();
                    iResult.drgf_idx = (int)dr["drgf_idx"];
                    iResult.drgf_order = (int)dr["drgf_order"];
                    // A known family with no drug order still draws its sequence number from
                    // UndefinedCnt.
                    if (dr["order"] != System.DBNull.Value)
                    {
                        iResult.sdrug_order = (int)dr["order"];
                    }
                    else
                    {
                        iResult.sdrug_order = UndefinedCnt++;
                    }
                }

                // The 'as int?' casts yield null for DBNull or any non-int value instead of
                // throwing.
                iResult.sdrug_hrs = dr["sdrug_hrs"] as int?;
                iResult.sdrug_dectrnglow = dr["sdrug_dectrnglow"] as int?;
                iResult.sdrug_dectrngHigh = dr["sdrug_dectrngHigh"] as int?;

                //Calculate now
                if (iResult.ores.dResult == 0 || iResult.ores.dResult < iResult.ores.dCutOff)
                {
                    // A zero result or one below its cutoff is negative. For example, dResult 40
                    // with dCutOff 50 gives NEGATIVE, while 50 with cutoff 50 gives POSITIVE.
                    iResult.interpretation = "NEGATIVE";
                    iResult.present = false;
                }
                else
                {
                    // A positive starts out marked Inconsistent and present; for D results the
                    // emit loop turns this consistency value into the row comment.
                    iResult.interpretation = "POSITIVE";
                    iResult.consistent = eSection.Inconsistent;
                    iResult.present = true;
                }

                screenResult.Add(iResult);
            }

            //create a medication section for every drug, metabolite or creatinine that was prescribed
            var medSections = new List<MedicationSection>();
            // Each prescribed medication on the sample becomes one section; medications that
            // readMedication returns null for are skipped.
            foreach (var t in m_Sample.sampleMeds)
            {
                var med = pmHelp.readMedication(t.sd_mid.Get());
                if (med != null)
                {
                    var section = new MedicationSection()
                    {
                        medicationIdx = med.idx.Value,
                        medicationName = med.name,
                        allMetabolites = med.pmed_all.Get()
                    };
                    medSections.Add(section);

                    foreach (MedToMetabolite met in med.medToMetabolite)
                    {
                        // Find returns the first screen result with the metabolite's drug index,
                        // and that same object sits in both screenResult and the section, so a
                        // change made through either list shows in both. A single missing
                        // metabolite marks the whole section NOT REPORTED, even when other
                        // metabolites were found and added.
                        Tresults iResult = screenResult.Find(tr => tr.sdrug_idx == met.met);
                        if (iResult == null)
                        {
                            section.section = "NOT REPORTED";
                        }
                        else
                        {
                            section.results.Add(iResult);
                            iResult.present = true;
                        }
                    }
                }
            }

            // Called once every section is linked, because it receives the sections together with
            // the screen results and the sample's medication list.
            CheckConsistency(screenResult, medicationList, medSections);

            // CREATE SECTIONS TO EMIT
            string drugFamily = string.Empty;
            // shadecnt counts rows within the current family and is reset whenever a new family
            // row is opened.
            int shadecnt = 0;

            foreach (Tresults tr in screenResult)
            {
                // A DrugFamily row is added each time the family name differs from the previous
                // result's, so the grouping depends on the SQL ordering.
                if (tr.drgf_name != drugFamily)
                {
                    drugFamily = tr.drgf_name;

                    // The family index written here matches the FamilyIdx written on each of its
                    // result rows.
                    DataRow drfam = report.Tables["DrugFamily"].NewRow();
                    drfam["FamilyName"] = drugFamily;
                    drfam["link"] = 1;
                    drfam["FamilyIdx"] = tr.drgf_idx;
                    drfam["Order"] = tr.drgf_order;
                    shadecnt = 0;
                    report.Tables["DrugFamily"].Rows.Add(drfam);
                }

                DataRow drRes = report.Tables["Result"].NewRow();
                var comment = string.Empty;
                // order and FamilyIdx come from the Tresults values, so fallback rows carry
                // FamilyIdx 10000 and their UndefinedCnt number.
                drRes["order"] = tr.sdrug_order;
                drRes["FamilyIdx"] = tr.drgf_idx;
                drRes["rs_name"] = tr.result;
                drRes["rs_units"] = tr.units;
                drRes["rs_flagkey"] = string.Empty;

                var result = string.Empty;
                numericResult nr = new numericResult();
                // Only TH (screen) and D (confirmation) fill the result text; any other type
                // leaves the result empty and rs_resAbn unset.
                switch (tr.resultType)
                {

                    case "TH":
                        // The displayable result is recomputed with no flags here, unlike ores,
                        // which used the row's flag string.
                        nr = testHelper.returnDisplayableResult(tr.r_rsid, tr.raw, string.Empty);
                        result = nr.sResult;
                        drRes["ResultType"] = paramType.ParamString("screen", "Screen");
                        // The comparison goes through ToUpper, so 'Positive' also sets the flag
                        // key.
                        if (result.ToUpper() == "POSITIVE")
                        {
                            drRes["rs_flagkey"] = parms.screenFlags;
                        }
                        // The screen consistency comment is added only when the
                        // SysScreenConsistency system parameter exists and its boolean is set.
                        var consistency = sysparms.getParms(sysparms.SysScreenConsistency);
                        if (consistency != null && consistency.sys_bool.Get())
                        {
                            drRes["Comment"] = ScreenConsistency(result, tr.r_rsid);
                        }
                        break;
                    case "D":
                        nr = testHelper.returnDisplayableResult(tr.r_rsid, tr.raw, string.Empty);
                        result = nr.sResult;
                        drRes["ResultType"] = paramType.ParamString("confirmation", "Confirmation");

                        // The comment mirrors tr.consistent as it stands after CheckConsistency;
                        // positives started as Inconsistent. Any non-empty comment then sets the
                        // flag key.
                        switch (tr.consistent)
                        {
                            case eSection.None:
                                drRes["Comment"] = string.Empty;
                                break;
                            case eSection.Consistent:
                                drRes["Comment"] = "Consistent";
                                break;
                            case eSection.Inconsistent:
                                drRes["Comment"] = "Inconsistent";
                                break;

                        }
                        if (!string.IsNullOrEmpty(drRes["Comment"].ToString()))
                        {
                            drRes["rs_flagkey"] = parms.screenFlags;
                        }

                        break;

                    default:
                        break;
                }
                // rs_resNorm gets the display text, and rs_resAbn gets the drugResult of the same
                // numericResult for both TH and D.
                drRes["rs_resNorm"] = result;
                if (tr.resultType == "D")
                {
                    drRes["rs_resAbn"] = nr.drugResult;
                }
                else if (tr.resultType == "TH")
                {
                    drRes["rs_resAbn"] = nr.drugResult;
                }

                // CutOff is the formatted low range set when the row was read, not a value taken
                // from nr.
                drRes["CutOff"] = tr.cutoff;
                // ProcessResultComment builds the base comment, and an interpretive comment, when
                // one exists, is appended after a newline. This step reads the first sample and
                // first visit of m_Patient, so both lists must have at least one entry.
                drRes["rs_comment"] = ProcessResultComment(tr.r_comment, tr.r_rsid, tr.r_id);
                var interpComment = ihelper.makeInterpComment(m_Patient, m_Patient.samplist[0], m_Patient.visits[0], tr.r_rsid);
                if (interpComment != null)
                {
                    drRes["rs_comment"] = drRes["rs_comment"] + System.Environment.NewLine + interpComment;
                }
                // With shading on, lines alternate within each family and start unshaded: the 1st
                // row is false, the 2nd true and the 3rd false, because shadecnt is tested before
                // it is incremented.
                if(parms.useShading)
                {
                    if ((shadecnt++ % 2) == 0)
                    {
                        drRes["shadeLine"] = false;
                    }
                    else
                    {
                        drRes["shadeLine"] = true;
                    }
                }
                report.Tables["Result"].Rows.Add(drRes);
                

            }
            // The footer and specimen validity are added only after all result rows exist.
            this.SetupReportHeaderFooter(report, "screen");
            this.SetupSpecimenValidity(report, paramHeader, paramSpecVal);
            return report;
        }

        /// <summary>
        /// Public entry for the Millennium report; it only forwards to getDsMillennium.
        /// </summary>
        public Reporting.Millennium pm_millennium(int? sid, string reportType)
        {
            return getDsMillennium(sid, reportType);
        }

        /// <summary>
        /// Unlike getPainManagement, this never returns null: with no qualifying results, each
        /// section gets a 'None' placeholder instead. As there, sid only feeds readSampleMeds, and
        /// everything else reads m_Sid and m_Sample.
        /// </summary>
        private Reporting.Millennium getDsMillennium(int? sid, string reportType)
        {
            ReportOptions op = new ReportOptions();
            ReportOptionParms parms = op.readReportOptions();
            var rpt = new Reporting.Millennium();
            DataTable dtHeader = new DataTable("Header");
            DataTable dtPatient = new DataTable("Patient");
            DataTable dtSample = new DataTable("Sample");
            DataTable dtSubRep = new DataTable("SubReport");
            DataTable dtPres = new DataTable("Prescribed");
            DataTable dtConsist = new DataTable("Consistent");
            DataTable dtCRes = new DataTable("ConsistentResults");
            DataTable dtnConsist = new DataTable("NotConsistent");
            DataTable dtiCRes = new DataTable("InConsistentResults");
            DataTable dtSpecVal = new DataTable("SpecimenValidity");
            DataTable dtPres2 = new DataTable("Present");
            DataTable dtiCRes2 = new DataTable("PresentResults");
            DataTable dtnRep = new DataTable("NotReported");
            DataTable dtResults = new DataTable("CResults");

            PatientHelper pHelp = new PatientHelper();
            PMHelper pmHelp = new PMHelper();
            var pMed = new List<Medications>();

            ParamSysHelper psh = new ParamSysHelper();

            // The pm_ parameter groups supply each section's header text, while every section's
            // colour string comes from paramHeader.
            xParamDictionary paramHeader = psh.readParamSys("pm_header");
            xParamDictionary paramPrescribed = psh.readParamSys("pm_prescribed");
            xParamDictionary paramConsistent = psh.readParamSys("pm_consistent");
            xParamDictionary paramNotConsistent = psh.readParamSys("pm_notconsistent");
            xParamDictionary paramPresent = psh.readParamSys("pm_present");
            xParamDictionary paramNotReported = psh.readParamSys("pm_notreported");
            xParamDictionary paramSpecVal = psh.readParamSys("pm_specimenvalidity");

            var medicationList = pHelp.readSampleMeds(sid);

            this.SetupReportHeader(rpt, reportType, paramHeader);
            this.SetupReportPatient(rpt, m_Sid);
            this.SetupReportSample(rpt, m_Sid);

            string sqlStr = string.Empty;

            PatientHelper helper = new PatientHelper();

            // Starts from the tests ordered for this sample and keeps verified results of type 10
            // with drug data from reportable tests. GROUP BY rs_code collapses rows that share a
            // result code into one.
            sqlStr = @" SELECT rs_id, ts_name,rs_name,rs_dp,rs_units,r_raw,r_refflag,rs_techrnglow,rs_techrnghigh, sdrug_idx ,sdrug_noana_rx, sdrug_norx_ana,sdrug_detectionwin, sdrug_hrs, sdrug_dectrnglow, sdrug_dectrngHigh FROM  xtsrs " +
                     "INNER JOIN orders ON(xtsrs.x_ts = orders.o_testid AND o_sid = " + m_Sample.s_id.Get() + ") " +
                     "INNER JOIN teststatic ON (orders.o_testid = teststatic.ts_id) INNER JOIN resultstatic ON(xtsrs.x_rs = resultstatic.rs_id) INNER JOIN results ON(results.r_rsid = resultstatic.rs_id) " +
                     "LEFT JOIN drugstatic ON sdrug_rsid = rs_id " +
                     "WHERE(results.r_sid = " + m_Sample.s_id.Get() + ") " +
                     "AND results.r_status = 'V' AND resultstatic.rs_type IN(10) AND sdrug_idx IS NOT NULL AND ts_noreport IS FALSE Group By rs_code";

            DataTable dt = helper.genericDtQuery(sqlStr);

            // Determine the hours difference between now and collection
            int hours = helper.returnHourDiff(m_Sample.s_dtcollected.Get(), DateTime.Now);

            TestHelper testHelper = new TestHelper();
            var screenResult = new List<Tresults>();

            // There is no empty-result check here; an empty table just leaves screenResult empty,
            // and every section later falls back to its placeholder.
            foreach (DataRow dr in dt.Rows)
            {
                // cutoff and upperlimit are copied as raw column text rather than formatted by
                // decimal places, and the flag string is passed to returnDisplayableResult
                // unchanged. The direct int cast of sdrug_idx relies on the query's IS NOT NULL
                // filter.
                Tresults iResult = new Tresults
                {
                    test = dr["ts_name"].ToString(),
                    result = dr["rs_name"].ToString(),
                    dp = (int)dr["rs_dp"],
                    units = dr["rs_units"].ToString(),
                    raw = dr["r_raw"].ToString(),
                    cutoff = dr["rs_techrnglow"].ToString(),
                    upperlimit = dr["rs_techrnghigh"].ToString(),
                    sdrug_idx = (int)dr["sdrug_idx"],
                    comment_Present = dr["sdrug_norx_ana"].ToString(),
                    comment_inconsistent = dr["sdrug_noana_rx"].ToString(),
                    comment_Window = dr["sdrug_detectionwin"].ToString(),
                    ores = testHelper.returnDisplayableResult(Convert.ToInt32(dr["rs_id"]), dr["r_raw"].ToString(), dr["r_refflag"].ToString())

                };


                iResult.sdrug_hrs = dr["sdrug_hrs"] as int?;
                iResult.sdrug_dectrnglow = dr["sdrug_dectrnglow"] as int?;
                iResult.sdrug_dectrngHigh = dr["sdrug_dectrngHigh"] as int?;
                // reason starts at None on each result; the inconsistent section below picks its
                // interpretation key from the medication's reason, not from this field.
                iResult.reason = eInconsistentReason.None;
                //Calculate now
                if (iResult.ores.dResult == 0 || iResult.ores.dResult < iResult.ores.dCutOff)
                {
                    // Negatives leave present unset, while positives are marked present; the
                    // Present box below lists each result still marked present when rows are
                    // emitted.
                    iResult.interpretation = "NEGATIVE";
                }
                else
                {
                    iResult.interpretation = "POSITIVE";
                    iResult.present = true;
                }

                screenResult.Add(iResult);
            }

            //create a medication section for every drug, metabolite or creatinine that was prescribed
            var medSections = new List<MedicationSection>();
            foreach (var t in m_Sample.sampleMeds)
            {
                var med = pmHelp.readMedication(t.sd_mid.Get());
                if (med != null)
                {
                    // lastTaken is the medication's hours value as formatted by returnAge, later
                    // shown in brackets after the medication's name.
                    var section = new MedicationSection()
                    {
                        medicationIdx = med.idx.Value,
                        medicationName = med.name,
                        allMetabolites = med.pmed_all.Get(),
                        lastTaken = TestHelper.returnAge(t.sd_hrs.Get(), true)
                    };
                    medSections.Add(section);

                    // A medication with no metabolite links is NOT REPORTED outright; otherwise
                    // any link without a matching screen result also marks it NOT REPORTED.
                    if (med.medToMetabolite.Count == 0)
                    {
                        section.section = "NOT REPORTED";
                    }
                    else
                    {
                        foreach (MedToMetabolite met in med.medToMetabolite)
                        {
                            Tresults iResult = screenResult.Find(tr => tr.sdrug_idx == met.met);
                            if (iResult == null)
                            {
                                section.section = "NOT REPORTED";
                            }
                            else
                            {
                                // A result claimed by a prescribed medication has present cleared,
                                // the opposite of getPainManagement, so at this point it would not
                                // be listed in the Present box.
                                iResult.present = false;
                                section.results.Add(iResult);
                            }
                        }
                    }
                }
            }
            // The CONSISTENT and INCONSISTENT values tested below are not set in this method,
            // since the linking loop above only ever sets NOT REPORTED.
            CheckConsistency(screenResult, medicationList, medSections);

            // CREATE SECTIONS TO EMIT

            string medsNotReported = string.Empty;
            string medsCombinedNotReported = string.Empty;
            string lastTaken = string.Empty;
            List<string> combinedReports = new List<string>();
            List<string> inconsistentReports = new List<string>();

            // Sections whose value matches none of the three strings are skipped by this switch.
            foreach (MedicationSection iMed in medSections)
            {
                switch (iMed.section)
                {

                    case "NOT REPORTED":
                        {
                            // NOT REPORTED names are joined with ', ' for the NotReported row; 'A'
                            // then 'B' gives 'A, B'.
                            if (medsCombinedNotReported == string.Empty)
                            {
                                medsCombinedNotReported = iMed.medicationName;
                            }
                            else
                            {
                                medsCombinedNotReported = medsCombinedNotReported + ", " + iMed.medicationName;
                            }
                            break;
                        }
                    // INCONSISTENT falls through to CONSISTENT, so both kinds are listed together
                    // in the Prescribed row, joined with ' , ' and followed by the bracketed
                    // last-taken text.
                    case "INCONSISTENT":

                    case "CONSISTENT":
                        {
                            if (!string.IsNullOrEmpty(iMed.lastTaken))
                            {
                                if (lastTaken == "0")
                                {
                                    lastTaken = "[Same Day]";
                                }
                                else
                                {
                                    lastTaken = "[" + iMed.lastTaken + "]";
                                }
                            }
                            if (medsNotReported == string.Empty)
                            {
                                medsNotReported = iMed.medicationName + " " + lastTaken;
                            }
                            else
                            {
                                medsNotReported = medsNotReported + " , " + iMed.medicationName + " " + lastTaken;
                            }
                            break;
                        }




                }
            }


            DataRow drPrescribed = rpt.Tables["Prescribed"].NewRow();
            // An empty list is shown as 'None'; the NotReported row below does the same.
            if (string.IsNullOrEmpty(medsNotReported))
            {
                medsNotReported = "None";
            }
            drPrescribed["Link"] = 1;
            drPrescribed["Medications"] = medsNotReported;
            drPrescribed["HeaderText"] = paramPrescribed.ParamString("prescribed_text", "REPORTED CLINICAL HISTORY - PRESCRIBED MEDICATIONS");
            drPrescribed["HeaderColors"] = paramHeader.ParamString("prescribed_Colors", "255,255,255|0,0,0");
            rpt.Tables["Prescribed"].Rows.Add(drPrescribed);

            DataRow drNotReported = rpt.Tables["NotReported"].NewRow();
            drNotReported["Link"] = 1;
            if (string.IsNullOrEmpty(medsCombinedNotReported))
            {
                medsCombinedNotReported = "None";
            }
            drNotReported["Medications"] = medsCombinedNotReported;
            drNotReported["HeaderText"] = paramNotReported.ParamString("notreported_text", "MEDICATIONS REPORTED BUT NOT TESTED");
            drNotReported["HeaderColors"] = paramHeader.ParamString("notreported_Colors", "145,217,255|0,0,0");
            rpt.Tables["NotReported"].Rows.Add(drNotReported);


            // count is one DataLink sequence shared by the Consistent, NotConsistent and Present
            // tables. Each parent row gets a fresh number and its child rows repeat it; two
            // consistent medications get 1 and 2, and the first inconsistent one then gets 3.
            var count = 0;
            var ResultCount = 0;

            var consistent = medSections.FindAll(ms => ms.section == "CONSISTENT");
            foreach (MedicationSection med in consistent)
            {
                ResultCount = 0;
                DataRow dr = rpt.Tables["Consistent"].NewRow();
                dr["Medication"] = med.medicationName;
                dr["Link"] = 1;
                dr["DataLink"] = ++count;
                // Rcount is set from the section's result count and later overwritten with the
                // number of child rows actually added, which comes to the same value.
                dr["Rcount"] = med.results.Count;
                dr["Comment"] = "Test result is consistent and expected with reported medication " + med.medicationName + ".";
                dr["HeaderText"] = paramConsistent.ParamString("consistent_text", "POSITIVE CONSISTENT - RESULTS CORRELATE WITH REPORTED CLINICAL HISTORY");
                dr["HeaderColors"] = paramHeader.ParamString("consistent_Colors", "145,217,255|0,0,0");

                foreach (var result in med.results)
                {
                    DataRow drRes = rpt.Tables["ConsistentResults"].NewRow();
                    drRes["Parent"] = result.result;
                    drRes["Amount"] = result.ores.sResult;
                    drRes["Cutoff"] = result.ores.cutOff;
                    drRes["Interpretation"] = result.interpretation;
                    drRes["DataLink"] = count;
                    rpt.Tables["ConsistentResults"].Rows.Add(drRes);
                    ResultCount++;
                    // processed marks the result as already written under a medication.
                    result.processed = true;
                }

                dr["Rcount"] = ResultCount;
                rpt.Tables["Consistent"].Rows.Add(dr);
            }
            // When no medication is consistent, one 'None' parent and one empty child sharing a
            // DataLink are added, so neither table is left empty.
            if (rpt.Tables["Consistent"].Rows.Count == 0)
            {
                DataRow dr = rpt.Tables["Consistent"].NewRow();
                dr["Medication"] = "None";
                dr["Link"] = 1;
                dr["DataLink"] = ++count;
                dr["Rcount"] = 0;
                dr["Comment"] = string.Empty;
                dr["HeaderText"] = paramConsistent.ParamString("consistent_text", "POSITIVE CONSISTENT - RESULTS CORRELATE WITH REPORTED CLINICAL HISTORY");
                dr["HeaderColors"] = paramHeader.ParamString("consistent_Colors", "145,217,255|0,0,0");
                rpt.Tables["Consistent"].Rows.Add(dr);
                DataRow drRes = rpt.Tables["ConsistentResults"].NewRow();
                drRes["Parent"] = "None";
                drRes["Amount"] = string.Empty;
                drRes["Cutoff"] = string.Empty;
                drRes["Interpretation"] = string.Empty;
                drRes["DataLink"] = count;
                rpt.Tables["ConsistentResults"].Rows.Add(drRes);

            }
            var inconsistent = medSections.FindAll(ms => ms.section == "INCONSISTENT");
            foreach (MedicationSection med in inconsistent)
            {
                ResultCount = 0;
                DataRow dr = rpt.Tables["NotConsistent"].NewRow();
                dr["Medication"] = med.medicationName;
                dr["Link"] = 1;
                dr["DataLink"] = ++count;
                dr["Rcount"] = med.results.Count;
                // The medication-level comment is filled only for medications flagged
                // allMetabolites, using the AllMetabolites key with no result text or result
                // object.
                if (med.allMetabolites)
                {
                    dr["Comment"] = getDefaultOrValue("AllMetabolites", null, null, med);
                }
                else
                {
                    dr["Comment"] = string.Empty;
                }
                dr["HeaderText"] = paramNotConsistent.ParamString("notconsistent_text", "POSITIVE INCONSISTENT - RESULTS DO NOT CORRELATE WITH REPORTED CLINICAL HISTORY");
                dr["HeaderColors"] = paramHeader.ParamString("notconsistent_Colors", "145,217,255|0,0,0");


                foreach (var result in med.results)
                {
                    DataRow drRes = rpt.Tables["InConsistentResults"].NewRow();
                    drRes["Parent"] = result.result;
                    drRes["Amount"] = result.ores.sResult;
                    drRes["Cutoff"] = result.ores.cutOff;
                    // The interpretation key follows the medication's reason: GreaterThanHigh uses
                    // OutsideActiveHigh, LessThanLow uses OutsideActiveLow, and anything else uses
                    // NoAna_Rx. Each call passes the result's own inconsistent text, the result
                    // and the medication to getDefaultOrValue.
                    if (med.reason == eInconsistentReason.GreaterThanHigh)
                    {
                        drRes["Interpretation"] = getDefaultOrValue("OutsideActiveHigh", result.comment_inconsistent, result, med);
                    }
                    else if (med.reason == eInconsistentReason.LessThanLow)
                    {
                        drRes["Interpretation"] = getDefaultOrValue("OutsideActiveLow", result.comment_inconsistent, result, med);

                    }
                    else
                    {
                        drRes["Interpretation"] = getDefaultOrValue("NoAna_Rx", result.comment_inconsistent, result, med);
                    }
                    // The detection window text goes through the same lookup, with the
                    // DefaultDetectionWindow key and the result's window text.
                    drRes["DetectionWindow"] = getDefaultOrValue("DefaultDetectionWindow", result.comment_Window, result, med);
                    drRes["DataLink"] = count;
                    rpt.Tables["InConsistentResults"].Rows.Add(drRes);
                    ResultCount++;
                    result.processed = true;             
                }
                dr["Rcount"] = ResultCount;
                rpt.Tables["NotConsistent"].Rows.Add(dr);
            }
            // This is the same placeholder as for Consistent, plus an empty DetectionWindow on the
            // child row.
            if (rpt.Tables["NotConsistent"].Rows.Count == 0)
            {
                DataRow dr = rpt.Tables["NotConsistent"].NewRow();
                dr["Medication"] = "None";
                dr["Link"] = 1;
                dr["DataLink"] = ++count;
                dr["Rcount"] = 0;
                dr["Comment"] = string.Empty;
                dr["HeaderText"] = paramNotConsistent.ParamString("notconsistent_text", "POSITIVE INCONSISTENT - RESULTS DO NOT CORRELATE WITH REPORTED CLINICAL HISTORY");
                dr["HeaderColors"] = paramHeader.ParamString("notconsistent_Colors", "145,217,255|0,0,0");
                rpt.Tables["NotConsistent"].Rows.Add(dr);
                DataRow drRes = rpt.Tables["InConsistentResults"].NewRow();
                drRes["Parent"] = "None";
                drRes["Amount"] = string.Empty;
                drRes["Cutoff"] = string.Empty;
                drRes["Interpretation"] = string.Empty;
                drRes["DetectionWindow"] = string.Empty;
                drRes["DataLink"] = count;
                rpt.Tables["InConsistentResults"].Rows.Add(drRes);
            }

            // Each result still marked present gets its own Present parent row with exactly one
            // child row, so Rcount is always 1; no medication is passed to getDefaultOrValue here.
            var presents = screenResult.FindAll(tr => tr.present);
            foreach (Tresults presentdrug in presents)
            {
                DataRow drbox = rpt.Tables["Present"].NewRow();
                drbox["Link"] = 1;
                // The child row below reads count after this pre-increment, so the parent and
                // child share the value.
                drbox["DataLink"] = ++count;
                drbox["Drug"] = presentdrug.result;

                DataRow drRes = rpt.Tables["PresentResults"].NewRow();
                drRes["Parent"] = presentdrug.result;
                drRes["Amount"] = presentdrug.ores.sResult;
                drRes["Cutoff"] = presentdrug.ores.cutOff;
                drRes["Interpretation"] = getDefaultOrValue("NoRx_Ana", presentdrug.comment_Present, presentdrug, null);
                drRes["DetectionWindow"] = getDefaultOrValue("DefaultDetectionWindow", presentdrug.comment_Window, presentdrug, null);
                drRes["DataLink"] = count;
                rpt.Tables["PresentResults"].Rows.Add(drRes);
                drbox["Rcount"] = 1;
                drbox["HeaderText"] = paramPresent.ParamString("present_text", "NEGATIVE INCONSISTENT - ANALYTE DETECTED BUT NO CORRESPONDING MEDICATION REPORTED");
                drbox["HeaderColors"] = paramHeader.ParamString("present_Colors", "128,0,0|255,255,255");
                rpt.Tables["Present"].Rows.Add(drbox);
                count++;
            }
            // If no result is present, a 'None' parent with an empty child row is added instead.
            if (rpt.Tables["Present"].Rows.Count == 0)
            {
                DataRow drbox = rpt.Tables["Present"].NewRow();
                drbox["Link"] = 1;
                drbox["DataLink"] = ++count;
                drbox["Drug"] = "None";
                drbox["Comment"] = string.Empty;
                drbox["Rcount"] = 0;
                drbox["HeaderText"] = paramPresent.ParamString("present_text", "NEGATIVE INCONSISTENT - ANALYTE DETECTED BUT NO CORRESPONDING MEDICATION REPORTED");
                drbox["HeaderColors"] = paramHeader.ParamString("present_Colors", "128,0,0|255,255,255");
                rpt.Tables["Present"].Rows.Add(drbox);
                DataRow drRes = rpt.Tables["PresentResults"].NewRow();
                drRes["Parent"] = "None";
                drRes["Amount"] = string.Empty;
                drRes["Cutoff"] = string.Empty;
                drRes["Interpretation"] = string.Empty;
                drRes["DataLink"] = count;
                rpt.Tables["PresentResults"].Rows.Add(drRes);
            }

            // Specimen validity and the pm footer are added after every section table is filled.
            this.SetupReportSpecimenValidity(rpt, paramSpecVal, paramHeader);
            this.SetupReportHeaderFooter(rpt, "pm");
            return rpt;
        }


        /// <summary>
        /// Forwards to getPMCum5 with the same sid, report type and limit_.
        /// </summary>
        private Reporting.crPMCumulative pm_cum5(int? sid, string reportType, int limit_)
        {
            return getPMCum5(sid, reportType, limit_);

        }
    }
}
