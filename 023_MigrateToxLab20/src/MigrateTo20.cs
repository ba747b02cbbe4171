/*
 * Runs the first stage of a Windows Forms wizard that migrates an installed xLab to version 20.
 * When the form is shown, it opens a timestamped log and exits if the MYSQL_TORSALOR service is
 * missing. It then reads the database settings from xLab.xml, lays out the wizard's group boxes at
 * fixed positions and settles the default facility. After that it checks that xLab is closed and
 * that there is enough disk space, and writes the planned steps to the confirmation box. Unless
 * the facilityinfo switch jumps ahead, it refuses installs already at version 20. The logging
 * helpers and the three IncProgress overloads write to the log file, the rich text boxes and the
 * progress bar.
 */
using AsyncTypes;
using C1.Win.C1FlexGrid;
using CommandLineParser;
using Extensions;
using FileDownloader;
using FileExtractor;
using MySql.Data.MySqlClient;
using MySql19;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using xEngine.Framework;
using peldaBex;
using xWidgets;
using xZipStorer;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form
    {
        /// <summary>
        /// Holds the command line switches parsed in the constructor and read later, for example
        /// facilityinfo in the Shown handler.
        /// </summary>
        xParamDictionary m_CmdParams;

        /// <summary>
        /// These paths are empty until the Shown handler fills them, so code that runs before that
        /// sees empty strings.
        /// </summary>
        string m_ProgramDataPath = string.Empty;
        string m_ProgramFilesPath = string.Empty;
        string m_TorsaLorProgramPath = string.Empty;
        long m_ProgramData;
        long m_ProgramFiles;
        /// <summary>
        /// Set by PopulateMigration from DriveFreeSpace("C") and compared there against 100000000.
        /// </summary>
        long m_FreeSpace;
        string m_xLabXml = string.Empty;
        string m_xQueryServerXmlPath = string.Empty;
        string m_xQueryClientXmlPath = string.Empty;
        string m_xDataServerXmlPath = string.Empty;
        string m_xLabXmlPath = string.Empty;
        string m_LogFile = string.Empty;
        string m_ProgramDataBackup = string.Empty;
        string m_ProgramFilesBackup = string.Empty;
        string m_MySqlExe = string.Empty;
        string m_MigrationScript = string.Empty;
        string m_Redistributables = string.Empty;
        string m_BackUpZip = string.Empty;
        /// <summary>
        /// Port, host and URL defaults, used as they stand until something overwrites them.
        /// </summary>
        string m_QsPortNumber = "10010";
        string m_QsUrl = Environment.MachineName;
        string m_MySqlPort = "3306";
        string m_DsPort = "10000";
        /// <summary>
        /// Stays at -1 until the Shown handler parses the installed version.
        /// </summary>
        int ver_major = -1;
        int ver_minor = -1;
        List<UserDto> m_NewUsers = new List<UserDto>();
        List<DeviceDto> m_Devices = new List<DeviceDto>();
        /// <summary>
        /// Stays -1 here.
        /// </summary>
        int m_CurrentFacility = -1;
        xParamDictionary m_qsparms = new xParamDictionary();
        CancellationTokenSource m_cts;

        public static string downloadError { get; set; }
        public static DownloadState downloadState { get; set; }

        Queue<xUpdateDownload> m_DlQue = new Queue<xUpdateDownload>();


        /// <summary>
        /// Null means no facility has been chosen. It stays null when several facilities exist and
        /// one has ftype 1, and also until the user checks a row in the picker grid.
        /// </summary>
        int? m_DefaultFacility = null;
        xLogger m_xLog;

        dbMySQLInfo m_dbInfo;

        public MigrateTo20(string[] args)
        {
            InitializeComponent();
            // Switches are split on the "--" prefix; keys missing from the command line fall back
            // to the defaults passed to ParamBool.
            m_CmdParams = CommandLineParser.CommandLineParse.ParseCmdLine(args, "--");
        }

        private void MigrateTo20_Shown(object sender, EventArgs e)
        {
            // Must come first, because rtbAdd and rtbConfirmationAdd append to m_LogFile, which is
            // empty until this call sets it.
            createLogFile();
            if(!xEngine.Framework.ServiceInstaller.ServiceIsInstalled("MYSQL_TORSALOR"))
            {
                MessageBox.Show("MySQL Service is NOT on this machine.  Migration cannot be performed","ERROR");
                // Exits with code 1 before any path or layout work is done.
                Environment.Exit(1);
            }

            m_xLabXml = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TorsaLor\xLab\xLab.xml");

            // The connection in m_dbInfo is used just below to read the facilities table.
            m_dbInfo = getInfo(m_xLabXml);


            // Moves and resizes every group box to the same fixed spots and hides all but the
            // migration panel, so later steps only need to toggle Visible.
            rtb_Progress.Location = new Point(12, 352);
            rtb_Progress.Size = new Size(979, 292);
            gb_PickFacility.Visible = false;
            gb_Migration.Location = new Point(14, 36);
            gb_Migration.Size = new Size(984, 302);
            btn_NextToDetail.Visible = false;
            btn_Step1Cancel.Visible = true;

            gb_Finish.Location = new Point(14, 36);
            gb_Finish.Size = new Size(984, 302);
            gb_Finish.Visible = false;

            gb_MigrationDone.Location = new Point(14, 36);
            gb_MigrationDone.Size = new Size(984, 302);
            gb_MigrationDone.Visible = false;

            gb_Devices.Location = new Point(14, 36);
            gb_Devices.Size = new Size(981, 628);
            gb_Devices.Visible = false;

            gb_FacilityInfo.Location = new Point(14, 36);
            gb_FacilityInfo.Size = new Size(981, 628);
            gb_FacilityInfo.Visible = false;

            gb_FirstAdmin.Location = new Point(23, 336);
            gb_FirstAdmin.Size = new Size(522, 286);
            gb_FirstAdmin.Visible = false;

            gb_FacilityUsers.Location = new Point(14, 36);
            gb_FacilityUsers.Size = new Size(981, 628);
            gb_FacilityUsers.Visible = false;

            gb_Locations.Location = new Point(14, 36);
            gb_Locations.Size = new Size(981, 628);
            gb_Locations.Visible = false;

            gb_Physicians.Location = new Point(14, 36);
            gb_Physicians.Size = new Size(981, 628);
            gb_Physicians.Visible = false;

            gb_UserStations.Location = new Point(14, 36);
            gb_UserStations.Size = new Size(981, 628);
            gb_UserStations.Visible = false;

            m_ProgramDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor");
            m_xQueryServerXmlPath = Path.Combine(m_ProgramDataPath, "xQueryServer");
            m_xQueryClientXmlPath = Path.Combine(m_ProgramDataPath, "xQueryClient");
            m_xDataServerXmlPath = Path.Combine(m_ProgramDataPath, "xDataServer");
            m_xLabXmlPath = Path.Combine(m_ProgramDataPath, "xLab");
            // Program Files is fixed to drive C rather than taken from the environment, and
            // DriveFreeSpace below also checks drive C.
            m_ProgramFilesPath = Path.Combine(@"C:\", "Program Files");
            m_TorsaLorProgramPath = Path.Combine(m_ProgramFilesPath, "TorsaLor");

            m_ProgramDataBackup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "xLabDataBackup");
            m_ProgramFilesBackup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "xLabProgramBackup");

            m_MySqlExe = Path.Combine(m_ProgramFilesPath, "MySQL", "MySQL Server 5.5", "bin", "mysql.exe");

            m_Redistributables = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TorsaLor\redistributables");

            try
            {
                xMySql db = new xMySql(m_dbInfo.connection);

                // How many facility rows there are decides the path: one sets the default at once,
                // several may need the picker grid, and none exits.
                var facilities = db.dtQuery("Select * from facilities;");
                if (facilities.Rows.Count == 1)
                {
                    m_DefaultFacility = facilities.Rows[0].ToInt("fid");
                }
                else if (facilities.Rows.Count > 1)
                {
                    // If any facility has ftype 1, the picker grid is not filled and
                    // m_DefaultFacility stays null here.
                    bool found1 = false;
                    foreach (DataRow facility in facilities.Rows)
                    {
                        var ftype = facility.ToInt("ftype");
                        if (ftype == 1)
                        {
                            found1 = true;
                            break;
                        }
                    }
                    if(!found1)
                    {
                        // Row 0 becomes the header row. With two facilities, Rows.Count ends at 3:
                        // the header plus one row per facility.
                        fg_PickFacility.Rows.Count = 1;
                        fg_PickFacility.Cols.Count = 4;
                        fg_PickFacility.Cols[0].Name = "object";
                        fg_PickFacility.Cols[1].Name = "Select";
                        fg_PickFacility.Cols[2].Name = "Name";
                        fg_PickFacility.Cols[3].Name = "Address";

                        fg_PickFacility.Rows[0]["Select"] = "Select";
                        fg_PickFacility.Rows[0]["Name"] = "Facility Name";
                        fg_PickFacility.Rows[0]["Address"] = "Address";

                        // The hidden object column keeps the whole DataRow so that the CellChecked
                        // handler can read fid from it.
                        fg_PickFacility.Cols["object"].Visible = false;

                        fg_PickFacility.Cols["Select"].DataType = typeof(System.Boolean);

                        foreach (DataRow facility in facilities.Rows)
                        {
                            fg_PickFacility.Rows.Add();
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count-1]["object"] = facility;
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["Select"] = false;
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["Name"] = facility.ToDbString("fname");
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["Address"] = facility.ToDbString("faddr1") + " " + facility.ToDbString("fcity") + " " + facility.ToDbString("fstate");
                        }
                        // Subscribed only when the grid was filled, so the handler never runs for
                        // an empty picker.
                        fg_PickFacility.CellChecked += Fg_PickFacility_CellChecked;
                    }
                }
                else
                {
                    MessageBox.Show("This Database has not Facilities defined");
                    // Exits with -1 here, unlike the other failures, which exit with 1.
                    Environment.Exit(-1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot read the facilities from the database: " + ex.Message, "ERROR");
                Environment.Exit(1);
            }
            
            // Runs before the version check, so the process checks and the confirmation text
            // happen on every start.
            PopulateMigration();
            if (m_CmdParams.ParamBool("facilityinfo","false"))
            {
                // With facilityinfo set, the wizard jumps to the detail step and returns, so the
                // version check below does not run on this path.
                btn_NextToDetail_Click(this, EventArgs.Empty);
                return;
            }

            string[] versionInfo = GetVersionInfo();

            // The first two entries are taken as major and minor, for example "19" and "5" give 19
            // and 5, and the migration goes on.
            ver_major = versionInfo[0].OtoInt();
            ver_minor = versionInfo[1].OtoInt();

            if (ver_major >= 20)
            {
                MessageBox.Show("Your current Version of xLab is already at Version 20 or higher.  Migration cannot be performed", "ERROR");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Reads the row that raised the event without looking at its check state, so the fid of
        /// whichever row fired last becomes the default.
        /// </summary>
        private void Fg_PickFacility_CellChecked(object sender, RowColEventArgs e)
        {
            DataRow facility = (DataRow)fg_PickFacility.Rows[e.Row]["object"];
            m_DefaultFacility = facility.ToInt("fid");
        }

        private void createLogFile()
        {
            string localDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TorsaLor\installLog");
            // The name uses the yyyyMMddHHmmss timestamp, so each run writes a new file instead of
            // appending to an old one.
            string fileName = "Migration-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";

            if (!Directory.Exists(localDir))
            {
                Directory.CreateDirectory(localDir);
            }

            m_LogFile = Path.Combine(localDir, fileName);
            rtbAdd("Log File Created at: " + m_LogFile);
            lbl_LogFile.Text = m_LogFile;

            m_xLog = xLogger.Instance;
            m_xLog.isXlab = true;
            m_xLog.logTo = xLogger.logOutput.File;

            // Hands the same logger instance to QSEnv so that its output also goes to a file.
            QSEnv.xLog = m_xLog;
        }

        /// <summary>
        /// Writes to the log file before touching the UI. With newline_ false, the next call
        /// continues on the same line of the confirmation box.
        /// </summary>
        private void rtbConfirmationAdd(string text_, bool error_ = false, bool newline_ = true)
        {
            // If this runs before createLogFile, m_LogFile is still empty.
            File.AppendAllText(m_LogFile, text_ + Environment.NewLine);

            if (error_)
            {
                rtb_Confirmation.SelectionColor = Color.Red;
            }
            rtb_Confirmation.AppendText(text_);
            if (newline_)
            {
                rtb_Confirmation.AppendText(Environment.NewLine);
            }
            rtb_Confirmation.ScrollToCaret();
            rtb_Confirmation.Refresh();
        }

        /// <summary>
        /// Same pattern as rtbConfirmationAdd but aimed at rtb_Progress, and it always adds a
        /// newline.
        /// </summary>
        public void rtbAdd(string text_, bool error_ = false)
        {
            File.AppendAllText(m_LogFile, text_ + Environment.NewLine);

            if (error_)
            {
                rtb_Progress.SelectionColor = Color.Red;
            }
            rtb_Progress.AppendText(text_);
            rtb_Progress.AppendText(Environment.NewLine);
            rtb_Progress.ScrollToCaret();
            // Refresh repaints right away, so messages show up during long synchronous steps.
            rtb_Progress.Refresh();
        }

        public void ResetProgress(int max_)
        {
            Pb_Download.Reset(max_);
        }

        /// <summary>
        /// Info resets the bar to a maximum of 100 and Processing hands the counts to
        /// Pb_Download.Inc. Error only logs the message in red and leaves the bar alone, while Done
        /// fills the bar.
        /// </summary>
        public void IncProgress(State state, string msg, long totalFiles, long filesExtracted)
        {
            switch (state)
            {
                case State.Info:
                    Pb_Download.Reset(100);
                    if (!string.IsNullOrWhiteSpace(msg))
                        rtb_Progress.RtbAdd(msg, m_LogFile);
                    break;
                case State.Processing:
                    Pb_Download.Inc(state, msg, totalFiles, filesExtracted);
                    if (!string.IsNullOrWhiteSpace(msg))
                        rtb_Progress.RtbAdd(msg, m_LogFile);
                    break;
                case State.Error:
                    rtb_Progress.RtbAdd(msg, m_LogFile, true);
                    break;
                case State.Done:
                    Pb_Download.Value = Pb_Download.Maximum;
                    if (!string.IsNullOrWhiteSpace(msg))
                        rtb_Progress.RtbAdd(msg, m_LogFile);
                    break;
            }
        }

        /// <summary>
        /// Values at or above Maximum are ignored, so with a maximum of 100 a report of 100 leaves
        /// the bar where it was.
        /// </summary>
        public void IncProgress(int progressPercent)
        {
            if (progressPercent < Pb_Download.Maximum)
            {
                Pb_Download.Value = progressPercent;
                Pb_Download.Refresh();
            }
        }

        /// <summary>
        /// Adds one step and stops at Maximum, so extra calls do nothing.
        /// </summary>
        public void IncProgress()
        {
            if (Pb_Download.Value < Pb_Download.Maximum)
            {
                Pb_Download.Value++;
                Pb_Download.Refresh();
            }
        }

        void PopulateMigration()
        {

            rtb_Progress.Visible = true;
            btn_Step1Cancel.Visible = true;

            // The running check only applies when the xLab workstation exe is installed.
            if (ApplicationExists(Path.Combine(m_TorsaLorProgramPath, "xLab", "bin"), "xLab.exe"))
            {
                rtbAdd("Verifying that xLab is not running ->");

                // Loops until xLab is closed. Choosing Cancel returns early, and no confirmation
                // lines are written.
                while (IsProcessOpen("xLab"))
                {
                    var dr = MessageBox.Show("xLab is currently running.  Please close xLab.", "WARNING", MessageBoxButtons.RetryCancel);

                    if (dr != DialogResult.Retry)
                    {
                        return;
                    }
                }
            }

            rtbAdd("Calculating Disk Space");
            Cursor.Current = Cursors.WaitCursor;
            m_FreeSpace = DriveFreeSpace("C");
            // Stops when the value from DriveFreeSpace is below 100000000, and nothing is added to
            // the confirmation box.
            if ((m_FreeSpace - 100000000) < 0)
            {
                rtbAdd("There is not adiquate disk space to back up the Database", true);
                return;
            }
            rtbConfirmationAdd("We will backup the current xLab Data and Programs to allow for a Roll Back");
            rtbConfirmationAdd("We will copy Data Directory From: " + m_ProgramDataPath + " To: " + m_ProgramDataBackup);
            rtbConfirmationAdd("We will copy Program Directory From: " + m_TorsaLorProgramPath + " To: " + m_ProgramFilesBackup);
            rtbConfirmationAdd("We will Update the current xLab DataBase to Version 20");
            rtbConfirmationAdd("We will be installing Version 20 xLab Server");
            // Service checks decide which optional lines appear, so the confirmation lists only
            // components found on this machine.
            if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xEngine") == true)
            {
                rtbConfirmationAdd("We will be updateing the xEngine to Version 20");
            }
            if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xDataServer") == true)
            {
                rtbConfirmationAdd("We will be updating the DataServer to Version 20");
            }
            if (ApplicationExists(Path.Combine(m_TorsaLorProgramPath, "xLab", "bin"), "xLab.exe"))
            {
                rtbConfirmationAdd("We will be installing Version 20 Workstation");
            }
        }
    }
}
