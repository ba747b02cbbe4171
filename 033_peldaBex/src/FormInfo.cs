using System;
using System.Windows.Forms;

namespace peldaBex
{
    /// <summary>
    /// FormInfo
    /// </summary>
    #region FormInfo

    /// <summary>
    /// Form Object Type
    /// </summary>
    public enum FORMTYPE { Unidentified, MDI, PATIENT_REGISTRATION, SAMPLE_ENTRY }
    
    /// <summary>
    /// This class is here to hold info about the form
    /// pased as information external from the control.
    /// </summary>
    public class FormInfo
    {
        /// <summary>
        /// This is the id of the specific form to open, as opposed to formType, which gives only
        /// its kind.
        /// </summary>
        public int FormID;              /* ID that specifies a unique from to open */
        public string formType;          /* type of form */
        public Control form;            /* form object for reference */
        public Form newform;            /* should be open form for data entry */
        /// <summary>
        /// Both args are nullable, so an absent patient argument can be told apart from zero.
        /// </summary>
        public Int32? arg1;                 /* patient form creation args */
        public Int32? arg2;
        public string formname;

        #region Constructors

        public FormInfo()
        {
        }

        #endregion
    }
    #endregion
}
