/*
 * Runs a one-way upgrade of an installed xLab workstation to version 20 through a WinForms wizard.
 * On show, the form builds every source, backup and target path, then checks that xLab is
 * installed and closed and that the C drive has room. The confirmation button stops the xEngine
 * service if it is installed and copies the data and program folders to backup folders. It then
 * downloads each queued zip and extracts it over the program folders. The server panel then tests
 * a MySQL connection with the entered host and port and writes client XML files holding those
 * values. Every progress message goes both to a text box and to a timestamped log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensions;
using AsyncTypes;
using FileDownloader;
using FileExtractor;
using xEngine.Framework;
using xWidgets;

namespace MigrateWsTo20
{
    public partial class MigrateWs : Form
    {
        /// <summary>
        /// Byte counts filled by CalculateDiskSpaceRequirements; m_FreeSpace is also written by
        /// PopulateMigration's own free-space check.
        /// </summary>
        private long m_ProgramData;
        private long m_ProgramFiles;
        private long m_FreeSpace;
        /// <summary>
        /// Replaced with a new source before each download and each extraction, so it only ever
        /// holds the token for the current step.
        /// </summary>
        private CancellationTokenSource m_cts;
        private string m_ProgramDataPath = string.Empty;
        private string m_ProgramFilesPath = string.Empty;
        private string m_XlabProgramPath = string.Empty;
        private string m_BrameNiasProgramPath = string.Empty;

        /// <summary>
        /// Folders under the common application data path, each holding one XML file written by
        /// CreateXml.
        /// </summary>
        private string m_xLabXml = string.Empty;
        //xml file paths
        private string m_xQueryServerXmlPath = string.Empty;
        private string m_xQueryClientXmlPath = string.Empty;
        private string m_xDataServerXmlPath = string.Empty;
        private string m_xLabXmlPath = string.Empty;


        /// <summary>
        /// Full path of the current run's log; rtbAdd and rtbConfirmationAdd append to it, so it
        /// must be set before either is called.
        /// </summary>
        private string m_LogFile = string.Empty;
        private string m_ProgramDataBackup = string.Empty;
        private string m_ProgramFilesBackup = string.Empty;
        private string m_MySqlExe = string.Empty;
        private string m_MigrationScript = string.Empty;
        private string m_Redistributables = string.Empty;
        public static string oUrl = "http://downloads.example/downloads/";
        /// <summary>
        /// Filled by btn_ConfirmationNext_Click and drained by DownloadUnZipAsync one item at a
        /// time. If a step fails, the remaining items stay queued.
        /// </summary>
        private Queue<xUpdateDownload> m_DlQue = new Queue<xUpdateDownload>();
        /// <summary>
        /// The constants are the keys CreateXml switches on; Xlab is also the folder name used for
        /// m_xLabXmlPath.
        /// </summary>
        private class XmlNames
        {
            public const string QueryServer = "QueryServer";
            public const string QueryClient = "QueryClient";
            public const string DataServer = "DataServer";
            public const string Xlab = "xLab";

        }
        //value defaults
        private string m_QsPortNumber = "10010";
        /// <summary>
        /// Host written into every generated XML. It starts as this machine's name and is replaced
        /// by the URL typed on the server panel.
        /// </summary>
        private string m_QsUrl = Environment.MachineName;
        private string m_MySqlPort = "3306";
        private string m_DsPort = "10000";


        public static string downloadError { get; set; }
        public static DownloadState downloadState { get; set; }
        /// <summary>
        /// One download job: ftpPath is appended to oUrl to form the URL, dstPath is where the zip
        /// is saved, and UnzipPath is the folder it is extracted into.
        /// </summary>
        public class xUpdateDownload
        {
            public string ftpPath { get; set; } = string.Empty;
            public string dstPath { get; set; } = string.Empty;
            public string UnzipPath { get; set; } = string.Empty;
        }
        public MigrateWs()
        {
            InitializeComponent();
        }

        #region Form Event Handlers
        /// <summary>
        /// createLogFile has to come first because every later rtbAdd appends to m_LogFile. The two
        /// group boxes get the same location and size, so toggling their Visible flags swaps one
        /// wizard page for the other.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            createLogFile();
            rtb_Progress.Location = new Point(12, 352);
            rtb_Progress.Size = new Size(979, 292);

            gb_Migration.Location = new Point(14, 36);
            gb_Migration.Size = new Size(984, 302);
            btn_NextToDetail.Visible = false;
            btn_Step1Cancel.Visible = true;

            gb_Server.Location = new Point(14, 36);
            gb_Server.Size = new Size(984, 302);
            btn_Done.Visible = false;
            gb_Server.Visible = false;

            // All base paths are derived from the machine-wide CommonApplicationData folder,
            // except the program folder, which is built from a fixed C:\Program Files path.
            m_Redistributables = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrameNias", "redistributables");
            m_xLabXml = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrameNias", "xLab", "xLab.xml");

            #region paths-and-files-for-migration

            //xml migration paths
            m_ProgramDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor");

            m_xQueryServerXmlPath = Path.Combine(m_ProgramDataPath, "xQueryServer");
            m_xQueryClientXmlPath = Path.Combine(m_ProgramDataPath, "xQueryClient");
            m_xDataServerXmlPath = Path.Combine(m_ProgramDataPath, "xDataServer");
            // XmlNames.Xlab doubles as the folder name here, giving <data path>\xLab.
            m_xLabXmlPath = Path.Combine(m_ProgramDataPath, XmlNames.Xlab);


            //program paths
            m_ProgramFilesPath = Path.Combine("C:\\", "Program Files");
            m_BrameNiasProgramPath = Path.Combine(m_ProgramFilesPath, "BrameNias");
            m_XlabProgramPath = Path.Combine(m_BrameNiasProgramPath, "xLab");

            m_ProgramDataBackup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"xLabDataBackup");
            m_ProgramFilesBackup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"xLabProgramBackup");
            m_MySqlExe = Path.Combine(m_ProgramFilesPath, @"MySQL", @"MySQL Server 5.5", @"bin", @"mysql.exe");

            // The SQL script is looked for in the folder that holds the running executable.
            m_MigrationScript = Path.Combine(Directory.GetParent(Application.ExecutablePath).ToString(), @"19.0_to_20.sql");
            //filepath
            m_Redistributables = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrameNias", "redistributables");


            #endregion
            // Runs only after all paths above are set, because it reads m_XlabProgramPath,
            // m_ProgramDataPath and the backup paths.
            PopulateMigration();
        }

        #endregion
        #region Form utilities
        /// <summary>
        /// Creates the installLog folder if needed and names the log
        /// Migration-&lt;yyyyMMddHHmmss&gt;.txt, so each run started in a different second gets its
        /// own file.
        /// </summary>
        private void createLogFile()
        {
            string logDir = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrameNias", "installLog");
           
            string filename = "Migration-" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";

           
            if (Directory.Exists(logDir) == false)
            {
                Directory.CreateDirectory(logDir);
            }
            m_LogFile = Path.Combine(logDir, filename);
            // The log path itself is the first line written to the new file.
            rtbAdd("Log File Created at: " + m_LogFile);
        }
        #region RTB Handling
        /// <summary>
        /// Writes to the log file and to the confirmation box. Passing newline=false lets a caller
        /// build one visible line from several calls, although the log still gets a line break per
        /// call.
        /// </summary>
        private void rtbConfirmationAdd(string text_, bool error_ = false, bool newline=true)
        {
            File.AppendAllText(m_LogFile, text_ + Environment.NewLine);
            if (error_)
            {
                // The red colour applies to text appended from the caret onward; nothing here sets
                // the colour back afterwards.
                rtb_Confirmation.SelectionColor = Color.Red;
            }
            rtb_Confirmation.AppendText(text_);
            if (newline) { rtb_Confirmation.AppendText(System.Environment.NewLine); }
            // Refresh forces a repaint, so the text shows even while the UI thread stays busy in
            // the same handler.
            rtb_Confirmation.ScrollToCaret();
            rtb_Confirmation.Refresh();
        }
        /// <summary>
        /// Same as rtbConfirmationAdd but writes to the progress box and always ends the line.
        /// </summary>
        public void rtbAdd(string text_, bool error_ = false) {
            File.AppendAllText(m_LogFile, text_ + Environment.NewLine);
            if (error_) { rtb_Progress.SelectionColor = Color.Red; }
            rtb_Progress.AppendText(text_);
            rtb_Progress.AppendText(Environment.NewLine);
            rtb_Progress.ScrollToCaret();
            rtb_Progress.Refresh();
        }
        #endregion

        #region Progress bar Handling
        /// <summary>
        /// Value is zeroed before Maximum is set, so the old value can never sit above a new,
        /// smaller maximum.
        /// </summary>
        public void ResetProgress(int max_)
        {
            Pb_Download.Value = 0;
            Pb_Download.Visible = true;
            Pb_Download.Minimum = 0;
            Pb_Download.Maximum = max_;
        }

        /// <summary>
        /// Callback target for the downloader and extractor. Start resets the bar, Work passes the
        /// counts through to Pb_Download.Inc, Stop fills the bar to Maximum, and Error only logs
        /// the message in red. Blank messages are not logged.
        /// </summary>
        public void IncProgress(AsyncTypes.State state, string msg, long totalFiles, long filesExtracted)
        {
            switch (state)
            {
                case AsyncTypes.State.Start:
                    Pb_Download.Reset(100);
                    if (!String.IsNullOrWhiteSpace(msg)) { rtb_Progress.RtbAdd(msg, m_LogFile, false); }
                    break;
                case AsyncTypes.State.Error:
                    rtb_Progress.RtbAdd(msg, m_LogFile, true);
                    break;
                case AsyncTypes.State.Work:
                    Pb_Download.Inc(state, msg, totalFiles, filesExtracted);
                    if (!String.IsNullOrWhiteSpace(msg)) { rtb_Progress.RtbAdd(msg, m_LogFile, false); }
                    break;
                case AsyncTypes.State.Stop:
                    Pb_Download.Value = Pb_Download.Maximum;
                    if (!String.IsNullOrWhiteSpace(msg)) { rtb_Progress.RtbAdd(msg, m_LogFile, false); }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Values at or above Maximum are ignored. With Maximum 100, a report of 100 leaves the bar
        /// where it was, and a report of 40 sets it to 40.
        /// </summary>
        public void IncProgress(int progressPercent)
        {
            if (progressPercent < Pb_Download.Maximum)
            {
                this.Pb_Download.Value = progressPercent;
                Pb_Download.Refresh();
            }
        }
        /// <summary>
        /// Steps the bar by one per copied file. CloneDirectoryAsync sets Maximum to the file
        /// count, and the guard stops it there if more files are copied than were counted.
        /// </summary>
        public void IncProgress()
        {
            if (Pb_Download.Value < Pb_Download.Maximum)
            {
                Pb_Download.Value++;
                Pb_Download.Refresh();
            }
        }
        #endregion
        /// <summary>
        /// Path.Combine joins with backslashes on Windows, so "xLab\Version20\Release\bin.zip"
        /// becomes "xLab/Version20/Release/bin.zip" before it is appended to the download URL.
        /// </summary>
        private string Unix(string path)
        {
            return path.Replace('\\', '/');
        }
        /// <summary>
        /// Returns false for a null or empty folder or file name without touching the disk.
        /// </summary>
        public static bool ApplicationExists(string appfolder_, string appExe_)
        {
            if (string.IsNullOrEmpty(appfolder_) || string.IsNullOrEmpty(appExe_)) { return false; }
            return File.Exists(Path.Combine(appfolder_, appExe_));
        }
        /// <summary>
        /// Matches on process name without the .exe extension, and any number of matching processes
        /// counts as open.
        /// </summary>
        public static bool IsProcessOpen(string name)
        {
            if (Process.GetProcessesByName(name).Length > 0) { return true; }
            return false;
        }

        /// <summary>
        /// Counts files in every subfolder; this count becomes the progress bar maximum for a
        /// clone.
        /// </summary>
        int GetFileCount(string directory)
        {
            return
                (from file in Directory.EnumerateFiles(directory ?? "", "*.*", SearchOption.AllDirectories)
                 select file).Count();
        }

        #endregion


        #region xLab Twenty Upgrade
        /// <summary>
        /// Ends early, leaving the Next button disabled, if xLab is missing, if the user cancels
        /// while xLab is running, or if free space is too low. Only when all checks pass does it
        /// list the planned steps and enable Next.
        /// </summary>
        private void PopulateMigration()
        {
            rtb_Progress.Visible = true;
            btn_Step1Cancel.Visible = true;
            btn_ConfirmationNext.Enabled = false;
            //check if xlab is running.
            //if it is wait.
            //once it is done proceeed.
            if (ApplicationExists(Path.Combine(m_XlabProgramPath, "bin"), "xLab.exe"))
            {
                rtbAdd("Verifying that xLab is not running ->");
                // Loops until no xLab process is found; each Retry checks again, and any other
                // answer abandons the setup.
                while (IsProcessOpen("xLab"))
                {
                    var dr = MessageBox.Show("xLab is currently running.  Please close xLab.",
                        "WARNING",
                        MessageBoxButtons.RetryCancel);
                    if (dr != DialogResult.Retry)
                    {
                        return;
                    }
                }
            }
            else
            {
                rtbAdd("xLab Workstation does not exist on this Computer");
                return;
            }
            //check for free disk space.

            rtbAdd("Calculating Disk Space");
            Cursor.Current = Cursors.WaitCursor;
            m_FreeSpace = DriveFreeSpace("C");
            // Requires more than 100000000 bytes free on C. With 50000000 free the difference is
            // -50000000, so the run stops.
            if ((m_FreeSpace - 100000000L) < 0)
            {
                rtbAdd("There is not adiquate disk space to back up the Database", true);
                return;
            }
            rtbConfirmationAdd("We will backup the current xLab Data and Programs to allow for a Roll Back");
            rtbConfirmationAdd("We will copy Data Directory From: " + m_ProgramDataPath + " To: " + m_ProgramDataBackup);
            rtbConfirmationAdd("We will copy Program Directory From: " + m_ProgramFilesPath + " To: " + m_ProgramFilesBackup);
            rtbConfirmationAdd("We will be installing Version 20 of the xLab Workstation");
            // The xEngine line is shown only when that service is installed, matching the extra
            // downloads added on confirm.
            if (ServiceInstaller.ServiceIsInstalled("xEngine"))
            {
                rtbConfirmationAdd("We will be updateing the xEngine to Version 20");
            }
            btn_ConfirmationNext.Enabled = true;
        }
        /// <summary>
        /// The order matters: the service is stopped and both folders are backed up before any zip
        /// is extracted into the program folders. Any failed step returns and leaves the migration
        /// page showing.
        /// </summary>
        private async void btn_ConfirmationNext_Click(object sender, EventArgs e)
        {
            //take a backup of the current data and programs
            //download and write
            var utilsftpPath = Path.Combine("xInstallUtils", "Version20", "Release", "utils.zip");
            var WsftpPath = Path.Combine("xLab", "Version20", "Release", "bin.zip");
            var WsUpdaterftpPath = Path.Combine("xLab", "Version20", "Release", "xUpdate.zip");
            var xEngineftpPath = Path.Combine("xEngine", "Version20", "Release", "bin.zip");
            var xEngineUpdaterftpPath = Path.Combine("xEngine", "Version20", "Release", "xUpdate.zip");

            // Workstation and updater zips are saved under the redistributables folder and
            // extracted straight into BrameNias\xLab\bin and BrameNias\xLab\Updater.
            var DlDict = new Dictionary<string, xUpdateDownload>
            {
                {"Utils", new xUpdateDownload { ftpPath = Unix(utilsftpPath), dstPath = Path.Combine(m_Redistributables, "utils", "utils.zip"), UnzipPath = Path.Combine(m_Redistributables, "utils") } },
                {"Workstation", new xUpdateDownload { ftpPath = Unix(WsftpPath), dstPath = Path.Combine(m_Redistributables, "xLab", "bin.Zip"), UnzipPath = Path.Combine(m_BrameNiasProgramPath, "xLab", "bin") } },
                {"WorkstationUpdater", new xUpdateDownload { ftpPath = Unix(WsUpdaterftpPath), dstPath = Path.Combine(m_Redistributables, "xLab", "Updater", "xUpdate.zip"), UnzipPath = Path.Combine(m_BrameNiasProgramPath, "xLab", "Updater") } }
            };
            rtbAdd("Stopping xEngine Service if it is installed");
            // Only machines with the xEngine service get the engine zips, and the service is
            // stopped before its files are replaced.
            if (ServiceInstaller.ServiceIsInstalled("xEngine"))
            {
                //if we are installing xEngine Add engine stuff
                DlDict.Add("xEngine", new xUpdateDownload { ftpPath = Unix(xEngineftpPath), dstPath = Path.Combine(m_Redistributables, "xEngine", "bin.zip"), UnzipPath = Path.Combine(m_BrameNiasProgramPath, "xEngine", "bin") });
                DlDict.Add("xEngineUpdate", new xUpdateDownload { ftpPath = Unix(xEngineUpdaterftpPath), dstPath = Path.Combine(m_Redistributables, "xEngine", "Updater", "xUpdate.zip"), UnzipPath = Path.Combine(m_BrameNiasProgramPath, "xEngine", "Updater") });

                ServiceInstaller.StopService("xEngine");
            }
            //enque all the update files for ws an xe
            foreach (KeyValuePair<string, xUpdateDownload> keyValuePair in DlDict)
            {
                // Items are queued in the dictionary's enumeration order; the keys are not used
                // after this.
                m_DlQue.Enqueue(keyValuePair.Value);
            }
            #region ui-setup
            //prepare the gui-----
            Pb_Download.Visible = true;
            // Next is disabled before the long copies start, so the queue cannot be filled a
            // second time by another click.
            btn_ConfirmationNext.Enabled = false;
            #endregion
            Cursor.Current = Cursors.WaitCursor;

            rtbAdd("Copying the BrameNias Data Directory to " + m_ProgramDataBackup);
            if (!await CloneDirectoryAsync(m_ProgramDataPath, m_ProgramDataBackup)) { return; }

            rtbAdd("Copying BrameNias Program Directory to " + m_ProgramFilesBackup);
            // The program backup copies only the BrameNias folder, not the whole Program Files
            // folder.
            if (!await CloneDirectoryAsync(Path.Combine(m_ProgramFilesPath, "BrameNias"), m_ProgramFilesBackup)) { return; }

            if (!await DownloadUnZipAsync()) { return; }

            gb_Migration.Visible = false;
            gb_Server.Visible = true;
        }
        /// <summary>
        /// Sizes the progress bar on the calling thread first, then runs the recursive copy on a
        /// task and returns its success flag.
        /// </summary>
        private Task<bool> CloneDirectoryAsync(string src, string dest)
        {
            this.InvokeIfRequired(code => {
                ResetProgress(GetFileCount(src));
            });
            return Task.Factory.StartNew<bool>(() => CloneDirectory(src, dest));
        }
        /// <summary>
        /// Depth-first: it creates and fills each subfolder before copying this folder's own files.
        /// A failure anywhere, including File.Copy throwing because a target file already exists,
        /// is logged and makes the whole call return false.
        /// </summary>
        private bool CloneDirectory(string root, string dest)
        {
            try
            {
                foreach (var directory in Directory.GetDirectories(root))
                {
                    string dirName = Path.GetFileName(directory);
                    if (!Directory.Exists(Path.Combine(dest, dirName)))
                    {
                        Directory.CreateDirectory(Path.Combine(dest, dirName));
                    }
                    // A false result from a nested call stops the copy at once instead of going on
                    // with sibling folders.
                    if (!CloneDirectory(directory, Path.Combine(dest, dirName))) { return false; }
                }

                foreach (var file in Directory.GetFiles(root))
                {
                    File.Copy(file, Path.Combine(dest, Path.GetFileName(file)));
                    // The copy runs on a worker task, so the progress bar and text box are updated
                    // through InvokeIfRequired.
                    this.InvokeIfRequired(code => {
                        this.IncProgress();
                    });
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => {
                    rtbAdd("Exception Cloning Directory " + root + " to " + dest, true);
                    rtbAdd("Exception: " + ex.Message);
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true on failure and false on success, which is why callers stop when it returns
        /// true. QueryServer and QueryClient files are kept if present, while DataServer and xLab
        /// files are deleted and rebuilt so they carry the current server values.
        /// </summary>
        private bool CreateXml(string xmlType)
        {
            string path = string.Empty;
            bool errorFlag = false;

            try
            {
                #region create xml
                switch (xmlType)
                {
                    case XmlNames.QueryServer:
                        #region query-server
                        path = Path.Combine(m_xQueryServerXmlPath, "xQueryServer.xml");
                        rtbAdd("Checkng if QueryServer.xml Exists");
                        if (!File.Exists(path))
                        {

                            rtbAdd("Creating QueryServer.xml");
                            // Connection values come from m_QsPortNumber, m_QsUrl and m_MySqlPort,
                            // which btn_ServerNext_Click may have replaced with user input.
                            var engine = new XElement("xQueryServer",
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
                                    new XElement("password", "<db-password>")));

                            var xmlFile = new XDocument(engine);
                            // Formatting the XDocument writes its XML text into the log ahead of
                            // the target path.
                            rtbAdd(String.Format("Saving xml file {0}{1} to {2}", xmlFile, System.Environment.NewLine, path));

                            if (!Directory.Exists(m_xQueryServerXmlPath))
                            {
                                rtbAdd("Creating " + m_xQueryServerXmlPath + " Directory");
                                Directory.CreateDirectory(m_xQueryServerXmlPath);
                            }
                            xmlFile.Save(path);
                        }
                        else
                        {
                            rtbAdd("QueryServer.xml already exists");
                        }
                        #endregion
                        break;
                    case XmlNames.QueryClient:
                        #region query-client
                        path = Path.Combine(m_xQueryClientXmlPath, "xQueryClient.xml");
                        rtbAdd("Checking if " + path + " exists");
                        if (!File.Exists(path))
                        {
                            rtbAdd("Creating xQueryclient.xml");
                            var engine = new XElement("xQueryClient",
                            new XElement("qs",
                                new XElement("qsip", m_QsUrl),
                                new XElement("qsport", m_QsPortNumber)));

                            var xmlFile = new XDocument(engine);
                            rtbAdd(String.Format("Saving xml file {0}{1} to {2}", xmlFile, System.Environment.NewLine, path));

                            if (!Directory.Exists(m_xQueryClientXmlPath))
                            {
                                rtbAdd("Creating " + m_xQueryClientXmlPath + " Directory");
                                Directory.CreateDirectory(m_xQueryClientXmlPath);
                            }
                            xmlFile.Save(path);
                        }
                        else { rtbAdd("xQueryClient.xml already exists."); }
                        #endregion
                        break;
                    case XmlNames.DataServer:
                        #region data-server
                        path = Path.Combine(m_xDataServerXmlPath, "xDataServer.xml");
                        rtbAdd("Checking if " + path + " exists");
                        if (File.Exists(path))
                        {
                            rtbAdd("xDataServer.xml already exists.");
                            rtbAdd("Reconstructing xDataServer.xml");
                            // Deleting first means the file is always rebuilt from the current
                            // field values rather than merged.
                            File.Delete(path);
                        }
                        rtbAdd("Building xDataServer.xml");

                        var engine1 = new XElement("xDataServer",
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
                                new XElement("password", "<db-password>")));

                        var xmlFile1 = new XDocument(engine1);
                        rtbAdd(String.Format("Saving xml file {0}{1} to {2}", xmlFile1, System.Environment.NewLine, path));

                        if (!Directory.Exists(m_xDataServerXmlPath))
                        {
                            rtbAdd("Creating " + m_xDataServerXmlPath + " Directory");
                            Directory.CreateDirectory(m_xDataServerXmlPath);
                        }
                        xmlFile1.Save(path);
                        #endregion
                        break;
                    case XmlNames.Xlab:
                        #region xlab
                        // Unlike the other cases, this one does not create the folder before
                        // saving.
                        path = Path.Combine(m_xLabXmlPath, "xLab.xml");
                        rtbAdd("Checking if " + path + " exists");
                        if (File.Exists(path))
                        {
                            rtbAdd("xLab.xml already exists.");
                            rtbAdd("Reconstructing xLab.xml");
                            File.Delete(path);
                        }
                        rtbAdd("Building xLab.xml");

                        var engine2 = new XElement("xLab",
                            new XElement("db",
                                new XElement("url", m_QsUrl),
                                new XElement("database", "xLab"),
                                new XElement("user", "xLab"),
                                new XElement("port", m_MySqlPort),
                                new XElement("password", "<db-password>")),
                            new XElement("params",
                                new XElement("qsip", m_QsUrl),
                                new XElement("qsport", m_QsPortNumber)));

                        var xmlFile2 = new XDocument(engine2);
                        rtbAdd(String.Format("Saving xml file {0}{1} to {2}", xmlFile2, System.Environment.NewLine, path));

                        xmlFile2.Save(path);
                        #endregion
                        break;
                    default:
                        // Any name other than the four XmlNames constants is reported and counted
                        // as a failure.
                        rtbAdd("Invalid Type", true);
                        errorFlag = true;
                        break;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An I/O or XML error in any case is caught here, so a failure is reported by the
                // return value rather than thrown.
                rtbAdd("EXCEPTION: \n" + ex.Message, true);
                errorFlag = true;
            }
            return errorFlag;
        }
        /// <summary>
        /// Processes the queue until it is empty, returning true only then. For each item it builds
        /// the URL from oUrl and ftpPath, downloads to dstPath, then extracts to UnzipPath. A
        /// failed download or any exception logs a message and returns false.
        /// </summary>
        private async Task<bool> DownloadUnZipAsync()
        {
            try
            {
                while (true)
                {
                    if (m_DlQue.Count == 0) { return true; }

                    var dlItem = m_DlQue.Dequeue();
                    var txtUri = oUrl + dlItem.ftpPath;


                    // A URL that does not parse throws, and the outer catch turns that into a
                    // false result.
                    if (!Uri.TryCreate(txtUri, UriKind.Absolute, out Uri myUri))
                    {
                        throw new Exception(txtUri + " is not a valid Url");
                    }
                    this.InvokeIfRequired(code =>
                          rtbAdd("Downloading: " + txtUri + " To " + dlItem.dstPath));

                    try
                    {
                        var downloader = new Downloader();
                        m_cts = new CancellationTokenSource();
                        ResetProgress(100);
                        // Waits up to the 15-second timespan passed to the downloader; a false
                        // result ends the whole run without trying the remaining items.
                        if (!await downloader.StartDownload(txtUri, dlItem.dstPath, m_cts.Token, TimeSpan.FromSeconds(15), (state, msg, totalFiles, filesExtracted) =>
                        {
                            this.InvokeIfRequired(code => {
                                IncProgress(state, msg, totalFiles, filesExtracted);
                            });
                        }))
                        {
                            this.InvokeIfRequired(code =>
                            rtbAdd("something went wrong"));
                            return false;
                        }


                        this.InvokeIfRequired(code =>
                           rtbAdd("Extracting: " + dlItem.dstPath + " to " + dlItem.UnzipPath));

                        var extractor = new Extractor();
                        m_cts = new CancellationTokenSource();
                        ResetProgress(100);
                        // Only an exception from ExtractAsync ends the loop early; otherwise the
                        // next queued item starts.
                        await extractor.ExtractAsync(dlItem.dstPath, dlItem.UnzipPath, (state, msg, totalFiles, filesExtracted) =>
                        {
                            this.InvokeIfRequired(code => {
                                IncProgress(state, msg, totalFiles, filesExtracted);
                            });
                        });
                    }
                    catch (Exception ex)
                    {
                        this.InvokeIfRequired(code =>
                           rtbAdd("Exception: " + ex.Message));
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code =>
                   rtbAdd("Exception: " + ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Sums the data folder and the BrameNias program folder and requires more free space on C
        /// than that total plus 1000000 bytes. For example, 2000000000 + 500000000 + 1000000 =
        /// 2501000000 needed against 2400000000 free gives a negative difference, so it returns
        /// false.
        /// </summary>
        private bool CalculateDiskSpaceRequirements()
        {
            rtbAdd("Calculating Disk Space Requirements");
            Cursor.Current = Cursors.WaitCursor;
            //get size of programdata directory
            DirectoryInfo directoryInfo = new DirectoryInfo(this.m_ProgramDataPath);
            m_ProgramData = DirSize(directoryInfo);

            //get size of programFIles prog directory
            directoryInfo = new DirectoryInfo(Path.Combine(m_ProgramFilesPath, "BrameNias"));
            m_ProgramFiles = DirSize(directoryInfo);

            //get the amount of free space on the drive
            m_FreeSpace = DriveFreeSpace("C");
            //double check disk space
            Cursor.Current = Cursors.Default;
            if ((m_FreeSpace - (m_ProgramData + m_ProgramFiles + 1000000L)) < 0)
            {
                rtbAdd("Insufficient free disk space to perform the Migration", true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// TotalFreeSpace is all free bytes on the volume, not the per-user available space.
        /// </summary>
        public static long DriveFreeSpace(string d)
        {
            // Where drives have no letters, the space is that of the root file system.
            DriveInfo drive = new DriveInfo(Path.DirectorySeparatorChar == '\\' ? d : "/");
            return drive.TotalFreeSpace;
        }
        /// <summary>
        /// Adds the length of every file, recursing into each subfolder; a folder that cannot be
        /// read throws out of the whole call.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            long size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                size += DirSize(di);
            }
            return size;
        }
        /// <summary>
        /// All three fields must be filled before a MySQL connection to the entered host and port
        /// is tried. On success the values replace the defaults, the inputs are locked, and the
        /// client XML files are written.
        /// </summary>
        private void btn_ServerNext_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tb_Url.Text) ||
                string.IsNullOrWhiteSpace(this.ntb_DbPort.Text) ||
                string.IsNullOrWhiteSpace(this.ntb_DsPort.Text))
                {
                lbl_Error.Text = "You must enter the Server URL, " + System.Environment.NewLine +
                    ", Database Port, and the DataServer Port";
                lbl_Error.Visible = true;
                return;
            }
            //test db connection
            xParamDictionary connectionInfo = new xParamDictionary
            {
                {"host_name", tb_Url.Text}, //hostname or ip address
                {"port_number", this.ntb_DbPort.Text}, //3306 is our default value
                {"connect_try_count", "2"},
                {"connect_try_wait", "1000"},
                {"connect_timeout", "1000"},
                {"dns_timeout", "1000"}

            };
            btn_ServerNext.Enabled = false;
            rtbAdd("Connecting to the xLab Server.");



            TestMySqlConnection.TestMySqlConnection mySql = new TestMySqlConnection.TestMySqlConnection();

            if (!mySql.TestConnection(connectionInfo))
            {
                rtbAdd("Connection to " + tb_Url.Text + " on Port " + this.ntb_DbPort.Text + " Failed!", true);
                rtbAdd("Error: " + mySql.m_response.error);
                rtbAdd("Message:" + mySql.m_response.message);
                // Re-enabling the button after a failed test lets the user correct the fields and
                // try again.
                btn_ServerNext.Enabled = true;
                return;
            }
            rtbAdd("Connected to xLab Server");

            m_QsUrl = tb_Url.Text;
            m_MySqlPort = this.ntb_DbPort.Text;
            m_DsPort = this.ntb_DsPort.Text;

            btn_ServerNext.Enabled = false;
            tb_Url.Enabled = false;
            this.ntb_DbPort.Enabled = false;
            this.ntb_DsPort.Enabled = false;

            // CreateXml returns true on failure, so the Done button appears only if both the query
            // client and xLab files were written.
            if (CreateXml(XmlNames.QueryClient)) { return; }
            if (CreateXml(XmlNames.Xlab)) { return;}
            btn_Done.Visible = true;
        }
        private void btn_Done_Click(object sender, EventArgs e)
        {
            // Ends the process at once with exit code 0, without the normal form close sequence.
            Environment.Exit(0);
        }
        #endregion



    }
}
