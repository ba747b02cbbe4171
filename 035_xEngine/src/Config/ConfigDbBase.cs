using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using xEngine.Framework.SQLite;

namespace xEngine.Framework
{
    /// <summary>
    /// A configuration database: one SQLite file per product, opened once per process through
    /// OpenInstance and reached afterwards through Instance. Its info table (name, value,
    /// description) is read into Info when it is opened.
    /// </summary>
    public abstract class ConfigDbBase<T> : IProvideLoggerContext where T : ConfigDbBase<T>
    {
        private static object syncRoot = new object();

        private static T instance = null;

        protected ILogger m_log;

        protected string m_dbPath;

        protected ConfigDbBase(string dbPath)
        {
            this.m_log = new Logger(this);

            this.m_dbPath = Path.GetFullPath(dbPath);

            ReadDb();
        }

        ///<summary>
        /// Get the static instance of the configuration.
        ///</summary>
        public static T Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        throw (new System.Exception("Must call " + typeof(T).Name + ".OpenInstance() first"));
                    return instance;
                }
            }
        }

        ///<summary>
        /// Open the Configuration database; throws if it does not exist or is already open.
        /// </summary>
        public static T OpenInstance(string dbPath)
        {
            lock (syncRoot)
            {
                if (instance != null)
                    throw (new System.Exception("Config DB instance already created"));

                try
                {
                    instance = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                           null, new object[] { dbPath }, null);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                return instance;
            }
        }

        /// <summary>
        /// Parameters field
        /// </summary>
        public xParamDictionary Info { get; private set; }

        public string DatabaseDir { get { return Path.GetDirectoryName(m_dbPath); } }

        public string DataBasePath { get { return m_dbPath; } }

        private void ReadDb()
        {
            if (!File.Exists(m_dbPath))
            {
                m_log.Error("Configuration database doesn't exist in " + m_dbPath);
                throw new System.Exception("Unable to find configuration database, see log for more information");
            }
            m_log.Info("Found configuration database in " + m_dbPath);
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                Info = new xParamDictionary(conn.Table<xConfigInfo>().ToDictionaryLastDuplicateWins(m_log, key => key.name,
                                                    val => val.value));
            }
        }

        /// <summary>
        /// Sets the value of one row of the info table.
        /// </summary>
        protected void UpdateInfo(string name_, object value_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                conn.Execute("Update Info set value = ? Where name = ?", value_, name_);
            }
        }

        string IProvideLoggerContext.CallerName => typeof(T).Name;

        string IProvideLoggerContext.LogDirectory => "xEngine";

        LL IProvideLoggerContext.MaxLogLevel => LL.Info;
    }
}
