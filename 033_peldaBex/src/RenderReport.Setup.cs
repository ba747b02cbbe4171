/*
 * Builds lab result reports. A cumulative report is rendered through a Crystal Reports document
 * and exported as a PDF stream. The private helpers fill DataSet tables (Header, HeaderFooter,
 * SpecimenValidity), build the report title from the report and output types, and mark medication
 * sections as consistent or inconsistent with the detected results. Control for the cumulative
 * path runs renderCumulativeReport → renderCRReportCumulative → fillCumDataSet →
 * CrystalHelper.cumulativeReport, then the export. The helpers share instance state that the
 * caller must set first: m_rtype, m_otype, m_Sid, m_devid, m_Medication, m_Sample, parm,
 * xlReportParams and psh. CheckConsistency builds each section's verdict with isConsistent and
 * copies it onto the results with setSection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using CrystalDecisions.Shared;
using Evaluant.Calculator;
using Reporting;
using xEngine.Framework;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace peldaBex
{
    public partial class RenderReport
    {
        #region Public Functions
        /// <summary>
        /// Returns the cumulative report as a PDF stream. The export runs before the finally block,
        /// so the stream is complete before the Crystal document is closed, and the document is
        /// closed even when the export throws.
        /// </summary>
        public Stream renderCumulativeReport(string pid, RReportType type, int limit)
        {
            // This call sits outside the try, so if building the report fails there is no document
            // to close and the exception passes straight to the caller.
            CrystalHelper ch_ = this.renderCRReportCumulative(pid, type, limit);
            try
            {
                return ch_.crDoc.ExportToStream(ExportFormatType.PortableDocFormat);
            }
            finally
            {
                ch_.crDoc.Close();
            }
        }
        /// <summary>
        /// Creates a CrystalHelper, sets its title and timestamp, and fills it with cumulative data
        /// for the patient. The caller owns the returned helper and must close crDoc, as
        /// renderCumulativeReport does.
        /// </summary>
        public CrystalHelper renderCRReportCumulative(string pid, RReportType type, int limit)
        {
            CrystalHelper ch_ = new CrystalHelper();

            // Interim and Final get their own titles, and both inquiry types share "Inquiry". None
            // gets a three-space blank title. Any other enum value leaves reportType at whatever
            // CrystalHelper starts with.
            switch (type)
            {
                case RReportType.Interim:
                    ch_.reportType = "Interim Report";
                    break;
                case RReportType.Final:
                    ch_.reportType = "Final Report";
                    break;
                case RReportType.InterimInquiry:
                case RReportType.FinalInquiry:
                    ch_.reportType = "Inquiry";
                    break;
                case RReportType.None:
                    ch_.reportType = "   ";
                    break;
            }
            DateTimeHandler dth = new DateTimeHandler();
            // The print timestamp is the current local time, formatted by DateTimeHandler in the
            // same way as the database dates elsewhere in this class.
            ch_.reportDT = dth.convertdbDateTime2str(DateTime.Now);

            DataTable progHistoryDT;
            // fillCumDataSet receives the title and the row limit and returns the cumulative data.
            // It also hands back the program history table through the out parameter, and both go
            // into cumulativeReport.
            var cum = this.fillCumDataSet(pid, limit, out progHistoryDT, ch_.reportType);
            ch_.cumulativeReport(pid, cum, progHistoryDT);

            return ch_;
        }
        #endregion
        #region Private Functions

        /// <summary>
        /// Returns true as soon as any of the three summary tables reports a positive Rcount in its
        /// first row. Each table must have at least one row and Rcount must hold a boxed int, or
        /// the index or the cast throws. For example, Consistent = 0 and NotConsistent = 2 gives
        /// true without reading Present.
        /// </summary>
        private Boolean SummaryHasData(Millennium report)
        {
            if ((int)report.Tables["Consistent"].Rows[0]["Rcount"] > 0)
                return true;
            if ((int)report.Tables["NotConsistent"].Rows[0]["Rcount"] > 0)
                return true;
            if ((int)report.Tables["Present"].Rows[0]["Rcount"] > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Takes the configured specimen validity results out of the Result table, then drops every
        /// Test row that has no Result row left with the same ts_id.
        /// </summary>
        private void removeSpecimenValidity(crSampleReport report)
        {
            PMHelper pm = new PMHelper();
            TestHelper th = new TestHelper();

            List<SpecimenValidity> list = pm.readSpecimenValidity();
            // AsEnumerable reads the live rows of the table each time it is enumerated. The ts_id
            // lookup in the second loop therefore sees only the Result rows that survived the
            // first loop.
            var table = report.Tables["Result"].AsEnumerable();
            foreach (var item in list)
            {
                // There is one result lookup per validity entry. The lookup must return an object
                // whenever the Result table has rows, because the predicate reads res.rs_name.
                ResultDto res = th.readResultByID(item.dsv_rsid.Get());

                // Only the first row with a matching rs_name is removed for each validity entry.
                // Another row with the same name stays in the table.
                DataRow found = table.FirstOrDefault(
                    row => res.rs_name == row.Field<string>("rs_name"));
                if (found != null)
                    report.Tables["Result"].Rows.Remove(found);
            }
            for (int ndx = 0; ndx < report.Tables["Test"].Rows.Count; ndx++)
            {
                // Convert.ToInt32 accepts any numeric type in the Test column. The Field<int> call
                // below needs the Result ts_id column to be a non-null int.
                int tsid = Convert.ToInt32(report.Tables["Test"].Rows[ndx]["ts_id"]);
                DataRow found = table.FirstOrDefault(
                    row => row.Field<int>("ts_id") == tsid);
                if (found == null)
                {
                    // RemoveAt shifts the later rows down one place, so ndx is stepped back to
                    // look at the same index again. For example, with rows A, B, C and B removed
                    // at index 1, ndx goes back to 0, and the loop increment brings it to 1, which
                    // is now C.
                    report.Tables["Test"].Rows.RemoveAt(ndx);
                    ndx--;
                }
            }
            if (report.Tables["Test"].Rows.Count < 1)
                report = null;
        }
        /// <summary>
        /// For the PM report, removes the SpecimenValidity rows whose Test equals a configured
        /// result name, then always appends one suppressed placeholder row.
        /// </summary>
        private void removeSpecimenValidity(crPMReport report)
        {
            PMHelper pm = new PMHelper();
            TestHelper th = new TestHelper();

            List<SpecimenValidity> list = pm.readSpecimenValidity();
            var table = report.Tables["SpecimenValidity"].AsEnumerable();
            foreach (var sv in list)
            {
                // The match uses the result name stored on the validity entry. The sample-report
                // overload instead looks the name up by result id.
                DataRow found = table.FirstOrDefault(
                    row => row.Field<string>("Test") == sv.resultName.Get());
                if (found != null)
                    report.Tables["SpecimenValidity"].Rows.Remove(found);
            }
            // The placeholder sets only Link = 1 and Supress = true, so the table never ends up
            // empty. Its other columns stay at their defaults.
            var specimenRow = report.Tables["SpecimenValidity"].NewRow();
            specimenRow["Link"] = 1;
            specimenRow["Supress"] = true;
            report.Tables["SpecimenValidity"].Rows.Add(specimenRow);
            if (report.Tables["Result"].Rows.Count < 1)
                report = null;
        }

        /// <summary>
        /// Chooses the title text from m_rtype and m_otype. Amended output adds a
        /// previously-reported timestamp, and each report family finds that timestamp in a
        /// different place.
        /// </summary>
        private string makeReportType(OutType type, int sid_, int devid_)
        {
            switch (m_rtype)
            {
                case RReportType.Interim:
                case RReportType.BatchInterim:
                    if (m_otype == OutType.Ammended)
                    {
                        DateTime lastReported = DateTime.MinValue;
                        PatientHelper ph_ = new PatientHelper();
                        // For amended interim reports, every order of the sample with status 'V'
                        // is checked for a previous report on device devid_.
                        DataTable odt_ = ph_.genericDtQuery(String.Format("Select o_id From orders Where o_sid = {0} And o_status = 'V'", sid_));
                        OoutList olist = new OoutList();
                        foreach (DataRow odr in odt_.Rows)
                        {
                            DateTime timestamp = olist.GetOoutPreviouslyReported((int)odr["o_id"], devid_);
                            // These two branches together keep the latest timestamp that is not
                            // MinValue. A Compare result of 1 means later. For example, MinValue,
                            // 10:00 and 09:00 leave 10:00. If no order was reported before,
                            // MinValue itself is formatted into the title.
                            if (timestamp != DateTime.MinValue && lastReported == DateTime.MinValue)
                                lastReported = timestamp;
                            else if (timestamp != DateTime.MinValue && lastReported != DateTime.MinValue && DateTime.Compare(timestamp, lastReported) == 1)
                                lastReported = timestamp;
                        }
                        DateTimeHandler dth = new DateTimeHandler();

                        return "Amended Report: Previously Reported: " + dth.convertdbDateTime2str(lastReported);
                    }
                    else
                        return "Interim Report";
                case RReportType.InterimInquiry:
                    if (m_otype == OutType.Ammended)
                    {
                        DateTime lastReported = DateTime.MinValue;
                        OoutList list = new OoutList();
                        OutType otype_ = OutType.none;
                        // The inquiry variant uses the m_Sid field rather than sid_ and asks for
                        // the last-reported time with no device filter. The output type it returns
                        // is not used.
                        lastReported = list.GetOoutLastReported(m_Sid, out otype_);
                        DateTimeHandler dth = new DateTimeHandler();

                        return "Amended Report: Previously Reported: " + dth.convertdbDateTime2str(lastReported);
                    }
                    else
                        return "Interim Report";
                // Review titles only show whether the report is amended and carry no date.
                case RReportType.InterimReview:
                    if (m_otype == OutType.Ammended)
                        return "Amended Interim Report Review";
                    else
                        return "Interim Report Review";
                case RReportType.Final:
                case RReportType.BatchFinal:
                    if (m_otype == OutType.Ammended)
                    {
                        DateTimeHandler dth = new DateTimeHandler();
                        SoutList soutlist = new SoutList();
                        // Final and BatchFinal look up the previous sample-level report for this
                        // device. FinalInquiry below makes the same lookup without a device.
                        DateTime lastReported = soutlist.GetSoutPreviouslyReported(sid_, devid_);

                        return "Amended Report: Previously Reported: " + dth.convertdbDateTime2str(lastReported);
                    }
                    else
                        return "Final Report";
                case RReportType.FinalInquiry:
                    if (m_otype == OutType.Ammended)
                    {
                        DateTimeHandler dth = new DateTimeHandler();
                        SoutList soutlist = new SoutList();
                        DateTime lastReported = soutlist.GetSoutPreviouslyReported(sid_);

                        return "Amended Report: Previously Reported: " + dth.convertdbDateTime2str(lastReported);
                    }
                    else
                        return "Final Report";
                case RReportType.FinalReview:
                    if (m_otype == OutType.Ammended)
                        return "Amended Final Report Review";
                    else
                        return "Final Report Review";
            }
            // Report types that no case handles fall through to "Unknown".
            return "Unknown";
        }
        /// <summary>
        /// Sets a verdict for each medication section that has results. When allMetabolites is set,
        /// every result must be POSITIVE. Otherwise at least one POSITIVE is required, and NEGATIVE
        /// results are checked against the detection range as well.
        /// </summary>
        private void CheckConsistency(List<Tresults> results, List<SampleDrugs> sampleMeds, List<MedicationSection> medsections)
        {
            foreach (var med in medsections)
            {
                // Sections without results keep their section and reason, and setSection is not
                // called for them.
                if (med.results.Count == 0)
                    continue;

                if (med.allMetabolites)
                {
                    var posresults = med.results.FindAll(tr => tr.interpretation == "POSITIVE");
                    // If any metabolite is not POSITIVE, the section fails at once with reason
                    // Notall and its results are marked Inconsistent.
                    if (posresults.Count != med.results.Count)
                    {
                        med.section = "INCONSISTENT";
                        med.reason = eInconsistentReason.Notall;
                        setSection(eSection.Inconsistent, results, med);
                        continue;
                    }

                    var section = string.Empty;
                    int? hrs = null;
                    // hrs is the hours value from the sample medication whose medication id
                    // matches this section. With no matching sample medication, hrs stays null,
                    // and every positive result counts as consistent.
                    var sm = sampleMeds.Find(sd => sd.sd_mid.Get() == med.medicationIdx);
                    if (sm != null)
                        hrs = sm.sd_hrs.Get();
                    foreach (var res in med.results)
                    {
                        if (res.interpretation == "POSITIVE")
                        {
                            // A positive result fails when hrs is above the upper bound of the
                            // detection range. For example, hrs 72 with sdrug_dectrngHigh 48 gives
                            // INCONSISTENT with reason GreaterThanHigh.
                            if (hrs.HasValue && res.sdrug_dectrngHigh.HasValue && hrs > res.sdrug_dectrngHigh)
                                section = isConsistent(section, "INCONSISTENT", med, eInconsistentReason.GreaterThanHigh, "INCONSISTENT");
                            else
                                section = isConsistent(section, "CONSISTENT", med, eInconsistentReason.None, "INCONSISTENT");
                        }
                    }
                    med.section = section;
                    // Any section text other than exactly "CONSISTENT" sends the results to the
                    // Inconsistent bucket.
                    if (section == "CONSISTENT")
                        setSection(eSection.Consistent, results, med);
                    else
                        setSection(eSection.Inconsistent, results, med);
                }
                else
                {
                    var section = string.Empty;
                    var pos = med.results.Find(tr => tr.interpretation == "POSITIVE");
                    if (pos == null)
                    {
                        // A section with no positive result is inconsistent. This path does not
                        // set med.reason, so the section keeps its previous reason.
                        med.section = "INCONSISTENT";
                        setSection(eSection.Inconsistent, results, med);
                        continue;
                    }

                    int? hrs = null;
                    var sm = sampleMeds.Find(sd => sd.sd_mid.Get() == med.medicationIdx);
                    if (sm != null)
                        hrs = sm.sd_hrs.Get();
                    foreach (var res in med.results)
                    {
                        if (res.interpretation == "POSITIVE")
                        {
                            if (hrs.HasValue && res.sdrug_dectrngHigh.HasValue && hrs > res.sdrug_dectrngHigh)
                                section = isConsistent(section, "INCONSISTENT", med, eInconsistentReason.GreaterThanHigh, "CONSISTTENT");
                            else
                                section = isConsistent(section, "CONSISTENT", med, eInconsistentReason.None, "CONSISTTENT");
                        }
                        else if (res.interpretation == "NEGATIVE")
                        {
                            // A negative result fails when hrs is at or below the lower bound. For
                            // example, hrs 2 with sdrug_dectrnglow 4 gives INCONSISTENT with
                            // reason LessThanLow.
                            if (hrs.HasValue && res.sdrug_dectrnglow.HasValue && hrs <= res.sdrug_dectrnglow)
                                section = isConsistent(section, "INCONSISTENT", med, eInconsistentReason.LessThanLow, "CONSISTTENT");
                            else
                                section = isConsistent(section, "CONSISTENT", med, eInconsistentReason.None, "CONSISTTENT");
                        }
                    }
                    med.section = section;
                    if (section == "CONSISTENT")
                        setSection(eSection.Consistent, results, med);
                    else
                        setSection(eSection.Inconsistent, results, med);
                }
            }
        }
        /// <summary>
        /// Gives "Inconsistent" when a screen result disagrees with the sample's medications. That
        /// is a POSITIVE for a drug no sample medication lists as a metabolite, or a NEGATIVE for
        /// one that is listed. Otherwise it returns an empty string. The match ignores case, and
        /// sResult_ must not be null.
        /// </summary>
        private string ScreenConsistency(string sResult_, int? rsid_)
        {
            PMHelper pm_ = new PMHelper();
            Drugs metab = pm_.ReadDrugByRsid(rsid_);
            // An rsid with no known drug gives no verdict.
            if (metab == null)
                return string.Empty;
            bool PresentInMed = false;
            // Keeps each medication in m_Medication whose metabolite list contains the drug,
            // removing duplicates with MedicationsComparer.
            var matchingMeds = (from o in m_Medication
                            from t in o.metaboliteList
                            where t.sdrug_idx.Get() == metab.sdrug_idx.Get()
                            select o).Distinct(new MedicationsComparer());
            var list = new List<Medications>();
            if (matchingMeds.Any())
                list = matchingMeds.ToList();

            // If no medication lists this drug, no verdict is returned, even for a POSITIVE
            // result.
            if (list.Count == 0)
                return string.Empty;

            // PresentInMed becomes true if any sample medication's id matches one of those
            // medications.
            foreach (var smed in m_Sample.sampleMeds)
            {
                if (list.Find(m => m.idx == smed.sd_mid.Get()) != null)
                {
                    PresentInMed = true;
                    break;
                }
            }

            switch (sResult_.ToUpper())
            {
                case "POSITIVE":
                    if (!PresentInMed)
                        return "Inconsistent";
                    break;
                case "NEGATIVE":
                    if (PresentInMed)
                        return "Inconsistent";
                    break;
            }
            return string.Empty;
        }
        /// <summary>
        /// Writes the verdict onto every result in the section and onto every entry in results with
        /// the same r_rsid. A metabolite that appears in several sections keeps the verdict of the
        /// last section processed.
        /// </summary>
        private void setSection(eSection section, List<Tresults> results, MedicationSection med)
        {
            foreach (var itm in med.results)
            {
                var resmetas = results.FindAll(r => r.r_rsid == itm.r_rsid);
                itm.consistent = section;
                foreach (var resmeta in resmetas)
                    resmeta.consistent = section;
            }
        }
        /// <summary>
        /// Combines the verdict so far with the current one. An empty last takes current and
        /// records the reason. With priority "INCONSISTENT", INCONSISTENT wins over anything. With
        /// any other priority, CONSISTENT wins. For example, with "INCONSISTENT" priority,
        /// CONSISTENT then INCONSISTENT gives INCONSISTENT.
        /// </summary>
        private string isConsistent(string last, string current, MedicationSection med, eInconsistentReason reason, string priority)
        {
            if (string.IsNullOrEmpty(last))
            {
                med.reason = reason;
                return current;
            }
            if (priority == "INCONSISTENT")
            {
                if (last == "INCONSISTENT")
                    return last;

                return current;
            }
            else
            {
                if (last == "CONSISTENT")
                    return last;

                return current;
            }
        }
        /// <summary>
        /// Replaces the [PRDT] token in a result comment with the latest previous report time
        /// across the orders tied to this result. A null or empty comment, a comment without the
        /// token, or a report type not listed here is returned unchanged.
        /// </summary>
        private string ProcessResultComment(string comment_, int rsid_, int rid_)
        {
            if (!string.IsNullOrEmpty(comment_) && comment_.Contains("[PRDT]"))
            {
                PatientHelper ph_ = new PatientHelper();
                DateTimeHandler dth = new DateTimeHandler();

                switch (m_rtype)
                {
                    case RReportType.Final:
                        {
                            OoutList olist = new OoutList();
                            DateTime lastReported = DateTime.MinValue;

                            // Final reports look for the previous report of each order on device
                            // m_devid and keep the latest one, using the same
                            // max-ignoring-MinValue rule as makeReportType.
                            var odrlist = ph_.GetOrderList4Result(rsid_, rid_, m_Sid);
                            foreach (var odr in odrlist)
                            {
                                DateTime timestamp = olist.GetOoutPreviouslyReported(odr, m_devid);
                                if (timestamp != DateTime.MinValue && lastReported == DateTime.MinValue)
                                    lastReported = timestamp;
                                else if (timestamp != DateTime.MinValue && lastReported != DateTime.MinValue && DateTime.Compare(timestamp, lastReported) == 1)
                                    lastReported = timestamp;
                            }

                            // When no order was reported before, the token is left in the comment
                            // rather than replaced with a MinValue date.
                            if (lastReported != DateTime.MinValue)
                            {
                                comment_ = comment_.Replace("[PRDT]", dth.convertdbDateTime2str(lastReported));
                            }
                            break;
                        }
                    case RReportType.FinalInquiry:
                        {
                            OoutList olist = new OoutList();
                            DateTime lastReported = DateTime.MinValue;

                            var odrlist = ph_.GetOrderList4Result(rsid_, rid_, m_Sid);
                            foreach (var odr in odrlist)
                            {
                                // FinalInquiry uses the same lookup without the device filter, so
                                // a report on any device counts.
                                DateTime timestamp = olist.GetOoutPreviouslyReported(odr);
                                if (timestamp != DateTime.MinValue && lastReported == DateTime.MinValue)
                                    lastReported = timestamp;
                                else if (timestamp != DateTime.MinValue && lastReported != DateTime.MinValue && DateTime.Compare(timestamp, lastReported) == 1)
                                    lastReported = timestamp;
                            }
                            if (lastReported != DateTime.MinValue)
                            {
                                comment_ = comment_.Replace("[PRDT]", dth.convertdbDateTime2str(lastReported));
                            }
                            break;
                        }
                    case RReportType.Interim:
                        {
                            OoutList olist = new OoutList();
                            DateTime lastReported = DateTime.MinValue;
                            var odrlist = ph_.GetOrderList4Result(rsid_, rid_, m_Sid);
                            foreach (var odr in odrlist)
                            {
                                DateTime timestamp = olist.GetOoutPreviouslyReported(odr, m_devid);
                                if (timestamp != DateTime.MinValue && lastReported == DateTime.MinValue)
                                    lastReported = timestamp;
                                else if (timestamp != DateTime.MinValue && lastReported != DateTime.MinValue && DateTime.Compare(timestamp, lastReported) == 1)
                                    lastReported = timestamp;
                            }

                            if (lastReported != DateTime.MinValue)
                            {
                                comment_ = comment_.Replace("[PRDT]", dth.convertdbDateTime2str(lastReported));
                            }
                            break;
                        }
                    case RReportType.InterimInquiry:
                        {
                            OoutList olist = new OoutList();
                            DateTime lastReported = DateTime.MinValue;
                            var odrlist = ph_.GetOrderList4Result(rsid_, rid_, m_Sid);
                            OutType otype_ = OutType.none;
                            foreach (var odr in odrlist)
                            {
                                // InterimInquiry uses the last-reported time instead of the
                                // previously-reported one. The output type that comes back is
                                // discarded.
                                DateTime timestamp = olist.GetOoutLastReported(odr, out otype_);
                                if (timestamp != DateTime.MinValue && lastReported == DateTime.MinValue)
                                    lastReported = timestamp;
                                else if (timestamp != DateTime.MinValue && lastReported != DateTime.MinValue && DateTime.Compare(timestamp, lastReported) == 1)
                                    lastReported = timestamp;
                            }
                            if (lastReported != DateTime.MinValue)
                            {
                                comment_ = comment_.Replace("[PRDT]", dth.convertdbDateTime2str(lastReported));
                            }
                            break;
                        }
                }
            }
            return comment_;
        }
        /// <summary>
        /// Adds one SpecimenValidity row for each configured validity test that has a result on
        /// sample m_Sid. If none match, it adds a single suppressed placeholder row so the table is
        /// never empty.
        /// </summary>
        private void SetupSpecimenValidity(DataSet ds, xParamDictionary screenHeader, xParamDictionary screenSpecimenValidity)
        {
            PMHelper pm = new PMHelper();
            PatientHelper ph = new PatientHelper();
            TestHelper th = new TestHelper();

            List<SpecimenValidity> list = pm.readSpecimenValidity();
            List<DResult> finallist = ph.readResults4SampleID(m_Sid);
            foreach (var sv in list)
            {
                string interpretation = "None";
                // dsv_rsid must have a value, because .Value throws otherwise.
                var resrsid = sv.dsv_rsid.Get().Value;
                DResult result = finallist.Find(res => res.r_rsid.Get() == sv.dsv_rsid.Get());
                if (result != null)
                {
                    var row = ds.Tables["SpecimenValidity"].NewRow();
                    row["Test"] = th.returnResultNameById(result.r_rsid.Get());
                    var numres = getResultInfo(result);
                    // The first interpretation range with low <= value < high supplies the
                    // comment. The upper bound is excluded, so a value of 20 with ranges [0,20)
                    // and [20,300) takes the second range.
                    foreach (var svi in sv.interpretation)
                    {
                        if (numres.dResult >= svi.dsvi_rnglow.Get())
                            if (numres.dResult < svi.dsvi_rnghigh.Get())
                            {
                                interpretation = svi.dsvi_comment.Get();
                                break;
                            }
                    }

                    // The outcome depends only on whether a reference flag is present. Any
                    // non-empty flag counts as ABNORMAL.
                    if (string.IsNullOrEmpty(result.r_refflag.Get()))
                        row["Outcome"] = "NORMAL";
                    else
                        row["Outcome"] = "ABNORMAL";
                    row["Measured"] = numres.sResult;
                    row["RefRange"] = result.r_range.Get();
                    // With no result comment, the row shows the interpretation, which may be
                    // "None". With a comment, the processed comment is shown alone when no range
                    // matched, or after the interpretation on a new line.
                    if (string.IsNullOrEmpty(result.r_comment.Get()))
                        row["Comment"] = interpretation;
                    else
                        if (interpretation == "None")
                            row["Comment"] = ProcessResultComment(result.r_comment.Get(), result.r_rsid.Get(), result.r_id.Get().Value);
                        else
                            row["Comment"] = interpretation + "\n" + ProcessResultComment(result.r_comment.Get(), result.r_rsid.Get(), result.r_id.Get().Value);
                    row["Link"] = 1;
                    row["HeaderText"] = screenSpecimenValidity.ParamString("specimenvalidity_text", "SPECIMEN VALIDITY");
                    // The color defaults are two comma-separated RGB triples joined by '|', the
                    // same format as the header color parameters.
                    row["HeaderColors"] = screenHeader.ParamString("specimenvalidity_Colors", "145,217,255|0,0,0");
                    row["Supress"] = false;
                    ds.Tables["SpecimenValidity"].Rows.Add(row);
                }
            }
            if (ds.Tables["SpecimenValidity"].Rows.Count == 0)
            {
                var row = ds.Tables["SpecimenValidity"].NewRow();
                row["Supress"] = true;
                // The lowercase "link" still reaches the Link column, because DataTable column
                // lookup ignores case when only one column matches.
                row["link"] = 1;
                ds.Tables["SpecimenValidity"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Returns up to limit_ samples of the same patient collected no later than sid_, newest
        /// first, and the sample itself is included. For example, with samples collected at t1 &lt;
        /// t2 &lt; t3 &lt; t4 &lt; t5, a current sample at t4 and a limit of 3, the result is t4,
        /// t3, t2. An unknown sample gives an empty list.
        /// </summary>
        private List<SampleMedications> GetLastSids(int limit_, int sid_)
        {
            List<SampleMedications> slist = new List<SampleMedications>();
            PatientHelper ph_ = new PatientHelper();
            string sqlgetnames = "SELECT pt_mrn FROM samples LEFT JOIN visit ON v_id = s_visit LEFT JOIN patient ON pt_mrn = v_ptmrn " +
                string.Format("WHERE s_id = {0}", sid_);
            var dt_ = ph_.genericDtQuery(sqlgetnames);
            if (dt_.Rows.Count == 0)
                return slist;
            Sample samp_ = ph_.readSample(sid_);
            // The mrn is escaped with MySqlHelper.EscapeString before it is placed between quotes.
            // The collection time is written in the yyyy-MM-dd HH:mm:ss form that MySQL compares
            // as a datetime.
            sqlgetnames = "SELECT s_id, s_accno, s_dtcollected FROM patient LEFT JOIN visit ON v_ptmrn = pt_mrn LEFT JOIN samples ON s_visit = v_id" +
                " WHERE pt_mrn = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(dt_.Rows[0]["pt_mrn"].ToString()) + "' And s_dtcollected <= '" + samp_.s_dtcollected.Get().ToString("yyyy-MM-dd HH:mm:ss") +
                "' ORDER BY s_dtcollected DESC " + string.Format("LIMIT {0}", limit_);
            dt_ = ph_.genericDtQuery(sqlgetnames);
            foreach (DataRow row_ in dt_.Rows)
            {
                SampleMedications smed = new SampleMedications();
                // The s_dtcollected condition removes LEFT JOIN rows that have no sample, so these
                // casts receive an int id and a non-null DateTime.
                smed.sid = (int)row_["s_id"];
                smed.collected = (DateTime)row_["s_dtcollected"];
                smed.accNo = row_["s_accno"].ToString();
                slist.Add(smed);
            }

            return slist;
        }
        /// <summary>
        /// Adds the single Header row from one facilities row and the report parameters. When the
        /// facilities table is empty, no Header row is added at all.
        /// </summary>
        private void SetupReportHeader(DataSet ds, string reportType, xParamDictionary dict_)
        {
            var hrow = ds.Tables["Header"].NewRow();

            string selectAll = "Select * From facilities";
            PatientHelper pfh = new PatientHelper();
            DataTable dt = pfh.genericDtQuery(selectAll);
            if (dt.Rows.Count != 0)
            {
                DataRow row = null;

                // A facilityid of 0 (the default) picks the first facility. A nonzero id selects
                // the row with that fid and falls back to the first row when none matches.
                int lid = dict_.ParamInt("facilityid", "0");
                if (lid == 0)
                {
                    row = dt.Rows[0];
                }
                else
                {
                    var rows = dt.Select(string.Format("fid = {0}", lid));
                    if (rows.Length == 0)
                        row = dt.Rows[0];
                    else
                        row = rows[0];
                }
                hrow["FacilityName"] = row["fname"].ToString();
                hrow["FacilityAddress"] = row["faddr1"].ToString();
                hrow["FacilityAddr2"] = row["faddr2"].ToString();
                // Joins the city, state and zip as "city,state  zip", with two spaces before the
                // zip.
                hrow["FacilityCityStateZip"] = row["fcity"].ToString() + "," + row["fstate"].ToString() + "  " + row["fzip"].ToString();
                hrow["FacilityPhone"] = row["fphone"].ToString();
                hrow["FacilityFax"] = row["ffax"].ToString();
                hrow["FacilityEmail"] = row["femail"].ToString();
                hrow["FacilityMedDirector"] = row["fmedicaldir"].ToString();
                hrow["FacilityLabDirector"] = row["flabdirector"].ToString();
                hrow["CliaNumber"] = row["fclianumber"].ToString();
                hrow["DirectorFname"] = row["fdirfirstname"].ToString();
                hrow["DirectorLname"] = row["fdirlastname"].ToString();
                hrow["DirectorInit"] = row["fdirinitial"].ToString();
                hrow["DirectorTitle"] = row["fdirectortitle"].ToString();
                hrow["ReportType"] = reportType;
                // Layout positions come from parm and colour mode from m_BwOnly. Font and font
                // size come from xlReportParams with defaults of Arial and 9.
                hrow["LogoPos"] = parm.LogoPos;
                hrow["HeaderPos"] = parm.HeaderPos;
                hrow["IntComPos"] = parm.InterpCommPos;
                hrow["BwOnly"] = m_BwOnly;
                hrow["Link"] = 1;
                hrow["FontSize"] = xlReportParams.ParamInt("practice_font_size", "9");
                hrow["Font"] = xlReportParams.ParamString("practice_font", "Arial");

                if (parm.useLogo)
                {
                    // The logo is read from logo.png in a report cache folder under the common
                    // application data directory.
                    string ID = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "ReportCache", "logo.png");
                    try
                    {
                        using (FileStream fs = File.OpenRead(ID))
                        {
                            MemoryStream ms = new MemoryStream();
                            ms.SetLength(fs.Length);
                            // The MemoryStream is sized to the file length and filled directly
                            // through its buffer. ToArray then copies that many bytes into the
                            // logo column.
                            fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
                            hrow["FacilityLogo"] = new Byte[ms.Length];
                            hrow["FacilityLogo"] = ms.ToArray();
                        }
                    }
                    catch { /* Do Nothing */ }
                }

                // Section captions and color strings come from dict_, falling back to the built-in
                // defaults shown.
                hrow["PatientInformation"] = dict_.ParamString("patient_Info", "PATIENT INFORMATION");
                hrow["PatientInfoColors"] = dict_.ParamString("patient_InfoColors", "0,0,0|255,255,255");
                hrow["RequestInformation"] = dict_.ParamString("requester_Info", "REQUESTER INFORMATION");
                hrow["RequestInfoColors"] = dict_.ParamString("requester_InfoColors", "0,0,0|255,255,255");
                hrow["SampleInformation"] = dict_.ParamString("sample_Info", "SAMPLE INFORMATION");
                hrow["SampleInfoColors"] = dict_.ParamString("sample_InfoColors", "0,0,0|255,255,255");
                ds.Tables["Header"].Rows.Add(hrow);
            }
        }
        /// <summary>
        /// Places the three text blocks (base, threshold and signature) into header or footer slots
        /// 1 to 3. The setting "&lt;block&gt;_" + type_ chooses "Header" or "Footer". For example,
        /// base_X = "Footer" puts BaseFooter into F1Text and leaves H1 suppressed.
        /// </summary>
        private void SetupReportHeaderFooter(DataSet ds, string type_)
        {
            xParamDictionary xd = psh.readParamSys("header_footer");
            DataRow row = ds.Tables["HeaderFooter"].NewRow();

            string[] Header = new string[3] { string.Empty, string.Empty, string.Empty };
            if (xd.ParamString("base_" + type_, null) == "Header")
                Header[0] = parm.BaseFooter;
            if (xd.ParamString("screen_" + type_, null) == "Header")
                Header[1] = parm.ThresholdFooter;
            if (xd.ParamString("signature_" + type_, null) == "Header")
                Header[2] = parm.SignatureFooter;

            for (int i = 0; i < 3; i++)
            {
                row[string.Format("HF{0}Font", i + 1)] = GetHF_Font(i);
                row[string.Format("HF{0}FontSize", i + 1)] = GetHF_FontSize(i);

                row[string.Format("H{0}Text", i + 1)] = Header[i];
                // A slot that is empty or only whitespace is suppressed, so a block configured for
                // neither position hides both its H and F slots.
                if (string.IsNullOrWhiteSpace(Header[i]))
                    row[string.Format("H{0}Supress", i + 1)] = true;
                else
                    row[string.Format("H{0}Supress", i + 1)] = false;
            }

            string[] Footer = new string[3] { string.Empty, string.Empty, string.Empty };
            if (xd.ParamString("base_" + type_, null) == "Footer")
                Footer[0] = parm.BaseFooter;
            if (xd.ParamString("screen_" + type_, null) == "Footer")
                Footer[1] = parm.ThresholdFooter;
            if (xd.ParamString("signature_" + type_, null) == "Footer")
                Footer[2] = parm.SignatureFooter;
            for (int i = 0; i < 3; i++)
            {
                row[string.Format("F{0}Text", i + 1)] = Footer[i];
                // Header and footer slot i share one HF font column pair, so this writes the same
                // values as the header loop.
                row[string.Format("HF{0}Font", i + 1)] = GetHF_Font(i);
                row[string.Format("HF{0}FontSize", i + 1)] = GetHF_FontSize(i);
                if (string.IsNullOrWhiteSpace(Footer[i]))
                    row[string.Format("F{0}Supress", i + 1)] = true;
                else
                    row[string.Format("F{0}Supress", i + 1)] = false;
            }
            // Link = 1 ties this row to the other tables that are filled with Link = 1.
            row["Link"] = 1;
            ds.Tables["HeaderFooter"].Rows.Add(row);
        }
        /// <summary>
        /// Slots 0 to 2 read their own font size parameter with a default of 9. Any other index
        /// gets 8.
        /// </summary>
        private int GetHF_FontSize(int itm_)
        {
            switch (itm_)
            {
                case 0:
                    return xlReportParams.ParamInt("hf1_fontsize", "9");
                case 1:
                    return xlReportParams.ParamInt("hf2_fontsize", "9");
                case 2:
                    return xlReportParams.ParamInt("hf3_fontsize", "9");
                default:
                    return 8;
            }
        }
        /// <summary>
        /// Slots 0 to 2 read their own font name parameter with a default of Arial, and any other
        /// index also gets Arial.
        /// </summary>
        private string GetHF_Font(int itm_)
        {
            switch (itm_)
            {
                case 0:
                    return xlReportParams.ParamString("hf1_font", "Arial");
                case 1:
                    return xlReportParams.ParamString("hf2_font", "Arial");
                case 2:
                    return xlReportParams.ParamString("hf3_font", "Arial");
                default:
                    return "Arial";
            }
        }
        #endregion
    }
}
