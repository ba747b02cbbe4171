namespace RegistrationCore
{
    partial class Registration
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
            this.btn_done = new System.Windows.Forms.Button();
            this.lbl_RegType = new System.Windows.Forms.Label();
            this.lbl_Feedback = new System.Windows.Forms.Label();
            this.lbl_Product = new System.Windows.Forms.Label();
            this.btn_Validate = new System.Windows.Forms.Button();
            this.btn_RegisterByPhone = new System.Windows.Forms.Button();
            this.lbl_RegistrationKey = new System.Windows.Forms.Label();
            this.tb_RegistrationKey = new System.Windows.Forms.TextBox();
            this.lbl_RegistrationRequestID = new System.Windows.Forms.Label();
            this.tb_RegistrationRequestID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btn_Register = new System.Windows.Forms.Button();
            this.tb_SerialNumber = new System.Windows.Forms.TextBox();
            this.lbl_Header = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btn_done
            // 
            this.btn_done.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_done.Location = new System.Drawing.Point(678, 23);
            this.btn_done.Name = "btn_done";
            this.btn_done.Size = new System.Drawing.Size(81, 28);
            this.btn_done.TabIndex = 27;
            this.btn_done.Text = "Done";
            this.btn_done.UseVisualStyleBackColor = true;
            this.btn_done.Visible = false;
            this.btn_done.Click += new System.EventHandler(this.Done_Click);
            // 
            // lbl_RegType
            // 
            this.lbl_RegType.AutoSize = true;
            this.lbl_RegType.BackColor = System.Drawing.Color.Transparent;
            this.lbl_RegType.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_RegType.Location = new System.Drawing.Point(15, 89);
            this.lbl_RegType.Name = "lbl_RegType";
            this.lbl_RegType.Size = new System.Drawing.Size(52, 16);
            this.lbl_RegType.TabIndex = 26;
            this.lbl_RegType.Text = "label3";
            this.lbl_RegType.Visible = false;
            // 
            // lbl_Feedback
            // 
            this.lbl_Feedback.AutoSize = true;
            this.lbl_Feedback.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Feedback.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Feedback.ForeColor = System.Drawing.Color.Red;
            this.lbl_Feedback.Location = new System.Drawing.Point(225, 251);
            this.lbl_Feedback.Name = "lbl_Feedback";
            this.lbl_Feedback.Size = new System.Drawing.Size(47, 15);
            this.lbl_Feedback.TabIndex = 25;
            this.lbl_Feedback.Text = "label3";
            this.lbl_Feedback.Visible = false;
            // 
            // lbl_Product
            // 
            this.lbl_Product.AutoSize = true;
            this.lbl_Product.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Product.ForeColor = System.Drawing.Color.LightCyan;
            this.lbl_Product.Location = new System.Drawing.Point(696, 222);
            this.lbl_Product.Name = "lbl_Product";
            this.lbl_Product.Size = new System.Drawing.Size(35, 13);
            this.lbl_Product.TabIndex = 24;
            this.lbl_Product.Text = "label3";
            this.lbl_Product.Visible = false;
            // 
            // btn_Validate
            // 
            this.btn_Validate.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Validate.Location = new System.Drawing.Point(343, 386);
            this.btn_Validate.Name = "btn_Validate";
            this.btn_Validate.Size = new System.Drawing.Size(157, 23);
            this.btn_Validate.TabIndex = 23;
            this.btn_Validate.Text = "Register Product";
            this.btn_Validate.UseVisualStyleBackColor = true;
            this.btn_Validate.Click += new System.EventHandler(this.ValidateRegistration_Click);
            // 
            // btn_RegisterByPhone
            // 
            this.btn_RegisterByPhone.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_RegisterByPhone.Location = new System.Drawing.Point(13, 386);
            this.btn_RegisterByPhone.Name = "btn_RegisterByPhone";
            this.btn_RegisterByPhone.Size = new System.Drawing.Size(143, 23);
            this.btn_RegisterByPhone.TabIndex = 22;
            this.btn_RegisterByPhone.Text = "Register by Phone";
            this.btn_RegisterByPhone.UseVisualStyleBackColor = true;
            this.btn_RegisterByPhone.Click += new System.EventHandler(this.btn_RegisterByPhone_Click);
            // 
            // lbl_RegistrationKey
            // 
            this.lbl_RegistrationKey.AutoSize = true;
            this.lbl_RegistrationKey.BackColor = System.Drawing.Color.Transparent;
            this.lbl_RegistrationKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_RegistrationKey.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lbl_RegistrationKey.Location = new System.Drawing.Point(29, 322);
            this.lbl_RegistrationKey.Name = "lbl_RegistrationKey";
            this.lbl_RegistrationKey.Size = new System.Drawing.Size(162, 13);
            this.lbl_RegistrationKey.TabIndex = 21;
            this.lbl_RegistrationKey.Text = "Enter your Registration Key";
            // 
            // tb_RegistrationKey
            // 
            this.tb_RegistrationKey.Location = new System.Drawing.Point(228, 319);
            this.tb_RegistrationKey.Name = "tb_RegistrationKey";
            this.tb_RegistrationKey.Size = new System.Drawing.Size(443, 20);
            this.tb_RegistrationKey.TabIndex = 20;
            this.tb_RegistrationKey.Leave += new System.EventHandler(this.RegistrationKey_Leave);
            // 
            // lbl_RegistrationRequestID
            // 
            this.lbl_RegistrationRequestID.AutoSize = true;
            this.lbl_RegistrationRequestID.BackColor = System.Drawing.Color.Transparent;
            this.lbl_RegistrationRequestID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_RegistrationRequestID.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lbl_RegistrationRequestID.Location = new System.Drawing.Point(17, 284);
            this.lbl_RegistrationRequestID.Name = "lbl_RegistrationRequestID";
            this.lbl_RegistrationRequestID.Size = new System.Drawing.Size(173, 13);
            this.lbl_RegistrationRequestID.TabIndex = 19;
            this.lbl_RegistrationRequestID.Text = "Your Reqistration Request ID";
            // 
            // tb_RegistrationRequestID
            // 
            this.tb_RegistrationRequestID.Location = new System.Drawing.Point(228, 281);
            this.tb_RegistrationRequestID.Name = "tb_RegistrationRequestID";
            this.tb_RegistrationRequestID.ReadOnly = true;
            this.tb_RegistrationRequestID.Size = new System.Drawing.Size(443, 20);
            this.tb_RegistrationRequestID.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label2.Location = new System.Drawing.Point(2, 222);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(188, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Please Enter your Product Code";
            // 
            // btn_Register
            // 
            this.btn_Register.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Register.Location = new System.Drawing.Point(645, 386);
            this.btn_Register.Name = "btn_Register";
            this.btn_Register.Size = new System.Drawing.Size(126, 23);
            this.btn_Register.TabIndex = 16;
            this.btn_Register.Text = "Register On Line";
            this.btn_Register.UseVisualStyleBackColor = true;
            this.btn_Register.Visible = false;
            this.btn_Register.Click += new System.EventHandler(this.Register_Click);
            // 
            // tb_SerialNumber
            // 
            this.tb_SerialNumber.Location = new System.Drawing.Point(228, 219);
            this.tb_SerialNumber.Name = "tb_SerialNumber";
            this.tb_SerialNumber.Size = new System.Drawing.Size(443, 20);
            this.tb_SerialNumber.TabIndex = 15;
            this.tb_SerialNumber.Leave += new System.EventHandler(this.ProductCode_Leave);
            // 
            // lbl_Header
            // 
            this.lbl_Header.AutoSize = true;
            this.lbl_Header.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Header.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Header.Location = new System.Drawing.Point(17, 54);
            this.lbl_Header.Name = "lbl_Header";
            this.lbl_Header.Size = new System.Drawing.Size(295, 17);
            this.lbl_Header.TabIndex = 14;
            this.lbl_Header.Text = "Welcome to Archive Export Registration";
            // 
            // Registration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.btn_done);
            this.Controls.Add(this.lbl_RegType);
            this.Controls.Add(this.lbl_Feedback);
            this.Controls.Add(this.lbl_Product);
            this.Controls.Add(this.btn_Validate);
            this.Controls.Add(this.btn_RegisterByPhone);
            this.Controls.Add(this.lbl_RegistrationKey);
            this.Controls.Add(this.tb_RegistrationKey);
            this.Controls.Add(this.lbl_RegistrationRequestID);
            this.Controls.Add(this.tb_RegistrationRequestID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btn_Register);
            this.Controls.Add(this.tb_SerialNumber);
            this.Controls.Add(this.lbl_Header);
            this.Name = "Registration";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Product Registration";
            this.Load += new System.EventHandler(this.Register_OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btn_done;
        private System.Windows.Forms.Label lbl_RegType;
        private System.Windows.Forms.Label lbl_Feedback;
        private System.Windows.Forms.Label lbl_Product;
        private System.Windows.Forms.Button btn_Validate;
        private System.Windows.Forms.Button btn_RegisterByPhone;
        private System.Windows.Forms.Label lbl_RegistrationKey;
        private System.Windows.Forms.TextBox tb_RegistrationKey;
        private System.Windows.Forms.Label lbl_RegistrationRequestID;
        private System.Windows.Forms.TextBox tb_RegistrationRequestID;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_Register;
        private System.Windows.Forms.TextBox tb_SerialNumber;
        private System.Windows.Forms.Label lbl_Header;
    }
}
