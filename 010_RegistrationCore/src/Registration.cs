/*
 * Runs product registration in one of two ways, online or by phone, and reports the result through
 * the public success field. The constructor copies the header, company, product name and URL, and
 * also sets the product and company names on the static KeyValidator that every handler calls. On
 * load the form checks for a connection and shows either the online register button or the
 * validate button. Leaving the product code box checks the code and fills in a request ID. The
 * online path sends that ID to the register URL, while the phone path first checks a typed key and
 * then registers with it.
 */
using Allies.Security;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RegistrationCore
{
    public partial class Registration : Form
    {
        /// <summary>
        /// Set on load from the connection check and cleared by the phone button. It decides
        /// whether leaving the product code box shows the request ID and key fields.
        /// </summary>
        private bool connected;

        /// <summary>
        /// The caller reads this after the form closes. It ends true only when a RegisterProduct
        /// call in a click handler returns true, and the online handler sets it false on failure.
        /// </summary>
        public bool success;

        public string registrationHeader { get; set; }

        public string company { get; set; }

        public string productName { get; set; }

        public string registerURL { get; set; }

        public Registration(string Header, string Company, string ProductName, string RegisterURL)
        {
            this.InitializeComponent();
            this.registrationHeader = Header;
            this.company = Company;
            this.productName = ProductName;
            this.registerURL = RegisterURL;
            // KeyValidator is static, so these names must be set before any of its validation or
            // registration calls.
            KeyValidator.ProductName = this.productName;
            KeyValidator.CompanyName = this.company;
        }

        private void Register_OnLoad(object sender, EventArgs e)
        {
            this.btn_Validate.Visible = false;
            this.btn_Register.Visible = false;
            this.lbl_Feedback.Visible = false;
            this.lbl_Product.Visible = false;
            this.lbl_Header.Text = this.registrationHeader;
            this.lbl_RegistrationRequestID.Visible = false;
            this.tb_RegistrationRequestID.Visible = false;
            this.tb_RegistrationKey.Visible = false;
            this.lbl_RegistrationKey.Visible = false;
            // The branch taken here picks the path: online shows btn_Register, offline shows
            // btn_Validate.
            if (KeyValidator.isConnected())
            {
                this.lbl_RegType.Text = this.company + " has detected an Internet connection and will attempt to Register your\nProduct ON LINE.  Please enter your Product Code then select 'Register On-Line'.";
                this.lbl_RegType.ForeColor = Color.DarkGreen;
                this.lbl_RegType.Visible = true;
                this.connected = true;
                this.btn_Register.Visible = true;
            }
            else
            {
                this.lbl_RegType.Text = this.company + " has detected you do not have an Internet connection currently available.  You will need to\ncontact LIS Support to register your product:\n";
                this.lbl_RegType.ForeColor = Color.DarkRed;
                this.lbl_RegType.Visible = true;
                this.btn_Validate.Visible = true;
                this.connected = false;
            }
            this.tb_SerialNumber.Focus();
        }


        private void ProductCode_Leave(object sender, EventArgs e)
        {
            // The code is uppercased in the box before it is checked, so the text checked is the
            // same text Register_Click later sends.
            this.tb_SerialNumber.Text = this.tb_SerialNumber.Text.ToUpper();
            if (!KeyValidator.ValidateSerialNumber(this.tb_SerialNumber.Text))
            {
                MessageBox.Show(KeyValidator.ValidationError);
                return;
            }
            // A new request ID is made each time the box is left with a valid code. Online it
            // stays hidden but is still what Register_Click sends.
            this.tb_RegistrationRequestID.Text = KeyValidator.CreateRegistrationRequest();
            if (!this.connected)
            {
                this.lbl_RegistrationRequestID.Visible = true;
                this.tb_RegistrationRequestID.Visible = true;
                this.lbl_RegistrationKey.Visible = true;
                this.tb_RegistrationKey.Visible = true;
                this.btn_Validate.Visible = true;
                this.tb_RegistrationKey.Focus();
            }
        }

        private void RegistrationKey_Leave(object sender, EventArgs e)
        {
            // Only an uppercased copy is checked. The box itself is uppercased only when the key
            // is valid; otherwise it keeps the typed text and gets focus back.
            if (!KeyValidator.ValidateRegistrationKey(this.tb_RegistrationKey.Text.ToUpper()))
            {
                this.lbl_Feedback.Text = "You entered an invalid Registration Key\nPlease try again";
                this.lbl_Feedback.Visible = true;
                this.tb_RegistrationKey.Focus();
                return;
            }
            this.tb_RegistrationKey.Text = this.tb_RegistrationKey.Text.ToUpper();
        }

        private void Register_Click(object sender, EventArgs e)
        {
            // The online overload takes the request ID, the product code and registerURL. On
            // failure, KeyValidator.ValidationError supplies the message shown.
            if (!KeyValidator.RegisterProduct(this.tb_RegistrationRequestID.Text, this.tb_SerialNumber.Text, this.registerURL, "←!idtmp2th!→"))
            {
                this.lbl_Feedback.Text = KeyValidator.ValidationError;
                this.lbl_Feedback.Visible = true;
                this.success = false;
                return;
            }
            this.lbl_Feedback.Text = string.Format("Congratulations! Your product has been registered with {0}.", this.company);
            this.lbl_Feedback.Visible = true;
            this.btn_done.Visible = true;
            this.btn_Register.Visible = false;
            this.btn_RegisterByPhone.Visible = false;
            this.btn_Validate.Visible = false;
            this.success = true;
        }

        private void ValidateRegistration_Click(object sender, EventArgs e)
        {
            if (!KeyValidator.ValidateRegistrationKey(this.tb_RegistrationKey.Text.ToUpper()))
            {
                this.lbl_Feedback.Text = "Your entered Registration Key is not valid\nPlease try again";
                this.lbl_Feedback.Visible = true;
                return;
            }
            success = true;
            // The names are set again right before the offline call, so it uses this form's
            // values.
            KeyValidator.ProductName = this.productName;
            KeyValidator.CompanyName = this.company;
            // The phone path passes the uppercased key where the online path passes the request
            // ID, and it gives no URL.
            if (!KeyValidator.RegisterProduct(this.tb_RegistrationKey.Text.ToUpper(), this.tb_SerialNumber.Text, "←!idtmp2th!→"))
            {
                this.success = false;
                return;
            }
            this.lbl_Feedback.Text = string.Format("Congratulations! Your product has been registered with {0}.", this.company);
            this.lbl_Feedback.Visible = true;
            this.btn_done.Visible = true;
            this.btn_Register.Visible = false;
            this.btn_RegisterByPhone.Visible = false;
            this.btn_Validate.Visible = false;
            this.success = true;
        }

        private void Done_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void btn_RegisterByPhone_Click(object sender, EventArgs e)
        {
            // This moves to the phone path. With connected cleared, the next time the product code
            // box is left it shows the request ID and key fields.
            btn_Validate.Visible = true;
            this.btn_Register.Visible = false;
            this.connected = false;
            this.tb_SerialNumber.Focus();
        }
    }
}
