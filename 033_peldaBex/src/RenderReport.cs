/*
 * Produces a PDF of the fax validation sheet as a byte array, using a Crystal Reports template
 * filled with a dataset from fax_Validation. The constructor loads report options and creates the
 * parameter, device and file helpers the rendering uses. renderFaxValidation reads the "fax_cover"
 * system parameters into a field, builds the dataset, loads the template, exports it to PDF and
 * returns the bytes through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using xEngine.Framework;
using xEngine.Connector.ServerSocket;

namespace peldaBex
{
    public partial class RenderReport
    {
        private ReportOptions roh;
        private ReportOptionParms parm;
        private OutputHelper oph;
        private ParamHelper parmh;
        private xDeviceHelper dh;

        private xParamDictionary parms;
        private xParamDictionary xlReportParams;
        private xParamDictionary coverParms;
        private ParamSysHelper psh;
        private APFileIO apfileio;
        private PdfCreator pdfc;
        private ComboSamplePM comboReport;
        private xLogger logger = xLogger.Instance;
        private SysParms sysparms = SysParms.Instance;

        private List<Medications> m_Medication = new List<Medications>();

        private int m_Sid;
        private bool m_BwOnly;
        private Patient m_Patient;
        private Sample m_Sample;
        private int m_devid;
        private OutType m_otype;
        private bool useFinalOnly;
        private RReportType m_rtype;

        /// <summary>
        /// Initializes report rendering dependencies.
        /// </summary>
        public RenderReport()
        {
            roh = new ReportOptions();
            // Report options are read once here, so every render from this instance uses the same
            // settings.
            parm = roh.readReportOptions();
            oph = new OutputHelper(string.Empty, null);
            apfileio = new APFileIO((Logger)null);
            pdfc = new PdfCreator();
            parmh = new ParamHelper();
            psh = new ParamSysHelper();
            dh = new xDeviceHelper();
        }

        /// <summary>
        /// Renders the fax cover sheet as PDF bytes.
        /// </summary>
	    public byte[] renderFaxValidation(Object phyloc)
	    {
	        // Stored in a field rather than a local, and set before fax_Validation runs.
	        coverParms = psh.readParamSys("fax_cover");

	        Reporting.FaxValidation dset = fax_Validation(phyloc);
	        // A null dataset skips rendering, and the method returns null.
	        if (dset != null)
	        {
	            ReportDocument doc = new ReportDocument();
	            string path = psh.readParamReport("fax_validation");

	            try
	            {
	                doc.Load(path);
	            }
	            catch (Exception e)
	            {
	                // A template that fails to load shows a dialog and returns null, the same
	                // result as a missing dataset.
	                MessageBox.Show("Fax Cover Sheet error " + e.Message + ", " + e.StackTrace);
	                return null;
	            }

	            doc.SetDataSource(dset);
	            // The export must happen before Close.
	            Stream stream = doc.ExportToStream(ExportFormatType.PortableDocFormat);
	            doc.Close();

	            // The PDF stream goes to a temporary "pdf" file, which is read back into bytes and
	            // then deleted.
	            APFileIO.FileInfo fp = apfileio.StreamToFile(stream, "pdf");
	            byte[] bytes = apfileio.FileToByte(fp.fullFile);
	            apfileio.DeleteFile(fp.fullFile);
	            return bytes;
	        }

	        return null;
	    }
	}
}
