/*
 * Keeps a local file cache of report templates and images that are stored as byte blobs in the
 * database's reports table, keyed by a numeric item type. Path lookups first check the cache
 * folder. When the file is absent, they query the reports table, write the blob to disk and return
 * the path. Several lookups only check the cache and never touch the database. The save methods go
 * the other way: they read a local file into memory and insert or update the matching reports row.
 * Each database operation opens its own MySQLHelper and disconnects it in a finally block, while
 * setReportHeader separately fills a report header row from the facilities table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.IO;

namespace peldaBex
{
    public class ReportDataHelper
    {
        /// <summary>
        /// Shared logger instance; the catch blocks in this class report database and file errors
        /// through it instead of rethrowing.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        /// <summary>
        /// Cache folder for report files and images; set once in the constructor and joined with a
        /// backslash and a file name by each path method.
        /// </summary>
        private string thispath;
        /// <summary>
        /// Maps each report type to the file name used for its cached copy. Only returnItemPath
        /// reads it, and a type missing from it makes the indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ReportDataType, string> theseReports = new Dictionary<ReportDataType, string>();
        public ReportDataHelper()
        {
            // The cache sits under the machine-wide common application data folder, so all users
            // of the machine share the same cached files.
            thispath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TorsaLor\\ReportCache";

            // Dictionary.Add throws on a repeated key, so each ReportDataType may appear only once
            // in this list.
            theseReports.Add(ReportDataType.None, "none");
            theseReports.Add(ReportDataType.Logo, "logo.jpg");
            theseReports.Add(ReportDataType.Signature, "signature.jpg");
            theseReports.Add(ReportDataType.SampleReport, "samplereport.rpt");
            theseReports.Add(ReportDataType.CumReport, "cumreport.rpt");
            theseReports.Add(ReportDataType.BillingReport, "billingreport.rpt");
            theseReports.Add(ReportDataType.DailyLog, "dailylog.rpt");
            theseReports.Add(ReportDataType.Incomplete, "incompleteReport.rpt");
            theseReports.Add(ReportDataType.AbnormalbyDoc, "abnormalbydoc.rpt");
            theseReports.Add(ReportDataType.AbnormalByLoc, "abnormalbyloc.rpt");
            theseReports.Add(ReportDataType.TestTally, "TestTally.rpt");
            theseReports.Add(ReportDataType.QCCond, "QCCond.rpt");
            theseReports.Add(ReportDataType.QCTab, "QCTabular.rpt");
            theseReports.Add(ReportDataType.QCGraph, "QCGraphic.rpt");
            theseReports.Add(ReportDataType.QCBoth, "QCBothPortrait.rpt");
            theseReports.Add(ReportDataType.SampReportNew, "SampReportNew.rpt");
            theseReports.Add(ReportDataType.TestList, "TestListReport.rpt");
            theseReports.Add(ReportDataType.Worklist_Sample, "Worklist_Sample.rpt");
            theseReports.Add(ReportDataType.Worklist_QCSample, "Worklist_QCSample.rpt");
            theseReports.Add(ReportDataType.Worklist_Results, "Worklist_Results.rpt");
            theseReports.Add(ReportDataType.Worklist_QCResults, "Worklist_QCResults.rpt");
            theseReports.Add(ReportDataType.ComboReport, "ComboSampleReport.rpt");
            theseReports.Add(ReportDataType.DrugReport, "SampReportDrug.rpt");
            theseReports.Add(ReportDataType.PainManagement, "PMReport.rpt");
            theseReports.Add(ReportDataType.ComboSamplePM, "ComboSamplePM.rpt");
            theseReports.Add(ReportDataType.ResultList, "ResultListReport.rpt");
            theseReports.Add(ReportDataType.Relationship, "RelationshipReport.rpt");
            theseReports.Add(ReportDataType.MetaboliteSummary, "MetaboliteSummary.rpt");
            theseReports.Add(ReportDataType.ParentBy, "ParentByReport.rpt");
            theseReports.Add(ReportDataType.SampleCollection, "SampleCollections.rpt");
        }

        /// <summary>
        /// Copies facility contact fields from the first row of the facilities table into hrow, and
        /// when a search is given adds a DateRange text built from its start and end. hrow must
        /// already have columns with these names, because DataRow indexers throw for unknown
        /// columns.
        /// </summary>
        public void setReportHeader(DataRow hrow, SEARCH sr_)
        {
            DateTimeHandler dth = new DateTimeHandler();

            string qry_ = "Select * From facilities";
            DataTable dtfac = new DataTable();

            PatientHelper ptHelp = new PatientHelper();
            string ptdtStart = string.Empty;
            string ptdtEnd = string.Empty;

            // All facilities rows are fetched but only the first is used; with no rows the header
            // row is left untouched.
            dtfac = ptHelp.genericDtQuery(qry_);


            if (sr_ != null) {
                // Each bound becomes the date text, a space, then the time text, so DateRange
                // reads like "From <start date> <start time> through <end date> <end time>".
                ptdtStart = dth.convertdbDate2str(sr_.start.Get()) + " " + dth.convertdbTime2str(sr_.start.Get(), false);
                ptdtEnd = dth.convertdbDate2str(sr_.end.Get()) + " " + dth.convertdbTime2str(sr_.end.Get(), false);
            }

            if (dtfac.Rows.Count != 0) {
                DataRow drfac = dtfac.Rows[0];
                hrow["fname"] = drfac["fname"];
                hrow["faddr1"] = drfac["faddr1"];
                hrow["faddr2"] = drfac["faddr2"];
                hrow["fcity"] = drfac["fcity"];
                hrow["fstate"] = drfac["fstate"];
                hrow["fzip"] = drfac["fzip"];
                hrow["fphone"] = drfac["fphone"];
                hrow["femail"] = drfac["femail"];
                // DateRange is written only inside the facility branch, so an empty facilities
                // table leaves it unset even when a search was passed.
                if (sr_ != null)
                        hrow["DateRange"] = "From " + ptdtStart + " through " + ptdtEnd;
            }
        }

        /** get path of the selected report type  */
        public string returnItemPath(ReportDataType dType)
        {
            // Looks up the cache file name for dType and hands both to getPath; for example
            // CumReport resolves to cumreport.rpt inside the cache folder.
            return getPath(dType, theseReports[dType]);
        }
        /** return the path of the dtype specified or create the file and return the path  */
        private string getPath(ReportDataType dType, string rpt)
        {
            MySQLHelper dbSQL = null;
            // The cache is checked before any database work, so an existing cached file is
            // returned as is. Deleting it makes the next call copy the blob from the database
            // again.
            string fullpath = thispath + "\\" + rpt;



            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            // Cleared so that a query returning no rows yields an empty string rather than a path
            // to a file that was never written.
            fullpath = string.Empty;

            // get data from database and create file and return path
            byte[] img;
            DataTable dtItem = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                // itemType is compared with the enum's integer value, so the enum's numeric values
                // must match the rows written by the save methods.
                string qry = string.Format("Select item From reports Where itemType={0}", (int)dType);
                dtItem = dbSQL.dtQuery(qry);

                // Every row writes to the same path with FileMode.Create, which truncates, so if
                // several rows share the item type the last row's bytes are what remains on disk.
                foreach (DataRow dr in dtItem.Rows)
                {
                    fullpath = string.Format("{0}\\{1}", thispath, rpt);
                    // The item column is cast straight to byte[]; a DBNull value makes the cast
                    // throw, which is handled by the catch below.
                    img = (byte[])dr["item"];
                    System.IO.FileStream fs = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    fs.Write(img, 0, img.Length);
                    fs.Close();

                }
                // Returns from inside the try; the finally block still runs and disconnects before
                // control leaves the method.
                return fullpath;

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The method then falls through and returns
                // whatever fullpath held when the exception occurred, which is empty if it came
                // before the first row's path was set.
                logger.logEvnt(xLogger.ErrorType.Database, "ReportDataHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return fullpath;
        }

        /** return the path of the report if it is in the local cache - empty otherwise  */
        public string SampleReportNewPath()
        {
            // Cache-only lookup: unlike getPath it never queries the database, so it returns an
            // empty string until the file has been placed in the cache folder some other way.
            string fullpath = thispath + "\\SampReportNew.rpt";

            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            return string.Empty;
        }

        /** return the path of the report if it is in the local cache - empty otherwise  */
        public string DrugReportPath()
        {
            // Same cache-only check as SampleReportNewPath, for DrugScreen.rpt.
            string fullpath = thispath + "\\DrugScreen.rpt";

            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            return string.Empty;
        }

        /** return the path of the report if it is in the local cache - empty otherwise  */
        public string PainManagementReportPath()
        {
            // Same cache-only check, for DrugScreenAlt.rpt.
            string fullpath = thispath + "\\DrugScreenAlt.rpt";

            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            return string.Empty;
        }

        /// <summary>
        /// Returns the cached BaseReport.rpt path or an empty string; there is no database fallback
        /// and no ReportDataType entry for this file.
        /// </summary>
        public string SummaryReport()
        {
            string fullpath = thispath + "\\BaseReport.rpt";

            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            return string.Empty;
        }
        /** looks to see if sample report in local cache - if not pull from database */
        public string SampleReportPath()
        {
            MySQLHelper dbSQL = null;
            // Same flow as getPath for the sample report, except that fullpath is not cleared
            // before the query. When no rows come back, the cache path is returned even though no
            // file was written.
            string fullpath = thispath + "\\samplereport.rpt";


            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            // get data from database and create file and return path
            byte[] img;
            DataTable dtItem = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                string qry = string.Format("Select item From reports Where itemType={0}", (int)ReportDataType.SampleReport);
                dtItem = dbSQL.dtQuery(qry);

                foreach (DataRow dr in dtItem.Rows)
                {
                    // Rebuilds the same path set above; each row overwrites the file, so the last
                    // row wins.
                    fullpath = string.Format("{0}\\samplereport.rpt", thispath);
                    img = (byte[])dr["item"];
                    System.IO.FileStream fs = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    fs.Write(img, 0, img.Length);
                    fs.Close();
                }
                return fullpath;

            }
            catch (Exception ex) {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            // Reached only after an exception; fullpath still holds the cache path at that point,
            // so callers receive a path whether or not the write completed.
            return fullpath;
        }
        /** looks to see if cumulative report in local cache - if not pull from database */
        public string CumReportPath()
        {
            MySQLHelper dbSQL = null;
            // Same flow as SampleReportPath for the cumulative report; the path is built once and
            // reused for every row.
            string fullpath = thispath + "\\cumreport.rpt";

            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            // get data from database and create file and return path
            byte[] img;
            DataTable dtItem = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                string qry = string.Format("Select item From reports Where itemType={0}", (int)ReportDataType.CumReport);
                dtItem = dbSQL.dtQuery(qry);

                foreach (DataRow dr in dtItem.Rows)
                {
                    img = (byte[])dr["item"];
                    System.IO.FileStream fs = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    fs.Write(img, 0, img.Length);
                    fs.Close();

                }
                return fullpath;

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return fullpath;
        }

        /** looks to see if billing report in local cache - if not pull from database */
        public string BillingReportPath()
        {
            MySQLHelper dbSQL = null;
            // Same flow as SampleReportPath, for billingreport.rpt.
            string fullpath = thispath + "\\billingreport.rpt";


            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            // get data from database and create file and return path
            byte[] img;
            DataTable dtItem = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                string qry = string.Format("Select item From reports Where itemType={0}", (int)ReportDataType.BillingReport);
                dtItem = dbSQL.dtQuery(qry);

                foreach (DataRow dr in dtItem.Rows)
                {
                    fullpath = string.Format("{0}\\billingreport.rpt", thispath);
                    img = (byte[])dr["item"];
                    System.IO.FileStream fs = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    fs.Write(img, 0, img.Length);
                    fs.Close();

                }
                return fullpath;

            }
            catch (Exception ex) {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return fullpath;
        }

        /** looks to see if logo in local cache - if not pull from database */
        public string LogoPath()
        {
            MySQLHelper dbSQL = null;
            // Unlike the report lookups, the logo and signature methods use only the first
            // matching row and return null instead of a path when the database has no row.
            string fullpath = thispath + "\\logo.jpg";


            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            // get data from database and create file and return path
            byte[] img;
            DataTable dtItem = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                string qry = string.Format("Select item From reports Where itemType={0}", (int)ReportDataType.Logo);
                dtItem = dbSQL.dtQuery(qry);

                if (dtItem.Rows.Count != 0)
                {
                    DataRow dr = dtItem.Rows[0];
                    img = (byte[])dr["item"];

                    System.IO.FileStream fs = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    fs.Write(img, 0, img.Length);
                    fs.Close();
                }
                else {
                    // null rather than an empty string tells the caller there is no logo in the
                    // cache or the database.
                    fullpath = null;
                }
                return fullpath;

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
                // An exception during the logo lookup also yields null.
                fullpath = null;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return fullpath;
        }

        /** looks to see if signature in local cache - if not pull from database */
        public string SignaturePath()
        {
            MySQLHelper dbSQL = null;
            // Same as LogoPath for signature.jpg, except that an exception leaves fullpath as the
            // cache path instead of null.
            string fullpath = thispath + "\\signature.jpg";


            // file exists - return  path
            if (File.Exists(fullpath)) return fullpath;

            // get data from database and create file and return path
            byte[] img;
            DataTable dtItem = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                string qry = string.Format("Select item From reports Where itemType={0}", (int)ReportDataType.Signature);
                dtItem = dbSQL.dtQuery(qry);

                if (dtItem.Rows.Count != 0)
                {
                    DataRow dr = dtItem.Rows[0];
                    img = (byte[])dr["item"];
                    System.IO.FileStream fs = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    fs.Write(img, 0, img.Length);
                    fs.Close();
                }
                else
                {
                    fullpath = null;
                }
                return fullpath;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return fullpath;
        }


        /// <summary>
        /// Reads the whole file at reportpath into memory, then stores it as the reports row for
        /// SampleReport, inserting when none exists and updating when exactly one does. The file is
        /// read before the try, so exceptions from reading it reach the caller instead of being
        /// logged.
        /// </summary>
        public void saveSampleReport(string reportpath)
        {
            byte[] img;
            // read path
            FileStream fs = new FileStream(reportpath, FileMode.OpenOrCreate, FileAccess.Read);
            // The buffer is sized from the stream length, so an empty file is stored as a
            // zero-length blob.
            img = new byte[fs.Length];
            fs.Read(img, 0, Convert.ToInt32(fs.Length));
            fs.Close();

            // insert into database or update existing file
            MySQLHelper dbSQL = null;
            string qry = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // query to determine if sample exists
                qry = "Select Count(*) From reports Where itemType = @Itype";
                // One MySQLHelper command is reused for each statement, so its parameters are
                // cleared first to avoid carrying over a second @Itype.
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.SampleReport);

                // getScalarInt supplies the row count; a count of 2 or more matches no case, and
                // then nothing is written.
                switch (dbSQL.getScalarInt(qry))
                {
                    case 0:
                        // nothing is saved - insert file
                        qry = "Insert Into reports Set itemType = @Itype, item=@Data ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.SampleReport);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        // New rows go through InsertQuery, while the update branch below uses
                        // NonQuery.
                        dbSQL.InsertQuery(qry);
                        break;
                    case 1:
                        // something is there - update
                        qry = "Update reports Set item=@Data Where itemType = @Itype ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.SampleReport);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.NonQuery(qry);
                        break;
                    case -1:
                        // error
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
                return;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }

        /// <summary>
        /// Same read-then-insert-or-update flow as saveSampleReport, keyed on CumReport.
        /// </summary>
        public void saveCumReport(string reportpath)
        {
            byte[] img;
            // read path
            FileStream fs = new FileStream(reportpath, FileMode.OpenOrCreate, FileAccess.Read);
            img = new byte[fs.Length];
            fs.Read(img, 0, Convert.ToInt32(fs.Length));
            fs.Close();

            // insert into database or update existing file
            MySQLHelper dbSQL = null;
            string qry = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // query to determine if sample exists
                qry = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.CumReport);

                switch (dbSQL.getScalarInt(qry))
                {
                    case 0:
                        // nothing is saved - insert file
                        qry = "Insert Into reports Set itemType = @Itype, item=@Data ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.CumReport);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.InsertQuery(qry);
                        break;
                    case 1:
                        // something is there - update
                        qry = "Update reports Set item=@Data Where itemType = @Itype ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.CumReport);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.NonQuery(qry);
                        break;
                    case -1:
                        // error
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
                return;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }

        /// <summary>
        /// Same flow as saveSampleReport, keyed on BillingReport.
        /// </summary>
        public void saveBillingReport(string reportpath)
        {
            byte[] img;
            // read path
            FileStream fs = new FileStream(reportpath, FileMode.OpenOrCreate, FileAccess.Read);
            img = new byte[fs.Length];
            fs.Read(img, 0, Convert.ToInt32(fs.Length));
            fs.Close();

            // insert into database or update existing file
            MySQLHelper dbSQL = null;
            string qry = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // query to determine if sample exists
                qry = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.BillingReport);

                switch (dbSQL.getScalarInt(qry))
                {
                    case 0:
                        // nothing is saved - insert file
                        qry = "Insert Into reports Set itemType = @Itype, item=@Data ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.BillingReport);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.InsertQuery(qry);
                        break;
                    case 1:
                        // something is there - update
                        qry = "Update reports Set item=@Data Where itemType = @Itype ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.BillingReport);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.NonQuery(qry);
                        break;
                    case -1:
                        // error
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
                return;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }

        /// <summary>
        /// Same flow as saveSampleReport, keyed on Logo; LogoPath reads this row back into the
        /// cache.
        /// </summary>
        public void saveLogo(string logopath)
        {
            byte[] img;
            // read path
            FileStream fs = new FileStream(logopath, FileMode.OpenOrCreate, FileAccess.Read);
            img = new byte[fs.Length];
            fs.Read(img, 0, Convert.ToInt32(fs.Length));
            fs.Close();

            // insert into database or update existing file
            MySQLHelper dbSQL = null;
            string qry = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // query to determine if sample exists
                qry = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Logo);

                switch (dbSQL.getScalarInt(qry))
                {
                    case 0:
                        // nothing is saved - insert file
                        qry = "Insert Into reports Set itemType = @Itype, item=@Data ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Logo);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.InsertQuery(qry);
                        break;
                    case 1:
                        // something is there - update
                        qry = "Update reports Set item=@Data Where itemType = @Itype ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Logo);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.NonQuery(qry);
                        break;
                    case -1:
                        // error
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
                return;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }

        /// <summary>
        /// Same flow as saveSampleReport, keyed on Signature; SignaturePath reads this row back
        /// into the cache.
        /// </summary>
        public void saveSignature(string signaturepath)
        {
            byte[] img;
            // read path
            FileStream fs = new FileStream(signaturepath, FileMode.OpenOrCreate, FileAccess.Read);
            img = new byte[fs.Length];
            fs.Read(img, 0, Convert.ToInt32(fs.Length));
            fs.Close();

            // insert into database or update existing file
            MySQLHelper dbSQL = null;
            string qry = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // query to determine if signature exists
                qry = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Signature);

                switch (dbSQL.getScalarInt(qry))
                {
                    case 0:
                        // nothing is saved - insert file
                        qry = "Insert Into reports Set itemType = @Itype, item=@Data ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Signature);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.InsertQuery(qry);
                        break;
                    case 1:
                        // something is there - update
                        qry = "Update reports Set item=@Data Where itemType = @Itype ";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Signature);
                        dbSQL.command.Parameters.AddWithValue("@Data", img);
                        dbSQL.NonQuery(qry);
                        break;
                    case -1:
                        // error
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "BillingHelper", ex.Message.ToString());
                return;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }
        /// <summary>
        /// Empties the shared command's parameter collection before the next statement is prepared.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is taken once before the loop because each RemoveAt shrinks the
            // collection. With two parameters the loop runs twice, removes index 0 each time, and
            // leaves none.
            int count = dbSQL.command.Parameters.Count;
            for (int ii = 0; ii < count; ii++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
    }
}
