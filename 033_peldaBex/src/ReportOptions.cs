/*
 * Converts report display settings between a ReportOptionParms object and system parameter rows
 * held by the SysParms singleton. writeReportOptions packs the layout choices into one delimited
 * string under the report-options key, with '|' between five segments and '~' between fields
 * inside a segment. Flags, footers and include settings go into separate typed parameters through
 * addOrUpdateParam. readReportOptions splits that string back at the same positions: it starts
 * from the ReportOptionParms defaults, changes only the fields it finds and recognises, and then
 * reads the separate parameters with fallback defaults. The segment order written and the index
 * constants used for reading must stay in step.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;


namespace peldaBex
{
    // used to get and set all the parms for the report options
    public class ReportOptionParms
    {
         // patient options
        public bool lastNameFirst = true;
        /// <summary>
        /// These defaults of 99 remain when the stored comment counts cannot be parsed as integers.
        /// </summary>
        public int numPatComments = 99;
        public int numSampComments = 99;
        
         // sample option
        public bool useLogo = false;
        public bool testSampleType = false;

        // body options
        public eRoReportTech bodyTech=eRoReportTech.Result;
        public bool testVerifiedDT = true;
        public bool useShading = true;

        // header options
        public string LogoPos = "UL";
        /// <summary>
        /// Stored verbatim in the header segment, so these values must not contain '~' or '|'.
        /// </summary>
        public string HeaderPos = "CTR";

        public string InterpCommPos = "Value";

		// panic value flags
        public string criticalResults = string.Empty;
        public string abnormalResults = string.Empty;
        public string screenFlags = string.Empty;
        /// <summary>
        /// Saved as an int parameter; readReportOptions replaces it only when that parameter
        /// exists.
        /// </summary>
        public int baseReportType = 1;

        public string BaseFooter = string.Empty;
        public string ThresholdFooter = string.Empty;
        public string drugFooter = string.Empty;
        public string SignatureFooter = string.Empty;
        public string SendoutFooter = string.Empty;

        /// <summary>
        /// Saved and read back as int parameters, falling back to 0 when missing.
        /// </summary>
        public int baseFooterInclude = 0;
        public int ThresholdFooterInclude = 0;
        public int drugFooterInclude = 0;
        public int SignatureFooterInclude = 0;

        public bool reportPractice = false;

        // report type
        public string TypeofReport = eTypeOfReport.eTypeOfSample;
    }

    /// <summary>
    /// String names for report types; writeReportOptions stores them as the digits 0 to 3, and
    /// readReportOptions maps those digits back.
    /// </summary>
    public class eTypeOfReport
    {
        public const string eTypeOfSample = "Sample";
        public const string eTypeOfDrug = "Drug";
        public const string eTypeOfCombo = "Combo";
        public const string eTypeOfPainManagement = "PM";
    }
    public class ReportOptions
    {
        private SysParms sysparms = SysParms.Instance;

        /// <summary>
        /// Positions of the '|'-separated segments in the stored options string, in the same order
        /// writeReportOptions appends them.
        /// </summary>
        private const int PatientOptions = 0;
        private const int SampleOptions = 1;
        private const int BodyOptions = 2;
        private const int HeaderOptions = 3;
        private const int ReportType = 4;

        /// <summary> write values to database </summary>
        public void writeReportOptions(ReportOptionParms params_)
         {
            
             // patient options
             StringBuilder sb = new StringBuilder();
             // Worked example with the defaults: the full string becomes
             // "0~99|99|2~1~1~2~0|0~UL~CTR|0". Here 0 means last name first.
             if (params_.lastNameFirst) sb.Append("0~");
             else sb.Append("1~");
             // The '|' after the patient count closes segment 0, so the sample comment count alone
             // forms segment 1.
             sb.Append(params_.numPatComments.ToString() + "|");
             sb.Append(params_.numSampComments.ToString() + "|");
             
             // body options
             switch(params_.bodyTech)
             {
                 case eRoReportTech.None:
                     sb.Append("0~");
                     break;
                 case eRoReportTech.Test:
                     sb.Append("1~");
                     break;
                 case eRoReportTech.Result:
                     sb.Append("2~");
                     break;
             }
             if (params_.testVerifiedDT) sb.Append("1~");
             else sb.Append("0~");
             
             if (params_.useShading) sb.Append("1");
             else sb.Append("0");

             // The interpretation position and the sample-type flag each carry their own leading
             // '~', because shading was appended without a trailing one.
             switch (params_.InterpCommPos)
             {
                 case "Test":
                     sb.Append("~0");
                     break;
                 case "Result":
                     sb.Append("~1");
                     break;
                 case "Value":
                     sb.Append("~2");
                     break;
             }

             if (params_.testSampleType) sb.Append("~1");
             else sb.Append("~0");

             sb.Append("|");

             // header options
            if (params_.useLogo) sb.Append("1~");
            else sb.Append("0~");
            sb.Append(params_.LogoPos + "~");
            sb.Append(params_.HeaderPos);
            sb.Append("|");
             
            // type of report
             switch (params_.TypeofReport)
             {
                 // A TypeofReport outside the four constants appends nothing and leaves the last
                 // segment empty, which reads back as the Sample default.
                 case eTypeOfReport.eTypeOfSample:
                     sb.Append("0");
                     break;
                 case eTypeOfReport.eTypeOfDrug:
                     sb.Append("1");
                     break;
                 case eTypeOfReport.eTypeOfCombo:
                     sb.Append("2");
                     break;
                 case eTypeOfReport.eTypeOfPainManagement:
                     sb.Append("3");
                     break;
             }

             // handle report portion
            Parms reportOptions = sysparms.getParms(sysparms.SYSReportOptions);
            reportOptions.sys_string.Set(sb.ToString());
            sysparms.updateParms(reportOptions);
            
             
             // sample panic value flags
             addOrUpdateParam(sysparms.SYSReportCriticalFlags, params_.criticalResults);
             addOrUpdateParam(sysparms.SysReportAbnormalFlags, params_.abnormalResults);
             addOrUpdateParam(sysparms.SysReportScreenFlags, params_.screenFlags);

            // normally sample based - but could be drug
             addOrUpdateParam(sysparms.SysBaseReport, params_.baseReportType);
             // foot notes
            addOrUpdateParam(sysparms.SysBaseFooter, params_.BaseFooter);
            addOrUpdateParam(sysparms.SysBaseInclude, params_.baseFooterInclude);
            addOrUpdateParam(sysparms.SysThFooter, params_.ThresholdFooter);
            addOrUpdateParam(sysparms.SysThIncluder, params_.ThresholdFooterInclude);
            addOrUpdateParam(sysparms.SysDrugFooter, params_.drugFooter);
            addOrUpdateParam(sysparms.SysDrugInclude, params_.drugFooterInclude);
            addOrUpdateParam(sysparms.SysSendFooter, params_.SendoutFooter);
            addOrUpdateParam(sysparms.SysSignatureFooter, params_.SignatureFooter);
            addOrUpdateParam(sysparms.SysSignatureInclude, params_.SignatureFooterInclude);

             // Drug options
            addOrUpdateParam(sysparms.SysReportPractice, params_.reportPractice);

            Parms abc = sysparms.getParms(sysparms.SysBaseReport);
         }

        
        /// <summary> update parm value  </summary>
        private void addOrUpdateParam(string key, object value)
        {
            // Starts by assuming the key exists; a missing key switches to building a new Parms
            // and writing it instead of updating.
            bool update = true;
            Parms sysParm = sysparms.getParms(key);
            if (sysParm == null)            
            {
                update = false;
                sysParm = new Parms();
                sysParm.sys_key.Set(key);
            }

            // Dispatches on the exact runtime type: string, int, bool and decimal each go to their
            // own column, and any other type, such as an enum or long, throws. A null value fails
            // at GetType.
            if (value.GetType() == typeof(string)) sysParm.sys_string.Set(value);
            else if (value.GetType() == typeof(int)) sysParm.sys_int.Set(value);
            else if (value.GetType() == typeof(bool)) sysParm.sys_bool.Set(value);
            else if (value.GetType() == typeof(decimal)) sysParm.sys_decimal.Set(value);
            else throw new Exception("Invalid value type");

            if (update) sysparms.updateParms(sysParm);
            else sysparms.writeParms(sysParm);
        }
               
        /// <summary> return string value if exists or default passed in otherwise  </summary>
        public string getParamString(string key, string default_ = "")
        {
            Parms sysParm = sysparms.getParms(key);
            if (sysParm == null) return default_;
            return sysParm.sys_string.Get();
        }

        /// <summary> return int value if exists or default passed in otherwise  </summary>
        public int getParamInt(string key, int default_ = 0)
        {
            Parms sysParm = sysparms.getParms(key);
            if (sysParm == null) return default_;
            // A row whose int column is null also yields the default.
            if (sysParm.sys_int.Get() == null) return default_;
            return sysParm.sys_int.Get().Value;
        }

        /// <summary> return bool value if exists or default passed in otherwise  </summary>
        public bool getParamBool(string key, bool default_ = false)
        {
            Parms sysParm = sysparms.getParms(key);
            if (sysParm == null) return default_;
            // Returns true only when the stored bool is true; a null or false column gives false,
            // so default_ applies only when the row itself is missing.
            if (sysParm.sys_bool.Get() == true) return true;

            return false;           
        }

        public ReportOptionParms readReportOptions()
        {
            ReportOptionParms rparms = new ReportOptionParms();
            Parms rabnormalParm;
            Parms rcriticalParm;
            Parms rscreenParm;

            Parms reportOptions = sysparms.getParms(sysparms.SYSReportOptions);

            // From here on, segments and fields are read by fixed position.
            string trimmed = reportOptions.sys_string.Get();

            string[] reportOptionSegments = trimmed.Split('|');

            // patient options
            string[] patOptions = reportOptionSegments[PatientOptions].Split('~');
            // Any value other than "0" turns lastNameFirst off, matching writeReportOptions, which
            // writes 0 for last name first.
            if (patOptions[0] != "0")
            {
                rparms.lastNameFirst = false;
            }
            int temp = 0;
            // A failed parse leaves the default of 99 in place.
            if (int.TryParse(patOptions[1], out temp))
            {
                rparms.numPatComments = temp;
            }
            // sample options 
            string[] sampOptions = reportOptionSegments[SampleOptions].Split('~');
            if (int.TryParse(sampOptions[0], out temp))
            {
                rparms.numSampComments = temp;
            }

            // body options
            string[] bodyOptions = reportOptionSegments[BodyOptions].Split('~');
            switch (bodyOptions[0])
            {
                case "0":
                    rparms.bodyTech = eRoReportTech.None;
                    break;
                case "1":
                    rparms.bodyTech = eRoReportTech.Test;
                    break;
                case "2":
                    rparms.bodyTech = eRoReportTech.Result;
                    break;
            }
            switch (bodyOptions[1])
            {
                case "0":
                    rparms.testVerifiedDT = false;
                    break;
                case "1":
                    rparms.testVerifiedDT = true;
                    break;
            }

            switch (bodyOptions[2])
            {
                case "0":
                    rparms.useShading = false;
                    break;
                case "1":
                    rparms.useShading = true;
                    break;
            }

            // The later body fields are guarded by length checks, so a stored string with fewer
            // fields keeps the ReportOptionParms defaults for them.
            if (bodyOptions.Length > 3)
            {
                switch (bodyOptions[3])
                {
                    case "0":
                        rparms.InterpCommPos = "Test";
                        break;
                    case "1":
                        rparms.InterpCommPos = "Result";
                        break;
                    case "2":
                        rparms.InterpCommPos = "Value";
                        break;
                }
            }
            if (bodyOptions.Length > 4)
            {
                switch (bodyOptions[4])
                {
                    case "0":
                        rparms.testSampleType = false;
                        break;
                    case "1":
                        rparms.testSampleType = true;
                        break;
                }
            }
            // The header and report-type segments are optional in the same way; without them
            // useLogo, LogoPos, HeaderPos and TypeofReport keep their defaults.
            if (reportOptionSegments.Length > 3)
            {
                // header options
                string[] headerOptions = reportOptionSegments[HeaderOptions].Split('~');
                switch (headerOptions[0])
                {
                    case "0":
                        rparms.useLogo = false;
                        break;
                    case "1":
                        rparms.useLogo = true;
                        break;
                }

                rparms.LogoPos = headerOptions[1];
                rparms.HeaderPos = headerOptions[2];
            }
            
			Parms baseReport = sysparms.getParms(sysparms.SysBaseReport);
            if (baseReport != null)
            {
                rparms.baseReportType = baseReport.sys_int.Get().Value;
            }

            if (reportOptionSegments.Length > 4)
            {
                switch (reportOptionSegments[ReportType])
                {
                    case "0":
                        rparms.TypeofReport = eTypeOfReport.eTypeOfSample;
                        break;
                    case "1":
                        rparms.TypeofReport = eTypeOfReport.eTypeOfDrug;
                        break;
                    case "2":
                        rparms.TypeofReport = eTypeOfReport.eTypeOfCombo;
                        break;
                    case "3":
                        rparms.TypeofReport = eTypeOfReport.eTypeOfPainManagement;
                        break;
                }
            }
            // handle sample criticalFlags
            rcriticalParm = sysparms.getParms(sysparms.SYSReportCriticalFlags);
            // Missing flag parameters fall back to empty strings.
            if (rcriticalParm != null)
            {
                rparms.criticalResults = rcriticalParm.sys_string.Get();
            }
            else rparms.criticalResults = string.Empty;

            // handle panic flags
            rabnormalParm = sysparms.getParms(sysparms.SysReportAbnormalFlags);
            if (rabnormalParm != null)
            {
                rparms.abnormalResults = rabnormalParm.sys_string.Get();
            }
            else rparms.abnormalResults = string.Empty;

            // handle screen flags
            rscreenParm = sysparms.getParms(sysparms.SysReportScreenFlags);
            if (rscreenParm != null)
            {
                rparms.screenFlags = rscreenParm.sys_string.Get();
            }
            else rparms.screenFlags = string.Empty;

            // handle footnotes
            rparms.BaseFooter = getParamString(sysparms.SysBaseFooter, "");
            // Footer texts and include settings fall back to the same values ReportOptionParms
            // starts with, empty text and 0.
            rparms.baseFooterInclude = getParamInt(sysparms.SysBaseInclude, 0);
            rparms.ThresholdFooter = getParamString(sysparms.SysThFooter, "");
            rparms.ThresholdFooterInclude = getParamInt(sysparms.SysThIncluder, 0);
            rparms.drugFooter = getParamString(sysparms.SysDrugFooter, "");
            rparms.drugFooterInclude = getParamInt(sysparms.SysDrugInclude, 0);
            rparms.SendoutFooter = getParamString(sysparms.SysSendFooter, "");
            rparms.SignatureFooter = getParamString(sysparms.SysSignatureFooter, "");
            rparms.SignatureFooterInclude = getParamInt(sysparms.SysSignatureInclude, 0);
            

            rparms.reportPractice = getParamBool(sysparms.SysReportPractice, false);

            return rparms;

        }
    }
}
