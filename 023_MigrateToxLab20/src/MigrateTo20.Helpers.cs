/*
 * Static and instance helpers behind the migration form: they move reference-range and xrsars rows
 * between devices, read connection settings from XML, check the database version, run a MySQL
 * script, clone directories, write the service XML configuration files, and download and unzip
 * update packages. Long-running work reports to the form through rtbAdd for log text and
 * ResetProgress/IncProgress for the progress bar, marshalled with InvokeIfRequired when called off
 * the UI thread. Downloads share the form fields downloadState, downloadError, oUrl and m_cts, and
 * DownloadUnZipAsync consumes the shared m_DlQue queue. Callers fill m_dbInfo before
 * GetVersionInfo runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using System.Xml.Linq;

using AsyncTypes;
using xZipStorer;
using MySqlClient;
using MySql.Data.MySqlClient;
using xEngine.Framework;
using Fx = xEngine.Framework.DataRowExtensions;
using FileDownloader;
using FileExtractor;
using xWidgets;
using peldaBex;
using Fm = peldaBex.FacilityModel;
using MySql19;
using ReadQueryServerParameters;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form
    {

        #region Delcarations

        /// <summary>
        /// Changes which device an xrsars row belongs to, identified by the row's x_idx. With fNew_
        /// false the row's x_devid is overwritten. With fNew_ true a new row is inserted that
        /// copies x_rsid, x_arsid and x_flagid and uses devid_, so the original row stays with its
        /// old device.
        /// </summary>
        public static void UpdateXrsars(DataRow dr, MySqlClientProxy dbSQL, int devid_, bool fNew_ = false)
        {
            // Parameters are cleared first so values bound by an earlier statement on the same
            // proxy are not sent with this one.
            dbSQL.ClearParameters();
            // fNew_ adds a copy of the row for the device instead of moving the row to it.
            var sUpdate = fNew_ ? "Insert Into xrsars (x_rsid, x_arsid, x_flagid, x_devid) Select x_rsid, x_arsid, x_flagid, @Devid From xrsars Where x_idx = @IDX;"
                : "Update xrsars Set x_devid = @Devid Where x_idx = @IDX;";
            dbSQL.SetAndAdd("@Devid", devid_, dbSQL);
            // x_idx is read from the passed DataRow rather than looked up again, so dr must come
            // from a query that selected that column.
            dbSQL.SetAndAdd("@IDX", dr.ToInt("x_idx", true), dbSQL);
            dbSQL.Update(sUpdate);
        }

        /// <summary>
        /// Appends one UpdateRR per row of dt_ to the static m_UpdateRrList, marked Existing. The
        /// list is not cleared first, so calling this twice adds each row twice.
        /// </summary>
        public static void InitRR(DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // The row's rs_id column feeds refrng_rsid, so the source query must return rs_id
                // and not refrng_rsid. Every entry gets refrng_dev = -3 whatever the row held.
                UpdateRR reference = new UpdateRR
                {
                    refrng_agehigh = dr.ToInt ("refrng_agehigh", true),
                    refrng_agelow = dr.ToInt("refrng_agelow", true),
                    refrng_criticalhigh = dr.ToDecimal("refrng_criticalhigh"),
                    refrng_criticallow = dr.ToDecimal("refrng_criticallow"),
                    refrng_high = dr.ToDecimal("refrng_high"),
                    refrng_id = dr.ToInt("refrng_id", true),
                    refrng_low = dr.ToDecimal("refrng_low"),
                    refrng_rsid = dr.ToInt("rs_id", true),
                    refrng_sex = dr.ToDbString("refrng_sex"),
                    refrng_species = dr.ToInt("refrng_species", true),
                    refrng_dev = -3,
                    Status = eStatus.Existing
                };
                m_UpdateRrList.Add(reference);

            }

        }

        /// <summary>
        /// Appends a SET clause to sQuery, which the caller must supply as the statement text
        /// ending just before SET. Each SetAndAdd both binds the DTO value on dbSQL and returns
        /// text that is spliced into the statement, so the column list and the bound parameters
        /// stay in step.
        /// </summary>
        private static string SetReferenceRangeQuery(UpdateRR Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set refrng_rsid = " + dbSQL.SetAndAdd("@Rsid", Dto.refrng_rsid, dbSQL);
            sQuery += ",refrng_criticallow = " + dbSQL.SetAndAdd("@CrLow", Dto.refrng_criticallow, dbSQL);
            sQuery += ",refrng_criticalhigh = " + dbSQL.SetAndAdd("@CrHi", Dto.refrng_criticalhigh, dbSQL);
            sQuery += ",refrng_sex = " + dbSQL.SetAndAdd("@Sex", Dto.refrng_sex, dbSQL);
            sQuery += ",refrng_agelow = " + dbSQL.SetAndAdd("@AgeLow", Dto.refrng_agelow, dbSQL);
            sQuery += ",refrng_agehigh = " + dbSQL.SetAndAdd("@AgeHi", Dto.refrng_agehigh, dbSQL);
            sQuery += ",refrng_low = " + dbSQL.SetAndAdd("@RRlow", Dto.refrng_low, dbSQL);
            sQuery += ",refrng_high = " + dbSQL.SetAndAdd("@RRhi", Dto.refrng_high, dbSQL);
            sQuery += ",refrng_species = " + dbSQL.SetAndAdd("@Species", Dto.refrng_species, dbSQL);
            sQuery += ",refrng_dev = " + dbSQL.SetAndAdd("@Devid", Dto.refrng_dev, dbSQL);
            // A new row gets no WHERE clause, so with fNew the finished text is an insert of all
            // ten columns. An existing row is matched on refrng_id; for example, "Update refrng"
            // becomes "Update refrng Set refrng_rsid = …, refrng_dev = … Where refrng_id = …".
            if (!fNew)
            {
                sQuery += " Where refrng_id = " + dbSQL.SetAndAdd("@IDX", Dto.refrng_id, dbSQL);
            }
            return sQuery;
        }

        /// <summary>
        /// Reads MySQL connection settings from the first db element anywhere in xmlFile; later db
        /// elements are ignored because of the break. If there is no db element, the returned info
        /// has every field unset and no connection string. A db element missing one of the five
        /// children throws a NullReferenceException on .Value.
        /// </summary>
        private static dbMySQLInfo getInfo (string xmlFile)
        {
            var dbInfo = new dbMySQLInfo();
            XElement xml = XElement.Load (xmlFile);
            if (xml != null)
            {
                foreach (XElement rs in xml.Descendants("db"))
                {
                    // The order of these calls fixes the key order in the connection string, for
                    // example "server=host;user=u;database=d;port=3306;password=p". The url
                    // element becomes the server key.
                    buildConnStr(dbInfo, rs.Element("url").Value, "server");
                    buildConnStr(dbInfo, rs.Element("user").Value, "user");
                    buildConnStr(dbInfo, rs.Element("database").Value, "database");
                    buildConnStr(dbInfo, rs.Element("port").Value, "port");
                    buildConnStr(dbInfo, rs.Element("password").Value, "password");
                    dbInfo.url = rs.Element("url").Value;
                    dbInfo.user = rs.Element("user").Value;
                    dbInfo.database = rs.Element("database").Value;
                    dbInfo.port = rs.Element("port").Value;
                    dbInfo.password = rs.Element("password").Value;
                    break;
                }
            }
            return dbInfo;
        }
        /// <summary>
        /// Appends one key=value pair to info.connection, adding a ';' separator only when the
        /// string already has text. The info must therefore start with an empty connection, or the
        /// pairs are appended to whatever is already there.
        /// </summary>
        private static void buildConnStr (dbMySQLInfo info, string value, string node)
        {
            if (string.IsNullOrEmpty(info.connection))
            {
                info.connection = $"{node}={value}";
            }
            else
            {
                info.connection += $";{node}={value}";
            }

        }

        /// <summary>
        /// Returns false for an empty folder or file name rather than letting Path.Combine build a
        /// partial path. Otherwise the result depends only on whether the combined file exists, not
        /// on whether it can run.
        /// </summary>
        public static bool ApplicationExists(string appfolder_, string appExe_)
        {
            if (string.IsNullOrEmpty(appfolder_) || string.IsNullOrEmpty(appExe_))
            {
                return false;
            }
            var path = Path.Combine(appfolder_, appExe_);
            return File.Exists(path);
        }

        /// <summary>
        ///     Checks process table to see if any instances of the named process are running
        /// </summary>
        /// <returns>Returns true if a process with the given name is running</returns>
        public static bool IsProcessOpen(string name)
        {
            // GetProcessesByName matches the process name without the ".exe" extension, so name
            // must be passed that way.
            var noOfInstances = Process.GetProcessesByName(name).Length;
            return noOfInstances != 0;
        }

        #endregion


        #region Database Version

        /// <summary>
        /// Returns the major and minor version from the versions row with the latest ver_dt. The
        /// result is {"0","0"} when the table is empty or when the query throws; the exception is
        /// only logged.
        /// </summary>
        private string[] GetVersionInfo()
        {
            var versionInfo = new string[]
            {
                "0", "0"
            };
            MySql19.xMySql dbMy = null;

            try
            {
                dbMy = new MySql19.xMySql(m_dbInfo.connection);
                var dt = dbMy.dtQuery("SELECT * FROM versions Order By ver_dt DESC");
                if (dt.Rows.Count == 0)
                {
                    // The early return still runs the finally block, so the connection is closed
                    // on this path too.
                    return versionInfo;
                }
                versionInfo[0] = dt.Rows [0].ToDbString("ver_major");
                versionInfo[1] = dt.Rows[0].ToDbString("ver_minor");
            }
            catch (Exception ex)
            {
                rtbAdd("Exception reading Versions Information: " + ex.Message, false);
            }
            finally
            {
                // dbMy stays null if the constructor threw, so Disconnect is only called on a
                // connection that was actually created.
                if (dbMy != null)
                {
                    dbMy.Disconnect();
                }
            }
            return versionInfo;
        }

        #endregion



        #region Facility Functions

        /// <summary>
        /// Returns the facility name to show for an optional id. A null id, or one not found in
        /// Fm.Persistent, falls back to the name of the FacilityDto.Select placeholder, so the
        /// caller always gets some text.
        /// </summary>
        private string SetFacility(int? id_)
        {
            if (!id_.HasValue)
            {
                return FacilityDto.Select.fname;
            }
            var facility = Fm.Persistent.Find(p => p.fid == id_);
            if (facility == null)
            {
                return FacilityDto.Select.fname;
            }
            return facility.fname;
        }

        /// <summary>
        /// Builds a facility combo box whose options are the facility list with FacilityDto.Select
        /// added as an extra entry, and no particular facility forced into the list since includeId
        /// is null. The box is then set with a null id and the DefaultFacility addition.
        /// </summary>
        private GenericComboBoxEx GetFacilities()
        {
            var cb = new GenericComboBoxEx();

            int? includeId = null;
            ModelBs.SetComboEx(cb, FacilityModel.MakeCbOptions(includeId, "", "", "", new List<FacilityDto> { FacilityDto.Select }));
            includeId = null;
            cb.Set(includeId, eBsAdditions.DefaultFacility);
            return cb;
        }
        #endregion


        #region Standard Filewrapper Utilities

        /// <summary>
        /// Counts every file under directory and all its subdirectories. CloneDirectoryAsync uses
        /// this count as the progress-bar maximum, so the bar matches the one IncProgress per
        /// copied file.
        /// </summary>
        private int GetFileCount(string directory)
        {
            var fileTypes = new[] { "*.*" };
            return fileTypes.SelectMany(filePattern => Directory.EnumerateFiles(directory ?? "", filePattern, SearchOption.AllDirectories)
                                  .Select(file => file)).Count();
        }

        /// <summary>
        /// Runs a whole .sql file through MySqlScript with ';' as the statement delimiter. The work
        /// is done synchronously on the calling thread, so the returned task is already complete
        /// when the method returns.
        /// </summary>
        private Task<bool> RunMySqlScriptAsync(string sqlFile, dbMySQLInfo info)
        {
            var tcs = new TaskCompletionSource<bool>();
            var countLine = 0;
            // The progress maximum is the file's line count, but progress advances once per
            // executed statement. For example, a 300-line script with 40 statements stops at 40 of
            // 300.
            var lineCount = File.ReadLines (sqlFile).Count();

            this.InvokeIfRequired(code =>
            ResetProgress(lineCount));
            ResetProgress(lineCount);
            using (var conn = new MySqlConnection(info.connection))
            {
                var script = new MySqlScript(conn, File.ReadAllText(sqlFile))
                {
                    Delimiter = ";"
                };
                // The first script error logs the exception and completes the task with false.
                // Later TrySetResult calls, including the final true, then have no effect.
                script.Error += new MySqlScriptErrorEventHandler((sender, e) =>
                {
                    this.InvokeIfRequired(code => rtbAdd("Exception: " + e.Exception.ToString(), true));
                    tcs.TrySetResult(false);
                });
                script.ScriptCompleted += new EventHandler((sender, e) =>
                {
                    this.InvokeIfRequired(code => 
                            { 
                                rtbAdd("Script Completed", false);
                            });
                    rtbAdd("Script Completed", false);
                });
                script.StatementExecuted += new MySqlStatementExecutedEventHandler((sender, e) =>
                {
                    this.InvokeIfRequired(code =>
                    {
                        IncProgress(++countLine);
                        rtbAdd("Executed Stmt: " + e.StatementText, false);
                    });
                });
                try
                {
                    // If Execute throws after the Error handler has already completed the task
                    // with false, the exception is swallowed because it has been reported. If
                    // Execute throws without an Error event having run, the exception propagates
                    // to the caller.
                    script.Execute();
                }
                catch (Exception) when (tcs.Task.IsCompleted)
                {
                }
                tcs.TrySetResult(true);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Sets the progress maximum to the number of files under src, then copies on a thread-pool
        /// task. The task's result is CloneDirectory's success flag.
        /// </summary>
        private Task<bool> CloneDirectoryAsync(string src, string dest)
        {
            this.InvokeIfRequired(code => ResetProgress(GetFileCount(src)));
            return Task.Factory.StartNew(() => CloneDirectory(src, dest));
        }

        /// <summary>
        /// Copies root into dest depth first: subdirectories are created and recursed into before
        /// the files at this level are copied. It stops at the first failure and returns false up
        /// the recursion. dest itself must already exist, because only subdirectories are created
        /// here.
        /// </summary>
        private bool CloneDirectory(string root, string dest)
        {
            try
            {
                foreach (var directory in Directory.GetDirectories(root))
                {
                    var dirName = Path.GetFileName(directory);
                    if (!Directory.Exists(Path.Combine(dest, dirName)))
                    {
                        Directory.CreateDirectory(Path.Combine(dest, dirName));
                    }
                    if (!CloneDirectory(directory, Path.Combine(dest, dirName))) { return false; }
                }

                foreach (var file in Directory.GetFiles(root))
                {
                        // File.Copy is called without overwrite, so a file already present in dest
                        // throws. The catch below then logs it and stops the clone.
                        File.Copy(file, Path.Combine(dest, Path.GetFileName(file)));
                           this.InvokeIfRequired(code =>
                                IncProgress());
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code =>
                {
                    rtbAdd("Exception Cloning Directory " + root + " to " + dest, true);
                    rtbAdd("Exception: " + ex.Message, false);
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one service configuration file chosen by xmlType. It returns true on failure, not
        /// on success: an unknown type or any exception yields true. QueryServer and QueryClient
        /// files are kept if they already exist. DataServer and xLab files are deleted and rebuilt
        /// every time. Connection values come from the form's port and URL fields.
        /// </summary>
        bool CreateXml(string xmlType)
        {
            var xmlFile = string.Empty;
            var hasException = false;
            try
            {
                switch (xmlType)
                {
                    case "QueryServer":
                        xmlFile = Path.Combine(m_xQueryServerXmlPath, "xQueryServer.xml");
                        rtbAdd("Checkng if QueryServer.xml Exists", false);
                        if (File.Exists(xmlFile))
                        {
                            rtbAdd("QueryServer.xml already exists", false);
                            // break leaves the switch with hasException still false, so an
                            // existing file counts as success.
                            break;
                        }
                        rtbAdd("Creating QueryServer.xml", false);
                        var queryServer = new XElement("xQueryServer",
                           new XElement("qs",
                              new XElement("qsport", m_QsPortNumber),
                              new XElement("qsmaxlog", "5"),
                              new XElement("qslog", "0"),
                              new XElement("params",
                                 new XElement("loglevel", "Info"))),
                           new XElement("db",
                              new XElement("url", m_QsUrl),
                              new XElement("database", "xLab"),
                              new XElement("user", "xLab"),
                              new XElement("port", m_MySqlPort),
                              new XElement("password", "CHANGE_ME")));
                        var queryServerDoc = new XDocument(queryServer);
                        rtbAdd(string.Format("Saving xml file {0}{1} to {2}", queryServerDoc, Environment.NewLine, xmlFile), false);
                        // The folder is created only when missing, so Save does not fail on a
                        // fresh install.
                        if (!Directory.Exists(m_xQueryServerXmlPath))
                        {
                            rtbAdd("Creating " + m_xQueryServerXmlPath + " Directory", false);
                            Directory.CreateDirectory(m_xQueryServerXmlPath);
                        }
                        queryServerDoc.Save(xmlFile);
                        break;

                    case "QueryClient":
                        xmlFile = Path.Combine(m_xQueryClientXmlPath, "xQueryClient.xml");
                        rtbAdd("Checking if " + xmlFile + " exists", false);
                        if (File.Exists(xmlFile))
                        {
                            rtbAdd("xQueryClient.xml already exists.", false);
                            break;
                        }
                        rtbAdd("Creating xQueryclient.xml", false);
                        var queryClient = new XElement("xQueryClient",
                           new XElement("qs",
                              new XElement("qsip", m_QsUrl),
                              new XElement("qsport", m_QsPortNumber)));
                        var queryClientDoc = new XDocument(queryClient);
                        rtbAdd(string.Format("Saving xml file {0}{1} to {2}", queryClientDoc, Environment.NewLine, xmlFile), false);
                        if (!Directory.Exists(m_xQueryClientXmlPath))
                        {
                            rtbAdd("Creating " + m_xQueryClientXmlPath + " Directory", false);
                            Directory.CreateDirectory(m_xQueryClientXmlPath);
                        }
                        queryClientDoc.Save(xmlFile);
                        break;
                    case "DataServer":
                        xmlFile = Path.Combine(m_xDataServerXmlPath, "xDataServer.xml");
                        rtbAdd("Checking if " + xmlFile + " exists", false);
                        if (File.Exists(xmlFile))
                        {
                            rtbAdd("xDataServer.xml already exists.", false);
                            rtbAdd("Reconstructing xDataServer.xml", false);
                            // The existing file is deleted before building, so if building or
                            // saving then fails, no file is left at that path.
                            File.Delete(xmlFile);
                        }
                        rtbAdd("Building xDataServer.xml", false);
                        var dataServer = new XElement("xDataServer",
                           new XElement("ds",
                              new XElement("dsport", m_DsPort),
                              new XElement("dsmaxlog", "5"),
                              new XElement("dslog", "0"),
                              new XElement("params",
                                 new XElement("download_period", "500"),
                                 new XElement("download_loglevel", "Info"),
                                 new XElement("dsqueue_period", "500"),
                                 new XElement("dsqueue_loglevel", "Info"),
                                 new XElement("report_period", "500"),
                                 new XElement("report_loglevel", "Info"),
                                 new XElement("email_period", "500"),
                                 new XElement("email_loglevel", "Info"),
                                 new XElement("fax_period", "500"),
                                 new XElement("fax_loglevel", "Info"),
                                 new XElement("host_period", "500"),
                                 new XElement("host_loglevel", "Info"),
                                 new XElement("que_period", "500"),
                                 new XElement("que_loglevel", "Info"))),
                           new XElement("db",
                              new XElement("url", m_QsUrl),
                              new XElement("database", "xLab"),
                              new XElement("user", "xLab"),
                              new XElement("port", m_MySqlPort),
                              new XElement("password", "CHANGE_ME")));
                        var dataServerDoc = new XDocument(dataServer);
                        rtbAdd(string.Format("Saving xml file {0}{1} to {2}", dataServerDoc, Environment.NewLine, xmlFile), false);
                        if (!Directory.Exists(m_xDataServerXmlPath))
                        {
                            rtbAdd("Creating " + m_xDataServerXmlPath + " Directory", false);
                            Directory.CreateDirectory(m_xDataServerXmlPath);
                        }
                        dataServerDoc.Save(xmlFile);
                        break;
                    case "xLab":
                        xmlFile = Path.Combine(m_xLabXmlPath, "xLab.xml");
                        rtbAdd("Checking if " + xmlFile + " exists", false);
                        if (File.Exists(xmlFile))
                        {
                            rtbAdd("xLab.xml already exists.", false);
                            rtbAdd("Reconstructing xLab.xml", false);
                            File.Delete(xmlFile);
                        }
                        rtbAdd("Building xLab.xml", false);
                        var xLab = new XElement("xLab",
                           new XElement("db",
                              new XElement("url", m_QsUrl),
                              new XElement("database", "xLab"),
                              new XElement("user", "xLab"),
                              new XElement("port", m_MySqlPort),
                              new XElement("password", "CHANGE_ME")),
                           new XElement("params",
                              new XElement("qsip", m_QsUrl),
                              new XElement("qsport", m_QsPortNumber)));
                        var xLabDoc = new XDocument(xLab);
                        rtbAdd(string.Format("Saving xml file {0}{1} to {2}", xLabDoc, Environment.NewLine, xmlFile), false);
                        // Unlike the other cases, the xLab folder is not created here. If
                        // m_xLabXmlPath does not exist, Save throws and the catch returns true.
                        xLabDoc.Save(xmlFile);
                        break;
                    default:
                        rtbAdd ("Invalid Type", true);
                        // An unrecognised type is reported through the same true result as an
                        // exception.
                        hasException = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                rtbAdd("EXCEPTION: \n" + ex.Message, true);
                hasException = true;
            }
            return hasException;
        }

        #endregion

        #region Downloading/Extracting Utilities

        /// <summary>
        /// Drains m_DlQue one item at a time: each item is downloaded from a fixed base URL plus
        /// its ftpPath, then extracted to its UnzipPath. It returns true only when the queue is
        /// empty. The first failed download, exception or invalid URL returns false, and later
        /// items stay in the queue.
        /// </summary>
        async Task<bool> DownloadUnZipAsync()
        {
            try
            {
                while (true)
                {
                    if (m_DlQue.Count == 0)
                    {
                        return true;
                    }
                    var dlItem = m_DlQue.Dequeue();
                    var txtUri = "http://www.updates.example/downloads/" + dlItem.ftpPath;
                    // A malformed URL is thrown as an exception so the outer catch logs it and
                    // returns false, the same as other failures.
                    if (!Uri.TryCreate(txtUri, UriKind.Absolute, out Uri dl))
                    {
                        throw new Exception(txtUri + " is not a valid Url");
                    }
                    this.InvokeIfRequired(code => rtbAdd("Downloading: " + txtUri + " To " + dlItem.dstPath, false));
                    try
                    {
                        var downloader = new Downloader();
                        // A fresh token source is made for each stage and stored in m_cts, so a
                        // cancel requested through m_cts reaches only the stage currently running.
                        m_cts = new CancellationTokenSource();
                        ResetProgress(100);
                        // The download is given a 15-second timeout, and each progress callback is
                        // marshalled to the UI thread before updating the bar.
                        var success = await downloader.StartDownload(txtUri, dlItem.dstPath, m_cts.Token, TimeSpan.FromSeconds(15), (state, msg, totalFiles, filesExtracted) =>
                        {
                            this.InvokeIfRequired(code =>
                            IncProgress(state, msg, totalFiles, filesExtracted));
                        });
                        if (!success)
                        {
                            this.InvokeIfRequired(code =>
                                rtbAdd ("something went wrong", false));
                            return false;
                        }
                        this.InvokeIfRequired(code =>
                        rtbAdd("Extracting: " + dlItem.dstPath + " to " + dlItem.UnzipPath, false));
                        var extractor = new Extractor();
                        m_cts = new CancellationTokenSource();
                        ResetProgress(100);
                        await extractor.ExtractAsync(dlItem.dstPath, dlItem.UnzipPath, (state, msg, totalFiles, filesExtracted) =>
                        {
                            this.InvokeIfRequired(code =>
                                IncProgress(state, msg, totalFiles, filesExtracted));
                        });
                    }
                    catch (Exception ex)
                    {
                        this.InvokeIfRequired(code =>  
                            rtbAdd("Exception: " + ex.Message, false));
                        return false;
                    }
                }
            }catch (Exception ex)
            {
                this.InvokeIfRequired(code =>
                    rtbAdd("Exception: " + ex.Message, false));
                return false;
            }
        }

        /// <summary>
        /// Converts Windows separators to forward slashes, for example "pkg\\bin\\a.dll" becomes
        /// "pkg/bin/a.dll".
        /// </summary>
        string Unix(string path)
        {
            return path.Replace('\\', '/');
        }


        /// <summary>
        /// Extracts item_.dstPath into item_.UnzipPath, creating the target folder first. It
        /// returns false after logging any failure; an entry that would land outside the target
        /// folder is reported as an invalid zip. The archive is closed in the finally block on
        /// every path.
        /// </summary>
        public bool Extract(xUpdateDownload item_)
        {
            ZipStorer zip = null;
            bool success = true;
            try
            {
                if (!Directory.Exists(item_.UnzipPath))
                {
                    Directory.CreateDirectory(item_.UnzipPath);
                }

                // The base path gets a trailing separator so the prefix test cannot accept a
                // sibling folder. For example, with base "C:\\out\\", the path "C:\\out2\\x" does
                // not match, although it would match "C:\\out".
                var baseDir = Path.GetFullPath(Path.Combine(item_.UnzipPath, "."));
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }

                zip = ZipStorer.Open(Path.Combine(new[] { item_.dstPath }), FileAccess.Read);
                var dir = zip.ReadCentralDir();
                foreach (var entry in dir)
                {
                    // Entries whose name ends in a separator have an empty file name; these are
                    // directory entries and are skipped.
                    if (Path.GetFileName(entry.FilenameInZip) != string.Empty)
                    {
                        var dstFile = Path.GetFullPath(Path.Combine(item_.UnzipPath, entry.FilenameInZip));
                        // Combining and normalising the entry name resolves any ".." parts. A
                        // result outside baseDir throws InvalidDataException, which the first
                        // catch handles.
                        if (!dstFile.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException("Zip entry " + entry.FilenameInZip + " is outside of " + item_.UnzipPath);
                        }
                        zip.ExtractFile(entry, dstFile);
                    }
                }
            }
            catch (InvalidDataException)
            {
                this.InvokeIfRequired(code => rtbAdd("** ERROR **: Invalid or not supported Zip file: " + item_.dstPath + " ", true));
                success = false;
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code =>
                {
                    var msg = "*** ERROR ** While Extracting File: From: " + item_.dstPath + " to " + item_.UnzipPath;
                    rtbAdd(msg + "\n" + ex.Message, true);
                });
                success = false;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the Last-Modified header of oUrl plus filepath_. It returns DateTime.MinValue
        /// when the header is missing or does not parse, and DateTime.MaxValue when the request
        /// throws, so callers can tell "unknown date" apart from "unreachable".
        /// </summary>
        public DateTime LastModified(string filepath_)
        {
            rtbAdd("    Checking Last Modified Data Time for " + oUrl + " " + filepath_, false);
            var dt = DateTime.MinValue;
            try
            {
                var request = new WebClient();
                using (var response = request.OpenRead(oUrl + filepath_))
                {
                    // WebHeaderCollection lookups ignore case, so this matches a Last-Modified
                    // header sent with any capitalisation.
                    var lastModified = request.ResponseHeaders["last-Modified"];
                    DateTime.TryParse(lastModified, out dt);
                }
            }
            catch (Exception ex)
            {
                var txt = ex.Message;
                dt = DateTime.MaxValue;
            }
            return dt;
        }

        /// <summary>
        /// Downloads oUrl plus item_.ftpPath to item_.dstPath, creating the destination folder if
        /// needed. The outcome is recorded in the shared downloadState field (Complete or Error),
        /// not returned. useControl false skips the progress reset and the final progress update,
        /// but exceptions are still logged.
        /// </summary>
        public void Download(xUpdateDownload item_, bool useControl = true)
        {
            downloadError = string.Empty;
            if (useControl)
            {
                this.InvokeIfRequired(code =>
                {
                    ResetProgress(100);
                    rtbAdd("Downloading File From: " + item_.ftpPath + " To: " + item_.dstPath, false);
                });
            }
            // A dstPath that is a bare file name has no directory part, so no folder is created
            // for it.
            var dstDir = string.IsNullOrEmpty(item_.dstPath) ? null : Path.GetDirectoryName(item_.dstPath);
            if (!string.IsNullOrEmpty(dstDir) && !Directory.Exists(dstDir))
            {
                Directory.CreateDirectory(dstDir);
            }
            try
            {
                var cUser = WindowsIdentity.GetCurrent().Name.ToUpper();
                var webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                // Backslashes in the relative path are turned into '/' so the combined string
                // forms a valid URL path.
                var dlUri = new Uri(oUrl + item_.ftpPath.Replace('\\', '/'));
                this.InvokeIfRequired(code => 
                        rtbAdd("    " + dlUri.ToString(), false));
                // DownloadFile blocks until the file is written or an exception is thrown. The
                // state is set right after it, in this method.
                webClient.DownloadFile(dlUri, item_.dstPath);
                if (useControl)
                {
                    this.InvokeIfRequired(code =>
                            IncProgress(State.Done, string.Empty, 0, 0));
                }
                downloadError = string.Empty;
                downloadState = DownloadState.Complete;
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code =>
                {
                    ResetProgress(100);
                    rtbAdd(" *** webClient Download fault:", false);
                    rtbAdd(ex.Message, false);
                });
                downloadState = DownloadState.Error;
            }
        }

        /// <summary>
        /// Forwards WebClient's 0–100 percentage to the progress bar on the UI thread.
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.InvokeIfRequired(code => 
            IncProgress(e.ProgressPercentage));
        }

        /// <summary>
        /// Records the result of a WebClient download in the static downloadError and downloadState
        /// fields. A cancelled or failed transfer stores the error message and Error; otherwise the
        /// message is cleared and the state set to Complete.
        /// </summary>
        private static void Completed(object sender, AsyncCompletedEventArgs e)
        {
            downloadError = string.Empty;
            if (e.Error != null)
            {
                downloadError = e.Error.Message;
                downloadState = DownloadState.Error;
                return;
            }
            downloadState = DownloadState.Complete;
        }

        #endregion




        #region UI Controls

        /// <summary>
        /// Clears the ErrorProvider message on the text box being edited, so a validation mark goes
        /// away as soon as the user types.
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            err.SetError((TextBox)sender, "");
        }

        void btn_Done_Click(object sender, System.EventArgs e)
        {
            // Environment.Exit ends the whole process at once with exit code 0, without closing
            // the form normally.
            Environment.Exit(0);
        }

        /// <summary>
        /// The facility picker can be hidden only once m_DefaultFacility holds a value. Otherwise
        /// the error label is shown and the picker stays open.
        /// </summary>
        private void btn_PickFacility_Click(object sender, EventArgs e)
        {
            if (!m_DefaultFacility.HasValue)
            {
                lbl_PickFacilityError.Visible = true;
                return;
            }
            gb_PickFacility.Visible = false;
        }

        #endregion

        /// <summary>
        /// Disposes the designer's component container when called from Dispose(), not from the
        /// finalizer, then lets the Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
 
    }

}
