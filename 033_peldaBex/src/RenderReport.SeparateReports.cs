/*
 * Builds one merged PDF for a sample out of several separately rendered report sections. It loads
 * the patient and sample, then reads the "report_type" flags to decide which sections to build
 * into a fresh ComboSamplePM. The pain-management branch takes precedence over the drug-screen
 * branch. Before rendering, it passes some sections to removeSpecimenValidity, depending on which
 * other sections were built. Each section is then loaded into one shared Crystal ReportDocument,
 * bound to copied tables, exported to PDF and stored under its key. The PDFs are merged through a
 * temporary file in "report_order" order, followed by the sample's PDF attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Data;

namespace peldaBex
{
    public partial class RenderReport
    {
        /// <summary>
        /// Returns a MemoryStream holding the merged PDF, or null in three cases: no section was
        /// built, any section template failed to load or bind, or the merge failed. The arguments
        /// are copied into instance fields before any section is built; the builders below receive
        /// only sid and the value from makeReportType. Each failure shows a message box rather than
        /// throwing, so the caller sees only the null. A missing table or a null m_Sample can still
        /// throw out of the method.
        /// </summary>
        public System.IO.Stream renderSeparateReports(int sid, OutType type, int devid_, RReportType rtype, bool useCover = false, bool fUseFinalOnly_ = false, bool fBWonly = false)
        {
            CrystalHelper ch = new CrystalHelper();
            // A new ComboSamplePM is made on every call, so section DataSets left over from an
            // earlier call on the same instance cannot reach this merge.
            comboReport = new ComboSamplePM();
            // Receives the rendered section PDFs in report_order order and then the sample
            // attachments. It is the only input to the merge at the end.
            System.Collections.Generic.List<System.IO.Stream> streams = new System.Collections.Generic.List<System.IO.Stream>();
            // These settings are stored on the instance, not passed as arguments, so the rest of
            // the partial class shares them for the duration of this call.
            m_devid = devid_;
            m_otype = type;
            useFinalOnly = fUseFinalOnly_;
            m_rtype = rtype;
            m_Sid = sid;
            m_BwOnly = fBWonly;
            PatientHelper ph = new PatientHelper();
            // m_Patient is looked up through the sample id. m_Sample is needed again at the end,
            // where its SampleAttachments are appended to the merge, so it must not be null.
            m_Patient = ph.readBySample(m_Sid);
            m_Sample = ph.readSample(sid, null);

            // Holds one rendered PDF per section key, or null when that section was not rendered.
            // The key set is fixed here, and sections later assign through the indexer to existing
            // keys. The merge only takes keys that appear both here and in report_order and whose
            // value is non-null. For example, a report_order entry "pm_xyz" is ignored because it
            // is not a key here.
            System.Collections.Generic.Dictionary<string, System.IO.Stream> dicStreams = new System.Collections.Generic.Dictionary<string, System.IO.Stream>()
            {
                {"ds_sample",null },
                {"ds_screen",null},
                {"ds_screencon",null},
                {"pm_sample",null},
                {"pm_screen",null},
                {"pm_screencon",null},
                {"pm_summary",null},
                {"pm_Millennium",null},
                {"fax_cover", null},
                {"pm_cum5",null},
                {"pm_cum7",null},
                {"patient_cum5",null},
                {"patient_cum7",null}
            };
            // Loads the "PainManagement" parameters and the "xlReport_params" system parameters
            // into fields before any section is built, so the section builders can find them
            // already set.
            parms = parmh.ReadParams("PainManagement");
            xlReportParams = psh.readParamSys("xlReport_params");
            // The cover is built only on request, and coverParms is read before fax_cover runs. It
            // does not count as a section in the empty check below, so a cover with no sections
            // still returns null.
            if (useCover)
            {
                coverParms = psh.readParamSys("fax_cover");
                comboReport.fax_Cover = fax_cover(sid, makeReportType(type, sid, devid_));
            }
            // Each key in this set is a per-section switch. Every read uses a default of "false",
            // so a key missing from the configuration turns its section off.
            xEngine.Framework.xParamDictionary reportTypes = psh.readParamSys("report_type");
            // The branches are exclusive. When pain management is present, the drug-screen
            // sections are never built, even if their flags are true.
            if (psh.hasPainManagement())
            {
                PMHelper ph1 = new PMHelper();
                // The medication list is loaded once, before any pain-management builder runs.
                m_Medication = ph1.readAllMedications();
                if(reportTypes.ParamBool("pm_sample", "false"))
                {
                    comboReport.pm_sample = pm_sample(sid,makeReportType(type,sid,devid_));
                }
                // pm_screen and pm_screencon are alternatives. If both flags are true, only
                // pm_screen is built and pm_ScreenCon stays null.
                if(reportTypes.ParamBool("pm_screen","false"))
                {
                    comboReport.pm_Screen = pm_drugs(sid,makeReportType(type,sid,devid_));
                }else if(reportTypes.ParamBool("pm_screencon", "false"))
                {
                    comboReport.pm_ScreenCon = pm_screencon(sid, makeReportType(type,sid,devid_));
                }
                // Both of these slots are filled by pm_millennium. The pm_summary flag wins, and
                // the pm_Millennium slot is filled only when pm_summary is off. Each slot is later
                // rendered with the template named after its own key.
                if(reportTypes.ParamBool("pm_summary","false"))
                {
                    comboReport.pm_summary = pm_millennium(sid,makeReportType(type,sid,devid_));
                }else if (reportTypes.ParamBool("pm_Millennium", "false"))
                {
                    comboReport.pm_Millennium = pm_millennium(sid, makeReportType(type, sid, devid_));
                }
                // Unlike the patient cumulative pair below, both pain-management cumulative
                // sections can be built together. The same pm_cum5 builder is called with a count
                // of 5 or 7.
                if(reportTypes.ParamBool("pm_cum5","false"))
                {
                    comboReport.pm_Cum5 = pm_cum5(sid, makeReportType(type, sid, devid_), 5);
                }
                if(reportTypes.ParamBool("pm_cum7","false"))
                {
                    comboReport.pm_Cum7 = pm_cum5(sid, makeReportType(type, sid, devid_), 7);
                }
                // Only one patient cumulative section is built. When both flags are set, the 5
                // version wins and Cum7 stays null.
                if(reportTypes.ParamBool("patient_cum5","false"))
                {
                    comboReport.Cum5 = getPatientCum(sid, makeReportType(type, sid, devid_),5);
                }else if(reportTypes.ParamBool("patient_cum7","false"))
                {
                    comboReport.Cum7 = getPatientCum(sid, makeReportType(type, sid, devid_), 7);
                }
            }else if(psh.hasDrugScreen())
            {
                // The drug-screen branch mirrors the pain-management one. The sample section is
                // independent, the screen and the screen-con versions are alternatives with screen
                // winning, and the patient cumulative pair is exclusive with 5 winning.
                if(reportTypes.ParamBool("ds_sample","false"))
                {
                    comboReport.ds_sample = ds_sample(sid, makeReportType(type,sid,devid_));
                }
                if(reportTypes.ParamBool("ds_screen","false"))
                {
                    comboReport.ds_screen = ds_screen(sid, makeReportType(type,sid,devid_));
                }else if(reportTypes.ParamBool("ds_screencon","false"))
                {
                    comboReport.ds_ScreenCon = ds_screencon(sid, makeReportType(type, sid, devid_));
                }
                if(reportTypes.ParamBool("patient_cum5","false"))
                {
                    comboReport.Cum5 = getPatientCum(sid, makeReportType(type, sid, devid_), 5);
                }else if(reportTypes.ParamBool("patient_cum7","false"))
                {
                    comboReport.Cum7 = getPatientCum(sid, makeReportType(type, sid, devid_), 7);
                }
            }
            // If no section was built, the method returns before any template is loaded. The cover
            // is deliberately not in this list, so a cover alone is not worth a merged document.
            if(comboReport.pm_sample == null && comboReport.pm_Screen == null && comboReport.pm_ScreenCon == null
                && comboReport.pm_summary == null && comboReport.ds_sample == null && comboReport.ds_screen == null
                && comboReport.ds_ScreenCon == null && comboReport.pm_Millennium == null
                && comboReport.pm_Cum5 == null && comboReport.pm_Cum7 == null && comboReport.Cum5 == null && comboReport.Cum7 == null)
            {
                return null;
            }
            // One ReportDocument is reused for every section. Each section runs Load, binds its
            // subreports and the main report, exports, then calls Close before the next section's
            // Load.
            CrystalDecisions.CrystalReports.Engine.ReportDocument myReport = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            ReportDataHelper h = new ReportDataHelper();
            // When the summary has data, the sample and screen sections are passed to
            // removeSpecimenValidity. When it has no data but a screen section exists, the summary
            // is dropped unless the SysPmAlways system switch is on. An empty summary with no
            // screen section is kept.
            if(comboReport.pm_summary != null)
            {
                if(SummaryHasData(comboReport.pm_summary))
                {
                    if(comboReport.pm_sample != null)
                    {
                        removeSpecimenValidity(comboReport.pm_sample);
                    }
                    if(comboReport.pm_Screen != null)
                    {
                        removeSpecimenValidity(comboReport.pm_Screen);
                    }
                    if(comboReport.pm_ScreenCon != null)
                    {
                        removeSpecimenValidity(comboReport.pm_ScreenCon);
                    }
                }else if((comboReport.pm_Screen != null || comboReport.pm_ScreenCon != null))
                {
                    // This system switch is what keeps an empty summary in the merge next to a
                    // screen section. When it reads false, the summary slot is cleared and its
                    // template is skipped below.
                    Parms summaryP = sysparms.getParms(sysparms.SysPmAlways);
                    if ( !summaryP.sys_bool.Get())
                    {
                        comboReport.pm_summary = null;
                    }
                }
            }
            // This mirrors the summary rule for the Millennium slot, with no system switch. When
            // Millennium has no data and a screen section exists, it clears the pm_summary slot.
            if(comboReport.pm_Millennium != null)
            {
                if(SummaryHasData(comboReport.pm_Millennium))
                {
                    if(comboReport.pm_sample != null)
                    {
                        removeSpecimenValidity(comboReport.pm_sample);
                    }
                    if(comboReport.pm_Screen != null)
                    {
                        removeSpecimenValidity(comboReport.pm_Screen);
                    }
                    if(comboReport.pm_ScreenCon != null)
                    {
                        removeSpecimenValidity(comboReport.pm_ScreenCon);
                    }
                }else if(comboReport.pm_Screen != null || comboReport.pm_ScreenCon != null)
                {
                    comboReport.pm_summary = null;
                }
            }
            // These rules apply whether or not a summary exists. A sample section shown with a
            // screen, screen-con or pain-management cumulative section is passed to
            // removeSpecimenValidity. The same sample DataSet can therefore be passed more than
            // once in one call.
            if(comboReport.pm_Screen != null && comboReport.pm_sample != null)
            {
                removeSpecimenValidity(comboReport.pm_sample);
            }
            if(comboReport.pm_ScreenCon != null && comboReport.pm_sample != null)
            {
                removeSpecimenValidity(comboReport.pm_sample);
            }
            if (comboReport.pm_Cum5 != null || comboReport.pm_Cum7 != null)
            {
                if (comboReport.pm_sample != null)
                {
                    removeSpecimenValidity(comboReport.pm_sample);
                }
            }
            // The drug-screen pair follows the same rule. A drug-screen sample shown next to its
            // screen or screen-con section is passed to removeSpecimenValidity.
            if (comboReport.ds_screen != null  && comboReport.ds_sample != null)
            {
                removeSpecimenValidity(comboReport.ds_sample);
            }
            if(comboReport.ds_ScreenCon != null && comboReport.ds_sample != null)
            {
                removeSpecimenValidity(comboReport.ds_sample);
            }
            // The cover is rendered first, but that does not fix its place in the output.
            // Placement comes only from the "fax_cover" value in report_order.
            if(comboReport.fax_Cover != null)
            {
                // readParamReport maps a section key to its template file path. The same key is
                // used for the flag, the template and the dicStreams slot.
                string repPath = psh.readParamReport("fax_cover");
                try
                {
                    myReport.Load(repPath);
                    myReport.SetDataSource(comboReport.fax_Cover);
                    dicStreams["fax_cover"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Fax Cover Sheet error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // ds_sample is rendered only when its Result table has rows. An empty sample has its
            // slot cleared and is silently left out of the merge.
            if (reportTypes.ParamBool("ds_sample", "false") && comboReport.ds_sample != null)
            {
                // Tables["Result"] must exist. The DataTableCollection indexer returns null for an
                // unknown name, so a missing table throws here, outside the try, and leaves the
                // method.
                if(comboReport.ds_sample.Tables["Result"].Rows.Count != 0)
                {
                    string repPath = psh.readParamReport("ds_sample");
                    try
                    {
                        myReport.Load(repPath);
                        // Each subreport is matched by its exact, case-sensitive name and bound to
                        // its own new DataSet. The tables are copied because a DataTable already
                        // owned by one DataSet cannot be added to another. A subreport whose name
                        // matches none of these gets no DataSet of its own.
                        foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                        {
                            string st = rep.Name;
                            // Header, Patient and Sample go to the report header. The same
                            // copy-then-bind pattern repeats for every subreport name below, each
                            // with its own table list.
                            if (st == "ReportHeader.rpt" && comboReport.ds_sample != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.ds_sample.Tables["Header"].Copy());
                                myData.Tables.Add(comboReport.ds_sample.Tables["Patient"].Copy());
                                myData.Tables.Add(comboReport.ds_sample.Tables["Sample"].Copy());
                                rep.SetDataSource(myData);
                            }
                            // This name is compared without the ".rpt" suffix that the other names
                            // carry, so only a subreport named exactly "SR_Comments" matches.
                            if (st == "SR_Comments" && comboReport.ds_sample != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.ds_sample.Tables["Patient"].Copy());
                                myData.Tables.Add(comboReport.ds_sample.Tables["Sample"].Copy());
                                rep.SetDataSource(myData);
                            }
                            if (st == "HF_Header.rpt" && comboReport.ds_sample != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.ds_sample.Tables["HeaderFooter"].Copy());
                                rep.SetDataSource(myData);
                            }
                            if (st == "Sample.rpt" && comboReport.ds_sample != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.ds_sample.Tables["Sample"].Copy());
                                myData.Tables.Add(comboReport.ds_sample.Tables["Test"].Copy());
                                myData.Tables.Add(comboReport.ds_sample.Tables["Result"].Copy());
                                rep.SetDataSource(myData);
                            }
                            if (st == "HF_Footer.rpt" && comboReport.ds_sample != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.ds_sample.Tables["HeaderFooter"].Copy());
                                rep.SetDataSource(myData);
                            }
                            if (st == "SR_Prescribed.rpt" && comboReport.ds_sample != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.ds_sample.Tables["Prescribed"].Copy());
                                rep.SetDataSource(myData);
                            }
                        }
                        // The main report is bound to the whole section DataSet only after every
                        // subreport has its own DataSet. The export then renders both.
                        myReport.SetDataSource(comboReport.ds_sample);
                        dicStreams["ds_sample"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                        myReport.Close();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace);
                        return null;
                    }
                }else
                {
                    comboReport.ds_sample = null;  //no data so don't have it throw an error
                }
            }
            // For pm_sample the gate is rows in its Test table, not Result as for ds_sample. A
            // pm_sample with no Test rows is skipped but its slot is not cleared.
            if(reportTypes.ParamBool("pm_sample","false") && comboReport.pm_sample != null  && comboReport.pm_sample.Tables["Test"].Rows.Count > 0)
            {
                string repPath = psh.readParamReport("pm_sample");
                try
                {
                    myReport.Load(repPath);
                    // This binds the same subreports as ds_sample with the same tables, except
                    // that there is no comments subreport.
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt" && comboReport.pm_sample != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_sample.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_sample.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.pm_sample.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        if (st == "HF_Header.rpt" && comboReport.pm_sample != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_sample.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        if (st == "Sample.rpt" && comboReport.pm_sample != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_sample.Tables["Sample"].Copy());
                            myData.Tables.Add(comboReport.pm_sample.Tables["Test"].Copy());
                            myData.Tables.Add(comboReport.pm_sample.Tables["Result"].Copy());
                            rep.SetDataSource(myData);
                        }
                        if (st == "HF_Footer.rpt" && comboReport.pm_sample != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_sample.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        if (st == "SR_Prescribed.rpt" && comboReport.pm_sample != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_sample.Tables["Prescribed"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.pm_sample);
                    dicStreams["pm_sample"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // From here the name tests form an else-if chain, so each subreport takes at most the
            // first branch that matches. The body subreport gets DrugFamily, Sample and Result, in
            // that order.
            if (reportTypes.ParamBool("ds_screen", "false") && comboReport.ds_screen != null)
            {
                string repPath = psh.readParamReport("ds_screen");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt" && comboReport.ds_screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_screen.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.ds_screen.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.ds_screen.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "HF_Footer.rpt" && comboReport.ds_screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_screen.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "HF_Header.rpt" && comboReport.ds_screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_screen.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_Prescribed.rpt" && comboReport.ds_screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_screen.Tables["Prescribed"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_SpecimenValidity.rpt" && comboReport.ds_screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_screen.Tables["SpecimenValidity"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_pm_drugs_body.rpt" && comboReport.ds_screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_screen.Tables["DrugFamily"].Copy());
                            myData.Tables.Add(comboReport.ds_screen.Tables["Sample"].Copy());
                            myData.Tables.Add(comboReport.ds_screen.Tables["Result"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
                // Binding and export sit in a separate try. A failure here only shows a message
                // and continues, so dicStreams["ds_screen"] stays null and the merge goes on
                // without this section.
                string lastspot = string.Empty;
                try
                {
                    myReport.SetDataSource(comboReport.ds_screen);
                    dicStreams["ds_screen"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace + "\n" + lastspot);
                }
            }
            // This is the screen-con version of ds_screen. Its body subreport is
            // "SR_Screen_Con.rpt" rather than the drug body, and failures are split between the
            // two try blocks in the same way.
            if (reportTypes.ParamBool("ds_screencon", "false") && comboReport.ds_ScreenCon != null)
            {
                string repPath = psh.readParamReport("ds_screencon");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt" && comboReport.ds_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "HF_Footer.rpt" && comboReport.ds_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "HF_Header.rpt" && comboReport.ds_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_PRESCRIBED.rpt" && comboReport.ds_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["Prescribed"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_SpecimenValidity.rpt" && comboReport.ds_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["SpecimenValidity"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_Screen_Con.rpt" && comboReport.ds_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["DrugFamily"].Copy());
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["Sample"].Copy());
                            myData.Tables.Add(comboReport.ds_ScreenCon.Tables["Result"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
                string lastspot = string.Empty;
                try
                {
                    myReport.SetDataSource(comboReport.ds_ScreenCon);
                    dicStreams["ds_screencon"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch(Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace + "\n" + lastspot);
                }
            }
            // spot is a progress trail that appears only in the pm_screen error message. It starts
            // with the section name and the template path.
            string spot = string.Empty;
            if (reportTypes.ParamBool("pm_screen", "false") && comboReport.pm_Screen != null)
            {
                spot = "Loading Report: pm_screen" + System.Environment.NewLine;
                string repPath = psh.readParamReport("pm_screen");
                spot += "Report Name: " + repPath + System.Environment.NewLine;
                try
                {
                    myReport.Load(repPath);
                    // Unlike the other sections, pm_screen binds the main report before its
                    // subreports and does not bind it again before export.
                    myReport.SetDataSource(comboReport.pm_Screen);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        // The nested else blocks act as an else-if chain, but each level appends a
                        // line to spot before testing the next name. For example, a subreport
                        // named "HF_Footer.rpt" appends four lines, one at each of the four levels
                        // down to its match.
                        spot += "Preparing Header SR_pm_header.rpt" + System.Environment.NewLine;
                        if (st == "ReportHeader.rpt" && comboReport.pm_Screen != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Screen.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_Screen.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.pm_Screen.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else
                        {
                            spot += "Preparing Presscibed Medications SR_pm_prescribed.rpt" + System.Environment.NewLine;
                            if (st == "SR_Prescribed.rpt" && comboReport.pm_Screen != null)
                            {
                                System.Data.DataSet myData = new System.Data.DataSet();
                                myData.Tables.Add(comboReport.pm_Screen.Tables["Prescribed"].Copy());
                                rep.SetDataSource(myData);
                            }
                            else
                            {
                                spot += "Preparing Footer SR_Footer.rpt" + System.Environment.NewLine;
                                if (st == "HF_Header.rpt" && comboReport.pm_Screen != null)
                                {
                                    System.Data.DataSet myData = new System.Data.DataSet();
                                    myData.Tables.Add(comboReport.pm_Screen.Tables["HeaderFooter"].Copy());
                                    rep.SetDataSource(myData);
                                }
                                else
                                {
                                    spot += "Preparing Header SR_Header.rpt" + System.Environment.NewLine;
                                    if (st == "HF_Footer.rpt" && comboReport.pm_Screen != null)
                                    {
                                        System.Data.DataSet myData = new System.Data.DataSet();
                                        myData.Tables.Add(comboReport.pm_Screen.Tables["HeaderFooter"].Copy());
                                        rep.SetDataSource(myData);
                                    }
                                    else
                                    {
                                        spot += "Preparing Specimen Validity SR_pm_specimenvalidity.rpt" + System.Environment.NewLine;
                                        if (st == "SR_SpecimenValidity.rpt" && comboReport.pm_Screen != null)
                                        {
                                            System.Data.DataSet myData = new System.Data.DataSet();
                                            myData.Tables.Add(comboReport.pm_Screen.Tables["SpecimenValidity"].Copy());
                                            rep.SetDataSource(myData);
                                        }
                                        else
                                        {
                                            spot += "Preparing Main Body SR_pm_drugs_body.rpt" + System.Environment.NewLine;
                                            // The pm body subreport receives Result, DrugFamily
                                            // and Header. The drug-screen body uses DrugFamily,
                                            // Sample and Result instead.
                                            if (st == "SR_pm_drugs_body.rpt" && comboReport.pm_Screen != null)
                                            {
                                                System.Data.DataSet myData = new System.Data.DataSet();
                                                myData.Tables.Add(comboReport.pm_Screen.Tables["Result"].Copy());
                                                myData.Tables.Add(comboReport.pm_Screen.Tables["DrugFamily"].Copy());
                                                myData.Tables.Add(comboReport.pm_Screen.Tables["Header"].Copy());
                                                rep.SetDataSource(myData);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    spot += "Setting DataSource" + System.Environment.NewLine;
                    spot += "Exporting to stream" + System.Environment.NewLine;
                    // Any failure in this section, including export, shows the spot trail and
                    // returns null for the whole call.
                    dicStreams["pm_screen"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("pm_screen error " + spot + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // pm_screencon binds both body subreports that appear in the screen sections.
            // "SR_pm_drugs_body.rpt" and "SR_Screen_Con.rpt" each get their own copies of the
            // overlapping tables.
            if (reportTypes.ParamBool("pm_screencon", "false") && comboReport.pm_ScreenCon != null)
            {
                string repPath = psh.readParamReport("pm_screencon");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "HF_Footer.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "HF_Header.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["HeaderFooter"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_SpecimenValidity.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["SpecimenValidity"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_Prescribed.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Prescribed"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_pm_drugs_body.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Result"].Copy());
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["DrugFamily"].Copy());
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Header"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_Screen_Con.rpt" && comboReport.pm_ScreenCon != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["DrugFamily"].Copy());
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Sample"].Copy());
                            myData.Tables.Add(comboReport.pm_ScreenCon.Tables["Result"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.pm_ScreenCon);
                    dicStreams["pm_screencon"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // Here pm_summary is rendered with its own template. When the pm_summary flag was set,
            // this slot holds what pm_millennium built. It is skipped if an earlier rule cleared
            // the slot.
            if (reportTypes.ParamBool("pm_summary", "false") && comboReport.pm_summary != null)
            {
                string repPath = psh.readParamReport("pm_summary");
                // comboReport.top is replaced with a new Reporting.SubReport before the template
                // loads. Nothing in this method reads it afterwards.
                comboReport.top = new Reporting.SubReport();
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_summary.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.pm_summary.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "C-ReportedMedication.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["Prescribed"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "C_Consistent.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["Consistent"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "S-CResultsConsistent.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["ConsistentResults"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "S-CresultsInConsistent.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["InConsistentResults"].Copy());
                            myData.Tables.Add(comboReport.pm_summary.Tables["NotConsistent"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "S-CresultsPresent.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["PresentResults"].Copy());
                            myData.Tables.Add(comboReport.pm_summary.Tables["Present"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "C-NotReportedMedication.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["NotReported"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_SpecimenValidity.rpt" && comboReport.pm_summary != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_summary.Tables["SpecimenValidity"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.pm_summary);
                    dicStreams["pm_summary"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("DS_screen error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // The outer test guarantees pm_Cum5 is non-null, so these name tests do not repeat the
            // null check. The detail subreport gets HeadAcc, HeadClass and ResultCol.
            if (reportTypes.ParamBool("pm_cum5", "false") && comboReport.pm_Cum5 != null)
            {
                string repPath = psh.readParamReport("pm_cum5");
                try
                {
                    myReport.Load(repPath);
                    foreach(CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if(st == "ReportHeader.rpt")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Cum5.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_Cum5.Tables["Patient"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if(st == "CumReportDetail5.rpt")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Cum5.Tables["HeadAcc"].Copy());
                            myData.Tables.Add(comboReport.pm_Cum5.Tables["HeadClass"].Copy());
                            myData.Tables.Add(comboReport.pm_Cum5.Tables["ResultCol"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.pm_Cum5);
                    dicStreams["pm_cum5"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }catch(Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Load Report Error " + ex.Message + ", " +ex.StackTrace);
                    return null;
                }
            }
            // The 7-count template names its subreports without ".rpt". Its detail subreport gets
            // only HeadClass and ResultCol, with no HeadAcc table.
            if (reportTypes.ParamBool("pm_cum7", "false") && comboReport.pm_Cum7 != null)
            {
                string repPath = psh.readParamReport("pm_cum7");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if(st == "PM_CumHeader")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Cum7.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_Cum7.Tables["Patient"].Copy());
                            rep.SetDataSource(myData);
                        }else if(st == "PM_CumDetail")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Cum7.Tables["HeadClass"].Copy());
                            myData.Tables.Add(comboReport.pm_Cum7.Tables["ResultCol"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.pm_Cum7);
                    dicStreams["pm_cum7"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }catch(Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Load Report Error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // The patient cumulative sections use a TestClass table where the pain-management
            // cumulative sections use HeadClass. Every error here returns null for the whole call.
            if (reportTypes.ParamBool("patient_cum5", "false") && comboReport.Cum5 != null)
            {
                string repPath = psh.readParamReport("patient_cum5");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.Cum5.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.Cum5.Tables["Patient"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "CumReportDetail5.rpt")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.Cum5.Tables["HeadAcc"].Copy());
                            myData.Tables.Add(comboReport.Cum5.Tables["TestClass"].Copy());
                            myData.Tables.Add(comboReport.Cum5.Tables["ResultCol"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.Cum5);
                    dicStreams["patient_cum5"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Load Report Error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }

            }
            // This is the same pattern as patient_cum5, but the detail subreport is
            // "CumReportDetail7.rpt" and it reads from Cum7.
            if (reportTypes.ParamBool("patient_cum7", "false") && comboReport.Cum7 != null)
            {
                string repPath = psh.readParamReport("patient_cum7");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.Cum7.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.Cum7.Tables["Patient"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "CumReportDetail7.rpt")
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.Cum7.Tables["HeadAcc"].Copy());
                            myData.Tables.Add(comboReport.Cum7.Tables["TestClass"].Copy());
                            myData.Tables.Add(comboReport.Cum7.Tables["ResultCol"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.Cum7);
                    dicStreams["patient_cum7"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Load Report Error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // Millennium uses the same subreport names and table mapping as pm_summary, but with
            // its own template path and dicStreams slot.
            if (reportTypes.ParamBool("pm_Millennium", "false") && comboReport.pm_Millennium != null)
            {
                string repPath = psh.readParamReport("pm_Millennium");
                comboReport.top = new Reporting.SubReport();
                bool fRepNT = reportTypes.ParamBool("pm_Millennium", "false");
                try
                {
                    myReport.Load(repPath);
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportDocument rep in myReport.Subreports)
                    {
                        string st = rep.Name;
                        if (st == "ReportHeader.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["Header"].Copy());
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["Patient"].Copy());
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["Sample"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "C-ReportedMedication.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["Prescribed"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "C_Consistent.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["Consistent"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "S-CResultsConsistent.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["ConsistentResults"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "S-CresultsInConsistent.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["InConsistentResults"].Copy());
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["NotConsistent"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "S-CresultsPresent.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["PresentResults"].Copy());
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["Present"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "C-NotReportedMedication.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["NotReported"].Copy());
                            rep.SetDataSource(myData);
                        }
                        else if (st == "SR_SpecimenValidity.rpt" && comboReport.pm_Millennium != null)
                        {
                            System.Data.DataSet myData = new System.Data.DataSet();
                            myData.Tables.Add(comboReport.pm_Millennium.Tables["SpecimenValidity"].Copy());
                            rep.SetDataSource(myData);
                        }
                    }
                    myReport.SetDataSource(comboReport.pm_Millennium);
                    dicStreams["pm_Millennium"] = myReport.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                    myReport.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Millennum Report error " + ex.Message + ", " + ex.StackTrace);
                    return null;
                }
            }
            // report_order maps section keys to order values. Only keys found in dicStreams with a
            // rendered stream are merged, so a rendered section left out of report_order is
            // dropped.
            xEngine.Framework.xParamDictionary reportOrder = psh.readParamSys("report_order");
            List< KeyValuePair<string, string>> reportList = reportOrder.ToList();
            // Values are sorted as strings, not numbers. For example, values "1", "2" and "10"
            // sort as "1", "10", "2", so the section keyed "10" comes second.
            reportList = reportList.OrderBy(x => x.Value).ToList();
            foreach (KeyValuePair<string, string> kvp in reportList)
            {
                // Entries with a null value are skipped. Keys must match dicStreams exactly, since
                // the dictionary compares case-sensitively, so "pm_Millennium" needs its capital
                // M.
                if(kvp.Value != null)
                {
                    if(dicStreams.ContainsKey(kvp.Key))
                    {
                        if(dicStreams[kvp.Key] != null)
                        {
                            streams.Add(dicStreams[kvp.Key]);
                        }
                    }
                }
            }
            
            // Sample attachments always follow the report sections, in the order of the
            // SampleAttachments collection. Each one's bytes are wrapped in its own MemoryStream.
            foreach (Sample_Pdf pdf in m_Sample.SampleAttachments)
            {
                streams.Add(new System.IO.MemoryStream(pdf.Data_));   
            }
            // ret stays null if any merge step throws, so a merge failure also returns null.
            System.IO.MemoryStream ret = null;
            try
            {
                // The merge goes through a temporary ".pdf" file. The streams are merged into it,
                // its contents are read back into memory, and the file is then deleted.
                APFileIO.FileInfo fi = apfileio.CreateFile("pdf");
                pdfc.MergeFiles(fi.fullFile, streams);
                ret = apfileio.FileToMemoryStream(fi.fullFile);
                apfileio.DeleteFile(fi.fullFile);
            }
            catch(Exception ex)
            {
                // A merge failure is reported here and not rethrown. Execution falls through to
                // return the null ret.
                System.Windows.Forms.MessageBox.Show("Merge Report error " + ex.Message + ", " + ex.StackTrace);
            }

            // The returned MemoryStream is the caller's to dispose.
            return ret;
        }
    }
}
