/*
 * Lets the user choose fax recipients from a checked list or type a single number, and pick a
 * priority. When the form closes, the result is left in the public fields chosenPhoneNumber and
 * priority.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;
using System.Windows.Forms;
using System.IO.Ports;


namespace peldaBex
{
    /// <summary>
    /// Custome dialog box to list receipents, priority, and faxNumber
    /// </summary>
    public partial class FaxReportDialog : Form
    {
        

        /// <summary>
        /// Filled only by OK and emptied by Cancel, so an empty list after the form closes means
        /// nothing was chosen.
        /// </summary>
        public List<string> chosenPhoneNumber = new List<string>();
        /// <summary>
        /// Holds the list given to SetFaxList; the numbers are read back from the checked list's
        /// text, not from this field.
        /// </summary>
        public List<FaxDialogItem> faxList;
        public kvPriority priority;
               
        
        public FaxReportDialog()
        {
            InitializeComponent();
            cb_Priority.Items.Clear();
            cb_Priority.Items.Add(Enum.GetName(typeof(kvPriority),kvPriority.Lowest));
            cb_Priority.Items.Add(Enum.GetName(typeof(kvPriority),kvPriority.Low));
            cb_Priority.Items.Add(Enum.GetName(typeof(kvPriority),kvPriority.Medium));
            cb_Priority.Items.Add(Enum.GetName(typeof(kvPriority), kvPriority.High));
            // Index 3 is the fourth item added above, so High is preselected.
            cb_Priority.SelectedIndex = 3;
            mtb_Phone.Text = string.Empty;
           
        }

        public void SetFaxList(List<FaxDialogItem> list)
        {
            faxList = list;
            cbl_ToFax.Items.Clear();
            foreach (FaxDialogItem item in list)
            {
                // The "number | name" text is what btn_OK_Click splits on '|' to recover the
                // number.
                string toFaxItem = item.faxNumber + " | " + item.faxName;
                cbl_ToFax.Items.Add(toFaxItem);
            }

        }
        /// <summary>
        /// Returns the typed digits without the mask's literals and prompts, then switches the
        /// format back so the box keeps showing them. For example, "(123) 456-7890" gives
        /// "1234567890", and an untouched box gives "".
        /// </summary>
        private string mtbNoPrompts(MaskedTextBox mtb)
        {
            mtb.TextMaskFormat = MaskFormat.ExcludePromptAndLiterals;
            string result = mtb.Text;
            mtb.TextMaskFormat = MaskFormat.IncludePromptAndLiterals;
            return result;
        
                

        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Verify the user has done something to select the fax number
            if (cbl_ToFax.CheckedItems.Count == 0 && mtbNoPrompts(mtb_Phone) == string.Empty)
            {
                lbl_Error.Visible = true;
                return;
            }

            // now get any checked receipents
            if (cbl_ToFax.CheckedItems.Count > 0)
            {
                foreach (object obj in cbl_ToFax.CheckedItems)
                {
                    // The text before the first '|' is the number; for "111 | Main", Trim gives
                    // "111".
                    string[] arr = obj.ToString().Split('|');
                    string faxNum = arr[0].Trim();
                    chosenPhoneNumber.Add(faxNum);
                    
                }
            }
            else
            {
                // The typed number is added without its mask literals and prompt characters, as in
                // the check above.
                chosenPhoneNumber.Add(mtbNoPrompts(mtb_Phone));
            }

            // next check the priority setting
            Enum.TryParse((string)cb_Priority.SelectedItem, out priority);

            // so receipents chosen are now in the list
            this.Close();

        }

        /// <summary>
        /// Clearing the list means the caller sees no recipients after Cancel.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            chosenPhoneNumber.Clear();
            this.Close();
        }

        /// <summary>
        /// Hides the error message when the text changes, in the same way as the two handlers
        /// below.
        /// </summary>
        private void tb_Phone_TextChanged(object sender, EventArgs e)
        {
            lbl_Error.Visible = false;
        }

        private void cbl_ToFax_SelectedIndexChanged(object sender, EventArgs e)
        {

            lbl_Error.Visible = false;
        }

        private void mtb_Phone_TextChanged(object sender, EventArgs e)
        {
            lbl_Error.Visible = false;
        }

       
    }
}
