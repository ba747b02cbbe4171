namespace xPortalInstallUI
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.Btn_Continue = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_URL = new System.Windows.Forms.TextBox();
            this.btn_Test = new System.Windows.Forms.Button();
            this.lbl_Test = new System.Windows.Forms.Label();
            this.Btn_Finish = new System.Windows.Forms.Button();
            this.Btn_Cancel = new System.Windows.Forms.Button();
            this.rtb_progress = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tb_Port = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(31, 88);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(404, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Welcome to the Configurtion Wizard for your xPortal Client";
            // 
            // Btn_Continue
            // 
            this.Btn_Continue.Location = new System.Drawing.Point(413, 388);
            this.Btn_Continue.Name = "Btn_Continue";
            this.Btn_Continue.Size = new System.Drawing.Size(75, 23);
            this.Btn_Continue.TabIndex = 5;
            this.Btn_Continue.Text = "Next";
            this.Btn_Continue.UseVisualStyleBackColor = true;
            this.Btn_Continue.Click += new System.EventHandler(this.Btn_Continue_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::xPortalInstallUI.Properties.Resources.xPortalHeader;
            this.pictureBox1.Location = new System.Drawing.Point(-1, 1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(500, 70);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(31, 111);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(364, 26);
            this.label2.TabIndex = 7;
            this.label2.Text = "This Client needs to know where to find your xLab xPortal Server.\r\nEnter the URL " +
    "(like www.mylab.example) or the IP Address of your xLab Server\r\n";
            // 
            // tb_URL
            // 
            this.tb_URL.Location = new System.Drawing.Point(34, 179);
            this.tb_URL.Name = "tb_URL";
            this.tb_URL.Size = new System.Drawing.Size(349, 20);
            this.tb_URL.TabIndex = 8;
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(389, 179);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(75, 23);
            this.btn_Test.TabIndex = 9;
            this.btn_Test.Text = "Test";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // lbl_Test
            // 
            this.lbl_Test.AutoSize = true;
            this.lbl_Test.Location = new System.Drawing.Point(31, 212);
            this.lbl_Test.Name = "lbl_Test";
            this.lbl_Test.Size = new System.Drawing.Size(61, 13);
            this.lbl_Test.TabIndex = 10;
            this.lbl_Test.Text = "Test Result";
            this.lbl_Test.Visible = false;
            // 
            // Btn_Finish
            // 
            this.Btn_Finish.Location = new System.Drawing.Point(413, 359);
            this.Btn_Finish.Name = "Btn_Finish";
            this.Btn_Finish.Size = new System.Drawing.Size(75, 23);
            this.Btn_Finish.TabIndex = 11;
            this.Btn_Finish.Text = "Finish";
            this.Btn_Finish.UseVisualStyleBackColor = true;
            this.Btn_Finish.Visible = false;
            this.Btn_Finish.Click += new System.EventHandler(this.Btn_Finish_Click);
            // 
            // Btn_Cancel
            // 
            this.Btn_Cancel.Location = new System.Drawing.Point(17, 388);
            this.Btn_Cancel.Name = "Btn_Cancel";
            this.Btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.Btn_Cancel.TabIndex = 12;
            this.Btn_Cancel.Text = "Cancel";
            this.Btn_Cancel.UseVisualStyleBackColor = true;
            this.Btn_Cancel.Click += new System.EventHandler(this.Btn_Cancel_Click);
            // 
            // rtb_progress
            // 
            this.rtb_progress.Location = new System.Drawing.Point(34, 239);
            this.rtb_progress.Name = "rtb_progress";
            this.rtb_progress.ReadOnly = true;
            this.rtb_progress.Size = new System.Drawing.Size(430, 96);
            this.rtb_progress.TabIndex = 13;
            this.rtb_progress.Text = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(31, 151);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Port Number";
            // 
            // tb_Port
            // 
            this.tb_Port.Location = new System.Drawing.Point(103, 148);
            this.tb_Port.Name = "tb_Port";
            this.tb_Port.Size = new System.Drawing.Size(100, 20);
            this.tb_Port.TabIndex = 15;
            this.tb_Port.Text = "10003";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 423);
            this.Controls.Add(this.tb_Port);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.rtb_progress);
            this.Controls.Add(this.Btn_Cancel);
            this.Controls.Add(this.Btn_Finish);
            this.Controls.Add(this.lbl_Test);
            this.Controls.Add(this.btn_Test);
            this.Controls.Add(this.tb_URL);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.Btn_Continue);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "xPortal Configuration Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Btn_Continue;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_URL;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.Label lbl_Test;
        private System.Windows.Forms.Button Btn_Finish;
        private System.Windows.Forms.Button Btn_Cancel;
        private System.Windows.Forms.RichTextBox rtb_progress;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tb_Port;
    }
}
