using System;

namespace xEngine.Framework
{
    /// <summary>
    /// The xEmr configuration database (xEmr.db): the machine's identity and the installed
    /// edition in table info.
    /// </summary>
    public class xEmrConfigDb : ConfigDbBase<xEmrConfigDb>
    {
        protected xEmrConfigDb(string dbPath) : base(dbPath)
        {
        }

        /// <summary>
        /// Modifies the UID of this system
        /// </summary>
        public void updateInfoGuid(Guid guid_)
        {
            UpdateInfo("xEmr_Uid", guid_);
        }

        /// <summary>
        /// Stores the installed edition (xEmr or xEmrPlus).
        /// </summary>
        public void updatexEmrModel(string model_)
        {
            UpdateInfo("xEmr_Model", model_);
        }
    }
}
