/*
 * Tests the per-facility split of MigrateToxLab20 in two ways, both on a test database seeded with
 * Data and given its settings by Env. SplitsTwoFacilities builds the form in this process and
 * drives it through private fields and protected event methods found by reflection.
 * OneFacilityGoesStraightToFinish starts the program in its own mount namespace on a virtual
 * display, clicks with xdotool, and follows its install log. Both read the results back with Rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using Enterprise.Tests;
using LisTools.Tests;
using MigrateToxLab20;
using MySqlClient;
using xWidgets;
using Xunit;

namespace Migrate.Tests
{
    /// <summary>
    /// The per-facility split of MigrateToxLab20 (--facilityinfo): the form runs in this process and
    /// is driven through its controls, with grid cells set through the C1FlexGrid stand-in, on a
    /// database made from xlab.sql and served by the query-server stand-in.
    /// </summary>
    [Collection("xLab.xml")]
    public class FacilityInfoTests
    {
        private const string Data = @"
INSERT INTO facilities (fid, fname, faddr1, fcity, fstate, ftype) VALUES (1,'North Lab','1 North St','Northtown','NY',1),(2,'South Lab','2 South St','Southtown','TX',2);
INSERT INTO groups (grp_id, grp_name, grp_permissions) VALUES (1,'Administration',1);
INSERT INTO mainmenu (m_id, m_Item, m_Text) VALUES (1,'cCompOrderEntry','Order Entry'),(2,'cCompResults','Results');
INSERT INTO users (UID, ucode, UFname, ULname, ULogin, UPassword, UPermission, UType, ugroup) VALUES (1,'ROOT','Root','User','root','rootpw','0',4,1),(2,'TECH1','Tina','Tech','tina','tinapw','1',1,1),(3,'TECH2','Sam','Second','sam','sampw','1',1,1);
INSERT INTO devices (dev_id, dev_guid, dev_alias, dev_name, dev_status, dev_type, dev_location, dev_dir) VALUES (1,'g-an1','AN1','Analyzer One',0,1,1,0),(2,'g-an2','AN2','Analyzer Two',0,1,1,0),(3,'g-fax','FAX1','Fax Line',0,4,1,0);
INSERT INTO instruments (inst_id, inst_devid, inst_type, inst_wstype, inst_referenceby, inst_attributes) VALUES (1,1,2,0,0,0),(2,2,2,0,0,0);
INSERT INTO faxes (fax_id, fax_devid) VALUES (1,3);
INSERT INTO locations (loc_id, loc_code, loc_name, loc_addr1, loc_city, loc_state) VALUES (1,'NCL','North Clinic','10 Elm','Northtown','NY'),(2,'SCL','South Clinic','20 Oak','Southtown','TX');
INSERT INTO physicians (doc_id, doc_code, doc_fname, doc_lname, doc_city, doc_state) VALUES (1,'DRA','Ann','Able','Northtown','NY'),(2,'DRB','Bob','Baker','Southtown','TX');
INSERT INTO xclient (xclient_id, xclient_guid, xclient_name) VALUES (1,'c-1','WS-NORTH'),(2,'c-2','WS-SOUTH');
INSERT INTO resulttypesstatic (rts_id, rts_code, rts_name, rts_enabled) VALUES (1,'N','Numeric',1),(10,'D','Confirmation',1),(11,'TH','Screen',1);
INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_type, rs_dp, rs_techrnglow, rs_techrnghigh) VALUES (1,'GLU','Glucose',1,0,0,500),(2,'THC','Cannabinoids',11,0,50,1000),(3,'COC','Cocaine',10,0,150,2000);
INSERT INTO teststatic (ts_id, ts_code, ts_name) VALUES (1,'CHEM','Chemistry'),(2,'TOX','Tox Screen');
INSERT INTO xtsrs (x_ts, x_rs) VALUES (1,1),(2,2),(2,3);
INSERT INTO testequate (instid, tsid, icode, download) VALUES (1,1,'CH',1),(2,2,'TX',1);
INSERT INTO resultequate (instid, rsid, icode, download) VALUES (1,1,'G',1),(2,2,'T',1),(2,3,'C',1);
INSERT INTO refrngnum (refrng_id, refrng_rsid, refrng_sex, refrng_low, refrng_high) VALUES (1,1,'M',70,110),(2,1,'F',65,105);
INSERT INTO xrsref (x_rs, x_refrng) VALUES (1,1),(1,2);
INSERT INTO alpharesultstatic (ars_id, ars_code, ars_desc) VALUES (1,'NEG','Negative'),(2,'POS','Positive');
INSERT INTO xrsars (x_rsid, x_arsid, x_devid) VALUES (2,1,NULL),(2,2,NULL);
INSERT INTO deltarng (delta_rsid, delta_rnga, delta_typea) VALUES (1,20,'%');
INSERT INTO xoets (xoe_tscode, xoe_order) VALUES ('CHEM',1),('TOX',2);
INSERT INTO defaults (def_group, def_name, def_field, def_value) VALUES ('Patient','Sex','pt_sex','U');
INSERT INTO paramsys (`type`, `key`, `value`) VALUES ('Report','Logo','logo.png');
INSERT INTO flagstatic (rfs_code, rfs_description) VALUES ('H','High'),('L','Low');
INSERT INTO printorder (po_id, po_name) VALUES (1,'Standard'),(2,'Old Order');
INSERT INTO xtspo (x_pid, x_pts, x_ptsorder) VALUES (1,1,1),(1,2,2),(2,1,1);
INSERT INTO sysparms (sys_key, sys_int, sys_string) VALUES ('DefaultPO',1,NULL),('LabName',NULL,'Main Lab'),('Timeout',30,NULL),('Country',NULL,'US');
INSERT INTO lblscript (lbl_name, lbl_model, lbl_inst, lbl_script) VALUES ('Tube','Zebra',1,'^XA'),('Generic','Zebra',NULL,'^XB');
INSERT INTO faxque (fax_status, fax_dt, fax_phone, fax_destdevice, fax_data) VALUES ('Q', NOW(), '5551234', 'g-fax', @fax);
INSERT INTO patient (pt_mrn, pt_lname, pt_fname, pt_primarylocation) VALUES ('M1','North','Nina',1),('M2','South','Sid',NULL),('M3','Nowhere','Ned',NULL);
INSERT INTO visit (v_id, v_ptmrn, v_dtadmit) VALUES ('V2','M2',NOW());
INSERT INTO samples (s_id, s_accno, s_visit, s_orderlocation, s_dtcreate, s_dtordered, s_dtcollected, s_dtreceived, s_collected, s_fasting, s_billed, s_reviewed) VALUES (1,'A1','V2',2,NOW(),NOW(),NOW(),NOW(),1,0,0,0);
INSERT INTO results (r_sid, r_rsid, r_type) VALUES (1,2,11),(1,3,10);
";

        /// <summary>
        /// Set by SplitsTwoFacilities. Field and Shows read from it, so they only work once the
        /// form exists.
        /// </summary>
        private MigrateTo20 m_form;

        private T Field<T>(string name_)
        {
            // Reads a private instance field of the form by name. A renamed field makes GetField
            // give null, so the test fails here with a NullReferenceException.
            return (T)typeof(MigrateTo20).GetField(name_, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_form);
        }

        private void Pump(Func<bool> done_, string what_)
        {
            var sw = Stopwatch.StartNew();
            // Processes this thread's messages, where the form lives, until done_ holds or 60
            // seconds pass. The check that follows fails with what_ as its message.
            while (!done_() && sw.ElapsedMilliseconds < 60000)
            {
                Application.DoEvents();
            }
            Assert.True(done_(), what_);
        }

        private bool Shows(string groupBox_)
        {
            return Field<GroupBox>(groupBox_).Visible;
        }

        private static void Raise(Control control_, string method_, EventArgs e_)
        {
            // The protected On... methods of Control are found on the runtime type with NonPublic
            // and called directly, which raises the event as the control itself would.
            control_.GetType().GetMethod(method_, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control_, new object[] { e_ });
        }

        /// <summary>
        /// A press of the left button on the grid's cell, as the mouse gives it: rows are 20 pixels
        /// high and the visible columns share the width.
        /// </summary>
        private static void Press(C1FlexGrid grid_, int row_, string col_)
        {
            var visible = Enumerable.Range(0, grid_.Cols.Count).Where(c => grid_.Cols[c].Visible).ToList();
            // The x position is the column's place among the visible columns times their equal
            // share of the width, plus 5. For example, with a width of 600 and three visible
            // columns, the second one gives 1*200+5 = 205. Row 0 is the header, so row 2 gives y =
            // 45.
            int x = visible.IndexOf(grid_.Cols[col_].Index) * (grid_.ClientSize.Width / visible.Count) + 5;
            var e = new MouseEventArgs(MouseButtons.Left, 1, x, row_ * 20 + 5, 0);
            Raise(grid_, "OnMouseDown", e);
            // A real click gives both events, so both are raised with the same arguments.
            Raise(grid_, "OnMouseClick", e);
        }

        /// <summary>
        /// Clicks the row's Facility cell and picks the facility in the combo the grid shows there.
        /// </summary>
        private static void Assign(C1FlexGrid grid_, int row_, int fid_)
        {
            Press(grid_, row_, "Facility");
            var cb = (GenericComboBoxEx)grid_.Cols["Facility"].Editor;
            // The press must have brought up the grid's combo editor on that cell. The value is
            // then set in code, and SelectionChangeCommitted is raised by hand so the form handles
            // the choice as it would a user's.
            Assert.True(cb.Visible);
            cb.Set(fid_, eBsAdditions.Select);
            Raise(cb, "OnSelectionChangeCommitted", EventArgs.Empty);
        }

        /// <summary>
        /// Gives every row of the grid North (1), except those whose first visible text starts with
        /// one of southNames_, which get South (2); then Next.
        /// </summary>
        private void AssignAll(string grid_, string nameCol_, string next_, params string[] southNames_)
        {
            var grid = Field<C1FlexGrid>(grid_);
            // Row 0 is the header.
            for (int r = 1; r < grid.Rows.Count; r++)
            {
                string name = Convert.ToString(grid.Rows[r][nameCol_]);
                // The match is on the start of the name: "FAX1" matches "FAX" and goes to South
                // (2), while "AN1" matches nothing and goes to North (1).
                Assign(grid, r, southNames_.Any(name.StartsWith) ? 2 : 1);
            }
            Field<Button>(next_).PerformClick();
        }

        [Fact]
        public void SplitsTwoFacilities()
        {
            using (var db = TestDb.XLab("facility023"))
            using (var env = new Env(db, true))
            {
                using (var cn = new MySql.Data.MySqlClient.MySqlConnection(db.Connection))
                {
                    cn.Open();
                    var script = new MySql.Data.MySqlClient.MySqlCommand(Data, cn);
                    script.Parameters.AddWithValue("@fax", Encoding.UTF8.GetBytes("%PDF fax page"));
                    script.ExecuteNonQuery();
                }
                // The form is given the command line directly.
                m_form = new MigrateTo20(new[] { "--facilityinfo" });
                m_form.Show();
                Pump(() => Shows("gb_FacilityInfo"), "facilities screen");

                // Each facility's first administrator, entered after a click on its row.
                var facilities = Field<C1FlexGrid>("fg_Facilities");
                // The header row plus one row per facility.
                Assert.Equal(3, facilities.Rows.Count);
                for (int r = 1; r < 3; r++)
                {
                    // Clicking a facility's Name cell opens the first-administrator box. Done
                    // stores what was typed, and Check finds it as NADM for North and SADM for
                    // South.
                    Press(facilities, r, "Name");
                    Assert.True(Field<GroupBox>("gb_FirstAdmin").Visible);
                    string code = r == 1 ? "NADM" : "SADM";
                    Field<TextBox>("tb_Ucode").Text = code;
                    Field<TextBox>("tb_Lname").Text = code + "Last";
                    Field<TextBox>("tb_Fname").Text = code + "First";
                    Field<TextBox>("tb_User").Text = code.ToLower();
                    Field<TextBox>("tb_Password").Text = "pw";
                    Field<TextBox>("tb_ConfirmPW").Text = "pw";
                    Field<Button>("btn_NewAdminDone").PerformClick();
                }
                Field<Button>("btn_FacilitySpecificNext").PerformClick();
                Assert.True(Shows("gb_Devices"), "devices screen");

                // A device left on "Select Facility" keeps the wizard on the devices screen.
                Field<Button>("btn_DevicesNext").PerformClick();
                Assert.True(Field<Label>("lbl_Error").Visible);
                Assert.True(Shows("gb_Devices"));

                // AN1 goes to North, AN2 and FAX1 to South. Each AssignAll ends with that screen's
                // Next, and the following assert checks the screen it leads to.
                AssignAll("fg_Devices", "Alias", "btn_DevicesNext", "AN2", "FAX");
                Assert.True(Shows("gb_FacilityUsers"), "users screen");
                AssignAll("fg_Users", "UFname", "btn_UserNext", "Sam");
                Assert.True(Shows("gb_Locations"), "locations screen");
                AssignAll("fg_Locations", "Name", "btn_LocationNext", "South");
                Assert.True(Shows("gb_Physicians"), "physicians screen");
                AssignAll("fg_Physicians", "fname", "btn_PhysicianNext", "Bob");
                Assert.True(Shows("gb_UserStations"), "workstations screen");
                AssignAll("fg_Clients", "Name", "btn_ClientNext", "WS-SOUTH");
                Assert.True(Shows("gb_Finish"), "finish screen");

                // Finish asks for a default facility first, and stays usable.
                Field<Button>("btn_Finish").PerformClick();
                // Finish without a default facility sets this error on the combo, and the button
                // stays enabled so Finish can be pressed again.
                Assert.Equal("You must select a Default Facility", Field<ErrorProvider>("err").GetError(Field<GenericComboBoxEx>("gcb_DefaultFacility")));
                Assert.True(Field<Button>("btn_Finish").Enabled);

                // Facility 1 becomes the default, which is where Check expects patient M3 to go,
                // since M3 has no location and no sample.
                Field<GenericComboBoxEx>("gcb_DefaultFacility").Set(1, eBsAdditions.Select);
                Field<Button>("btn_Finish").PerformClick();
                Pump(() => Shows("gb_MigrationDone"), "done screen");
                m_form.Dispose();
                // Read from the disposed form: the log file the migration wrote.
                File.Delete(Field<string>("m_LogFile"));

                Check(db);
            }
        }

        /// <summary>
        /// Runs inside the new mount namespace made by unshare. The overlay sends every write under
        /// /usr/share to $T/u and leaves the real folder untouched. Removing both spellings of the
        /// company folder leaves only the two settings files copied from $T. The echo is the first
        /// output line, which the test reads to reach the display, and exec makes mono take the
        /// shell's place.
        /// </summary>
        private const string Script = @"set -e
mount -t overlay overlay -o lowerdir=/usr/share,upperdir=$T/u,workdir=$T/w /usr/share
rm -rf /usr/share/TorsaLor /usr/share/TORSALOR
mkdir -p /usr/share/TorsaLor/xLab /usr/share/TorsaLor/xQueryClient
cp $T/xLab.xml /usr/share/TorsaLor/xLab/
cp $T/xQueryClient.xml /usr/share/TorsaLor/xQueryClient/
echo $DISPLAY $XAUTHORITY
exec mono ""$BIN/MigrateToxLab20.exe"" --facilityinfo
";

        private static string Log(string t_)
        {
            // The program's installLog folder as written through the overlay. This gives "" until
            // the folder exists, and otherwise the text of all its files joined.
            string dir = Path.Combine(t_, "u", "TorsaLor", "installLog");
            return Directory.Exists(dir) ? string.Join("", Directory.GetFiles(dir).Select(File.ReadAllText)) : "";
        }

        private static void Click(string display_, int x_, int y_)
        {
            // xdotool waits for the window with this title, moves the pointer to x_, y_ within it
            // and clicks button 1. display_ is the line the script printed, the display then the
            // Xauthority file separated by a space, and both are passed on in the environment.
            var psi = new ProcessStartInfo("xdotool", "search --sync --name \"Migrate to xLab Version 20\" mousemove --window %1 " + x_ + " " + y_ + " click 1") { UseShellExecute = false };
            psi.EnvironmentVariables["DISPLAY"] = display_.Split(' ')[0];
            psi.EnvironmentVariables["XAUTHORITY"] = display_.Split(' ')[1];
            using (var p = Process.Start(psi))
                Assert.True(p.WaitForExit(60000) && p.ExitCode == 0, "xdotool");
        }

        private static void WaitFor(Func<bool> done_, string what_)
        {
            // Checks for up to 240 × 250 ms, that is 60 seconds. Once the condition holds it still
            // waits another 1.5 seconds before returning.
            for (int i = 0; i < 240 && !done_(); i++)
                System.Threading.Thread.Sleep(250);
            Assert.True(done_(), what_);
            System.Threading.Thread.Sleep(1500);
        }

        /// <summary>
        /// With one facility the program, started as a user starts it, puts every row in that
        /// facility and shows Finish at once; Finish, then Done, which ends it with 0.
        /// </summary>
        [Fact]
        public void OneFacilityGoesStraightToFinish()
        {
            using (var db = TestDb.XLab("facility023one"))
            using (var env = new Env(db, false))
            {
                // With South Lab gone the program finds one facility. db.Exec binds no parameter
                // here, so @fax is replaced by NULL.
                db.Exec(Data.Replace(",(2,'South Lab','2 South St','Southtown','TX',2)", "").Replace("@fax", "NULL"));
                string t = env.Dir;
                Directory.CreateDirectory(Path.Combine(t, "u"));
                Directory.CreateDirectory(Path.Combine(t, "w"));
                File.WriteAllText(Path.Combine(t, "run.sh"), Script);
                // setsid gives the chain, xvfb-run on a free display, then unshare with a mount
                // namespace, then the script, its own process group with app.Id as id. The kill at
                // 1080 ends the whole group through that id.
                var psi = new ProcessStartInfo("setsid", "xvfb-run -a unshare -m sh " + Path.Combine(t, "run.sh"))
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = t };
                psi.EnvironmentVariables["T"] = t;
                psi.EnvironmentVariables["BIN"] = TestUtil.Bin;
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                // T and BIN are read by the script. SERVICE_MANAGER_DIR points the program at
                // Env's service table, which holds MYSQL_TORSALOR.
                psi.EnvironmentVariables["SERVICE_MANAGER_DIR"] = Path.Combine(t, "svc");
                var app = Process.Start(psi);
                try
                {
                    // The first output line is the script's echo of DISPLAY and XAUTHORITY.
                    string display = app.StandardOutput.ReadLine();
                    // With one facility the program gives every row that facility itself. The
                    // WS-SOUTH client update marks that it has got through the last grid, and no
                    // facility administrator is created.
                    WaitFor(() => Log(t).Contains("Updating Client for WS-SOUTH"), "rows given the facility");
                    Assert.DoesNotContain("Creating Facility Administrator", Log(t));
                    // Finish (894, 261) in gb_Finish (14, 36), then Done at the same place.
                    Click(display, 945, 308);
                    // This log entry marks that Finish has run. The second click at the same place
                    // presses Done, which must end the program with exit code 0.
                    WaitFor(() => Log(t).Contains("Updating Screen results Cutoff"), "Finish; log:\n" + Log(t));
                    Click(display, 945, 308);
                    Assert.True(app.WaitForExit(30000), "Done closes the program");
                    Assert.Equal(0, app.ExitCode);
                }
                finally
                {
                    // Only when the program has not exited: kill with "-- -id" signals the whole
                    // process group, so xvfb-run and mono go too.
                    if (!app.HasExited)
                        Process.Start("kill", "-- -" + app.Id).WaitForExit();
                }
                Assert.Equal("ROOT,null;TECH1,1;TECH2,1;SYSADMIN,null;", Rows(db, "SELECT ucode, facility FROM users ORDER BY UID"));
                Assert.Equal("AN1,1;AN2,1;FAX1,1;MANINST1,1;", Rows(db, "SELECT dev_alias, dev_facility FROM devices ORDER BY dev_id"));
                Assert.Equal("1;1;", Rows(db, "SELECT loc_facility FROM locations"));
                Assert.Equal("1;1;", Rows(db, "SELECT doc_facility FROM physicians"));
                Assert.Equal("1;1;", Rows(db, "SELECT xclient_facility FROM xclient"));
                Assert.Equal("M1,1;M2,1;M3,1;", Rows(db, "SELECT pt_mrn, pt_facility FROM patient ORDER BY pt_mrn"));
            }
        }

        /// <summary>
        /// Cells are joined with "," and each row ends with ";", so no rows give "" and a null
        /// gives "null". The invariant culture prints decimals as in 50.0000.
        /// </summary>
        private static string Rows(TestDb db_, string sql_)
        {
            var sb = new StringBuilder();
            using (var cn = new MySql.Data.MySqlClient.MySqlConnection(db_.Connection))
            {
                cn.Open();
                using (var rd = new MySql.Data.MySqlClient.MySqlCommand(sql_, cn).ExecuteReader())
                {
                    while (rd.Read())
                    {
                        var cells = new string[rd.FieldCount];
                        for (int i = 0; i < rd.FieldCount; i++)
                            cells[i] = rd.IsDBNull(i) ? "null" : Convert.ToString(rd.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
                        sb.Append(string.Join(",", cells)).Append(';');
                    }
                }
            }
            return sb.ToString();
        }

        private static void Check(TestDb db_)
        {
            // The super user in its new group, which has every menu item; each facility's
            // administrator; the other users in the facility picked for them.
            Assert.Equal("ROOT,null;TECH1,1;TECH2,2;SYSADMIN,null;NADM,1;SADM,2;", Rows(db_, "SELECT ucode, facility FROM users ORDER BY UID"));
            // The super user row: login System, permission 0, type 4, in the new System
            // Administrator group with permission 1, starting at cCompOrderEntry.
            Assert.Equal("System,0,4,System Administrator,1,cCompOrderEntry;", Rows(db_, "SELECT ULogin, UPermission, UType, grp_name, grp_permissions, m_Item FROM users JOIN groups ON grp_id = ugroup JOIN mainmenu ON m_id = ustartup WHERE ucode = 'SYSADMIN'"));
            // The group holds menu items 1 and 2, every item in mainmenu.
            Assert.Equal("1;2;", Rows(db_, "SELECT x_menu FROM xgrptomenu JOIN groups ON grp_id = x_grp WHERE grp_name = 'System Administrator' ORDER BY x_menu"));
            // Both facility administrators are in the seeded Administration group with permission
            // 1 and ustartup 60.
            Assert.Equal("NADMFirst,nadm,1,Administration,60;SADMFirst,sadm,1,Administration,60;", Rows(db_, "SELECT UFname, ULogin, UPermission, grp_name, ustartup FROM users JOIN groups ON grp_id = ugroup WHERE ucode LIKE '_ADM' ORDER BY UID"));

            Assert.Equal("AN1,1;AN2,2;FAX1,2;MANINST1,1;MANINST2,2;", Rows(db_, "SELECT dev_alias, dev_facility FROM devices ORDER BY dev_id"));
            Assert.Equal("MANINST1,Manual Instrument,16,2,3;MANINST2,Manual Instrument,16,2,3;", Rows(db_, "SELECT dev_alias, dev_name, dev_type, dev_location, inst_type FROM devices JOIN instruments ON inst_devid = dev_id WHERE dev_alias LIKE 'MANINST%' ORDER BY dev_id"));
            Assert.Equal("1;2;", Rows(db_, "SELECT loc_facility FROM locations ORDER BY loc_id"));
            Assert.Equal("1;2;", Rows(db_, "SELECT doc_facility FROM physicians ORDER BY doc_id"));
            Assert.Equal("1;2;", Rows(db_, "SELECT xclient_facility FROM xclient ORDER BY xclient_id"));

            // The rows that were there become the defaults (-3), and each facility gets a copy.
            Assert.Equal("-3;1;2;", Rows(db_, "SELECT def_facility FROM defaults ORDER BY def_id"));
            Assert.Equal("CHEM,-3;TOX,-3;CHEM,1;TOX,1;CHEM,2;TOX,2;", Rows(db_, "SELECT xoe_tscode, xoe_facility FROM xoets ORDER BY xoe_idx"));
            Assert.Equal("-3;1;2;", Rows(db_, "SELECT facility FROM paramsys ORDER BY idx"));
            Assert.Equal("-3,H;-3,L;1,H;1,L;2,H;2,L;", Rows(db_, "SELECT facility, rfs_code FROM flagstatic ORDER BY facility, rfs_code"));
            Assert.Equal("-3,Country;-3,DefaultPO;-3,LabName;-3,Timeout;1,Country;1,DefaultPO;1,LabName;1,Timeout;2,Country;2,DefaultPO;2,LabName;2,Timeout;",
                Rows(db_, "SELECT facility, sys_key FROM sysparms ORDER BY facility, sys_key"));
            // The default print order stays for -3 and the other one goes; each facility's
            // DefaultPO names its own copy, named after it, with the tests of the default.
            Assert.Equal("-3,Standard,1,2;1,North Lab,1,2;2,South Lab,1,2;", Rows(db_, "SELECT s.facility, po_name, MIN(x_pts), MAX(x_pts) FROM sysparms s JOIN printorder ON po_id = sys_int JOIN xtspo ON x_pid = po_id WHERE sys_key = 'DefaultPO' GROUP BY s.facility, po_name ORDER BY s.facility"));
            // Three rows: Standard kept for -3 and one copy for each of the two facilities, with
            // Old Order removed.
            Assert.Equal("3;", Rows(db_, "SELECT COUNT(*) FROM printorder"));

            // Tube is tied to instrument 1, whose device AN1 went to North, so it gets facility 1.
            // Generic has no instrument, so it stays null and gets a copy for each facility.
            Assert.Equal("Tube,1;Generic,null;Generic,1;Generic,2;", Rows(db_, "SELECT lbl_name, lbl_facility FROM lblscript ORDER BY lbl_id"));
            // The fax is queued for device g-fax, which is FAX1, assigned to South.
            Assert.Equal("2;", Rows(db_, "SELECT fax_facility FROM faxque"));
            Assert.Equal("%PDF fax page", Encoding.UTF8.GetString((byte[])db_.Scalar("SELECT fax_data FROM faxque")));

            // Limits and cutoffs of the screen (TH) and confirmation (D) results, for the
            // instrument that equates them and for -3; reference ranges, delta ranges and alpha
            // results for -3 and for the instruments or facilities.
            Assert.Equal("2,-3,50.0000,1000.0000;2,2,50.0000,1000.0000;3,-3,150.0000,2000.0000;3,2,150.0000,2000.0000;", Rows(db_, "SELECT rsid, devid, cutoff, upperlimit FROM limitcutoffvalues ORDER BY rsid, devid"));
            // GLU's ranges stay as -3 and are copied for device 1, the analyzer that equates GLU.
            Assert.Equal("-3,F,65.0000;-3,M,70.0000;1,F,65.0000;1,M,70.0000;", Rows(db_, "SELECT refrng_dev, refrng_sex, refrng_low FROM refrngnum WHERE refrng_rsid = 1 ORDER BY refrng_dev, refrng_sex"));
            // The original delta row keeps a null facility, and one copy is made for each
            // facility.
            Assert.Equal("null;1;2;", Rows(db_, "SELECT delta_facility FROM deltarng ORDER BY delta_id"));
            // The alpha results of THC exist for -3 and for device 2, which equates THC.
            Assert.Equal("-3,1;-3,2;2,1;2,2;", Rows(db_, "SELECT x_devid, x_arsid FROM xrsars ORDER BY x_devid, x_arsid"));

            // The patients' facility: the primary location's, else the first sample's order
            // location's, else the default; the results' limit and cutoff from their result.
            Assert.Equal("M1,1;M2,2;M3,1;", Rows(db_, "SELECT pt_mrn, pt_facility FROM patient ORDER BY pt_mrn"));
            // Both results take their cutoff from their result. The screen result gets no limit,
            // and the confirmation result gets 2000.
            Assert.Equal("50.0000,null;150.0000,2000.0000;", Rows(db_, "SELECT r_cutoff, r_limit FROM results ORDER BY r_id"));
            // The table rrang must not exist after the migration.
            Assert.Equal("", Rows(db_, "SHOW TABLES LIKE 'rrang'"));
        }

        /// <summary>
        /// What the form reads at start: xLab.xml naming the database, the service MYSQL_TORSALOR
        /// in a service table of its own (SERVICE_MANAGER_DIR), and the query-server stand-in on a
        /// free port, named by xQueryClient.xml; the files are made in a folder of their own. For
        /// a form in this process, xLab.xml goes to its place under CommonAppData (put back at
        /// Dispose) and MySqlClient reads that xQueryClient.xml.
        /// </summary>
        private sealed class Env : IDisposable
        {
            public readonly string Dir = TestUtil.NewTempDir();
            private readonly SettingsFile m_settings;
            private readonly Process m_server;

            public Env(TestDb db_, bool inProcess_)
            {
                Directory.CreateDirectory(Path.Combine(Dir, "svc"));
                // ServiceTable.Read has no case for a Name key, so this line is ignored. The
                // service takes its name from the file name and stays Stopped with no other
                // values.
                File.WriteAllText(Path.Combine(Dir, "svc", "MYSQL_TORSALOR.service"), "Name=MYSQL_TORSALOR\n");
                string xlab = SettingsFile.DbXml("xLab", db_.Name);
                File.WriteAllText(Path.Combine(Dir, "xLab.xml"), xlab);

                int port = TestUtil.FreePort();
                // The query-server process runs until Dispose kills it.
                m_server = db_.StartQueryServer(port);
                File.WriteAllText(Path.Combine(Dir, "xQueryClient.xml"), "<xQueryClient><qs><qsip>127.0.0.1</qsip><qsport>" + port + "</qsport></qs></xQueryClient>");

                // Only for a form in this process: the variable, the static Xmlpath and the real
                // xLab.xml apply here. A separate program gets SERVICE_MANAGER_DIR in its start
                // environment, and the script copies the two files into the overlay.
                if (inProcess_)
                {
                    Environment.SetEnvironmentVariable("SERVICE_MANAGER_DIR", Path.Combine(Dir, "svc"));
                    QueryClient.Xmlpath = Path.Combine(Dir, "xQueryClient.xml");
                    m_settings = new SettingsFile("TorsaLor", "xLab", "xLab.xml", xlab);
                }
            }

            public void Dispose()
            {
                // m_settings is null when the form ran in a separate process, and otherwise
                // Dispose puts back the earlier xLab.xml.
                m_settings?.Dispose();
                // The server is stopped before its folder is deleted.
                m_server.Kill();
                m_server.WaitForExit(5000);
                Directory.Delete(Dir, true);
            }
        }
    }
}
