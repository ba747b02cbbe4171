namespace MigrateWsTo20
{
    partial class MigrateWs
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gb_Migration = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.btn_NextToDetail = new System.Windows.Forms.Button();
            this.btn_ConfirmationNext = new System.Windows.Forms.Button();
            this.rtb_Confirmation = new System.Windows.Forms.RichTextBox();
            this.btn_Step1Cancel = new System.Windows.Forms.Button();
            this.Pb_Download = new System.Windows.Forms.ProgressBar();
            this.rtb_Progress = new System.Windows.Forms.RichTextBox();
            this.gb_Server = new System.Windows.Forms.GroupBox();
            this.lbl_Error = new System.Windows.Forms.Label();
            this.btn_ServerNext = new System.Windows.Forms.Button();
            this.ntb_DsPort = new xWidgets.numericTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ntb_DbPort = new xWidgets.numericTextBox();
            this.label24 = new System.Windows.Forms.Label();
            this.tb_Url = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.btn_Done = new System.Windows.Forms.Button();
            this.gb_Migration.SuspendLayout();
            this.gb_Server.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_Migration
            // 
            this.gb_Migration.Controls.Add(this.label7);
            this.gb_Migration.Controls.Add(this.btn_NextToDetail);
            this.gb_Migration.Controls.Add(this.btn_ConfirmationNext);
            this.gb_Migration.Controls.Add(this.rtb_Confirmation);
            this.gb_Migration.Controls.Add(this.btn_Step1Cancel);
            this.gb_Migration.Controls.Add(this.Pb_Download);
            this.gb_Migration.Location = new System.Drawing.Point(131, 665);
            this.gb_Migration.Name = "gb_Migration";
            this.gb_Migration.Size = new System.Drawing.Size(100, 16);
            this.gb_Migration.TabIndex = 7;
            this.gb_Migration.TabStop = false;
            this.gb_Migration.Text = "xLab Migration";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(6, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(682, 36);
            this.label7.TabIndex = 5;
            this.label7.Text = "This Migration Utility is to be used by authorized BrameNias personnell only. \r\nIf you are not an BrameNia Associate please Cancel and contact your  Support Associate.";
            // 
            // btn_NextToDetail
            // 
            this.btn_NextToDetail.Location = new System.Drawing.Point(800, 262);
            this.btn_NextToDetail.Name = "btn_NextToDetail";
            this.btn_NextToDetail.Size = new System.Drawing.Size(75, 23);
            this.btn_NextToDetail.TabIndex = 4;
            this.btn_NextToDetail.Text = "Next";
            this.btn_NextToDetail.UseVisualStyleBackColor = true;
            this.btn_NextToDetail.Visible = false;
            // 
            // btn_ConfirmationNext
            // 
            this.btn_ConfirmationNext.Location = new System.Drawing.Point(898, 261);
            this.btn_ConfirmationNext.Name = "btn_ConfirmationNext";
            this.btn_ConfirmationNext.Size = new System.Drawing.Size(75, 23);
            this.btn_ConfirmationNext.TabIndex = 1;
            this.btn_ConfirmationNext.Text = "Confirm";
            this.btn_ConfirmationNext.UseVisualStyleBackColor = true;
            this.btn_ConfirmationNext.Click += new System.EventHandler(this.btn_ConfirmationNext_Click);
            // 
            // rtb_Confirmation
            // 
            this.rtb_Confirmation.Location = new System.Drawing.Point(10, 67);
            this.rtb_Confirmation.Name = "rtb_Confirmation";
            this.rtb_Confirmation.Size = new System.Drawing.Size(962, 154);
            this.rtb_Confirmation.TabIndex = 3;
            this.rtb_Confirmation.Text = "";
            // 
            // btn_Step1Cancel
            // 
            this.btn_Step1Cancel.Location = new System.Drawing.Point(9, 261);
            this.btn_Step1Cancel.Name = "btn_Step1Cancel";
            this.btn_Step1Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Step1Cancel.TabIndex = 0;
            this.btn_Step1Cancel.Text = "Cancel";
            this.btn_Step1Cancel.UseVisualStyleBackColor = true;
            // 
            // Pb_Download
            // 
            this.Pb_Download.Location = new System.Drawing.Point(100, 231);
            this.Pb_Download.Name = "Pb_Download";
            this.Pb_Download.Size = new System.Drawing.Size(735, 25);
            this.Pb_Download.TabIndex = 3;
            // 
            // rtb_Progress
            // 
            this.rtb_Progress.Location = new System.Drawing.Point(22, 360);
            this.rtb_Progress.Name = "rtb_Progress";
            this.rtb_Progress.Size = new System.Drawing.Size(998, 280);
            this.rtb_Progress.TabIndex = 8;
            this.rtb_Progress.Text = "";
            // 
            // gb_Server
            // 
            this.gb_Server.Controls.Add(this.btn_Done);
            this.gb_Server.Controls.Add(this.lbl_Error);
            this.gb_Server.Controls.Add(this.btn_ServerNext);
            this.gb_Server.Controls.Add(this.ntb_DsPort);
            this.gb_Server.Controls.Add(this.label2);
            this.gb_Server.Controls.Add(this.ntb_DbPort);
            this.gb_Server.Controls.Add(this.label24);
            this.gb_Server.Controls.Add(this.tb_Url);
            this.gb_Server.Controls.Add(this.label23);
            this.gb_Server.Location = new System.Drawing.Point(22, 43);
            this.gb_Server.Name = "gb_Server";
            this.gb_Server.Size = new System.Drawing.Size(998, 242);
            this.gb_Server.TabIndex = 9;
            this.gb_Server.TabStop = false;
            this.gb_Server.Text = "Server Information";
            this.gb_Server.Visible = false;
            // 
            // lbl_Error
            // 
            this.lbl_Error.AutoSize = true;
            this.lbl_Error.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Error.ForeColor = System.Drawing.Color.Red;
            this.lbl_Error.Location = new System.Drawing.Point(8, 23);
            this.lbl_Error.Name = "lbl_Error";
            this.lbl_Error.Size = new System.Drawing.Size(45, 17);
            this.lbl_Error.TabIndex = 104;
            this.lbl_Error.Text = "Error";
            this.lbl_Error.Visible = false;
            // 
            // btn_ServerNext
            // 
            this.btn_ServerNext.Location = new System.Drawing.Point(834, 213);
            this.btn_ServerNext.Name = "btn_ServerNext";
            this.btn_ServerNext.Size = new System.Drawing.Size(75, 23);
            this.btn_ServerNext.TabIndex = 103;
            this.btn_ServerNext.Text = "Next";
            this.btn_ServerNext.UseVisualStyleBackColor = true;
            this.btn_ServerNext.Click += new System.EventHandler(this.btn_ServerNext_Click);
            // 
            // ntb_DsPort
            // 
            this.ntb_DsPort.Location = new System.Drawing.Point(166, 124);
            this.ntb_DsPort.Maximum = 0;
            this.ntb_DsPort.Name = "ntb_DsPort";
            this.ntb_DsPort.Size = new System.Drawing.Size(100, 20);
            this.ntb_DsPort.TabIndex = 97;
            this.ntb_DsPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(37, 127);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(123, 13);
            this.label2.TabIndex = 96;
            this.label2.Text = "System DataServer Port:";
            // 
            // ntb_DbPort
            // 
            this.ntb_DbPort.Location = new System.Drawing.Point(166, 98);
            this.ntb_DbPort.Maximum = 0;
            this.ntb_DbPort.Name = "ntb_DbPort";
            this.ntb_DbPort.Size = new System.Drawing.Size(100, 20);
            this.ntb_DbPort.TabIndex = 95;
            this.ntb_DbPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(60, 101);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(100, 13);
            this.label24.TabIndex = 94;
            this.label24.Text = "System Server Port:";
            // 
            // tb_Url
            // 
            this.tb_Url.Location = new System.Drawing.Point(166, 72);
            this.tb_Url.Name = "tb_Url";
            this.tb_Url.Size = new System.Drawing.Size(213, 20);
            this.tb_Url.TabIndex = 92;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(57, 75);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(103, 13);
            this.label23.TabIndex = 93;
            this.label23.Text = "System Server URL:";
            // 
            // btn_Done
            // 
            this.btn_Done.Location = new System.Drawing.Point(722, 213);
            this.btn_Done.Name = "btn_Done";
            this.btn_Done.Size = new System.Drawing.Size(75, 23);
            this.btn_Done.TabIndex = 105;
            this.btn_Done.Text = "Done";
            this.btn_Done.UseVisualStyleBackColor = true;
            this.btn_Done.Visible = false;
            this.btn_Done.Click += new System.EventHandler(this.btn_Done_Click);
            // 
            // MigrateWs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1056, 693);
            this.Controls.Add(this.gb_Server);
            this.Controls.Add(this.rtb_Progress);
            this.Controls.Add(this.gb_Migration);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.gb_Migration.ResumeLayout(false);
            this.gb_Migration.PerformLayout();
            this.gb_Server.ResumeLayout(false);
            this.gb_Server.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gb_Migration;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btn_NextToDetail;
        private System.Windows.Forms.Button btn_ConfirmationNext;
        private System.Windows.Forms.RichTextBox rtb_Confirmation;
        private System.Windows.Forms.Button btn_Step1Cancel;
        private System.Windows.Forms.ProgressBar Pb_Download;
        private System.Windows.Forms.RichTextBox rtb_Progress;
        private System.Windows.Forms.GroupBox gb_Server;
        private System.Windows.Forms.Label lbl_Error;
        private System.Windows.Forms.Button btn_ServerNext;
        private xWidgets.numericTextBox ntb_DsPort;
        private System.Windows.Forms.Label label2;
        private xWidgets.numericTextBox ntb_DbPort;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox tb_Url;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Button btn_Done;
    }
}
