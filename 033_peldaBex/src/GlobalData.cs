using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;


namespace peldaBex
{

    /// <summary>
    /// A class to hold system global data.
    /// </summary>
    public class GlobalData
    {
        private static GlobalData instance;
        private static object syncroot = new Object();

        public int XLABELS = 1;

        private GlobalData()
        {
            initializeDefaults();
        }

        public static GlobalData Instance
        {
            get
            {
                // Creation happens inside the lock, so concurrent first calls still build only one
                // instance and run initializeDefaults once.
                lock (syncroot)
                {
                    if (instance == null)
                    {
                        instance = new GlobalData();
                    }

                    return instance;
                }
            }
        }
 
        /// <summary>
        /// The User name for the login user
        /// </summary>
        public string mUser { get; set; }
        /// <summary>
        /// Current User permissions
        /// </summary>
        public uint mPermission { get; set; }
        /// <summary>
        /// User ID
        /// </summary>
        public Int32 mUID { get; set; }
        /// <summary>
        /// Group ID
        /// </summary>
        public Int32 mGroup { get; set; }

        public DataTable mMenu { get; set; }

        /// <summary>
        /// Suggested Frm ID for opening after the Main module starts.  This field is used when 
        /// a module is called with multiple instances of forms that are opened with from a launcher.
        /// </summary>
        public Int32 mStartupID { get; set; }
        /// <summary>
        /// See mStartup
        /// </summary>
        public FormInfo targetFormInfo { get; set; }

        public String mWorklist { get; set; }

        /// <summary>
        /// Delegates to allow certain controls to gain access to the main and be able to 
        /// update status information.
        /// </summary>
        public Delegate_setstatus dSetStatus { get; set; }
        public Delegate_refreshStatus dRefreshStatus { get; set; }
        public Form main { get; set; }
        
        public String programDataPath { get; set; }
        public String applicationPath { get; set; }

        public System.Globalization.DateTimeFormatInfo DateTimeFormat { get; set; }
        
        public String xLabGUID { get; set; }
        public System.Guid xDSGuid { get; set; }
        
        public String xClientLabelPrinter { get; set; }
        public String xClientPrinter { get; set; }
        public Int32 xClientFlags { get; set; }

        public string importPath { get; set; }
        
        public Object oDSWorker { get; set; }
        public Object oDSWorkerThread { get; set; }
        public Object oOutWorker { get; set; }
        public Object oOutWorkerThread { get; set; }
        public Object oHeartbeat { get; set; }

        public Int32? Facility { get; set; }
        public Int32? Location { get; set; }


        #region Methods

        /// <summary>
        /// Loads the menu rows allowed for the current mGroup. If this runs before a group is set,
        /// the query uses the default of -1.
        /// </summary>
        public void setPermissions()
        {
            MySQLHelper mH = null;
            try
            {
                mH = new MySQLHelper();
                string sql = string.Format("Select x_menu From xgrptomenu Where x_grp={0}", mGroup);
                mMenu = mH.dtQuery(sql);
            }
            catch (Exception)
            {
                mMenu = null;
                throw;
            }
            finally
            {
                // The connection is closed whether or not the query succeeded, as long as the
                // helper was created.
                if (mH != null)
                    mH.Disconnect();
            }
        }
        #endregion

        private void initializeDefaults()
        {
            // The UID and group use -1 as the "no user logged in" marker, and permissions start
            // with no bits set.
            this.mUser = string.Empty;
            this.mPermission = 0;
            this.mUID = -1;
            this.mGroup = -1;
            mStartupID = -1;
            targetFormInfo = null;
            this.DateTimeFormat = new System.Globalization.DateTimeFormatInfo();
            this.importPath = String.Empty;
            // This default name is used until a different worklist is assigned.
            mWorklist = "Worklist";
        }
    }
}
