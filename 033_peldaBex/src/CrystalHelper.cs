/*
 * Builds Crystal Reports documents for three report kinds: sample, cumulative and billing. Each
 * public entry point loads the .rpt file whose path ReportDataHelper supplies and binds the
 * caller's DataSet. For sample and cumulative reports it also fills the report's parameter fields.
 * Parameter filling runs in a fixed order: initializeParameters first gives every parameter a
 * blank value, then each section queries MySQL into a one-row DataTable whose column aliases equal
 * parameter names, and setParameters copies matching columns into parameters whose first letter
 * names the section. State is shared through fields: crDoc holds the loaded report for the caller,
 * crParamFieldDefinitions the parameter list, and sampleId and the public report strings feed the
 * header queries.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;

namespace peldaBex
{
    public class CrystalHelper
    {
        xLogger          logger = xLogger.Instance;
        SysParms         sysparms = SysParms.Instance;
        GlobalData       globalData = GlobalData.Instance;

        /// <summary>
        /// Recreated by each report entry point; supplies the report file paths and the logo path
        /// used by setupTitle.
        /// </summary>
        ReportDataHelper rdh;
        /// <summary>
        /// Assigned only after a report is loaded; initializeParameters and setParameters iterate
        /// it, so they must not run before that assignment.
        /// </summary>
        ParameterFieldDefinitions crParamFieldDefinitions;
        DataSet ds = new DataSet();
        string reportName = "";
        string currentValue = "";
        string paramName = "";
        string imageFileName = string.Empty;

        public string accno = "";

        /// <summary>
        /// Set by sampleReport and read by getHeaderData to select the one sample row.
        /// </summary>
        int sampleId;

        /// <summary>
        /// The loaded report; every loadReport call replaces it, so the caller reads it after an
        /// entry point returns true.
        /// </summary>
        public ReportDocument crDoc;
        /// <summary>
        /// Copied into hReportType, hReportDT and hcReportDT by both header setups, so the caller
        /// must assign these before calling cumulativeReport or sampleReport.
        /// </summary>
        public string reportType = "";
        public string reportDT = "";
        public string creportDT = "";

        public CrystalHelper()
        {

        }//class constructor
        /// <summary>
        /// Loads the cumulative report, binds crds, and fills title and header parameters for the
        /// patient whose MRN is pid, with dtHeader supplying extra header values. Returns false if
        /// the report file does not load or no patient row is found.
        /// </summary>
        public bool cumulativeReport(string pid, DataSet crds, DataTable dtHeader)
        {
            rdh = new ReportDataHelper();
            reportName = rdh.CumReportPath();
            if (!loadReport(reportName))
                return false;
            // A binding failure is only logged; the report still goes on to parameter setup.
            try { crDoc.SetDataSource(crds); }
            catch (Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "CrystalHelper-SetDataSrc", ex.Message.ToString()); }
            crParamFieldDefinitions = crDoc.DataDefinition.ParameterFields;      //get the Parameters
            initializeParameters();
            if (!setupTitle()) return false;
            if (!setupCumulativeHeader(dtHeader,pid)) return false;
            return true;
        }//cumulativeReport
        /// <summary>
        /// Only loads the report and binds data; no parameters are filled for this report.
        /// </summary>
        public bool billingReport(DataSet crds)
        {
            rdh = new ReportDataHelper();
            reportName = rdh.BillingReportPath();

            if (!loadReport(reportName))
                return false;

            try { crDoc.SetDataSource(crds); }
            catch (Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "CrystalHelper-SetDataSrc", ex.Message.ToString()); }

            return true;
        }//billingReport

        /// <summary>
        /// Stores sid before anything else because getHeaderData reads sampleId; returns false if
        /// loading fails or any section setup fails.
        /// </summary>
        public bool sampleReport(int sid, DataSet crds)
        {
            sampleId = sid;
            rdh = new ReportDataHelper();
            reportName = rdh.SampleReportPath();

            if (!loadReport(reportName)) 
                return false;

            try { crDoc.SetDataSource(crds); }
            catch(Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "CrystalHelper-SetDataSrc", ex.Message.ToString()); }

            crParamFieldDefinitions = crDoc.DataDefinition.ParameterFields;      //get the Parameters
            initializeParameters();
            return processSections();
        }//sampleReport
        /// <summary>
        /// Stops at the first section that fails, so later sections keep the blank values from
        /// initializeParameters.
        /// </summary>
        private bool processSections()
        {
            if (!setupTitle()) return false;
            if (!setupHeader()) return false;
            if (!setupFooter()) return false;
            if (!setupSignature()) return false;

            return true;
        }//processSections
        /// <summary>
        /// Only CrystalReportsException is turned into false; any other exception from Load reaches
        /// the caller.
        /// </summary>
        private bool loadReport(string reportName)
        {
            crDoc = new ReportDocument();

            try { crDoc.Load(reportName); }
            catch (CrystalReportsException)
            { return false; }
            return true;
        }//loadReport
        /// <summary>
        /// Only the first facilities row is used. If the query fails, getTitleData leaves an empty
        /// table and the title parameters stay blank, while this method still returns true.
        /// </summary>
        private bool setupTitle()
        {
            DataTable dt = new DataTable();
            if (!getTitleData(out dt)) return false;
            if (dt.Rows.Count != 0)
            {
                string filePath = rdh.LogoPath();
                // The logo path travels as the tLogo parameter value, added as an extra column so
                // setParameters treats it like the queried fields.
                dt.Columns.Add("tLogo", typeof(string));
                dt.Rows[0]["tLogo"] = filePath;
                setParameters("t", dt,0);
            }
            return true;
        }//setupTitle
        private bool getTitleData(out DataTable dt)
        {
            dt = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select fname as tFacilityName, faddr1 as tFacilityAddr1, faddr2 as tFacilityAddr2, fcity as tFacilityCity,fstate as tFacilityState, fzip as tFacilityZip, fphone as tFacilityPhone,fmedicaldir as tFacilityMedDir,flabdirector as tFacilityLabDir From facilities";
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "CrystalHelper-Title", ex.Message.ToString()); }
            finally { if (dbSQL != null) dbSQL.Disconnect(); }
            return true;
        }//getTitleData

        /// <summary>
        /// Needs dtHeader to hold at least one row and no column whose name is already in dt;
        /// otherwise Rows[0] or Columns.Add throws.
        /// </summary>
        private bool setupCumulativeHeader(DataTable dtHeader,string pid)
        {
            DataTable dt = new DataTable();
            // getCumulativeHeaderData returns true even when its query failed, so an empty table
            // here is what signals a missing patient.
            if (!getCumulativeHeaderData(pid, out dt) || dt.Rows.Count == 0) return false;
            dt.Columns.Add("hReportType");
            dt.Columns.Add("hReportDT");
            dt.Columns.Add("hcReportDT");
            dt.Rows[0]["hReportType"] = reportType.ToString();
            dt.Rows[0]["hReportDT"] = reportDT;
            dt.Rows[0]["hcReportDT"] = creportDT;

            // Each dtHeader column becomes a string column holding its first-row value, so callers
            // can feed any h-prefixed parameter without changing the query.
            foreach(DataColumn dc in dtHeader.Columns)
            {
                dt.Columns.Add(dc.ColumnName, typeof(string));
                dt.Rows[0][dc.ColumnName] = dtHeader.Rows[0][dc.ColumnName];
            }
            setParameters("h", dt, 0);
            return true;
        }//setupCumulativeHeader
        private bool getCumulativeHeaderData(string pid, out DataTable dt)
        {
            DateTimeHandler dth = new DateTimeHandler();
            dt = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // Column aliases are the report parameter names; pt_dob keeps its raw name because
                // it is converted into hPatientDOB below. pid is escaped before being placed in
                // the quoted literal.
                string query = string.Format("SELECT pt_mrn as hPatientMRN,Concat(pt_fname,',',pt_lname,' ',pt_mi) as hPatientName,pt_sex as hPatientSex, pt_dob,(SELECT loc_name FROM locations WHERE loc_id = pt_primarylocation) as hPatientLocation,(SELECT CONCAT(doc_prefix,' ',doc_fname,' ',doc_lname,' ',doc_suffix) FROM physicians WHERE doc_id = pt_primaryphysician) as hPatientPhysician FROM patient WHERE pt_mrn = '{0}'", MySql.Data.MySqlClient.MySqlHelper.EscapeString(pid));
                dt = dbSQL.dtQuery(query);

                dt.Columns.Add("hPatientDOB", typeof(string));
                // With no matching patient, Rows[0] throws; the exception is logged and the
                // zero-row table is returned with true.
                DataRow dr = dt.Rows[0];
                dr["hPatientDOB"] = dth.convertdbDate2str(dr["pt_dob"]);
            }
            catch (Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "CrystalHelper-Header", ex.Message.ToString()); }
            finally { if (dbSQL != null) dbSQL.Disconnect(); }
            return true;
        }//getCumulativeHeaderData

        private bool setupHeader()
        {
            DataTable dt = new DataTable();
            if (!getHeaderData(out dt)) return false;
            DateTimeHandler dth = new DateTimeHandler();
            dt.Columns.Add("hReportType");
            dt.Columns.Add("hReportDT");
            dt.Columns.Add("hcReportDT");
            dt.Rows[0]["hReportType"] = reportType.ToString();
            dt.Rows[0]["hReportDT"] = reportDT;
            dt.Rows[0]["hcReportDT"] = creportDT;
            setParameters("h", dt,0);
            return true;
        }//setupHeader
        private bool getHeaderData(out DataTable dt)
        {
            DateTimeHandler dth = new DateTimeHandler();
            dt = new DataTable();
            MySQLHelper dbSQL = null;
            try { 
                dbSQL = new MySQLHelper();
                // Joins patient to visit to samples and filters on sampleId; the raw date columns
                // are reformatted into the hAccession date columns below.
                string query = string.Format("SELECT pt_mrn as hPatientMRN,Concat(pt_fname,',',pt_lname,' ',pt_mi) as hPatientName,pt_sex as hPatientSex, pt_dob,s_accno as hAccessionNumber,s_dtordered ,s_dtcollected ,s_dtreceived,(SELECT loc_name FROM locations WHERE loc_id = s_orderlocation) as hAccessionRequestFacility,(SELECT CONCAT(doc_prefix,' ',doc_fname,' ',doc_lname,' ',doc_suffix) FROM physicians WHERE doc_id = s_orderphysician) as hAccessionRequestPhysician FROM patient LEFT JOIN visit ON v_ptmrn = pt_mrn LEFT JOIN samples ON s_visit = v_id WHERE s_id = {0}", sampleId);
                dt = dbSQL.dtQuery(query);

                dt.Columns.Add("hPatientDOB", typeof(string));
                dt.Columns.Add("hAccessionOrderDT", typeof(string));
                dt.Columns.Add("hAccessionCollectedDT", typeof(string));
                dt.Columns.Add("hAccessionReceivedDT", typeof(string));
                DataRow dr = dt.Rows[0];
                dr["hPatientDOB"] = dth.convertdbDate2str(dr["pt_dob"]);
                dr["hAccessionOrderDT"] = dth.convertdbDateTime2str(dr["s_dtordered"], false);
                dr["hAccessionCollectedDT"] = dth.convertdbDateTime2str(dr["s_dtcollected"], false);
                dr["hAccessionReceivedDT"] = dth.convertdbDateTime2str(dr["s_dtreceived"], false);
            }
            catch (Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "CrystalHelper-Header", ex.Message.ToString()); return false; }
            finally { if (dbSQL != null) dbSQL.Disconnect(); }
            return true;
        }//getHeaderData
        
        private bool setupFooter()
        {
            DataTable dt = new DataTable();
            if (dt.Rows.Count == 0) return true;
            setParameters("f", dt,0);
            return true;
        }//setupFooter
        private bool setupSignature()
        {
            DataTable dt = new DataTable();

            if (dt.Rows.Count == 0) return true;
            setParameters("s", dt,0);
            return true;
        }//setupSignature

        /// <summary>
        /// Matches by the first character of the parameter name. For example, pType "h" selects
        /// hPatientName, which takes dt.Rows[row]["hPatientName"] when dt has that column.
        /// Parameters without a matching column keep their current value, and empty text becomes a
        /// single space.
        /// </summary>
        private void setParameters(string pType, DataTable dt, int row)
        {
            if (pType == "x")
                return;
            foreach (ParameterFieldDefinition pfd in crParamFieldDefinitions)
            {
                currentValue = "";
                paramName = pfd.ParameterFieldName;
                if (paramName.Substring(0, 1) != pType)
                    continue;
                if (dt.Columns.Contains(paramName))
                {
                    currentValue = dt.Rows[row][paramName].ToString();
                    if (currentValue == string.Empty)
                        currentValue = " ";
                    ParameterDiscreteValue discreteValue = new ParameterDiscreteValue();
                    discreteValue.Value = currentValue;
                    ParameterValues currentValues = new ParameterValues();
                    currentValues.Add(discreteValue);
                    pfd.ApplyCurrentValues(currentValues);
                }
            }
            return;
        }//setParameters
        /// <summary>
        /// Appends a one-space value to every parameter's current values, so each parameter has a
        /// value even when no section later supplies one.
        /// </summary>
        private void initializeParameters()
        {
            foreach (ParameterFieldDefinition pfd in crParamFieldDefinitions)
            {
                ParameterDiscreteValue discreteValue = new ParameterDiscreteValue();
                discreteValue.Value = " ";
                ParameterValues currentValues = pfd.CurrentValues;
                currentValues.Add(discreteValue);
                pfd.ApplyCurrentValues(currentValues);
            }
            return;
        }//initializeParameters
    }//class CrystalHelper
}
