/*
 * Builds the typed cumulative-report dataset for one patient: a facility header row with an
 * optional cached logo, a patient row, then a grid of result history across the patient's most
 * recent samples. One result table is queried per sample, and the later passes index every table
 * by the same row position, so they rely on each per-sample query returning matching rows in
 * matching order. Rows where no sample ordered the test, or where no sample has a result, are
 * dropped from all tables in step. Test grouping rows and per-sample value, flag and flag-key
 * columns are then emitted, and the out table receives accession, date and time columns for each
 * sample.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Reporting;
using xEngine;
using System.IO;
using MySql.Data.MySqlClient;

namespace peldaBex 
{
    public partial class RenderReport
    {
        /// <summary>
        /// pid is matched against v_ptmrn, limit caps both the SQL sample count and the array of
        /// per-sample tables, and type is copied into the header's ReportType column.
        /// </summary>
        private crCumulative fillCumDataSet(string pid, int limit, out DataTable dtHeader, string type)
        {
            PatientHelper ptHelp = new PatientHelper();
            TestHelper testHelper = new TestHelper();
            crCumulative ds = new crCumulative();
            dtHeader = new DataTable();
            DataTable dtSampleData = new DataTable();
            DataTable dtJoinedTables = new DataTable();
            // Sized to limit, yet filled for at most seven samples; the later passes assume limit
            // is at least one.
            DataTable[] dtResult = new DataTable[limit];
           
            DataRow drHeader = ds.Tables["Header"].NewRow();
            
            //Get Lab data
            String sqlcmdFacilityHeader = "Select * From facilities";

            // Only the first facilities row is used; with no rows at all, no Header row is added
            // and the logo step is skipped too.
            dtHeader = ptHelp.genericDtQuery(sqlcmdFacilityHeader);
            if (dtHeader.Rows.Count != 0)
            {
                DataRow drSource = dtHeader.Rows[0];
                drHeader["FacilityName"] = drSource["fname"].ToString();

                string sAddress = drSource["faddr1"].ToString();
                // The second address line is appended after a line break only when it is neither
                // DBNull nor empty.
                if (drSource["faddr2"] != System.DBNull.Value && drSource["faddr2"].ToString() != String.Empty)
                {
                    sAddress = sAddress + Environment.NewLine + drSource["faddr2"].ToString();
                }
                drHeader["FacilityAddress"] = sAddress;

                // City and state are joined by a bare comma and the zip follows two spaces, e.g.
                // "Town,ST  00000".
                drHeader["FacilityCityStateZip"] = (drSource["fcity"].ToString() + "," + drSource["fstate"].ToString()
                    + "  " + drSource["fzip"].ToString());
                drHeader["FacilityPhone"] = drSource["fphone"].ToString();

                drHeader["FacilityFax"] = drSource["ffax"].ToString(); ;

                drHeader["FacilityEmail"] = drSource["femail"].ToString();

                drHeader["FacilityMedDirector"] = drSource["fmedicaldir"].ToString(); ;

                drHeader["FacilityLabDirector"] = drSource["flabdirector"].ToString();

                drHeader["ReportType"] = type;

                //Logo
                drHeader["LogoPos"] = this.parm.LogoPos;
                drHeader["HeaderPos"] = this.parm.HeaderPos;
                drHeader["IntComPos"] = this.parm.InterpCommPos;
                drHeader["Link"] = 1;

                // The logo is read from a fixed ReportCache folder under the common application
                // data path; any failure, such as a missing file, is swallowed and FacilityLogo is
                // left unset.
                if (parm.useLogo == true)
                {
                    string cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "ReportCache");
                    string filepath = Path.Combine(cacheFolder, "logo.png");

                    // put the logo into the data table
                    try
                    {
                        using (FileStream fs = File.OpenRead(filepath))
                        {
                            MemoryStream ms = new MemoryStream();
                            ms.SetLength(fs.Length);
                            // The whole file is read in a single Read call into the MemoryStream's
                            // buffer, sized beforehand to the file length.
                            fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
                            drHeader["FacilityLogo"] = new byte[ms.Length];
                            // The byte array from ToArray replaces the zero-filled placeholder
                            // assigned on the line above.
                            drHeader["FacilityLogo"] = ms.ToArray();

                        } // end using
                        
                        
                    }// end try
                    catch
                    {
                        /// do nothing
                    }
                    

                }


                ds.Tables["Header"].Rows.Add(drHeader);
            }


            //Get Patient data
            DataRow drPatient = ds.Tables["Patient"].NewRow();
            Patient patientData;

            // Patient fields are read with Get(), so readPatient must return a populated object
            // for this pid.
            patientData = ptHelp.readPatient(pid);

            // parm.lastNameFirst picks "Last,First MI" over "First MI Last".
            if (parm.lastNameFirst)
            {
                drPatient["PatientName"] = patientData.pt_lname.Get() + "," + patientData.pt_fname.Get() + " " + patientData.pt_mi.Get();
            }
            else
            {
                drPatient["PatientName"] = patientData.pt_fname.Get() + " " + patientData.pt_mi.Get() + " " + patientData.pt_lname.Get();
            }

            DateTimeHandler dthandlerdb = new DateTimeHandler();
            drPatient["PatientDOB"] = dthandlerdb.convertdbDate2str(patientData.pt_dob.Get());
            drPatient["PatientSex"] = patientData.pt_sex.Get();
            drPatient["PatientMRN"] = patientData.pt_mrn.Get();
            // The patient comment is passed through makeComment with the configured count
            // parm.numPatComments.
            drPatient["PatientComment"] = makeComment(patientData.pt_comments.Get(), parm.numPatComments);
            drPatient["Link"] = 1;
            ds.Tables["Patient"].Rows.Add(drPatient);


            int counter = 0;
            //Get Sample Data
            String sqlcmdsampledata;
            // Samples come newest first and are capped at limit, so column 1 of the report is
            // always the latest collection; pid is escaped before being placed in the SQL text.
            sqlcmdsampledata = String.Format("SELECT s_accno, s_dtcollected, s_id, v_ptmrn " +
                                        "FROM samples INNER JOIN visit ON v_id=s_visit " +
                                        "WHERE v_ptmrn = '{0}' " +
                                        "ORDER BY s_dtcollected DESC " +
                                        "Limit {1}", MySqlHelper.EscapeString(pid ?? string.Empty), limit);

            dtSampleData = ptHelp.genericDtQuery(sqlcmdsampledata);

            string whereclause = string.Empty;
            string orderby = string.Empty;
            
            // When the default profile parameter holds an integer, results are filtered to that
            // profile and ordered by its stored test and result order; otherwise there is no WHERE
            // clause and rows are ordered alphabetically by test and result code.
            Parms po = sysparms.getParms(sysparms.SYSDefaultPO);
            // set up the where clause to add for the sql statement.
            // if there is a value in the sys table then we get our where and order by from the xtspo.
            if (po.sys_int.Get() != null)
            {
                whereclause = string.Format("Where x_pid={0}", Convert.ToInt32(po.sys_int.Get()));
                orderby = "ORDER BY x_ptsorder,x_rsord ";
            }
            else  // otherwise we are sorting by test/result alpha order.
            {
                orderby = "ORDER BY ts_code, rs_code ";
            }

            //look through all the samples and get the results
            foreach (DataRow dr in dtSampleData.Rows)
            {
                    // The LEFT JOINs keep every profile row even when the sample has no order or
                    // result, leaving o_testid or r_rsid as DBNull; the filtering passes below
                    // depend on that.
                    sqlcmdsampledata = String.Format("SELECT DISTINCT r_rsid,s_accno,s_dtcollected," +
                                            "ts_code,rs_code,rs_name,ts_name,o_testid," +
                                            "r_raw,r_refflag,r_verifiedby,r_status, rs_dp,rs_type,rs_id " +
                                            " FROM xtspo INNER JOIN xrspr ON x_tspid=x_pts " +
                                            "LEFT JOIN orders ON " +
                                            "(o_testid=x_pts AND o_sid={0}) " +
                                            "LEFT JOIN results ON " +
                                            "r_rsid = x_rs AND r_sid={0} " +
                                            "INNER JOIN teststatic ON " +
                                            "ts_id = x_pts INNER JOIN resultstatic ON rs_id = x_rs " +
                                            "LEFT JOIN samples ON " +
                                            "s_id = {0}", Convert.ToInt32(dr["s_id"]));

                    // The same WHERE and ORDER BY are applied to every sample so the row lists
                    // line up position by position.
                    sqlcmdsampledata = sqlcmdsampledata + " " + whereclause + " " + orderby;  // add our order by and where clause

                    dtResult[counter] = new DataTable(String.Format("dtname{0}", counter.ToString()));
                    dtResult[counter] = ptHelp.genericDtQuery(sqlcmdsampledata);
                    counter++;
                    // Collection stops after seven samples even when limit is larger, and counter
                    // records how many tables were filled.
                    if (counter == 7)
                    {
                        break;
                    }
                
            }

             
            // With no samples, an empty table stands in for dtResult[0] so the row loops below run
            // zero times.
            if (counter == 0)
            {
                dtResult[0] = new DataTable();
            }

            // remove any rows that don't have *any* results from *any* of the columns first before we try to hthe values if they don't exist.
            for (int r = 0; r < dtResult[0].Rows.Count; r++) {

                // first loop checks to see if any values are in their respective places for all sample results
                bool bFoundValue = false;
                // A row survives this pass if at least one filled sample table has an order
                // (o_testid) at the same position.
                for (int c = 0; c < counter; c++) {
                    if (dtResult[c].Rows[r]["o_testid"] != DBNull.Value) {
                        bFoundValue = true;
                        break;
                    }

                }

                // - so if there are no values in any column at this result position we want to remove the row from all the tables
                if (!bFoundValue) {
                    // The row is removed from every non-null table so positions stay aligned, and
                    // r is stepped back so the row that shifted into this slot is checked next.
                    foreach (DataTable dt in dtResult) {
                        if (dt != null) {
                            dt.Rows.RemoveAt(r);
                        }
                    }
                    r--;
                }

            }

            // then remove any rows that don't have a result in any of the columns
            for (int r = 0; r < dtResult[0].Rows.Count; r++) {

                // Second pass: among ordered rows, keep only those where at least one sample
                // actually has a result row (r_rsid).
                bool bFoundValue = false;
                for (int c = 0; c < counter; c++) {
                    if (dtResult[c].Rows[r]["r_rsid"] != DBNull.Value) {
                        bFoundValue = true;
                        break;
                    }

                }

                if (!bFoundValue) {
                    foreach (DataTable dt in dtResult) {
                        if (dt != null) {
                            dt.Rows.RemoveAt(r);
                        }
                    }
                    r--;
                }

            }


                // From here the cleaned tables are turned into the report's header, Test and
                // Results rows.
                DateTimeHandler dthandler = new DateTimeHandler();

                // dtHeader is replaced, so the caller receives the sample date header table, not
                // the facility query rows.
                dtHeader = new DataTable();

                int tmp_counter = 0;
                // Three columns are added per returned sample, one-based: with 3 samples this
                // gives hC1_accno through hC3_time, nine columns in all.
                for (int i = 1; i < dtSampleData.Rows.Count + 1; i++)
                {
                    dtHeader.Columns.Add(String.Format("hC{0}_accno", i), Type.GetType("System.String"));
                    dtHeader.Columns.Add(String.Format("hC{0}_date", i), Type.GetType("System.String"));
                    dtHeader.Columns.Add(String.Format("hC{0}_time", i), Type.GetType("System.String"));
                }

                DataRow drDates = dtHeader.NewRow();

                foreach (DataTable dt4 in dtResult)
                {
                    // Pre-incrementing gives a one-based column number, and the loop ends once it
                    // passes counter, so unfilled array slots are never read.
                    if (++tmp_counter > counter)
                        break;
                    // Accession and collection time come from the matching sample row.
                    drDates[String.Format("hC{0}_accno", tmp_counter)] = dtSampleData.Rows[tmp_counter - 1]["s_accno"].ToString();

                    // Date and time both come from s_dtcollected of the sample row at the same
                    // position as the result table.
                    drDates[String.Format("hC{0}_date", tmp_counter)] = dthandler.convertdbDate2str(dtSampleData.Rows[tmp_counter - 1]["s_dtcollected"]);

                    drDates[String.Format("hC{0}_time", tmp_counter)] = dthandler.convertdbTime2str(dtSampleData.Rows[tmp_counter - 1]["s_dtcollected"], false);
                }

                // The header table holds exactly one row of sample dates.
                dtHeader.Rows.Add(drDates);
                String previous = string.Empty;

                // A Test row is added only when ts_code differs from the previous row, so each run
                // of adjacent rows yields one group; a code reappearing later would add a second
                // Test row, which the ORDER BY is relied on to prevent.
                foreach (DataRow dr4 in dtResult[0].Rows)
                {

                    if (previous != dr4["ts_code"].ToString())
                    {
                        previous = dr4["ts_code"].ToString();

                        DataRow drTests = ds.Tables["Test"].NewRow();
                        drTests["TestCode"] = dr4["ts_code"].ToString();
                        drTests["TestName"] = dr4["ts_name"].ToString();
                        drTests["Link"] = 1;
                        ds.Tables["Test"].Rows.Add(drTests);
                    }

                }

                
                // rowIndex walks dtResult[0] in step so the same row position can be read from
                // every other sample table.
                int rowIndex = 0;


                foreach (DataRow dr4 in dtResult[0].Rows)
                {
                    DataRow drResult = ds.Tables["Results"].NewRow();
                    drResult["testcode"] = dr4["ts_code"].ToString();
                    drResult["ResultCode"] = dr4["rs_code"].ToString();
                    drResult["ResultName"] = dr4["rs_name"].ToString();

                            // Sample index cols maps to report columns c{cols+1}, e.g. the third
                            // sample fills c3_value, c3_flag and c3_flagkey.
                            for (int cols = 0; cols < counter ; cols++)
                            {
                         
                        DataRow dr8 = dtResult[cols].Rows[rowIndex];
                                    // A test not ordered on this sample shows blank, while one
                                    // ordered but with no raw value shows "Inc".
                                    if (dr8["o_testid"] == DBNull.Value)
                                    {
                                        drResult[String.Format("c{0}_value", cols + 1)] = string.Empty;
                                    }
                                    else
                                    {
                                        if (dr8["r_raw"] == DBNull.Value || dr8["r_raw"].ToString() == string.Empty)
                                        {

                                            drResult[String.Format("c{0}_value", cols + 1)] = "Inc";

                                        }

                                        else
                                        {
                                            // rs_type is cast straight to ResultTypes; the four
                                            // handled types all format through
                                            // returnDisplayableResult, and any other type leaves
                                            // the value column unset while still getting its flag
                                            // columns.
                                            ResultTypes res = (ResultTypes)dr8["rs_type"];

                                            switch (res)
                                            {
                                                case ResultTypes.Numeric:
                                                case ResultTypes.Calculated:
                                                    {
                                                        numericResult tmpRes;
                                                        tmpRes = testHelper.returnDisplayableResult(Convert.ToInt32(dr8["rs_id"]), dr8["r_raw"].ToString(), dr8["r_refflag"].ToString());
                                                        drResult[String.Format("c{0}_value", cols + 1)] = tmpRes.sResult;
                                                    }
                                                    break;

                                                case ResultTypes.Alpha:
                                                    {
                                                        numericResult tmpRes;
                                                        tmpRes = testHelper.returnDisplayableResult(Convert.ToInt32(dr8["rs_id"]), dr8["r_raw"].ToString(), dr8["r_refflag"].ToString());
                                                        drResult[String.Format("c{0}_value", cols + 1)] = tmpRes.sResult;
                                                    }
                                                    break;

                                                case ResultTypes.Threshold:
                                                    {
                                                        numericResult tmpRes;
                                                        tmpRes = testHelper.returnDisplayableResult(Convert.ToInt32(dr8["rs_id"]), dr8["r_raw"].ToString(), dr8["r_refflag"].ToString());
                                                        drResult[String.Format("c{0}_value", cols + 1)] = tmpRes.sResult;
                                                    }
                                                    break;

                                                case ResultTypes.Drugs:
                                                    {
                                                        numericResult tmpRes;
                                                        tmpRes = testHelper.returnDisplayableResult(Convert.ToInt32(dr8["rs_id"]), dr8["r_raw"].ToString(), dr8["r_refflag"].ToString());
                                                        drResult[String.Format("c{0}_value", cols + 1)] = tmpRes.sResult;
                                                    }
                                                    break;

                                                default:
                                                    break;
                                            }


                                            // Every "I" is stripped from the reference flag before
                                            // the display lookup, e.g. "IH" becomes "H"; the
                                            // cleaned code is also written back into the
                                            // per-sample source row.
                                            String sFlag = dr8["r_refflag"].ToString();
                                            sFlag = sFlag.Replace("I", "");
                                            dr8["r_refflag"] = sFlag;

                                            // Flag text and flag key are both derived from the
                                            // cleaned code, so they always agree.
                                            drResult[String.Format("c{0}_flag", cols + 1)] = testHelper.returnDispFlag4Code(dr8["r_refflag"].ToString());
                                            drResult[String.Format("c{0}_flagkey", cols + 1)] = setFlagKey(dr8["r_refflag"].ToString());

                                        }
                                    }
                                }

                        
                    
                    // One Results row is added per surviving result position, holding the values
                    // of all samples side by side.
                    ds.Tables["Results"].Rows.Add(drResult);
                    rowIndex++;
                
                
                }

            // The returned dataset carries the Header, Patient, Test and Results tables, while the
            // per-sample dates travel separately through dtHeader.
            return ds;

        }// end fillCumdataSet
    }// end class RenderReport

} // end namespace peldaBex
