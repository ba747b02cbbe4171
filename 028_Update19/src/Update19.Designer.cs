namespace Update19
{
    partial class Update19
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

        private void InitializeComponent()
        {
            this.gb_ImportCSV = new System.Windows.Forms.GroupBox();
            this.tb_Database = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btn_Done = new System.Windows.Forms.Button();
            this.rtb_Progress = new System.Windows.Forms.RichTextBox();
            this.btn_Import = new System.Windows.Forms.Button();
            this.btn_cvsBrowsw = new System.Windows.Forms.Button();
            this.tb_CSVPath = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.gb_ImportCSV.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_ImportCSV
            // 
            this.gb_ImportCSV.Controls.Add(this.tb_Database);
            this.gb_ImportCSV.Controls.Add(this.label1);
            this.gb_ImportCSV.Controls.Add(this.progressBar1);
            this.gb_ImportCSV.Controls.Add(this.btn_Done);
            this.gb_ImportCSV.Controls.Add(this.rtb_Progress);
            this.gb_ImportCSV.Controls.Add(this.btn_Import);
            this.gb_ImportCSV.Controls.Add(this.btn_cvsBrowsw);
            this.gb_ImportCSV.Controls.Add(this.tb_CSVPath);
            this.gb_ImportCSV.Controls.Add(this.label18);
            this.gb_ImportCSV.Location = new System.Drawing.Point(46, 25);
            this.gb_ImportCSV.Name = "gb_ImportCSV";
            this.gb_ImportCSV.Size = new System.Drawing.Size(950, 678);
            this.gb_ImportCSV.TabIndex = 75;
            this.gb_ImportCSV.TabStop = false;
            // 
            // tb_Database
            // 
            this.tb_Database.Location = new System.Drawing.Point(157, 47);
            this.tb_Database.Name = "tb_Database";
            this.tb_Database.Size = new System.Drawing.Size(135, 20);
            this.tb_Database.TabIndex = 79;
            this.tb_Database.Text = "xLab";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(98, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 78;
            this.label1.Text = "Database";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(6, 126);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(849, 23);
            this.progressBar1.TabIndex = 77;
            // 
            // btn_Done
            // 
            this.btn_Done.Location = new System.Drawing.Point(860, 126);
            this.btn_Done.Name = "btn_Done";
            this.btn_Done.Size = new System.Drawing.Size(75, 23);
            this.btn_Done.TabIndex = 6;
            this.btn_Done.Text = "Done";
            this.btn_Done.UseVisualStyleBackColor = true;
            this.btn_Done.Click += new System.EventHandler(this.btn_Done_Click);
            // 
            // rtb_Progress
            // 
            this.rtb_Progress.Location = new System.Drawing.Point(6, 155);
            this.rtb_Progress.Name = "rtb_Progress";
            this.rtb_Progress.Size = new System.Drawing.Size(923, 517);
            this.rtb_Progress.TabIndex = 5;
            this.rtb_Progress.Text = "";
            // 
            // btn_Import
            // 
            this.btn_Import.Location = new System.Drawing.Point(715, 19);
            this.btn_Import.Name = "btn_Import";
            this.btn_Import.Size = new System.Drawing.Size(75, 23);
            this.btn_Import.TabIndex = 3;
            this.btn_Import.Text = "Process";
            this.btn_Import.UseVisualStyleBackColor = true;
            this.btn_Import.Click += new System.EventHandler(this.btn_Import_Click);
            // 
            // btn_cvsBrowsw
            // 
            this.btn_cvsBrowsw.Location = new System.Drawing.Point(571, 19);
            this.btn_cvsBrowsw.Name = "btn_cvsBrowsw";
            this.btn_cvsBrowsw.Size = new System.Drawing.Size(75, 23);
            this.btn_cvsBrowsw.TabIndex = 2;
            this.btn_cvsBrowsw.Text = "Browse";
            this.btn_cvsBrowsw.UseVisualStyleBackColor = true;
            this.btn_cvsBrowsw.Click += new System.EventHandler(this.btn_cvsBrowsw_Click);
            // 
            // tb_CSVPath
            // 
            this.tb_CSVPath.Location = new System.Drawing.Point(157, 21);
            this.tb_CSVPath.Name = "tb_CSVPath";
            this.tb_CSVPath.Size = new System.Drawing.Size(408, 20);
            this.tb_CSVPath.TabIndex = 1;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(101, 24);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(50, 13);
            this.label18.TabIndex = 0;
            this.label18.Text = "CSV File:";
            // 
            // Update19
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Controls.Add(this.gb_ImportCSV);
            this.Name = "Update19";
            this.Text = "Form1";
            this.Shown += new System.EventHandler(this.Update19_Shown);
            this.gb_ImportCSV.ResumeLayout(false);
            this.gb_ImportCSV.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox gb_ImportCSV;
        private System.Windows.Forms.Button btn_Done;
        private System.Windows.Forms.RichTextBox rtb_Progress;
        private System.Windows.Forms.Button btn_Import;
        private System.Windows.Forms.Button btn_cvsBrowsw;
        private System.Windows.Forms.TextBox tb_CSVPath;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.TextBox tb_Database;
        private System.Windows.Forms.Label label1;
    }
}
