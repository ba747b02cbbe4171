/*
 * Builds the typed DataSets that feed report rendering: a cumulative report that lays out several
 * samples' results side by side in numbered columns, a fax cover, and a fax-validation cover. Each
 * builder reads the first facilities row into a Header row, optionally loads a cached logo PNG,
 * then fills patient and sample rows. The class fields parm, coverParms, parms, m_rtype, m_devid,
 * m_otype and m_Sid supply settings. Smaller helpers format result cells with a pipe-delimited
 * font suffix, cut comments to a line count, fill placeholders in default comments and choose the
 * reported time by report type.
 */
using Reporting;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
	public partial class RenderReport
	{
		/// <summary>
		/// Needs a non-null sid, since sid.Value is read at once; reportType is not read. Each
		/// listed sample that returns verified results becomes one numbered column
		/// (acc1/Value1/Flag1, then acc2/...). Each analyte gets one ResultCol row, keyed by rs_id
		/// and shared across columns. Returns the empty dataset when GetLastSids yields nothing.
		/// </summary>
		private crPatientCumulative getPatientCum(int? sid, string reportType, int limit_)
		{
			ReportOptions ropt = new ReportOptions();
			// This local parms comes from ReportOptions and hides the class field of the same name
			// for the whole method.
			ReportOptionParms parms = ropt.readReportOptions();
			crPatientCumulative ds = new crPatientCumulative();


			DataTable dtResult = new DataTable();
			DataTable Result = new DataTable("Result");
			DataTable Test = new DataTable("Test");
			DataTable Header = new DataTable("Header");
			DataTable Patient = new DataTable("Patient");
			DataTable Sample = new DataTable("Sample");
			DataTable medications = new DataTable("Medications");
			PatientHelper ph = new PatientHelper();
			PMHelper pmh = new PMHelper();

			ParamSysHelper help = new ParamSysHelper();
			xParamDictionary sample_header = (xParamDictionary)help.readParamSys("sample_header");
			xParamDictionary presc_header = (xParamDictionary)help.readParamSys("sample_prescribed");
			xParamDictionary screen_type = (xParamDictionary)help.readParamSys("screen_type");
			xParamDictionary cum_params = (xParamDictionary)help.readParamSys("sample_cum_params");
			// In this method the three flags only change the ReportType caption; neither query
			// below filters on them.
			bool incons = cum_params.ParamBool("inconsistentOnly", "false");
			bool screens = cum_params.ParamBool("includeScreens", "false");
			bool validity = cum_params.ParamBool("includeSV", "false");
			List<SampleMedications> sid_list = GetLastSids(limit_, sid.Value);

			if (sid_list.Count < 1) return ds;
			// The Header row is filled and added only when facilities has a row, and only its
			// first row is used.
			DataRow head = ds.Tables["Header"].NewRow();
			string Head = @"Select * From facilities";
			PatientHelper ph1 = new PatientHelper();
			Header = ph1.genericDtQuery(Head);
			if (Header.Rows.Count != 0)
			{
				DataRow row = Header.Rows[0];
				head["FacilityName"] = row["fname"].ToString();
				string faddr = row["faddr1"].ToString();
				// A second address line is appended on its own line only when it is neither DBNull
				// nor empty.
				if (row["faddr2"] != DBNull.Value && row["faddr2"].ToString() != string.Empty)
					faddr += Environment.NewLine + row["faddr2"].ToString();
				head["FacilityAddress"] = faddr;
				// Joins city and state with a comma and puts two spaces before the zip, e.g.
				// "Springfield,IL  62701".
				head["FacilityCityStateZip"] = row["fcity"].ToString() + "," + row["fstate"].ToString() + "  " + row["fzip"].ToString();
				head["FacilityPhone"] = row["fphone"].ToString();
				head["FacilityFax"] = row["ffax"].ToString();
				head["FacilityEmail"] = row["femail"].ToString();
				head["FacilityMedDirector"] = row["fmedicaldir"].ToString();
				head["FacilityLabDirector"] = row["flabdirector"].ToString();
				head["CliaNumber"] = row["fclianumber"].ToString();

				head["DirectorFname"] = row["fdirfirstname"].ToString();
				head["DirectorLname"] = row["fdirlastname"].ToString();
				head["DirectorInit"] = row["fdirinitial"].ToString();
				head["DirectorTitle"] = row["fdirectortitle"].ToString();

				// Example: incons false, screens true, validity false gives "All Results\nScreens
				// Included".
				string report_type = string.Empty;
				if (incons)
					report_type = "Only Inconsistent Results";
				else
					report_type = "All Results";
				if (screens)
					report_type += "\nScreens Included";
				if (validity)
					report_type += "\nSpecimen Validity Included";

				head["ReportType"] = report_type;
				head["LogoPos"] = parms.LogoPos;
				head["HeaderPos"] = parms.HeaderPos;
				head["IntComPos"] = parms.InterpCommPos;
				head["Link"] = 1;

				if (parms.useLogo)
				{
					// The logo comes from ReportCache\logo.png under the common application data
					// folder; any failure to open or read it is swallowed, and the header then has
					// no logo.
					string LogoPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor"
						, "ReportCache", "logo.png");
					try
					{
						using (FileStream fs = System.IO.File.OpenRead(LogoPath))
						{
							MemoryStream ms = new MemoryStream();
							ms.SetLength(fs.Length);
							fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
							head["FacilityLogo"] = new byte[ms.Length];
							head["FacilityLogo"] = ms.ToArray();
						}
					}
					catch
					{ }
				}

				// Each section title and colour string falls back to its default when the
				// parameter is absent; the colour default is two comma-separated triplets joined
				// by '|'.
				head["PatientInformation"] = sample_header.ParamString("patient_Info", "PATIENT INFORMATION");
				head["PatientInfoColors"] = sample_header.ParamString("patient_InfoColors", "0,0,0|255,255,255");
				head["RequestInformation"] = sample_header.ParamString("requester_Info", "REQUESTER INFORMATION"); ;
				head["RequestInfoColors"] = sample_header.ParamString("requester_InfoColors", "0,0,0|255,255,255");
				head["SampleInformation"] = sample_header.ParamString("sample_Info", "SAMPLE INFORMATION");
				head["SampleInfoColors"] = sample_header.ParamString("sample_InfoColors", "0,0,0|255,255,255");

				ds.Tables["Header"].Rows.Add(head);
			}

			DataRow pt = ds.Tables["Patient"].NewRow();
			// The patient is found through the given sample; lastNameFirst yields e.g. "Doe,Jane
			// A" rather than "Jane A Doe".
			var patient = ph1.readBySample(sid);
			if (parms.lastNameFirst)
				pt["PatientName"] = patient.pt_lname.Get() + "," + patient.pt_fname.Get() + " " + patient.pt_mi.Get();
			else
				pt["PatientName"] = patient.pt_fname.Get() + " " + patient.pt_mi.Get() + " " + patient.pt_lname.Get();
			DateTimeHandler dth = new DateTimeHandler();
			pt["PatientDOB"] = dth.convertdbDate2str(patient.pt_dob.Get());
			pt["PatientSex"] = patient.pt_sex.Get();
			pt["PatientMRN"] = patient.pt_mrn.Get();
			pt["PatientComment"] = makeComment(patient.pt_comments.Get(), parms.numPatComments);
			pt["Link"] = 1;
			ds.Tables["Patient"].Rows.Add(pt);

			List<Tresults> tstresultlist = new List<Tresults>();
			IntCmtHelper ich = new IntCmtHelper();
			TestHelper th = new TestHelper();
			// ColCount is the column for the current sample and advances only after a sample that
			// returned rows, so samples with no results leave no empty column; Order numbers
			// TestClass rows across all samples.
			int ColCount = 1; int Order = 1;
			foreach (SampleMedications sm in sid_list)
			{
				// When the default profile's sys_int has a value, results follow the configured
				// order (x_ptsorder, x_rsord) and rows with x_rsord -1 are dropped; otherwise they
				// are sorted by test name and result name. Both queries keep only verified ('V')
				// data, exclude result types coded 'D' and skip tests marked ts_noreport.
				Parms param = sysparms.getParms(sysparms.SYSDefaultPO);

				if (param.sys_int.Get().HasValue)
				{
					Head = String.Format(@"SELECT ts_name,ts_id,r_id, r_rsid, ts_id, rs_id, rs_type,
rs_name,r_units, r_comment, r_verifiedby, r_dtverified,ts_id, r_refflag, r_range, r_raw,
ts_name, rs_dp, o_dtverified,o_verifiedby, rs_type, rs_techrnglow,x_ptsorder,x_rsord 
FROM orders 
LEFT JOIN teststatic ON ts_id = o_testid 
LEFT JOIN xtspo ON x_pts = ts_id AND x_pid=" + param.sys_int.Get() + @"
LEFT JOIN xrspr ON x_poid=" + param.sys_int.Get() + @" AND x_tspid = ts_id 
LEFT JOIN results ON r_sid = " + sm.sid + @" AND r_status = 'V' AND r_rsid = x_rs 
LEFT JOIN resultstatic ON rs_id = r_rsid 
LEFT JOIN resulttypesstatic ON rts_id = rs_type 
WHERE o_sid = " + sm.sid + @" AND o_status = 'V' AND rs_id IS NOT NULL 
AND x_rsord > -1 
AND rts_code NOT IN ('D')
AND ts_noreport IS FALSE 
ORDER BY x_ptsorder, ts_id, x_rsord", param.sys_int.Get(), param.sys_int.Get(), sm.sid, sm.sid);
				}
				else
				{
					Head = String.Format(@"SELECT DISTINCT ts_id,ts_name,r_id, r_rsid, rs_id, r_comment, rs_type, rs_name, 
r_units, r_verifiedby, r_dtverified,ts_id, r_refflag, r_range, r_raw, ts_name,
rs_dp, o_dtverified,o_verifiedby,rs_type,rs_techrnglow 
FROM  xlab.xtsrs
INNER JOIN xlab.orders ON (xtsrs.x_ts = orders.o_testid AND o_sid={0})
 INNER JOIN xlab.teststatic ON (orders.o_testid = teststatic.ts_id)
 INNER JOIN xlab.resultstatic ON (xtsrs.x_rs = resultstatic.rs_id)
 INNER JOIN xlab.results ON (results.r_rsid = resultstatic.rs_id)
 LEFT JOIN xlab.xtspo ON x_pts = ts_id
 Left JOIN resulttypesstatic ON rts_id = rs_type
 WHERE (results.r_sid ={1}  AND results.r_status = 'V')
 AND rts_code NOT IN ('D')
AND ts_noreport IS FALSE
 ORDER BY ts_name, rs_name", sm.sid, sm.sid);
				}
				dtResult = ph.genericDtQuery(Head);
				if (dtResult.Rows.Count != 0)
				{
					//Header information 
					DataRow headinfo = null;
					// HeadAcc holds a single row; each sample adds its accession, collection date
					// and time under its own column number.
					if (ds.Tables["HeadAcc"].Rows.Count == 0)
						headinfo = ds.Tables["HeadAcc"].NewRow();
					else
						headinfo = ds.Tables["HeadAcc"].Rows[0];
					headinfo[string.Format("acc{0}", ColCount)] = sm.accNo;
					headinfo[string.Format("Cdate{0}", ColCount)] = dth.convertdbDate2str(sm.collected);
					headinfo[string.Format("Ctime{0}", ColCount)] = dth.convertdbTime2str(sm.collected, false);
					headinfo["Link"] = 1;
					if (ds.Tables["HeadAcc"].Rows.Count == 0)
						ds.Tables["HeadAcc"].Rows.Add(headinfo);

					int date_diff = ph.returnHourDiff(sm.collected, DateTime.Now);
					string test_group = string.Empty;
					int LineShader = 0;
					int testID = 0;
					string shade = string.Empty;
					int resultOrder = 1;
					foreach (DataRow dr in dtResult.Rows)
					{
						// When this test already has a TestClass row from an earlier sample, only
						// test_group and testID are set, so the results attach to that test. A new
						// test takes the next Order and restarts resultOrder at 1.
						bool any = (from row in ds.Tables["TestClass"].AsEnumerable() where dr.ToInt("ts_id", true).Value == row.Field<int>("Testid") select row).Any();
						if (!any)
						{
							if (test_group != dr.ToDbString("ts_name"))
							{
								DataRow tst = ds.Tables["TestClass"].NewRow();
								test_group = dr.ToDbString("ts_name");
								tst["TestName"] = test_group;
								testID = dr.ToInt("ts_id", true).Value;
								tst["Testid"] = testID;
								tst["Link"] = 1;
								tst["Order"] = Order++;
								ds.Tables["TestClass"].Rows.Add(tst);
								resultOrder = 1;
							}
						}
						else
						{
							test_group = dr.ToDbString("ts_name");
							testID = dr.ToInt("ts_id", true).Value;
						}
						string rs_name = dr["rs_name"].ToString();
						int? rs_id = dr.ToInt("rs_id", true);
						// An analyte already placed by an earlier sample reuses its row, so its
						// value lands in the new column and the row keeps its first Testid and
						// Order.
						DataRow[] results = ds.Tables["ResultCol"].Select(string.Format("rs_id = {0}", rs_id));
						string units = string.Empty;
						string ResultRange = dth.convertdbDateTime2str(dr["r_dtverified"].ToString(), false);
						DataRow row_;
						if (results.Length == 0)
						{
							row_ = ds.Tables["ResultCol"].NewRow();
							// Shading alternates over the rows newly created for this sample,
							// because LineShader restarts at 0 for each sample: new rows 0, 1 and
							// 2 get false, true, false.
							if (parms.useShading)
							{
								if (LineShader++ % 2 == 0)
									row_["shadeLine"] = false;
								else
									row_["shadeLine"] = true;
							}
							else
							{
								row_["shadeLine"] = false;
							}
							row_["Testid"] = testID;
							row_["rs_name"] = rs_name;
							row_["rs_units"] = dr["r_units"].ToString();
							row_["rs_id"] = rs_id;
							row_["Order"] = resultOrder++;
						}
						else
						{
							row_ = results[0];
						}
						string Flag = dr["r_refflag"].ToString();
						// Dropping "I" turns e.g. "HI" into "H"; it is written back to dr, so the
						// formatting call and the flag switch below both see the stripped value.
						Flag = Flag.Replace("I", "");
						dr["r_refflag"] = Flag;


						numericResult numres = new numericResult();
						//
						// Boolean results and Units of Measurement are not test dependent
						// for now all other results are test dependent
						//
						string resType = th.returnResultType(dr.ToInt("rs_type", true).Value);
						// TH gets a "< cutOff" range; N, A and C take the stored r_range text; D
						// keeps whatever returnDisplayableResult set; T, I, P and unlisted codes
						// leave numres as newly constructed.
						switch (resType)
						{
							case "TH":
								numres = th.returnDisplayableResult(new int?(Convert.ToInt32(dr["rs_id"])), dr["r_raw"].ToString(), dr["r_refflag"].ToString());
								numres.sRefRng = "< " + numres.cutOff;
								break;
							case "D":
								numres = th.returnDisplayableResult(new int?(Convert.ToInt32(dr["rs_id"])), dr["r_raw"].ToString(), dr["r_refflag"].ToString());
								break;
							case "N":
								numres = th.returnDisplayableResult(new int?(Convert.ToInt32(dr["rs_id"])),
								dr["r_raw"].ToString(), dr["r_refflag"].ToString());
								numres.sRefRng = dr.ToDbString("r_range");
								break;

							case "A":

								numres = th.returnDisplayableResult(new int?(Convert.ToInt32(dr["rs_id"]))
											, dr["r_raw"].ToString(), dr["r_refflag"].ToString());
								numres.sRefRng = dr.ToDbString("r_range");
								break;
							case "C":
								numres = th.returnDisplayableResult(new int?(Convert.ToInt32(dr["rs_id"])), dr["r_raw"].ToString(),
									dr["r_refflag"].ToString());
								numres.sRefRng = dr.ToDbString("r_range");
								break;
							case "T":
							case "I":
							case "P":
								break;

						}
						// Set on every pass, so a shared row shows the range of the last sample
						// processed.
						row_["rs_range"] = numres.sRefRng;
						string keyFlag = string.Empty;

						string Faster = "| | | ";
						string fontType = "Both";
						// CH/CL take the critical-result settings and L/H the abnormal ones; any
						// other flag gets the blank suffix with fontType left as "Both".
						switch (dr["r_refflag"].ToString().ToUpper())
						{
							case "CH":
							case "CL":
								keyFlag = FontParams(parms.criticalResults, out fontType);
								break;
							case "L":
							case "H":
								keyFlag = FontParams(parms.abnormalResults, out fontType);
								break;
							default:
								keyFlag = "| | | ";
								break;
						}

						// fontType picks which cell carries the styled suffix. Example:
						// abnormalResults "fB" gives fontType "Flag" and keyFlag "| |B| ", so
						// Value gets "| | | " and Flag gets "| |B| ".
						switch (fontType)
						{
							case "Both":
								row_[string.Format("Value{0}", ColCount)] = SetParams(numres.sResult, keyFlag);
								row_[string.Format("Flag{0}", ColCount)] = SetParams(numres.flag, keyFlag);
								break;
							case "Flag":
								row_[string.Format("Value{0}", ColCount)] = SetParams(numres.sResult, Faster);
								row_[string.Format("Flag{0}", ColCount)] = SetParams(numres.flag, keyFlag);
								break;
							case "Result":
								row_[string.Format("Value{0}", ColCount)] = SetParams(numres.sResult, keyFlag);
								row_[string.Format("Flag{0}", ColCount)] = SetParams(numres.flag, Faster);
								break;
							case "None":
								row_[string.Format("Value{0}", ColCount)] = SetParams(numres.sResult, Faster);
								row_[string.Format("Flag{0}", ColCount)] = SetParams(numres.flag, Faster);
								break;
						}
						// Only newly created rows are added; reused rows were changed in place.
						if (results.Length == 0)
							ds.Tables["ResultCol"].Rows.Add(row_);
					}

					ColCount++;
				}
			}
			return ds;
		}

		//slot sets parmeters for result
		private string SetParams(string value, string params_)
		{
			string r = string.Empty;
			if (string.IsNullOrWhiteSpace(value))
				return " " + params_;
			return value + params_;
		}

		private string FontParams(string param_, out string rfb)
		{
			rfb = "None";
			string ds = string.Empty;
			if (param_.Contains("b"))
				rfb = "Both";
			if (param_.Contains("f"))
				rfb = "Flag";
			if (param_.Contains("r"))
				rfb = "Result";
			if (param_.Contains("R"))
				ds += "|R";
			else
				ds += "| ";

			if (param_.Contains("B"))
				ds += "|B";
			else
				ds += "| ";

			if (param_.Contains("I"))
				ds += "|I";
			else
				ds += "| ";

			return ds;
		}

		/// <summary>
		/// phyloc must be a PHYSICIANS, whose practice name is used, or a LOCATIONS, whose location
		/// name is used; any other type fails the cast.
		/// </summary>
		private FaxValidation fax_Validation(object phyloc)
		{
			string pracloc = string.Empty;
			if (phyloc.GetType() == typeof(PHYSICIANS))
			{
				pracloc = ((PHYSICIANS)phyloc).doc_practice.Get();
			}
			else
			{
				pracloc = ((LOCATIONS)phyloc).loc_name.Get();
			}

			FaxValidation ds = new FaxValidation();
			DataTable Header = new DataTable("Header");
			DataRow head = ds.Tables["Header"].NewRow();
			string Head = @"Select * From facilities";
			PatientHelper ph = new PatientHelper();
			Header = ph.genericDtQuery(Head);
			if (Header.Rows.Count != 0)
			{
				DataRow row = Header.Rows[0];
				head["FacilityName"] = row["fname"].ToString();
				string faddr = row["faddr1"].ToString();
				if (row["faddr2"] != DBNull.Value && row["faddr2"].ToString() != string.Empty)
					faddr += Environment.NewLine + row["faddr2"].ToString();
				head["FacilityAddress"] = faddr;
				head["FacilityCityStateZip"] = row["fcity"].ToString() + "," + row["fstate"].ToString() + "  " + row["fzip"].ToString();
				head["FacilityPhone"] = row["fphone"].ToString();
				head["FacilityFax"] = row["ffax"].ToString();
				head["FacilityEmail"] = row["femail"].ToString();
				head["FacilityMedDirector"] = row["fmedicaldir"].ToString();
				head["FacilityLabDirector"] = row["flabdirector"].ToString();
				// Layout positions come from the class field parm, not from ReportOptions as in
				// getPatientCum.
				head["LogoPos"] = parm.LogoPos;
				head["HeaderPos"] = parm.HeaderPos;
				head["IntComPos"] = parm.InterpCommPos;
				head["Link"] = 1;

				head["Subject"] = "Validating Fax";
				head["Comment"] = coverParms["fax_validation"];
				head["PracticeName"] = pracloc;

				// The logo is loaded only when coverParms["use_logo"] is exactly "True".
				if (coverParms["use_logo"] == "True")
				{
					string LogoPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "ReportCache", "logo.png");
					try
					{
						using (FileStream fs = System.IO.File.OpenRead(LogoPath))
						{
							MemoryStream ms = new MemoryStream();
							ms.SetLength(fs.Length);
							fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
							head["FacilityLogo"] = new byte[ms.Length];
							head["FacilityLogo"] = ms.ToArray();
						}
					}
					catch
					{ }
				}

				ds.Tables["Header"].Rows.Add(head);
			}
			return ds;
		}

		/// <summary>
		/// Public entry point that returns getFaxCover's dataset unchanged.
		/// </summary>
		public FaxCover fax_cover(int? sid, string reportType)
		{
			return getFaxCover(sid, reportType);
		}

		/// <summary>
		/// Builds the fax cover's header, patient and sample rows for one sample; subject and
		/// comment text come from coverParms.
		/// </summary>
		private FaxCover getFaxCover(int? sid, string reportType)
		{
			FaxCover ds = new FaxCover();
			DataTable Header = new DataTable("Header");
			DataRow head = ds.Tables["Header"].NewRow();
			string Head = @"Select * From facilities";
			PatientHelper ph = new PatientHelper();
			Header = ph.genericDtQuery(Head);
			if (Header.Rows.Count != 0)
			{
				DataRow row = Header.Rows[0];
				head["FacilityName"] = row["fname"].ToString();
				string faddr = row["faddr1"].ToString();
				if (row["faddr2"] != DBNull.Value && row["faddr2"].ToString() != string.Empty)
					faddr += Environment.NewLine + row["faddr2"].ToString();
				head["FacilityAddress"] = faddr;
				head["FacilityCityStateZip"] = row["fcity"].ToString() + "," + row["fstate"].ToString() + "  " + row["fzip"].ToString();
				head["FacilityPhone"] = row["fphone"].ToString();
				head["FacilityFax"] = row["ffax"].ToString();
				head["FacilityEmail"] = row["femail"].ToString();
				head["FacilityMedDirector"] = row["fmedicaldir"].ToString();
				head["FacilityLabDirector"] = row["flabdirector"].ToString();
				head["ReportType"] = reportType;
				head["LogoPos"] = parm.LogoPos;
				head["HeaderPos"] = parm.HeaderPos;
				head["IntComPos"] = parm.InterpCommPos;
				head["Link"] = 1;
				head["Alais"] = "PainM";
				head["Subject"] = coverParms["subject"];
				head["Comment"] = coverParms["comment"];

				if (coverParms["use_logo"] == "True")
				{
					string LogoPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
						"TorsaLor",
						"ReportCache",
						"logo.png");
					try
					{
						using (FileStream fs = System.IO.File.OpenRead(LogoPath))
						{
							MemoryStream ms = new MemoryStream();
							ms.SetLength(fs.Length);
							fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
							head["FacilityLogo"] = new byte[ms.Length];
							head["FacilityLogo"] = ms.ToArray();
						}
					}
					catch
					{ }
				}

				ds.Tables["Header"].Rows.Add(head);
			}

			DataRow pt = ds.Tables["Patient"].NewRow();
			Patient patient = ph.readBySample(sid);
			if (parm.lastNameFirst)
				pt["PatientName"] = patient.pt_lname.Get() + "," + patient.pt_fname.Get() + " " + patient.pt_mi.Get();
			else
				pt["PatientName"] = patient.pt_fname.Get() + " " + patient.pt_mi.Get() + " " + patient.pt_lname.Get();
			DateTimeHandler dth = new DateTimeHandler();
			pt["PatientDOB"] = dth.convertdbDate2str(patient.pt_dob.Get());
			pt["PatientSex"] = patient.pt_sex.Get();
			pt["PatientMRN"] = patient.pt_mrn.Get();

			pt["PatientComment"] = makeComment(patient.pt_comments.Get(), parm.numPatComments);
			pt["Link"] = 1;
			ds.Tables["Patient"].Rows.Add(pt);

			DataRow samp = ds.Tables["Sample"].NewRow();
			// Takes the patient's first listed sample, so samplist must not be empty.
			Sample sample = patient.samplist[0];
			samp["SampleAccession"] = sample.s_accno.Get();
			PhysicianHelper phh = new PhysicianHelper();
			samp["SampleRequestDoc"] = phh.makePhysicianName(sample.s_orderphysician.Get());
			LocationsHelper lh = new LocationsHelper();
			samp["SampleRequestLoc"] = lh.makeLocation(sample.s_orderlocation.Get());
			Practice phisub = null;
			phisub = phh.makePhyPracticeInfo(sample.s_orderphysician.Get());
			// An empty Practice stands in when no practice info is found, so the fields below are
			// read without null checks.
			if (phisub == null)
				phisub = new Practice();
			samp["PracticeName"] = phisub.practice_Name;
			samp["PracticeAddr"] = phisub.practice_address + Environment.NewLine + phisub.practice_CityStZip;
			samp["SampleOrderDT"] = dth.convertdbDateTime2str(sample.s_dtordered.Get(), false); ;
			samp["SampleCollectedDT"] = dth.convertdbDateTime2str(sample.s_dtcollected.Get(), false); ;
			samp["SampleReceivedDT"] = dth.convertdbDateTime2str(sample.s_dtreceived.Get(), false); ;
			//---This shouldn't be necessary -- should use the time from the report request - but if in fax mode there isn't one
			//-- so deal with it
			DateTime reported = getReportedDateTime(m_devid, sid.Value);
			samp["SampleReportedDT"] = dth.convertdbDateTime2str(reported, false); ;
			samp["SampleComment"] = makeComment(sample.s_comments.Get(), parm.numSampComments);
			samp["SampleType"] = "Urine";
			if (sample.s_fasting.Get())
				samp["SampleFasting"] = "Fasting";
			else
				samp["SampleFasting"] = "Non-Fasting";

			samp["Link"] = 1;
			ds.Tables["Sample"].Rows.Add(samp);

			return ds;
		}

		/// <summary>
		/// A non-empty value wins; otherwise the template stored under key in this.parms is filled
		/// with placeholders; otherwise the result is empty.
		/// </summary>
		private string getDefaultOrValue(string key, string value, Tresults tres, MedicationSection medsection)
		{
			if (!string.IsNullOrEmpty(value))
				return value;
			if (this.parms.ContainsKey(key))
			{
				return parseComment(tres, parms[key], medsection);
			}
			return string.Empty;
		}

		/// <summary>
		/// Result placeholders are filled only when tres is given, and medication placeholders only
		/// when medsection is given; a placeholder whose group is null stays in the text.
		/// </summary>
		private string parseComment(Tresults tres, string comment, MedicationSection medsection)
		{
			//
			// This function is used to place results in a default comment
			//
			if (tres != null)
			{
				//
				// Enter translations for results to comment
				// 
				if (comment.Contains("[ANALYTE]"))
				{
					comment = comment.Replace("[ANALYTE]", tres.result);
				}
				if (comment.Contains("[ACTIVELOW]"))
				{
					// Trailing "ago" is removed and the text trimmed, so a returned "3 days ago"
					// becomes "3 days".
					string map = TestHelper.returnAge(tres.sdrug_dectrnglow, true);
					map = map.Replace("ago", "");
					map = map.Trim();
					comment = comment.Replace("[ACTIVELOW]", map);
				}
				if (comment.Contains("[ACTIVEHIGH]"))
				{
					string dmap = TestHelper.returnAge(tres.sdrug_dectrngHigh, true);
					dmap = dmap.Replace("ago", "");
					dmap = dmap.Trim();
					comment = comment.Replace("[ACTIVEHIGH]", dmap);
				}
				if (comment.Contains("[INTERPRETATION]"))
				{
					comment = comment.Replace("[INTERPRETATION]", tres.interpretation);
				}
			}
			if (medsection != null)
			{
				if (comment.Contains("[MEDICATION]"))
				{
					comment = comment.Replace("[MEDICATION]", medsection.medicationName);
				}
				if (comment.Contains("[ALLANALYTES]"))
				{
					// Joins every result as "name (interpretation)", e.g. "A (pos), B (neg)".
					string ds = string.Empty;
					foreach (var tresults in medsection.results)
					{
						if (ds == string.Empty)
						{
							ds = tresults.result + " (" + tresults.interpretation + ")";
							continue;
						}
						ds += ", " + tresults.result + " (" + tresults.interpretation + ")";
					}
					comment = comment.Replace("[ALLANALYTES]", ds);
				}
			}
			return comment;
		}

		/// <summary>
		/// Joins with "\n"; a null or empty to_ yields value_ alone.
		/// </summary>
		private string AppendString(string to_, string value_)
		{
			if (string.IsNullOrEmpty(to_))
				return value_;
			return to_ + "\n" + value_;
		}
		/// <summary>
		/// Only Final and Interim use devid_. Final also filters by m_otype, and the FinalInquiry
		/// and InterimInquiry branches discard the out type. InterimInquiry reads the field m_Sid
		/// instead of sid_, and review and unlisted types return DateTime.MinValue.
		/// </summary>
		private DateTime getReportedDateTime(int devid_, int sid_)
		{
			DateTime Reported = DateTime.MinValue;
			switch (m_rtype)
			{
				case (RReportType.Final):

					SoutList soutlist = new SoutList();
					return soutlist.GetSoutLastReported(sid_, devid_, m_otype);
				case (RReportType.FinalInquiry):
					SoutList soutlist1 = new SoutList();
					OutType ot = OutType.none;
					return soutlist1.GetLastReported(sid_, out ot);
				case (RReportType.FinalReview):
					return DateTime.MinValue;
				case (RReportType.Interim):
					OoutList ooutlist = new OoutList();
					return ooutlist.GetDevice_Reported(devid_, sid_);
				case (RReportType.InterimInquiry):
					OoutList ooutlist1 = new OoutList();
					OutType ot1 = OutType.none;
					return ooutlist1.GetOoutLastReported(m_Sid, out ot1);
				case (RReportType.InterimReview):
					return DateTime.MinValue;
				default:
					return Reported;
			}
		}

		/// <summary>
		/// Keeps the first linecount lines split on '\n': "a\nb\nc" with 2 gives "a\nb". With fewer
		/// lines than linecount, every line is kept and a trailing "\n" is added, so "a\nb" with 5
		/// gives "a\nb\n". A negative linecount never reaches 0 and keeps everything.
		/// </summary>
		private string makeComment(string comment, int linecount)
		{
			if (linecount == 0)
				return string.Empty;
			if (comment == string.Empty)
				return string.Empty;

			string[] ary = comment.Split(new char[] { '\n' });
			if (ary.Length == 0)
				return string.Empty;

			string ret = string.Empty;
			foreach (string comm in ary)
			{
				ret += comm;
				if (--linecount == 0)
					break;
				ret += "\n";
			}
			return ret;
		}


		/// <summary>
		/// Like the per-row logic in getPatientCum, "I" is dropped from the flag and written back
		/// into dresult. Only TH, D, N, A and C are formatted, no reference range is set, and other
		/// types return a default numericResult.
		/// </summary>
		private numericResult getResultInfo(DResult dresult)
		{
			//
			// The database and flags are stored the same.  Remove the "I" flag from reports
			//
			string refflag = dresult.r_refflag.Get();
			refflag = refflag.Replace("I", "");
			dresult.r_refflag.Set(refflag);

			TestHelper th = new TestHelper();
			numericResult number = new numericResult();
			//
			// Boolean results and Units of Measurement are not test dependent
			// for now all other results are test dependent
			//
			string resType = th.returnResultType((int)dresult.r_type);
			string res = string.Empty;
			switch (resType)
			{
				case "TH":
				case "D":
				case "N":
				case "A":
				case "C":
					number = th.returnDisplayableResult(dresult.r_rsid.Get(), dresult.r_raw.Get(), dresult.r_refflag.Get());
					res = number.sResult;
					break;
				default:
					break;
			}

			return number;
		}



		/// <summary>
		/// Returns the raw critical or abnormal setting string, not FontParams output; matching is
		/// exact and case-sensitive, and any other flag gives an empty string.
		/// </summary>
		private string setFlagKey(string flag_)
		{
			switch (flag_)
			{
				case ("CH"):
				case ("CL"):
					return parm.criticalResults;
				case ("L"):
				case ("H"):
					return parm.abnormalResults;
				default:
					return string.Empty;
			}

		}
	}
}
