/*
 * Runs the confirmation step of the migration to version 20, then the facility administrator step
 * that follows it. The Next handler first queues downloads for the components found on this
 * machine and stops their services. It then backs up the database, checks disk space, and copies
 * the data and program folders to their backup folders. Next it runs the SQL scripts chosen by
 * ver_major and ver_minor, deletes orphan rows, and runs the 20.0 script. Finally it downloads and
 * unpacks the queued files, calls CreateXml for each component, and installs and starts
 * QueryServer. The second Next handler reads the persisted models and fills the grids; without a
 * default facility, one administrator must be entered per facility before going on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using xEngine.Framework;
using static xEngine.Framework.ServiceInstaller;
using static System.Windows.Forms.Cursor;
using static System.Windows.Forms.DialogResult;
using static System.IO.Directory;
using static System.Windows.Forms.Application;
using static FileExtractor.Extractor;
using static System.IO.Path;
using static ReadQueryServerParameters.ReadQueryServerParameters;
using static peldaBex.BuildPersistent;
using static peldaBex.DeviceModel;
using static peldaBex.FacilityModel;
using static peldaBex.UserModel;
using static peldaBex.GroupModel;
using static peldaBex.LocationModel;
using static peldaBex.PhysicianModel;
using static peldaBex.ClientModel;
using static xdbBackup.dbBackup;
using static FileDownloader.Downloader;
using static MySql19.xMySql;
using System.Windows.Forms;
using peldaBex;
using C1.Win.C1FlexGrid;

namespace MigrateToxLab20 {
    public partial class MigrateTo20 : Form {

        /// <summary>
        /// Works through the whole migration in one pass. Each failing step writes a message
        /// through rtbAdd and returns, so nothing after it runs. State is shared with the other
        /// steps through form fields such as m_DlQue, m_dbInfo, m_BackUpZip and m_qsparms.
        /// </summary>
        private async void btn_ConfirmationNext_Click(object sender, EventArgs e) {
            // Paths relative to the download source, each passed through Unix before it is stored
            // as ftpPath; the local dstPath and UnzipPath are built under m_Redistributables and
            // m_TorsaLorProgramPath.
            string Utils = Combine("xInstallUtils", "Version20", "Release", "utils.zip");
            string QS = Combine("xQueryServer", "Version20", "Release", "xQueryServer.zip");
            string QSU = Combine("xQueryServer", "Version20", "Release", "xUpdate.zip");
            string DS = Combine("xDataServer", "Version20", "Release", "DataServer.zip");
            string WS = Combine("xLab", "Version20", "Release", "bin.zip");
            string WSU = Combine("xLab", "Version20", "Release", "xUpdate.zip");
            string AE = Combine("xEngine", "Version20", "Release", "bin.zip");
            string AEU = Combine("xEngine", "Version20", "Release", "xUpdate.zip");
            // Utils and the two QueryServer entries are queued on every run; the other entries are
            // added below only when their component is present on this machine.
            Dictionary<string, xUpdateDownload> dl = new Dictionary<string, xUpdateDownload> {
                { "Utils", new xUpdateDownload { ftpPath = Unix(Utils), dstPath = Combine(m_Redistributables, "utils", "utils.zip"), UnzipPath = Combine(m_Redistributables, "utils") } },
                { "QueryServer", new xUpdateDownload { ftpPath = Unix(QS), dstPath = Combine(m_Redistributables, "xQueryServer", "xQueryServer.zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xQueryServer", "bin") } },
                { "QueryServerUpdate", new xUpdateDownload { ftpPath = Unix(QSU), dstPath = Combine(m_Redistributables, "xQueryServer", "Updater", "xUpdate.zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xQueryServer", "Updater") } }
            };

            rtbAdd("Stopping xEngine Service if it is installed");
            // The xEngine and xEngineUpdate downloads are queued only when the service exists, and
            // the service is stopped before its files are replaced.
            if (ServiceIsInstalled("xEngine")) {
                dl.Add("xEngine", new xUpdateDownload { ftpPath = Unix(AE), dstPath = Combine(m_Redistributables, "xEngine", "bin.zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xEngine", "bin") });
                dl.Add("xEngineUpdate", new xUpdateDownload { ftpPath = Unix(AEU), dstPath = Combine(m_Redistributables, "xEngine", "Updater", "xUpdate.zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xEngine", "Updater") });
                StopService("xEngine");
            }
            rtbAdd("Stopping xDataServer Service if it is installed");
            if (ServiceIsInstalled("xDataServer")) {
                dl.Add("DataServer", new xUpdateDownload { ftpPath = Unix(DS), dstPath = Combine(m_Redistributables, "xDataServer", "DataServer.zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xDataServer", "bin") });
                StopService("xDataServer");
            }
            // The workstation has no service, so it is detected by xLab.exe in its bin folder; the
            // same test is used again before CreateXml("xLab").
            if (ApplicationExists(Combine(m_TorsaLorProgramPath, "xLab", "bin"), "xLab.exe")) {
                dl.Add("Workstation", new xUpdateDownload { ftpPath = Unix(WS), dstPath = Combine(m_Redistributables, "xLab", "bin.Zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xLab", "bin") });
                dl.Add("WorkstationUpdater", new xUpdateDownload { ftpPath = Unix(WSU), dstPath = Combine(m_Redistributables, "xLab", "Updater", "xUpdate.zip"), UnzipPath = Combine(m_TorsaLorProgramPath, "xLab", "Updater") });
            }
            // Only the values go into m_DlQue; the keys just name the entries while the dictionary
            // is built.
            foreach (KeyValuePair<string, xUpdateDownload> kvp in dl) {
                m_DlQue.Enqueue(kvp.Value);
            }
            Pb_Download.Visible = true;
            rtbAdd("Stopping QueryServer Service if it is installed");
            // QueryServer is stopped last, after the download progress bar is shown; its files are
            // queued whether or not the service exists.
            if (ServiceIsInstalled("QueryServer")) {
                StopService("QueryServer");
            }
            // Disabled before the first await so a second click cannot start another run while
            // this one is still working.
            btn_ConfirmationNext.Enabled = false;
            // Checks run in this order: database backup, then disk space, then the folder copies.
            // A failed backup or disk space check starts the services again and enables the Next
            // button; the later early returns leave the Next button disabled.
            if (!BackUpDatabase()) {
                ResumeAfterFailedCheck();
                return;
            }
            if (!CalculateDiskSpaceRequirements()) {
                ResumeAfterFailedCheck();
                return;
            }
            // The wait cursor set here is put back to Default only after the 20.0 script succeeds.
            Cursor.Current = Cursors.WaitCursor;
            rtbAdd($"Clearing previous {m_ProgramDataBackup}");
            // EmptyDirectory deletes the folder itself as well as its contents, so the copy below
            // starts from no backup folder at all.
            EmptyDirectory(m_ProgramDataBackup);
            rtbAdd($"Copying the TorsaLor Data Directory to {m_ProgramDataBackup}");
            if (!await CloneDirectoryAsync(m_ProgramDataPath, m_ProgramDataBackup)) {
                return;
            }
            rtbAdd($"Deleting the Data Base Backup from {m_BackUpZip}.  It is now in {m_ProgramDataBackup}");
            // Reached only after the data copy succeeded, so the zip written by BackUpDatabase is
            // deleted from its first location only once the copy exists.
            if (File.Exists(m_BackUpZip)) {
                File.Delete(m_BackUpZip);
            }
            rtbAdd($"Clearing previous {m_ProgramFilesBackup}");
            EmptyDirectory(m_ProgramFilesBackup);
            rtbAdd($"Copying TorsaLor Program Directory to {m_ProgramFilesBackup}");
            // The same TorsaLor program folder that CalculateDiskSpaceRequirements measured.
            if (!await CloneDirectoryAsync(Combine(m_ProgramFilesPath, "TorsaLor"), m_ProgramFilesBackup)) {
                return;
            }
            ReadQueryServerParameters.ReadQueryServerParameters qsp = new ReadQueryServerParameters.ReadQueryServerParameters();
            // An empty parameter set stops the migration before any database script runs.
            m_qsparms = qsp.ReadParameters(null, null);
            if (m_qsparms.Count == 0) {
                rtbAdd("Failed to read the Database Parameters, cannot proceed with the update");
                return;
            }

            // Script choice, traced: a major below 19 runs 7.5to19.9, 19.9To19.10 and 19.10To19.11
            // in that order. The minor checks below are tested on their own, independent of this
            // major check: 9 runs the last two, 10 runs only 19.10To19.11, and 11 runs
            // 19.11With19.10Attributes. Any other minor runs no 19.x script and goes straight to
            // the orphan cleanup.
            if (ver_major < 19) {
                // Scripts are looked up in the folder holding the running executable.
                // m_MigrationScript is reused for every step and holds the last script that was
                // started.
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "7.5to19.9.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.9To19.10.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.10To19.11.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
            }
            if (ver_minor == 9) {
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.9To19.10.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.10To19.11.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
            }
            if (ver_minor == 10) {
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.10To19.11.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
            }
            if (ver_minor == 11) {
                // For a minor of 11, this script runs in place of a step script.
                m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.11With19.10Attributes.sql");
                rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
                if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                    return;
                }
            }
            // Orphan cleanup runs between the 19.x scripts and the 20.0 script. Each query finds
            // child rows whose parent row is gone, and deletes them one at a time by key. An
            // exception stops the cleanup where it stands; it is logged, and the 20.0 script does
            // not run.
            MySql19.xMySql db = null;
            try {
                db = new MySql19.xMySql(m_dbInfo.connection);
                rtbAdd("Processing Containers");
                // Containers whose cont_sid matches no sample; each one is deleted by its
                // cont_idx, with the key read through ToInt and placed in the SQL text.
                DataTable dt = db.dtQuery("Select cont_idx\r\n" +
                "From container\r\n" +
                                "Left Join samples on s_id = cont_sid\r\n" +
                "Where s_id is null");
                if (dt.Rows.Count > 0) {
                    foreach (DataRow dr in dt.Rows) {
                        db.NonQuery($"Delete From container where cont_idx = {dr.ToInt("cont_idx")} ");
                    }
                }
                rtbAdd("Processing drugspecimeninterp");
                // Interpretation rows whose dsvi_dsv_idx points at no drugspecimenvalidity row.
                dt = db.dtQuery("SELECT di.dsvi_idx\r\n" +
                "FROM drugspecimeninterp di\r\n" +
                "LEFT JOIN drugspecimenvalidity sv ON sv.dsv_idx = di.dsvi_dsv_idx\r\n" +
                "WHERE sv.dsv_idx IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From drugspecimeninterp Where dsvi_idx = {dr.ToInt("dsvi_idx")}");
                }
                rtbAdd("Processing ooutlist devices");
                // ooutlist is cleaned in two passes, first for missing devices and then for
                // missing orders. A row missing both is deleted in this pass, so the second query
                // no longer returns it.
                dt = db.dtQuery("SELECT oo.oo_idx \r\n" +
                "FROM ooutlist oo\r\n" +
                "LEFT JOIN devices d ON d.dev_id = oo.oo_devid\r\n" +
                "WHERE d.dev_id IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From ooutlist Where oo_idx = {dr.ToInt("oo_idx")}");
                }
                rtbAdd("Processing ooutlist Orders");
                dt = db.dtQuery("SELECT oo.oo_idx \r\n" +
                "FROM ooutlist oo\r\n" +
                "LEFT JOIN orders o ON o.o_id = oo.oo_oid\r\n" +
                "WHERE o.o_id IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From ooutlist Where oo_idx = {dr.ToInt("oo_idx")}");
                }
                rtbAdd("Processing soutlist devices");
                dt = db.dtQuery("SELECT so.so_idx \r\n" +
                "FROM soutlist so\r\n" +
                "LEFT JOIN devices d ON d.dev_id = so.so_devid\r\n" +
                "WHERE d.dev_id IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From soutlist Where so_idx = {dr.ToInt("so_idx")}");
                }
                rtbAdd("Processing xrspr Results");
                // xrspr rows whose x_rs matches no resultstatic row.
                dt = db.dtQuery("SELECT xr.x_idx\r\n" +
                "FROM xrspr xr\r\n" +
                "LEFT JOIN resultstatic rs ON rs_id = xr.x_rs\r\n" +
                "WHERE rs.rs_id IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From xrspr Where x_idx = {dr.ToInt("x_idx")}");
                }
                rtbAdd("Processing xrsref Refrngnum");
                // xrsref has no single key read here, so rows are deleted by the pair x_refrng and
                // x_rs; every row holding that pair goes in one statement.
                dt = db.dtQuery("SELECT xr.x_refrng, xr.x_rs\r\n" +
                "FROM xrsref xr\r\n" +
                "LEFT JOIN refrngnum rr ON rr.refrng_id = xr.x_refrng\r\n" +
                "WHERE rr.refrng_id IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From xrsref Where x_refrng = {dr.ToInt("x_refrng")} AND x_rs = {dr.ToInt("x_rs")}");
                }
                rtbAdd("Processing Print Order cref");
                // xtspo rows whose x_pts matches no teststatic row.
                dt = db.dtQuery("SELECT xp.x_idx\r\n" +
                "FROM xtspo xp\r\n" +
                "LEFT JOIN teststatic ts ON ts.ts_id = xp.x_pts\r\n" +
                "WHERE ts.ts_id IS NULL");
                foreach (DataRow dr in dt.Rows) {
                    db.NonQuery($"Delete From xtspo Where x_idx = {dr.ToInt("x_idx")}");
                }
            } catch (Exception ex) {
                rtbAdd($"Exception: " + ex.Message);
                return;
            }
            finally {
                // Runs on success, after a caught exception, and on the return inside the catch,
                // so the connection is closed on every path out of the cleanup.
                if (db != null) {
                    db.Disconnect();
                }
            }
            
            // The final schema script runs only when the whole cleanup finished without an
            // exception.
            m_MigrationScript = Combine(GetParent(ExecutablePath).ToString(), "19.11To20.0.sql");
            rtbAdd($"Running DataBase Update Script {m_MigrationScript}");
            if (!await RunMySqlScriptAsync(m_MigrationScript, m_dbInfo)) {
                return;
            }
            Cursor.Current = Cursors.Default;
            // Both Next buttons stay unavailable while files download and unpack; btn_NextToDetail
            // is shown again only at the very end.
            btn_ConfirmationNext.Enabled = false;
            btn_NextToDetail.Visible = false;
            if (!await DownloadUnZipAsync()) {
                return;
            }
            // A true result from CreateXml ends the handler here, the opposite of the bool
            // convention used by BackUpDatabase and CalculateDiskSpaceRequirements.
            if (CreateXml("QueryServer"))
                return;
            if (CreateXml("QueryClient"))
                return;
            if (CreateXml("DataServer"))
                return;
            if (ApplicationExists(Combine(m_TorsaLorProgramPath, "xLab", "bin"), "xLab.exe")) { 
                if (CreateXml("xLab"))
                    return;
            }
            rtbAdd("Checking Query Server");
            string QSEXE = Combine(m_TorsaLorProgramPath, "xQueryServer", "bin", "QueryServer.exe");
            try {
                // A machine without the service gets it installed from the newly unpacked
                // QueryServer.exe. In either case the service is then started. The
                // ApplicationException catch only changes the message prefix; both catches end the
                // handler.
                if (!ServiceIsInstalled("QueryServer")) {
                    rtbAdd("Installing QueryServer Service");
                    Install("QueryServer", "FENVELIX-QueryServer", QSEXE, "", false);
                }
                rtbAdd("Starting QueryServer Service");
                StartService("QueryServer");
            } catch (ApplicationException ex) {
                rtbAdd("Application Exception: " + ex.Message, true);
                return;
            } catch (Exception ex) {
                rtbAdd("Exception: " + ex.Message, true);
                return;
            }
            // Success state: the progress bar and this step's button are hidden, and only the
            // detail Next button is left.
            rtbAdd("CLICK NEXT");
            btn_NextToDetail.Visible = true;
            Pb_Download.Visible = false;
            btn_ConfirmationNext.Visible = false;
        }
        private void MoveFile(string src, string dst) {

        }
        /// <summary>
        /// Undoes the stops done earlier in the click handler. Each service has its own try, so one
        /// failure to start is logged and the other services are still started.
        /// </summary>
        private void ResumeAfterFailedCheck() {
            foreach (string svc in new[] { "xEngine", "xDataServer", "QueryServer" }) {
                try {
                    if (ServiceIsInstalled(svc))
                        StartService(svc);
                } catch (Exception ex) {
                    rtbAdd("Exception: " + ex.Message, true);
                }
            }
            // The queue is cleared because a new click rebuilds the download dictionary and
            // enqueues every entry again; without this, each retry would add duplicate downloads.
            m_DlQue.Clear();
            btn_ConfirmationNext.Enabled = true;
        }
        /// <summary>
        /// A null, blank or missing path does nothing. Files go first, then each subfolder
        /// recursively, so the final non-recursive Delete finds the folder empty; a file that
        /// cannot be deleted throws out of this method.
        /// </summary>
        private void EmptyDirectory(string directory) {
            if (string.IsNullOrWhiteSpace(directory)) return;
            if (!Directory.Exists(directory)) return;
            DirectoryInfo di = new DirectoryInfo(directory);
            foreach (FileInfo file in di.EnumerateFiles()) {
                file.Delete();
            }
            foreach (DirectoryInfo dir in di.EnumerateDirectories()) {
                dir.Delete(true);
            }
            Directory.Delete(directory);
        }
        /// <summary>
        /// m_ModelDict is replaced before ReadAllPersistent runs. All the grids except facilities
        /// are filled on every call. With a default facility the Update methods run and the finish
        /// panel shows; otherwise the facility panel shows and waits for an administrator per
        /// facility.
        /// </summary>
        private void btn_NextToDetail_Click(object sender, EventArgs e) {
            rtbAdd("Reading Models");
            m_ModelDict = new Dictionary<kvPersistent, Func<object>>();
            ReadAllPersistent();
            if (!m_DefaultFacility.HasValue) {
                SetUpFgFacilities();
            }
            SetUpFgDevices();
            SetUpFgUsers();
            SetUpFgLocations();
            SetUpFgPhysicians();
            SetupFgClients();
            gb_Migration.Visible = false;
            rtb_Progress.Visible = false;
            if (m_DefaultFacility.HasValue) {
                UpdateDevices();
                UpdateUsers();
                UpdateLocations();
                UpdatePhysicians();
                UpdateClients();
                gb_Finish.Visible = true;
            }
            else {
                gb_FacilityInfo.Visible = true;
            }
        }
        /// <summary>
        /// The backup dialog is shown modally; a non-null exitCondition after it closes counts as
        /// failure. The backup is written under CommonApplicationData\TorsaLor, and TargetFile is
        /// kept so the zip can be deleted once the data folder has been copied.
        /// </summary>
        private bool BackUpDatabase() {
            rtbAdd("Backing up xLab Database");
            xdbBackup.dbBackup bkup = new xdbBackup.dbBackup(m_dbInfo.connection, Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor"), false, false);
            bkup.ShowDialog();
            if (bkup.exitCondition != null) {
                rtbAdd("Failed to backup xLab Database", true);
                return false;
            }
            m_BackUpZip = bkup.TargetFile;
            return true;
        }
        /// <summary>
        /// Space needed is the data folder plus the program folder plus 1,000,000 bytes. Example:
        /// 2,000,000,000 + 500,000,000 + 1,000,000 = 2,501,000,000; with 2,500,000,000 free the
        /// difference is -1,000,000, so the check fails. Only drive C is measured.
        /// </summary>
        private bool CalculateDiskSpaceRequirements() {
            rtbAdd("Calculating Disk Space Requirements");
            Cursor.Current = Cursors.WaitCursor;
            DirectoryInfo di = new DirectoryInfo(m_ProgramDataPath);
            m_ProgramData = DirSize(di);
            di = new DirectoryInfo(Combine(m_ProgramFilesPath, "TorsaLor"));
            m_ProgramFiles = DirSize(di);
            m_FreeSpace = DriveFreeSpace("C");
            Cursor.Current = Cursors.Default;
            if (m_FreeSpace - (m_ProgramData + m_ProgramFiles + 1000000) < 0) {
                rtbAdd("Insufficient free disk space to perform the Migration", true);
                return false;
            }
            return true;

        }
        public static long DriveFreeSpace(string d) {
            // On Windows, where the separator is a backslash, the drive letter passed in is used;
            // elsewhere the root "/" is measured and the letter is ignored.
            DriveInfo di = new DriveInfo(DirectorySeparatorChar == '\\' ? d : "/");
            return di.TotalFreeSpace;
        }
        /// <summary>
        /// Adds up the lengths of all files, recursing once per subfolder; folders add nothing
        /// themselves. An empty tree gives 0, and a folder that cannot be listed throws out of the
        /// whole sum.
        /// </summary>
        public static long DirSize(DirectoryInfo d) {
            long Size = 0;
            foreach (FileInfo fi in d.GetFiles()) {
                Size += fi.Length;
            }
            foreach (DirectoryInfo di in d.GetDirectories())
                Size += DirSize(di);
            return Size;
        }

        /// <summary>
        /// The exact type test skips controls derived from TextBox, and only direct children of the
        /// group box are cleared.
        /// </summary>
        private void ResetFields(GroupBox gb) {
            foreach (Control ctrl in gb.Controls) {
                if (ctrl.GetType() == typeof(TextBox)) {
                    ((TextBox)ctrl).Text = string.Empty;
                }
            }
        }
        /// <summary>
        /// Clears error marks on the same exact types that btn_NewAdminDone_Click checks, TextBox
        /// and GenericComboBoxEx.
        /// </summary>
        private void ResetErrors(GroupBox gb) {
            foreach (Control ctrl in gb.Controls) {
                if (ctrl.GetType() == typeof(TextBox)) {
                    err.SetError((TextBox)ctrl, "");
                }
                if (ctrl.GetType() == typeof(xWidgets.GenericComboBoxEx)) {
                    err.SetError((xWidgets.GenericComboBoxEx)ctrl, "");
                }
            }
        }
        /// <summary>
        /// Run before the administrator panel is shown for another facility, so no text or error
        /// marks carry over from the previous entry.
        /// </summary>
        private void ClearNewAdmin() {
            ResetErrors(gb_FirstAdmin);
            ResetFields(gb_FirstAdmin);
        }
        /// <summary>
        /// MouseRow below 1 covers the header row 0 and a click outside any row. Completed rows
        /// can't be opened again. The clicked row is kept in m_CurrentFacility, which
        /// btn_NewAdminDone_Click uses to find the facility.
        /// </summary>
        private void Fg_Facilities_MouseClick(object sender, MouseEventArgs e) {
            int Row = fg_Facilities.MouseRow;
            if (Row < 1)
                return;
            if ((bool)fg_Facilities.Rows[Row]["Completed"])
                return;
            ClearNewAdmin();
            m_CurrentFacility = Row;
            gb_FirstAdmin.Text = "New System Administrator for " + fg_Facilities.Rows[Row]["Name"];
            gb_FirstAdmin.Visible = true;
            tb_Ucode.Focus();
        }
        /// <summary>
        /// Starts at row 1 to skip the header; one incomplete facility shows the error label and
        /// blocks the move to devices. With no facility rows the check passes at once.
        /// </summary>
        private void btn_FacilitySpecificNext_Click(object sender, EventArgs e) {
            lbl_FacilityError.Visible = false;
            for (int i = 1; i < fg_Facilities.Rows.Count; i++) {
                if (!((bool)fg_Facilities.Rows[i]["Completed"])) {
                    lbl_FacilityError.Visible = true;
                    return;
                }
            }
            gb_FacilityInfo.Visible = false;
            gb_Devices.Visible = true;
        }
        /// <summary>
        /// m_CurrentFacility is -1 until a row is clicked. Setting Rows.Count to 1 leaves only the
        /// header row before the rows are refilled.
        /// </summary>
        private void SetUpFgFacilities() {
            m_CurrentFacility = -1;
            fg_Facilities.Rows.Count = 1;
            fg_Facilities.Cols.Count = 6;
            fg_Facilities.Cols[0].Name = "object";
            fg_Facilities.Cols[1].Name = "Name";
            fg_Facilities.Cols[2].Name = "Address";
            fg_Facilities.Cols[3].Name = "City";
            fg_Facilities.Cols[4].Name = "State";
            fg_Facilities.Cols[5].Name = "Completed";
            fg_Facilities.Rows[0]["Name"] = "Name"; // Need this to set column name because the binding affects the col.name
            fg_Facilities.Rows[0]["Address"] = "Address";
            fg_Facilities.Rows[0]["City"] = "City";
            fg_Facilities.Rows[0]["State"] = "State";
            fg_Facilities.Rows[0]["Completed"] = "Completed";
            // The hidden object column holds each FacilityDto, so the new administrator can read
            // its fid later; every row starts with Completed false.
            foreach (FacilityDto dto in FacilityModel.Persistent) {
                fg_Facilities.Rows.Add();
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["object"] = dto;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["Name"] = dto.fname;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["Address"] = dto.faddr1;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["City"] = dto.fcity;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["State"] = dto.fstate;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["Completed"] = false;
            }
            fg_Facilities.Cols["object"].Visible = false;
            fg_Facilities.Cols["Completed"].AllowEditing = false;
            fg_Facilities.AutoSizeCols();
            fg_Facilities.MouseClick += Fg_Facilities_MouseClick;
        }
        /// <summary>
        /// A failed validation returns inside the try, so the panel stays open for corrections.
        /// After an exception the message is shown, the row stays not completed, and the panel is
        /// still hidden.
        /// </summary>
        private void btn_NewAdminDone_Click(object sender, EventArgs e) {
            try {
                foreach (Control ctrl in gb_FirstAdmin.Controls) {
                    if (ctrl.GetType() == typeof(TextBox)) {
                        err.SetError((TextBox)ctrl, "");
                    }
                    if (ctrl.GetType() == typeof(xWidgets.GenericComboBoxEx)) {
                        err.SetError((xWidgets.GenericComboBoxEx)ctrl, "");
                    }
                }
                if (!IsNewUserValid()) {
                    return;
                }
                rtbAdd("Creating Facility Administrator Accounts");
                // The facility comes from the DTO in the hidden column of the clicked row, and
                // ustartup is set to 60. The user is only added to m_NewUsers here; marking the
                // row Completed is what lets btn_FacilitySpecificNext_Click pass.
                UserDto newuser = new UserDto { ucode = tb_Ucode.Text, ULname = tb_Lname.Text, UFname = tb_Fname.Text, ULogin = tb_User.Text, Password = tb_Password.Text, ustartup = 60, facility = ((FacilityDto)fg_Facilities.Rows[m_CurrentFacility]["object"]).fid };
                GroupDto g = GroupModel.FromName("Administration");
                newuser.ugroup = g.grp_id;
                newuser.UPermission = "1";
                m_NewUsers.Add(newuser);
                fg_Facilities.Rows[m_CurrentFacility]["Completed"] = true;
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error");
            }
            gb_FirstAdmin.Visible = false;
        }
        /// <summary>
        /// Checks every field instead of stopping at the first problem, so each bad field gets its
        /// own error mark. The User Code lookup runs only for a non-blank code.
        /// </summary>
        private bool IsNewUserValid() {
            bool ok = true;
            if (!string.IsNullOrWhiteSpace(tb_Ucode.Text) && (UserModel.ReadUser(tb_Ucode.Text) != null)) {
                err.SetError(tb_Ucode, "User Code already exists, enter a different User Code");
                ok = false;
            }
            if (string.IsNullOrWhiteSpace(tb_Ucode.Text)) {
                err.SetError(tb_Ucode, "You must enter a User Code.");
                ok = false;
            }
            if (string.IsNullOrWhiteSpace(tb_Lname.Text)) {
                err.SetError(tb_Lname, "Please enter a User Last Name.");
                ok = false;
            }
            if (string.IsNullOrWhiteSpace(tb_Fname.Text)) {
                err.SetError(tb_Fname, "Please enter a User First Name.");
                ok = false;
            }
            if (string.IsNullOrWhiteSpace(tb_User.Text)) {
                err.SetError(tb_User, "Please enter a Log in");
                ok = false;
            }
            if (string.IsNullOrWhiteSpace(tb_Password.Text)) {
                err.SetError(tb_Password, "Please enter a Password.");
                ok = false;
            }
            if (string.IsNullOrWhiteSpace(tb_ConfirmPW.Text)) {
                err.SetError(tb_ConfirmPW, "Please enter a Confirm Password");
                ok = false;
            }
            // Compared only when both are filled in, so a blank field gets the "please enter"
            // message rather than a mismatch message too.
            if (!string.IsNullOrWhiteSpace(tb_Password.Text) && !string.IsNullOrWhiteSpace(tb_ConfirmPW.Text)) {
                if (tb_ConfirmPW.Text != tb_Password.Text) {
                    ok = false;
                    err.SetError(tb_Password, "Password and Confirm Password do not match.");
                    err.SetError(tb_ConfirmPW, "Password and Confirm Password do not match.");
                }
            }
            return ok;
        }
    }
}
