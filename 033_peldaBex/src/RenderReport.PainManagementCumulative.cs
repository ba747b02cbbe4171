/*
 * Assembles a cumulative pain-management report dataset (crPMCumulative) for the patient behind
 * one sample, spreading that patient's most recent samples across numbered columns. Report options
 * and system parameters are read first, and GetLastSids supplies the samples in the order their
 * columns are filled. Facility, prescribed-medication and patient rows are then added. Each
 * sample's drug results are built into Tresults, linked to its prescribed medications and passed
 * to CheckConsistency before being written into HeadClass and ResultCol rows. sampleCols, filled
 * in that same loop, lets the optional specimen-validity section write into the same columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Reporting;

namespace peldaBex
{
    public partial class RenderReport
    {
        /// <summary>
        /// Builds the cumulative report for sample sid, using at most limit_ prior samples as
        /// GetLastSids selects them. sid must have a value, because sid.Value throws when it is
        /// null. reportType is not read. The returned dataset has empty tables when no samples are
        /// found.
        /// </summary>
        private crPMCumulative getPMCum5(int? sid, string reportType, int limit_)
        {
            // report option, report option parms
            ReportOptions reportOptioin = new ReportOptions();
            ReportOptionParms reportOptionParms = reportOptioin.readReportOptions();

            crPMCumulative _report = new crPMCumulative();

            DataTable _DataTable = new DataTable();
            DataTable _DataTableResult = new DataTable("Result");
            DataTable _DataTableTest = new DataTable("Test");
            DataTable _DataTableHeader = new DataTable("Header");
            DataTable _DataTablePatient = new DataTable("Patient");
            DataTable _DataTableSample = new DataTable("Sample");

            DataTable _DataTableMeds = new DataTable("Medications");

            PatientHelper ph = new PatientHelper();
            PMHelper pmh = new PMHelper();

            ParamSysHelper ps = new ParamSysHelper();

            var psRptHeader = ps.readParamSys("screen_header");
            var psRptPrescribed = ps.readParamSys("screen_prescribed");
            var psRptSv = ps.readParamSys("screen_specimenValidity");
            var psRptType = ps.readParamSys("screen_type");
            var psParamRpt = ps.readParamSys("cum_params");
            // These three flags drive the whole method: the header text, which result columns are
            // created, whether screen ("TH") results appear, and whether the specimen-validity
            // section runs.
            var cutOffOnly = psParamRpt.ParamBool("inconsistentOnly", "false");
            var includeScreen = psParamRpt.ParamBool("includeScreens", "false");
            bool includeSVcore = psParamRpt.ParamBool("includeSV", "false");

            // get last x sids
            var screens = GetLastSids(limit_, sid.Value);

            // With no samples there are no columns to fill, so the bare report is returned before
            // any header or patient row is added.
            if (screens.Count < 1)
            {
                return _report;
            }

            // prescribedMedications is not reset per sample, so each sample's medications string
            // includes every earlier sample's entries; the final value is what the Prescribed row
            // shows.
            string prescribedMedications = string.Empty;
            foreach (var s in screens)
            {
                var sm = ph.readSampleMeds(s.sid);

                foreach (var item in sm)
                {
                    var m = pmh.readMedication(item.sd_mid.Get());

                    if (m != null)
                    {
                        // An age of "0" becomes " [Same Day]" and any other non-empty age is
                        // bracketed, for example "2" gives " [2]". An empty age adds nothing, so
                        // the entry is just the medication name.
                        var age = TestHelper.returnAge(item.sd_hrs.Get(), true);

                        if (!string.IsNullOrEmpty(age))
                        {
                            if (age == "0")
                                age = " [Same Day]";
                            else
                                age = " [" + age + "]";
                        }


                        // Entries are joined with a bare comma, for example "MedA [Same Day],MedB
                        // [2]". Medications that readMedication cannot find are skipped entirely.
                        if (prescribedMedications == string.Empty)
                            prescribedMedications = m.name + age;
                        else
                            prescribedMedications += "," + m.name + age;
                    }
                }

                s.medications = prescribedMedications;

                // The sample's medication records are kept so the result loop below can rebuild
                // medication sections without reading them again.
                s.sampleMeds = sm;
            }


            //header
            var r = _report.Tables["Header"].NewRow();
            var sql = "Select * From facilities";

            var ph1 = new PatientHelper();
            _DataTableHeader = ph1.genericDtQuery(sql);

            // Only the first facility row is used. If the query returns nothing, neither the
            // Header nor the Prescribed row is added, but patient and result rows still are.
            if (_DataTableHeader.Rows.Count != 0)
            {
                var rw = _DataTableHeader.Rows[0];
                r["FacilityName"] = rw["fname"].ToString();

                var x = rw["faddr1"].ToString();

                // The second address line is appended on a new line only when it is neither null
                // nor empty.
                if (rw["faddr2"] != DBNull.Value && rw["faddr2"].ToString() != string.Empty)
                    x += Environment.NewLine + rw["faddr2"].ToString();

                r["FacilityAddress"] = x;
                // The city, state and zip format is "City,ST" followed by two spaces and the zip.
                r["FacilityCityStateZip"] = rw["fcity"].ToString() + "," + rw["fstate"].ToString() + "  " + rw["fzip"].ToString();
                r["FacilityPhone"] = rw["fphone"].ToString();
                r["FacilityFax"] = rw["ffax"].ToString();
                r["FacilityEmail"] = rw["femail"].ToString();
                r["FacilityMedDirector"] = rw["fmedicaldir"].ToString();
                r["FacilityLabDirector"] = rw["flabdirector"].ToString();
                r["CliaNumber"] = rw["fclianumber"].ToString();

                r["DirectorFname"] = rw["fdirfirstname"].ToString();
                r["DirectorLname"] = rw["fdirlastname"].ToString();
                r["DirectorInit"] = rw["fdirinitial"].ToString();
                r["DirectorTitle"] = rw["fdirectortitle"].ToString();

                string header = string.Empty;
                // Example: inconsistent-only with screens included gives "Only Inconsistent
                // Results\nScreens Included".
                if (cutOffOnly)
                    header = "Only Inconsistent Results";
                else
                    header = "All Results";

                if (includeScreen)
                    header += "\nScreens Included";

                if (includeSVcore)
                    header += "\nSpecimen Validity Included";

                r["ReportType"] = header;

                r["LogoPos"] = reportOptionParms.LogoPos;
                r["HeaderPos"] = reportOptionParms.HeaderPos;
                r["IntComPos"] = reportOptionParms.InterpCommPos;

                // Link = 1 appears on every row this method adds and is the same value in each
                // table.
                r["Link"] = 1;

                if (reportOptionParms.useLogo)
                {
                    var p = Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.CommonApplicationData),
                        "TorsaLor",
                        "ReportCache",
                        "logo.png");

                    try
                    {
                        // The file is read into a MemoryStream buffer sized to the file length and
                        // copied out with ToArray. Any exception, such as a missing file, is
                        // caught, and FacilityLogo is then left unset.
                        using (FileStream fsLogo = System.IO.File.OpenRead(p))
                        {
                            MemoryStream msLogo = new MemoryStream();
                            msLogo.SetLength(fsLogo.Length);
                            fsLogo.Read(msLogo.GetBuffer(), 0, (int)fsLogo.Length);

                            r["FacilityLogo"] = new byte[msLogo.Length];
                            r["FacilityLogo"] = msLogo.ToArray();
                        }
                    }
                    catch
                    {
                    }
                }

                r["PatientInformation"] = psRptHeader.ParamString("patient_Info", "PATIENT INFORMATION");
                r["PatientInfoColors"] = psRptHeader.ParamString("patient_InfoColors", "0,0,0|255,255,255");
                r["RequestInformation"] = psRptHeader.ParamString("requester_Info", "REQUESTER INFORMATION");
                r["RequestInfoColors"] = psRptHeader.ParamString("requester_InfoColors", "0,0,0|255,255,255");
                r["SampleInformation"] = psRptHeader.ParamString("sample_Info", "SAMPLE INFORMATION");
                r["SampleInfoColors"] = psRptHeader.ParamString("sample_InfoColors", "0,0,0|255,255,255");
                _report.Tables["Header"].Rows.Add(r);

                //Prescribed
                var rwPre = _report.Tables["Prescribed"].NewRow();
                rwPre["Link"] = 1;
                // This uses the running medication string accumulated over all samples, not just
                // the newest one.
                rwPre["medications"] = prescribedMedications;
                rwPre["HeaderText"] = psRptPrescribed.ParamString("prescribed_text", "REPORTED CLINICAL HISTORY - PRESCRIBED MEDICATIONS");
                rwPre["HeaderColors"] = psRptHeader.ParamString("prescribed_Colors", "255,255,255|0,0,0");
                _report.Tables["Prescribed"].Rows.Add(rwPre);
            }
            
            //Patient
            var patientRw = _report.Tables["Patient"].NewRow();
            // Patient data comes from the sample passed in, not from the samples in the loop.
            Patient p2 = ph.readBySample(sid);

            // Example formats: "Last,First M" when last name comes first, otherwise "First M
            // Last".
            if (reportOptionParms.lastNameFirst)
                patientRw["PatientName"] = p2.pt_lname.Get() + "," + p2.pt_fname.Get() + " " + p2.pt_mi.Get();
            else
                patientRw["PatientName"] = p2.pt_fname.Get() + " " + p2.pt_mi.Get() + " " + p2.pt_lname.Get();

            DateTimeHandler dth = new DateTimeHandler();

            patientRw["PatientDOB"] = dth.convertdbDate2str(p2.pt_dob.Get());
            patientRw["PatientSex"] = p2.pt_sex.Get();
            patientRw["PatientMRN"] = p2.pt_mrn.Get();
            patientRw["PatientComment"] = makeComment(p2.pt_comments.Get(), reportOptionParms.numPatComments);

            patientRw["Link"] = 1;
            _report.Tables["Patient"].Rows.Add(patientRw);

            // get result row
            var rslt = new List<Tresults>();

            var ih = new IntCmtHelper();

            var th = new TestHelper();

            // colCount_ is the 1-based report column for the next sample that has drug results. It
            // advances only for such samples, so columns stay contiguous.
            int colCount_ = 1;
            // Holds one entry per sample in the same order as screens: the column used, or 0 when
            // the sample had no drug rows. Example: three samples with the middle one empty give
            // [1, 0, 2]. The specimen-validity section depends on this order.
            var sampleCols = new List<int>();
            foreach (var item in screens)
            {
                // Selects only validated results of type 10 or 11 that have a drug entry and
                // belong to reportable tests, ordered by drug-family order and then drug order.
                // The ORDER BY is what lets the output loop detect family changes row by row.
                string sql2 = "SELECT r_comment, rts_code, drgf_idx, drgf_name, drgf_order, `order`, rs_id, rs_name,rs_dp,rs_units,r_raw, r_refflag,rs_techrnglow,rs_techrnghigh, sdrug_idx, r_rsid, r_id ,sdrug_noana_rx, sdrug_norx_ana,sdrug_detectionwin, sdrug_hrs, sdrug_dectrnglow, sdrug_dectrngHigh " +
                                    "FROM results " +
                                    "INNER JOIN resultstatic ON rs_id = results.r_rsid " +
                                    "LEFT JOIN drugstatic ON sdrug_rsid = results.r_rsid " +
                                    "LEFT JOIN drugorder ON Metabolite_idx = sdrug_idx " +
                                    "LEFT JOIN drugfamily ON drgf_idx = drugorder.class_idx " +
                                    "LEFT JOIN resulttypesstatic ON rts_id = rs_type " +
                                    "LEFT JOIN xtsrs ON x_rs = r_rsid " +
                                    "LEFT JOIN teststatic ON ts_id = x_ts " +
                                    string.Format("WHERE(results.r_sid = {0}) ", item.sid) +
                                    "AND results.r_status = 'V' " +
                                    "AND resultstatic.rs_type IN (10, 11) " +
                                    "AND sdrug_idx IS NOT NULL " +
                                    "AND ts_noreport IS FALSE " +
                                    "ORDER BY drgf_order,`order`";

                DataTable dtA = ph.genericDtQuery(sql2);
                sampleCols.Add(dtA.Rows.Count != 0 ? colCount_ : 0);

                if (dtA.Rows.Count != 0)
                {
                    // add accession number and collection time
                    System.Data.DataRow ha = null;
                    // HeadAcc holds a single shared row. Each sample fills its own acc/Cdate/Ctime
                    // fields for its column, and the row is added only when it is first created.
                    if (_report.Tables["HeadAcc"].Rows.Count == 0)
                        ha = _report.Tables["HeadAcc"].NewRow();
                    else
                        ha = _report.Tables["HeadAcc"].Rows[0];

                    ha[string.Format("acc{0}", colCount_)] = item.accNo;
                    ha[string.Format("Cdate{0}", colCount_)] = dth.convertdbDate2str(item.collected);
                    ha[string.Format("Ctime{0}", colCount_)] = dth.convertdbTime2str(item.collected, false);
                    ha["Link"] = 1;
                    if (_report.Tables["HeadAcc"].Rows.Count == 0)
                        _report.Tables["HeadAcc"].Rows.Add(ha);


                    // figure hours from collection
                    var hrs = ph.returnHourDiff(item.collected, DateTime.Now);

                    // test interpretation, section and order
                    var counter = 0;
                    // rslt is reused and cleared for each sample, so consistency checks and output
                    // see only the current sample's results.
                    rslt.Clear();
                    foreach (DataRow rw_ in dtA.Rows)
                    {
                        // remove filters aka fe for cutoffs
                        var res1 = rw_["r_refflag"].ToString();
                        // Every "I" is removed from the reference flag, and the row is updated
                        // too, before the displayable result is computed. For example, "HI"
                        // becomes "H".
                        res1 = res1.Replace("I", "");
                        rw_["r_refflag"] = res1;

                        var ivr = new Tresults()
                        {
                            sid = item.sid,
                            result = rw_["rs_name"].ToString(),
                            dp = ((int)rw_["rs_dp"]),
                            resultType = rw_["rts_code"].ToString(),
                            units = rw_["rs_units"].ToString(),
                            raw = rw_["r_raw"].ToString(),
                            r_comment = rw_["r_comment"].ToString(),
                            r_rsid = (int)rw_["r_rsid"],
                            r_id = (int)rw_["r_id"],
                            ores = th.returnDisplayableResult(
                                Convert.ToInt32(rw_["rs_id"]),
                                rw_["r_raw"].ToString(),
                                rw_["r_refflag"].ToString())
                        };

                        // set the cut off
                        ivr.cutoff = TestHelper.returnRefRange(rw_["rs_techrnglow"] as decimal?, ivr.dp);

                        // fill in drug fields
                        if (rw_["sdrug_idx"] == DBNull.Value)
                        {
                            // -1 marks a result that has no drug entry, so no medication
                            // metabolite can match it.
                            ivr.sdrug_idx = -1;
                            ivr.comment_Present = string.Empty;
                            ivr.comment_inconsistent = string.Empty;
                            ivr.comment_Window = string.Empty;
                        }
                        else
                        {
                            ivr.sdrug_idx = (int)rw_["sdrug_idx"];
                            ivr.comment_Present = rw_["sdrug_norx_ana"].ToString();
                            ivr.comment_inconsistent = rw_["sdrug_noana_rx"].ToString();
                            ivr.comment_Window = rw_["sdrug_detectionwin"].ToString();

                            object f = rw_["rs_techrnghigh"];

                            if (f == DBNull.Value)
                                ivr.upperlimit = string.Empty;
                            else
                                ivr.upperlimit = TestHelper.returnRefRange(f as decimal?, ivr.dp);
                        }


                        // block drugs
                        if (rw_["drgf_name"] == DBNull.Value)
                        {
                            // A result without a drug family is grouped under "Class Not
                            // Specified" with family index 10000 and order 999. Its drug order
                            // comes from the running counter.
                            ivr.drgf_name = "Class Not Specified";
                            ivr.drgf_idx = 10000;
                            ivr.drgf_order = 999;
                            // counter is shared by every row that lacks an explicit order in this
                            // sample, so the first such row gets 0, the next 1, and so on.
                            ivr.sdrug_order = counter++;
                        }
                        else
                        {
                            ivr.drgf_name = rw_["drgf_name"].ToString();
                            ivr.drgf_idx = (int)rw_["drgf_idx"];
                            ivr.drgf_order = (int)rw_["drgf_order"];

                            if (rw_["order"] != DBNull.Value)
                                ivr.sdrug_order = (int)rw_["order"];
                            else
                                ivr.sdrug_order = counter++;
                        }

                        ivr.sdrug_hrs = rw_["sdrug_hrs"] as int?;
                        ivr.sdrug_dectrnglow = rw_["sdrug_dectrnglow"] as int?;
                        ivr.sdrug_dectrngHigh = rw_["sdrug_dectrngHigh"] as int?;

                        // A zero result, or one below its cut-off, is negative. Example: dResult
                        // 40 with dCutOff 50 gives NEGATIVE. A positive result starts out marked
                        // Inconsistent before medication matching and CheckConsistency run.
                        if (ivr.ores.dResult == 0 || ivr.ores.dResult < ivr.ores.dCutOff)
                        {
                            ivr.interpretation = "NEGATIVE";
                            ivr.present = false;
                        }
                        else
                        {
                            ivr.interpretation = "POSITIVE";
                            ivr.consistent = eSection.Inconsistent;
                            ivr.present = true;
                        }

                        rslt.Add(ivr);
                    }

                    // prescription test sections
                    var mdss = new List<MedicationSection>();

                    // A section is built for each prescribed medication found. Each metabolite is
                    // matched to the first result with the same sdrug_idx.
                    foreach (var sm in item.sampleMeds)
                    {
                        var m = pmh.readMedication(sm.sd_mid.Get());

                        if (m != null)
                        {
                            MedicationSection mds = new MedicationSection()
                            {
                                medicationIdx = m.idx.Value,
                                medicationName = m.name,
                                allMetabolites = m.pmed_all.Get()
                            };

                            mdss.Add(mds);

                            foreach (var met in m.medToMetabolite)
                            {
                                var ivr = rslt.Find(tr => tr.sdrug_idx == met.met);

                                // If any metabolite has no result, the section is marked "NOT
                                // REPORTED". Matched results join the section and are flagged
                                // present, even when they were interpreted as negative.
                                if (ivr == null)
                                    mds.section = "NOT REPORTED";
                                else
                                {
                                    mds.results.Add(ivr);
                                    ivr.present = true;
                                }
                            }
                        }
                    }

                    // determine if a result is inconsistent...
                    CheckConsistency(rslt, item.sampleMeds, mdss);

                    string activeDrugFamily = string.Empty;
                    int colCounter_ = 1;
                    // Results arrive grouped by drug family, so a family header is considered only
                    // when the family name changes from the previous result.
                    foreach (var t in rslt)
                    {
                        // note only sections for which we have results get placed into the output
                        // below 
                        if (activeDrugFamily != t.drgf_name)
                        {
                            // if only inconsistent results are displayed and there are none avoid
                            // "displaying" the class header
                            if (cutOffOnly)
                            {
                                // This checks the whole sample, not just the current family. When
                                // no result is inconsistent, the row is skipped entirely, and
                                // activeDrugFamily stays unchanged so the next row is checked
                                // again.
                                var a = rslt.Find(d => d.consistent == eSection.Inconsistent);
                                if (a == null)
                                    continue;
                            }

                            activeDrugFamily = t.drgf_name;
                            // add the headClass row
                            var rwHC = _report.Tables["HeadClass"].Select(string.Format("FamilyIdx = {0}", t.drgf_idx));

                            // HeadClass rows are keyed by family index across all samples, so a
                            // family appears once. The shading counter restarts only when a new
                            // family header is added.
                            if (rwHC.Length == 0)
                            {
                                var rwHeadClass = _report.Tables["HeadClass"].NewRow();
                                rwHeadClass["FamilyName"] = activeDrugFamily;
                                rwHeadClass["Link"] = 1;
                                rwHeadClass["FamilyIdx"] = t.drgf_idx;
                                rwHeadClass["Order"] = t.drgf_order;
                                _report.Tables["HeadClass"].Rows.Add(rwHeadClass);
                                colCounter_ = 1;
                            }
                        }

                        // Result rows are shared across samples by result name, so the same
                        // analyte in several samples fills Value1, Value2 and so on in one row.
                        var fi = _report.Tables["ResultCol"].Select("rs_name = '" + t.result + "'");
                        DataRow rwTest;

                        if (fi.Length < 1)
                        {
                            // Filters apply only when a row would be created: non-inconsistent
                            // results in inconsistent-only mode, and screens when screens are
                            // excluded. A row that already exists is always written.
                            if ((cutOffOnly && (t.consistent != eSection.Inconsistent)) ||
                                (!includeScreen && t.resultType == "TH"))
                                continue;

                            // add the new column to result column subreport
                            rwTest = _report.Tables["ResultCol"].NewRow();

                            rwTest["order"] = t.sdrug_order;
                            rwTest["FamilyIdx"] = t.drgf_idx;
                            rwTest["rs_name"] = t.result;

                            if (reportOptionParms.useShading)
                            {
                                // Shading alternates within a family: the 1st new row is shaded,
                                // the 2nd is not, the 3rd is, and so on.
                                if (colCounter_++ % 2 == 0)
                                    rwTest["shadeLine"] = false;
                                else
                                    rwTest["shadeLine"] = true;
                            }

                            _report.Tables["ResultCol"].Rows.Add(rwTest);
                        }
                        else
                        {
                            rwTest = fi[0];
                        }

                        var r_res = string.Empty;
                        var nr = new numericResult();

                        // Only "TH" and "D" types produce a value; any other type writes an empty
                        // string. For "D", Inconsistent sets flag "I", Consistent clears it, and
                        // any other state leaves the flag as it was.
                        switch (t.resultType)
                        {
                            case "TH":
                                nr = th.returnDisplayableResult(t.r_rsid, t.raw, string.Empty);
                                r_res = nr.sResult;
                                break;

                            case "D":
                                nr = th.returnDisplayableResult(t.r_rsid, t.raw, string.Empty);
                                r_res = nr.sResult;
                                switch (t.consistent)
                                {
                                    case eSection.Inconsistent:
                                        rwTest[string.Format("Flag{0}", colCount_)] = "I";
                                        break;
                                    case eSection.Consistent:
                                        rwTest[string.Format("Flag{0}", colCount_)] = string.Empty;
                                        break;
                                }
                                break;

                        }
                        rwTest[string.Format("Value{0}", colCount_)] = r_res;
                    }

                    // The column advances only after a sample that had drug rows, matching what
                    // was stored in sampleCols.
                    colCount_++;
                }
            }

            // specimen validity section
            if (includeSVcore)
            {
                // Specimen-validity items are read once and checked against each sample's results.
                var svs = pmh.readSpecimenValidity();

                // svCol takes the drug column of each sample, so the validity values line up with
                // the accession headers. A sample without drug rows has no column and is skipped.
                int svCol = 1;
                int svIdx = 0;
                int svColCounter = 1;
                int shadeLine = 1;
                DataRow rwTest = null;

                foreach (var item in screens)
                {
                    // svIdx walks sampleCols in step with screens, so both must have been built
                    // from the same list in the same order.
                    svCol = sampleCols[svIdx++];
                    if (svCol == 0)
                        continue;

                    // results of the sample
                    var results = ph.readResults4SampleID(item.sid);

                    foreach (var sv in svs)
                    {
                        var rsid = sv.dsv_rsid.Get().Value;
                        // The first result whose r_rsid equals the item's rsid is used, and items
                        // with no result in this sample are skipped.
                        var result = results.Find(res => res.r_rsid.Get() == sv.dsv_rsid.Get());

                        if (result != null)
                        {
                            // add the headClass row
                            var rwHC = _report.Tables["HeadClass"].Select(string.Format("FamilyName = '{0}'", "Specimen Validity"));

                            if (rwHC.Length == 0)
                            {
                                var rwHeadClass = _report.Tables["HeadClass"].NewRow();
                                rwHeadClass["FamilyName"] = "Specimen Validity";
                                rwHeadClass["Link"] = 1;
                                rwHeadClass["FamilyIdx"] = 999;
                                rwHeadClass["Order"] = 999;
                                _report.Tables["HeadClass"].Rows.Add(rwHeadClass);
                            }

                            var resultName = th.returnResultNameById(result.r_rsid.Get());

                            // Validity rows are also shared by name across samples, and they are
                            // ordered by when each name was first seen.
                            var fi = _report.Tables["ResultCol"].Select("rs_name = '" + resultName + "'");
                            
                            if (fi.Length == 0)
                            {
                                rwTest = _report.Tables["ResultCol"].NewRow();

                                rwTest["rs_name"] = resultName;
                                rwTest["order"] = svColCounter++;
                                rwTest["FamilyIdx"] = 999;

                                if (reportOptionParms.useShading)
                                {
                                    // shadeLine advances on every write, both new and existing
                                    // rows, so a shared row's shading can change when a later
                                    // sample writes to it.
                                    if (shadeLine++ % 2 == 0)
                                        rwTest["shadeLine"] = false;
                                    else
                                        rwTest["shadeLine"] = true;
                                }

                                _report.Tables["ResultCol"].Rows.Add(rwTest);
                            }
                            else
                            {
                                // existing
                                rwTest = fi[0];

                                // shading
                                if (reportOptionParms.useShading)
                                {
                                    if (shadeLine++ % 2 == 0)
                                        rwTest["shadeLine"] = false;
                                    else
                                        rwTest["shadeLine"] = true;
                                }
                            }
                            var result_ = getResultInfo(result);

                            #region table results
                            rwTest[string.Format("Value{0}", svCol)] = result_.sResult;

                            // Any non-empty reference flag is shown as "I", and an empty flag
                            // clears it, without the inconsistency check used for drug results.
                            if (string.IsNullOrEmpty(result.r_refflag.Get()))
                                rwTest[string.Format("Flag{0}", svCol)] = string.Empty;
                            else
                                rwTest[string.Format("Flag{0}", svCol)] = "I";
                            #endregion
                        }
                    }
                    svCol ++ ;
                }
            }

            return _report;
        }
    }
}
