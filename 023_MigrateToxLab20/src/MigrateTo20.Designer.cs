namespace MigrateToxLab20
{
    partial class MigrateTo20
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gb_Migration = new System.Windows.Forms.GroupBox();
            this.rtb_Confirmation = new System.Windows.Forms.RichTextBox();
            this.Pb_Download = new System.Windows.Forms.ProgressBar();
            this.btn_Step1Cancel = new System.Windows.Forms.Button();
            this.btn_NextToDetail = new System.Windows.Forms.Button();
            this.btn_ConfirmationNext = new System.Windows.Forms.Button();
            this.rtb_Progress = new System.Windows.Forms.RichTextBox();
            this.lbl_LogFile = new System.Windows.Forms.Label();
            this.gb_PickFacility = new System.Windows.Forms.GroupBox();
            this.lbl_PickFacilityError = new System.Windows.Forms.Label();
            this.fg_PickFacility = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_PickFacility = new System.Windows.Forms.Button();
            this.gb_FacilityInfo = new System.Windows.Forms.GroupBox();
            this.lbl_FacilityError = new System.Windows.Forms.Label();
            this.fg_Facilities = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_FacilitySpecificNext = new System.Windows.Forms.Button();
            this.gb_FirstAdmin = new System.Windows.Forms.GroupBox();
            this.lbl_Ucode = new System.Windows.Forms.Label();
            this.tb_Ucode = new System.Windows.Forms.TextBox();
            this.lbl_Lname = new System.Windows.Forms.Label();
            this.tb_Lname = new System.Windows.Forms.TextBox();
            this.lbl_Fname = new System.Windows.Forms.Label();
            this.tb_Fname = new System.Windows.Forms.TextBox();
            this.lbl_User = new System.Windows.Forms.Label();
            this.tb_User = new System.Windows.Forms.TextBox();
            this.lbl_Password = new System.Windows.Forms.Label();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.lbl_ConfirmPW = new System.Windows.Forms.Label();
            this.tb_ConfirmPW = new System.Windows.Forms.TextBox();
            this.btn_NewAdminDone = new System.Windows.Forms.Button();
            this.gb_Devices = new System.Windows.Forms.GroupBox();
            this.lbl_Error = new System.Windows.Forms.Label();
            this.fg_Devices = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_DevicesNext = new System.Windows.Forms.Button();
            this.gb_FacilityUsers = new System.Windows.Forms.GroupBox();
            this.lbl_UserError = new System.Windows.Forms.Label();
            this.fg_Users = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_UserNext = new System.Windows.Forms.Button();
            this.gb_Locations = new System.Windows.Forms.GroupBox();
            this.lbl_LocationError = new System.Windows.Forms.Label();
            this.fg_Locations = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_LocationNext = new System.Windows.Forms.Button();
            this.gb_Physicians = new System.Windows.Forms.GroupBox();
            this.lbl_PhysicianError = new System.Windows.Forms.Label();
            this.fg_Physicians = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_PhysicianNext = new System.Windows.Forms.Button();
            this.gb_UserStations = new System.Windows.Forms.GroupBox();
            this.lbl_ClientError = new System.Windows.Forms.Label();
            this.fg_Clients = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.btn_ClientNext = new System.Windows.Forms.Button();
            this.gb_Finish = new System.Windows.Forms.GroupBox();
            this.lbl_DefaultFacility = new System.Windows.Forms.Label();
            this.gcb_DefaultFacility = new xWidgets.GenericComboBoxEx();
            this.lbl_Processing = new System.Windows.Forms.Label();
            this.pb_Finish = new System.Windows.Forms.ProgressBar();
            this.pb_Item = new System.Windows.Forms.ProgressBar();
            this.btn_Finish = new System.Windows.Forms.Button();
            this.gb_MigrationDone = new System.Windows.Forms.GroupBox();
            this.lbl_MigrationDone = new System.Windows.Forms.Label();
            this.btn_Done = new System.Windows.Forms.Button();
            this.err = new System.Windows.Forms.ErrorProvider(this.components);
            this.gb_Migration.SuspendLayout();
            this.gb_PickFacility.SuspendLayout();
            this.gb_FacilityInfo.SuspendLayout();
            this.gb_FirstAdmin.SuspendLayout();
            this.gb_Devices.SuspendLayout();
            this.gb_FacilityUsers.SuspendLayout();
            this.gb_Locations.SuspendLayout();
            this.gb_Physicians.SuspendLayout();
            this.gb_UserStations.SuspendLayout();
            this.gb_Finish.SuspendLayout();
            this.gb_MigrationDone.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.err)).BeginInit();
            this.SuspendLayout();
            // 
            // gb_Migration
            // 
            this.gb_Migration.Controls.Add(this.rtb_Confirmation);
            this.gb_Migration.Controls.Add(this.Pb_Download);
            this.gb_Migration.Controls.Add(this.btn_Step1Cancel);
            this.gb_Migration.Controls.Add(this.btn_NextToDetail);
            this.gb_Migration.Controls.Add(this.btn_ConfirmationNext);
            this.gb_Migration.Location = new System.Drawing.Point(14, 36);
            this.gb_Migration.Name = "gb_Migration";
            this.gb_Migration.Size = new System.Drawing.Size(984, 302);
            this.gb_Migration.Text = "xLab Migration";
            // 
            // rtb_Confirmation
            // 
            this.rtb_Confirmation.Location = new System.Drawing.Point(10, 20);
            this.rtb_Confirmation.Name = "rtb_Confirmation";
            this.rtb_Confirmation.Size = new System.Drawing.Size(962, 200);
            this.rtb_Confirmation.Text = "";
            // 
            // Pb_Download
            // 
            this.Pb_Download.Location = new System.Drawing.Point(100, 231);
            this.Pb_Download.Name = "Pb_Download";
            this.Pb_Download.Size = new System.Drawing.Size(735, 25);
            // 
            // btn_Step1Cancel
            // 
            this.btn_Step1Cancel.Location = new System.Drawing.Point(9, 261);
            this.btn_Step1Cancel.Name = "btn_Step1Cancel";
            this.btn_Step1Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Step1Cancel.Text = "Cancel";
            // 
            // btn_NextToDetail
            // 
            this.btn_NextToDetail.Location = new System.Drawing.Point(800, 261);
            this.btn_NextToDetail.Name = "btn_NextToDetail";
            this.btn_NextToDetail.Size = new System.Drawing.Size(75, 23);
            this.btn_NextToDetail.Text = "Next";
            this.btn_NextToDetail.Visible = false;
            this.btn_NextToDetail.Click += new System.EventHandler(this.btn_NextToDetail_Click);
            // 
            // btn_ConfirmationNext
            // 
            this.btn_ConfirmationNext.Location = new System.Drawing.Point(898, 261);
            this.btn_ConfirmationNext.Name = "btn_ConfirmationNext";
            this.btn_ConfirmationNext.Size = new System.Drawing.Size(75, 23);
            this.btn_ConfirmationNext.Text = "Confirm";
            this.btn_ConfirmationNext.Click += new System.EventHandler(this.btn_ConfirmationNext_Click);
            // 
            // rtb_Progress
            // 
            this.rtb_Progress.Location = new System.Drawing.Point(12, 352);
            this.rtb_Progress.Name = "rtb_Progress";
            this.rtb_Progress.Size = new System.Drawing.Size(979, 292);
            this.rtb_Progress.Text = "";
            // 
            // lbl_LogFile
            // 
            this.lbl_LogFile.Location = new System.Drawing.Point(12, 12);
            this.lbl_LogFile.Name = "lbl_LogFile";
            this.lbl_LogFile.Text = "";
            this.lbl_LogFile.AutoSize = true;
            // 
            // gb_PickFacility
            // 
            this.gb_PickFacility.Controls.Add(this.lbl_PickFacilityError);
            this.gb_PickFacility.Controls.Add(this.fg_PickFacility);
            this.gb_PickFacility.Controls.Add(this.btn_PickFacility);
            this.gb_PickFacility.Location = new System.Drawing.Point(14, 36);
            this.gb_PickFacility.Name = "gb_PickFacility";
            this.gb_PickFacility.Size = new System.Drawing.Size(981, 628);
            this.gb_PickFacility.Text = "Pick the Default Facility";
            this.gb_PickFacility.Visible = false;
            // 
            // lbl_PickFacilityError
            // 
            this.lbl_PickFacilityError.Location = new System.Drawing.Point(8, 18);
            this.lbl_PickFacilityError.Name = "lbl_PickFacilityError";
            this.lbl_PickFacilityError.Text = "Error";
            this.lbl_PickFacilityError.AutoSize = true;
            this.lbl_PickFacilityError.ForeColor = System.Drawing.Color.Red;
            this.lbl_PickFacilityError.Visible = false;
            // 
            // fg_PickFacility
            // 
            this.fg_PickFacility.Location = new System.Drawing.Point(6, 40);
            this.fg_PickFacility.Name = "fg_PickFacility";
            this.fg_PickFacility.Size = new System.Drawing.Size(969, 540);
            // 
            // btn_PickFacility
            // 
            this.btn_PickFacility.Location = new System.Drawing.Point(894, 590);
            this.btn_PickFacility.Name = "btn_PickFacility";
            this.btn_PickFacility.Size = new System.Drawing.Size(75, 23);
            this.btn_PickFacility.Text = "Next";
            this.btn_PickFacility.Click += new System.EventHandler(this.btn_PickFacility_Click);
            // 
            // gb_FacilityInfo
            // 
            this.gb_FacilityInfo.Controls.Add(this.lbl_FacilityError);
            this.gb_FacilityInfo.Controls.Add(this.fg_Facilities);
            this.gb_FacilityInfo.Controls.Add(this.btn_FacilitySpecificNext);
            this.gb_FacilityInfo.Controls.Add(this.gb_FirstAdmin);
            this.gb_FacilityInfo.Location = new System.Drawing.Point(14, 36);
            this.gb_FacilityInfo.Name = "gb_FacilityInfo";
            this.gb_FacilityInfo.Size = new System.Drawing.Size(981, 628);
            this.gb_FacilityInfo.Text = "Facilities";
            this.gb_FacilityInfo.Visible = false;
            // 
            // lbl_FacilityError
            // 
            this.lbl_FacilityError.Location = new System.Drawing.Point(8, 18);
            this.lbl_FacilityError.Name = "lbl_FacilityError";
            this.lbl_FacilityError.Text = "Error";
            this.lbl_FacilityError.AutoSize = true;
            this.lbl_FacilityError.ForeColor = System.Drawing.Color.Red;
            this.lbl_FacilityError.Visible = false;
            // 
            // fg_Facilities
            // 
            this.fg_Facilities.Location = new System.Drawing.Point(6, 40);
            this.fg_Facilities.Name = "fg_Facilities";
            this.fg_Facilities.Size = new System.Drawing.Size(969, 280);
            // 
            // btn_FacilitySpecificNext
            // 
            this.btn_FacilitySpecificNext.Location = new System.Drawing.Point(894, 590);
            this.btn_FacilitySpecificNext.Name = "btn_FacilitySpecificNext";
            this.btn_FacilitySpecificNext.Size = new System.Drawing.Size(75, 23);
            this.btn_FacilitySpecificNext.Text = "Next";
            this.btn_FacilitySpecificNext.Click += new System.EventHandler(this.btn_FacilitySpecificNext_Click);
            // 
            // gb_FirstAdmin
            // 
            this.gb_FirstAdmin.Controls.Add(this.lbl_Ucode);
            this.gb_FirstAdmin.Controls.Add(this.tb_Ucode);
            this.gb_FirstAdmin.Controls.Add(this.lbl_Lname);
            this.gb_FirstAdmin.Controls.Add(this.tb_Lname);
            this.gb_FirstAdmin.Controls.Add(this.lbl_Fname);
            this.gb_FirstAdmin.Controls.Add(this.tb_Fname);
            this.gb_FirstAdmin.Controls.Add(this.lbl_User);
            this.gb_FirstAdmin.Controls.Add(this.tb_User);
            this.gb_FirstAdmin.Controls.Add(this.lbl_Password);
            this.gb_FirstAdmin.Controls.Add(this.tb_Password);
            this.gb_FirstAdmin.Controls.Add(this.lbl_ConfirmPW);
            this.gb_FirstAdmin.Controls.Add(this.tb_ConfirmPW);
            this.gb_FirstAdmin.Controls.Add(this.btn_NewAdminDone);
            this.gb_FirstAdmin.Location = new System.Drawing.Point(23, 336);
            this.gb_FirstAdmin.Name = "gb_FirstAdmin";
            this.gb_FirstAdmin.Size = new System.Drawing.Size(522, 286);
            this.gb_FirstAdmin.Text = "First Administrator";
            this.gb_FirstAdmin.Visible = false;
            // 
            // lbl_Ucode
            // 
            this.lbl_Ucode.Location = new System.Drawing.Point(20, 33);
            this.lbl_Ucode.Name = "lbl_Ucode";
            this.lbl_Ucode.Text = "User Code:";
            this.lbl_Ucode.AutoSize = true;
            // 
            // tb_Ucode
            // 
            this.tb_Ucode.Location = new System.Drawing.Point(140, 30);
            this.tb_Ucode.Name = "tb_Ucode";
            this.tb_Ucode.Size = new System.Drawing.Size(200, 20);
            this.tb_Ucode.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // lbl_Lname
            // 
            this.lbl_Lname.Location = new System.Drawing.Point(20, 65);
            this.lbl_Lname.Name = "lbl_Lname";
            this.lbl_Lname.Text = "Last Name:";
            this.lbl_Lname.AutoSize = true;
            // 
            // tb_Lname
            // 
            this.tb_Lname.Location = new System.Drawing.Point(140, 62);
            this.tb_Lname.Name = "tb_Lname";
            this.tb_Lname.Size = new System.Drawing.Size(200, 20);
            this.tb_Lname.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // lbl_Fname
            // 
            this.lbl_Fname.Location = new System.Drawing.Point(20, 97);
            this.lbl_Fname.Name = "lbl_Fname";
            this.lbl_Fname.Text = "First Name:";
            this.lbl_Fname.AutoSize = true;
            // 
            // tb_Fname
            // 
            this.tb_Fname.Location = new System.Drawing.Point(140, 94);
            this.tb_Fname.Name = "tb_Fname";
            this.tb_Fname.Size = new System.Drawing.Size(200, 20);
            this.tb_Fname.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // lbl_User
            // 
            this.lbl_User.Location = new System.Drawing.Point(20, 129);
            this.lbl_User.Name = "lbl_User";
            this.lbl_User.Text = "Login:";
            this.lbl_User.AutoSize = true;
            // 
            // tb_User
            // 
            this.tb_User.Location = new System.Drawing.Point(140, 126);
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(200, 20);
            this.tb_User.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // lbl_Password
            // 
            this.lbl_Password.Location = new System.Drawing.Point(20, 161);
            this.lbl_Password.Name = "lbl_Password";
            this.lbl_Password.Text = "Password:";
            this.lbl_Password.AutoSize = true;
            // 
            // tb_Password
            // 
            this.tb_Password.Location = new System.Drawing.Point(140, 158);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.Size = new System.Drawing.Size(200, 20);
            this.tb_Password.UseSystemPasswordChar = true;
            this.tb_Password.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // lbl_ConfirmPW
            // 
            this.lbl_ConfirmPW.Location = new System.Drawing.Point(20, 193);
            this.lbl_ConfirmPW.Name = "lbl_ConfirmPW";
            this.lbl_ConfirmPW.Text = "Confirm Password:";
            this.lbl_ConfirmPW.AutoSize = true;
            // 
            // tb_ConfirmPW
            // 
            this.tb_ConfirmPW.Location = new System.Drawing.Point(140, 190);
            this.tb_ConfirmPW.Name = "tb_ConfirmPW";
            this.tb_ConfirmPW.Size = new System.Drawing.Size(200, 20);
            this.tb_ConfirmPW.UseSystemPasswordChar = true;
            this.tb_ConfirmPW.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // btn_NewAdminDone
            // 
            this.btn_NewAdminDone.Location = new System.Drawing.Point(420, 250);
            this.btn_NewAdminDone.Name = "btn_NewAdminDone";
            this.btn_NewAdminDone.Size = new System.Drawing.Size(75, 23);
            this.btn_NewAdminDone.Text = "Done";
            this.btn_NewAdminDone.Click += new System.EventHandler(this.btn_NewAdminDone_Click);
            // 
            // gb_Devices
            // 
            this.gb_Devices.Controls.Add(this.lbl_Error);
            this.gb_Devices.Controls.Add(this.fg_Devices);
            this.gb_Devices.Controls.Add(this.btn_DevicesNext);
            this.gb_Devices.Location = new System.Drawing.Point(14, 36);
            this.gb_Devices.Name = "gb_Devices";
            this.gb_Devices.Size = new System.Drawing.Size(981, 628);
            this.gb_Devices.Text = "Devices";
            this.gb_Devices.Visible = false;
            // 
            // lbl_Error
            // 
            this.lbl_Error.Location = new System.Drawing.Point(8, 18);
            this.lbl_Error.Name = "lbl_Error";
            this.lbl_Error.Text = "Error";
            this.lbl_Error.AutoSize = true;
            this.lbl_Error.ForeColor = System.Drawing.Color.Red;
            this.lbl_Error.Visible = false;
            // 
            // fg_Devices
            // 
            this.fg_Devices.Location = new System.Drawing.Point(6, 40);
            this.fg_Devices.Name = "fg_Devices";
            this.fg_Devices.Size = new System.Drawing.Size(969, 540);
            // 
            // btn_DevicesNext
            // 
            this.btn_DevicesNext.Location = new System.Drawing.Point(894, 590);
            this.btn_DevicesNext.Name = "btn_DevicesNext";
            this.btn_DevicesNext.Size = new System.Drawing.Size(75, 23);
            this.btn_DevicesNext.Text = "Next";
            this.btn_DevicesNext.Click += new System.EventHandler(this.btn_DevicesNext_Click);
            // 
            // gb_FacilityUsers
            // 
            this.gb_FacilityUsers.Controls.Add(this.lbl_UserError);
            this.gb_FacilityUsers.Controls.Add(this.fg_Users);
            this.gb_FacilityUsers.Controls.Add(this.btn_UserNext);
            this.gb_FacilityUsers.Location = new System.Drawing.Point(14, 36);
            this.gb_FacilityUsers.Name = "gb_FacilityUsers";
            this.gb_FacilityUsers.Size = new System.Drawing.Size(981, 628);
            this.gb_FacilityUsers.Text = "Users";
            this.gb_FacilityUsers.Visible = false;
            // 
            // lbl_UserError
            // 
            this.lbl_UserError.Location = new System.Drawing.Point(8, 18);
            this.lbl_UserError.Name = "lbl_UserError";
            this.lbl_UserError.Text = "Error";
            this.lbl_UserError.AutoSize = true;
            this.lbl_UserError.ForeColor = System.Drawing.Color.Red;
            this.lbl_UserError.Visible = false;
            // 
            // fg_Users
            // 
            this.fg_Users.Location = new System.Drawing.Point(6, 40);
            this.fg_Users.Name = "fg_Users";
            this.fg_Users.Size = new System.Drawing.Size(969, 540);
            // 
            // btn_UserNext
            // 
            this.btn_UserNext.Location = new System.Drawing.Point(894, 590);
            this.btn_UserNext.Name = "btn_UserNext";
            this.btn_UserNext.Size = new System.Drawing.Size(75, 23);
            this.btn_UserNext.Text = "Next";
            this.btn_UserNext.Click += new System.EventHandler(this.btn_UserNext_Click);
            // 
            // gb_Locations
            // 
            this.gb_Locations.Controls.Add(this.lbl_LocationError);
            this.gb_Locations.Controls.Add(this.fg_Locations);
            this.gb_Locations.Controls.Add(this.btn_LocationNext);
            this.gb_Locations.Location = new System.Drawing.Point(14, 36);
            this.gb_Locations.Name = "gb_Locations";
            this.gb_Locations.Size = new System.Drawing.Size(981, 628);
            this.gb_Locations.Text = "Locations";
            this.gb_Locations.Visible = false;
            // 
            // lbl_LocationError
            // 
            this.lbl_LocationError.Location = new System.Drawing.Point(8, 18);
            this.lbl_LocationError.Name = "lbl_LocationError";
            this.lbl_LocationError.Text = "Error";
            this.lbl_LocationError.AutoSize = true;
            this.lbl_LocationError.ForeColor = System.Drawing.Color.Red;
            this.lbl_LocationError.Visible = false;
            // 
            // fg_Locations
            // 
            this.fg_Locations.Location = new System.Drawing.Point(6, 40);
            this.fg_Locations.Name = "fg_Locations";
            this.fg_Locations.Size = new System.Drawing.Size(969, 540);
            // 
            // btn_LocationNext
            // 
            this.btn_LocationNext.Location = new System.Drawing.Point(894, 590);
            this.btn_LocationNext.Name = "btn_LocationNext";
            this.btn_LocationNext.Size = new System.Drawing.Size(75, 23);
            this.btn_LocationNext.Text = "Next";
            this.btn_LocationNext.Click += new System.EventHandler(this.btn_LocationNext_Click);
            // 
            // gb_Physicians
            // 
            this.gb_Physicians.Controls.Add(this.lbl_PhysicianError);
            this.gb_Physicians.Controls.Add(this.fg_Physicians);
            this.gb_Physicians.Controls.Add(this.btn_PhysicianNext);
            this.gb_Physicians.Location = new System.Drawing.Point(14, 36);
            this.gb_Physicians.Name = "gb_Physicians";
            this.gb_Physicians.Size = new System.Drawing.Size(981, 628);
            this.gb_Physicians.Text = "Physicians";
            this.gb_Physicians.Visible = false;
            // 
            // lbl_PhysicianError
            // 
            this.lbl_PhysicianError.Location = new System.Drawing.Point(8, 18);
            this.lbl_PhysicianError.Name = "lbl_PhysicianError";
            this.lbl_PhysicianError.Text = "Error";
            this.lbl_PhysicianError.AutoSize = true;
            this.lbl_PhysicianError.ForeColor = System.Drawing.Color.Red;
            this.lbl_PhysicianError.Visible = false;
            // 
            // fg_Physicians
            // 
            this.fg_Physicians.Location = new System.Drawing.Point(6, 40);
            this.fg_Physicians.Name = "fg_Physicians";
            this.fg_Physicians.Size = new System.Drawing.Size(969, 540);
            // 
            // btn_PhysicianNext
            // 
            this.btn_PhysicianNext.Location = new System.Drawing.Point(894, 590);
            this.btn_PhysicianNext.Name = "btn_PhysicianNext";
            this.btn_PhysicianNext.Size = new System.Drawing.Size(75, 23);
            this.btn_PhysicianNext.Text = "Next";
            this.btn_PhysicianNext.Click += new System.EventHandler(this.btn_PhysicianNext_Click);
            // 
            // gb_UserStations
            // 
            this.gb_UserStations.Controls.Add(this.lbl_ClientError);
            this.gb_UserStations.Controls.Add(this.fg_Clients);
            this.gb_UserStations.Controls.Add(this.btn_ClientNext);
            this.gb_UserStations.Location = new System.Drawing.Point(14, 36);
            this.gb_UserStations.Name = "gb_UserStations";
            this.gb_UserStations.Size = new System.Drawing.Size(981, 628);
            this.gb_UserStations.Text = "Workstations";
            this.gb_UserStations.Visible = false;
            // 
            // lbl_ClientError
            // 
            this.lbl_ClientError.Location = new System.Drawing.Point(8, 18);
            this.lbl_ClientError.Name = "lbl_ClientError";
            this.lbl_ClientError.Text = "Error";
            this.lbl_ClientError.AutoSize = true;
            this.lbl_ClientError.ForeColor = System.Drawing.Color.Red;
            this.lbl_ClientError.Visible = false;
            // 
            // fg_Clients
            // 
            this.fg_Clients.Location = new System.Drawing.Point(6, 40);
            this.fg_Clients.Name = "fg_Clients";
            this.fg_Clients.Size = new System.Drawing.Size(969, 540);
            // 
            // btn_ClientNext
            // 
            this.btn_ClientNext.Location = new System.Drawing.Point(894, 590);
            this.btn_ClientNext.Name = "btn_ClientNext";
            this.btn_ClientNext.Size = new System.Drawing.Size(75, 23);
            this.btn_ClientNext.Text = "Next";
            this.btn_ClientNext.Click += new System.EventHandler(this.btn_ClientNext_Click);
            // 
            // gb_Finish
            // 
            this.gb_Finish.Controls.Add(this.lbl_DefaultFacility);
            this.gb_Finish.Controls.Add(this.gcb_DefaultFacility);
            this.gb_Finish.Controls.Add(this.lbl_Processing);
            this.gb_Finish.Controls.Add(this.pb_Finish);
            this.gb_Finish.Controls.Add(this.pb_Item);
            this.gb_Finish.Controls.Add(this.btn_Finish);
            this.gb_Finish.Location = new System.Drawing.Point(14, 36);
            this.gb_Finish.Name = "gb_Finish";
            this.gb_Finish.Size = new System.Drawing.Size(984, 302);
            this.gb_Finish.Text = "Finish";
            this.gb_Finish.Visible = false;
            // 
            // lbl_DefaultFacility
            // 
            this.lbl_DefaultFacility.Location = new System.Drawing.Point(20, 33);
            this.lbl_DefaultFacility.Name = "lbl_DefaultFacility";
            this.lbl_DefaultFacility.Text = "Default Facility:";
            this.lbl_DefaultFacility.AutoSize = true;
            // 
            // gcb_DefaultFacility
            // 
            this.gcb_DefaultFacility.Location = new System.Drawing.Point(140, 30);
            this.gcb_DefaultFacility.Name = "gcb_DefaultFacility";
            this.gcb_DefaultFacility.Size = new System.Drawing.Size(250, 21);
            // 
            // lbl_Processing
            // 
            this.lbl_Processing.Location = new System.Drawing.Point(20, 80);
            this.lbl_Processing.Name = "lbl_Processing";
            this.lbl_Processing.Text = "";
            this.lbl_Processing.AutoSize = true;
            // 
            // pb_Finish
            // 
            this.pb_Finish.Location = new System.Drawing.Point(20, 110);
            this.pb_Finish.Name = "pb_Finish";
            this.pb_Finish.Size = new System.Drawing.Size(940, 25);
            // 
            // pb_Item
            // 
            this.pb_Item.Location = new System.Drawing.Point(20, 150);
            this.pb_Item.Name = "pb_Item";
            this.pb_Item.Size = new System.Drawing.Size(940, 25);
            // 
            // btn_Finish
            // 
            this.btn_Finish.Location = new System.Drawing.Point(894, 261);
            this.btn_Finish.Name = "btn_Finish";
            this.btn_Finish.Size = new System.Drawing.Size(75, 23);
            this.btn_Finish.Text = "Finish";
            this.btn_Finish.Click += new System.EventHandler(this.btn_Finish_Click);
            // 
            // gb_MigrationDone
            // 
            this.gb_MigrationDone.Controls.Add(this.lbl_MigrationDone);
            this.gb_MigrationDone.Controls.Add(this.btn_Done);
            this.gb_MigrationDone.Location = new System.Drawing.Point(14, 36);
            this.gb_MigrationDone.Name = "gb_MigrationDone";
            this.gb_MigrationDone.Size = new System.Drawing.Size(984, 302);
            this.gb_MigrationDone.Text = "Migration Done";
            this.gb_MigrationDone.Visible = false;
            // 
            // lbl_MigrationDone
            // 
            this.lbl_MigrationDone.Location = new System.Drawing.Point(20, 33);
            this.lbl_MigrationDone.Name = "lbl_MigrationDone";
            this.lbl_MigrationDone.Text = "The migration to xLab Version 20 is complete.";
            this.lbl_MigrationDone.AutoSize = true;
            // 
            // btn_Done
            // 
            this.btn_Done.Location = new System.Drawing.Point(894, 261);
            this.btn_Done.Name = "btn_Done";
            this.btn_Done.Size = new System.Drawing.Size(75, 23);
            this.btn_Done.Text = "Done";
            this.btn_Done.Click += new System.EventHandler(this.btn_Done_Click);
            // 
            // err
            // 
            this.err.ContainerControl = this;
            // 
            // MigrateTo20
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1010, 660);
            this.Controls.Add(this.gb_Migration);
            this.Controls.Add(this.lbl_LogFile);
            this.Controls.Add(this.gb_PickFacility);
            this.Controls.Add(this.gb_FacilityInfo);
            this.Controls.Add(this.gb_Devices);
            this.Controls.Add(this.gb_FacilityUsers);
            this.Controls.Add(this.gb_Locations);
            this.Controls.Add(this.gb_Physicians);
            this.Controls.Add(this.gb_UserStations);
            this.Controls.Add(this.gb_Finish);
            this.Controls.Add(this.gb_MigrationDone);
            // Last, so behind the panels it overlaps (the grid screens reach below its top).
            this.Controls.Add(this.rtb_Progress);
            this.Name = "MigrateTo20";
            this.Text = "Migrate to xLab Version 20";
            this.Shown += new System.EventHandler(this.MigrateTo20_Shown);
            this.gb_Migration.ResumeLayout(false);
            this.gb_Migration.PerformLayout();
            this.gb_PickFacility.ResumeLayout(false);
            this.gb_PickFacility.PerformLayout();
            this.gb_FacilityInfo.ResumeLayout(false);
            this.gb_FacilityInfo.PerformLayout();
            this.gb_FirstAdmin.ResumeLayout(false);
            this.gb_FirstAdmin.PerformLayout();
            this.gb_Devices.ResumeLayout(false);
            this.gb_Devices.PerformLayout();
            this.gb_FacilityUsers.ResumeLayout(false);
            this.gb_FacilityUsers.PerformLayout();
            this.gb_Locations.ResumeLayout(false);
            this.gb_Locations.PerformLayout();
            this.gb_Physicians.ResumeLayout(false);
            this.gb_Physicians.PerformLayout();
            this.gb_UserStations.ResumeLayout(false);
            this.gb_UserStations.PerformLayout();
            this.gb_Finish.ResumeLayout(false);
            this.gb_Finish.PerformLayout();
            this.gb_MigrationDone.ResumeLayout(false);
            this.gb_MigrationDone.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.err)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox gb_Migration;
        private System.Windows.Forms.RichTextBox rtb_Confirmation;
        private System.Windows.Forms.ProgressBar Pb_Download;
        private System.Windows.Forms.Button btn_Step1Cancel;
        private System.Windows.Forms.Button btn_NextToDetail;
        private System.Windows.Forms.Button btn_ConfirmationNext;
        private System.Windows.Forms.RichTextBox rtb_Progress;
        private System.Windows.Forms.Label lbl_LogFile;
        private System.Windows.Forms.GroupBox gb_PickFacility;
        private System.Windows.Forms.Label lbl_PickFacilityError;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_PickFacility;
        private System.Windows.Forms.Button btn_PickFacility;
        private System.Windows.Forms.GroupBox gb_FacilityInfo;
        private System.Windows.Forms.Label lbl_FacilityError;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_Facilities;
        private System.Windows.Forms.Button btn_FacilitySpecificNext;
        private System.Windows.Forms.GroupBox gb_FirstAdmin;
        private System.Windows.Forms.Label lbl_Ucode;
        private System.Windows.Forms.TextBox tb_Ucode;
        private System.Windows.Forms.Label lbl_Lname;
        private System.Windows.Forms.TextBox tb_Lname;
        private System.Windows.Forms.Label lbl_Fname;
        private System.Windows.Forms.TextBox tb_Fname;
        private System.Windows.Forms.Label lbl_User;
        private System.Windows.Forms.TextBox tb_User;
        private System.Windows.Forms.Label lbl_Password;
        private System.Windows.Forms.TextBox tb_Password;
        private System.Windows.Forms.Label lbl_ConfirmPW;
        private System.Windows.Forms.TextBox tb_ConfirmPW;
        private System.Windows.Forms.Button btn_NewAdminDone;
        private System.Windows.Forms.GroupBox gb_Devices;
        private System.Windows.Forms.Label lbl_Error;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_Devices;
        private System.Windows.Forms.Button btn_DevicesNext;
        private System.Windows.Forms.GroupBox gb_FacilityUsers;
        private System.Windows.Forms.Label lbl_UserError;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_Users;
        private System.Windows.Forms.Button btn_UserNext;
        private System.Windows.Forms.GroupBox gb_Locations;
        private System.Windows.Forms.Label lbl_LocationError;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_Locations;
        private System.Windows.Forms.Button btn_LocationNext;
        private System.Windows.Forms.GroupBox gb_Physicians;
        private System.Windows.Forms.Label lbl_PhysicianError;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_Physicians;
        private System.Windows.Forms.Button btn_PhysicianNext;
        private System.Windows.Forms.GroupBox gb_UserStations;
        private System.Windows.Forms.Label lbl_ClientError;
        private C1.Win.C1FlexGrid.C1FlexGrid fg_Clients;
        private System.Windows.Forms.Button btn_ClientNext;
        private System.Windows.Forms.GroupBox gb_Finish;
        private System.Windows.Forms.Label lbl_DefaultFacility;
        private xWidgets.GenericComboBoxEx gcb_DefaultFacility;
        private System.Windows.Forms.Label lbl_Processing;
        private System.Windows.Forms.ProgressBar pb_Finish;
        private System.Windows.Forms.ProgressBar pb_Item;
        private System.Windows.Forms.Button btn_Finish;
        private System.Windows.Forms.GroupBox gb_MigrationDone;
        private System.Windows.Forms.Label lbl_MigrationDone;
        private System.Windows.Forms.Button btn_Done;
        private System.Windows.Forms.ErrorProvider err;
    }
}
