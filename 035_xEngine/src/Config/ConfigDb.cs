using System;
using System.Collections.Generic;
using xEngine.Framework.SQLite;

namespace xEngine.Framework
{
    /// <summary>
    /// The xEngine configuration database (xEngine.db): the machine's identity in table info, the
    /// engine's modules in table module and their settings in table param.
    /// </summary>
    public class ConfigDb : ConfigDbBase<ConfigDb>
    {
        protected ConfigDb(string dbPath) : base(dbPath)
        {
        }

        /// <summary>
        /// Modifies the UID of this system
        /// </summary>
        public void UpdateInfoGuid(Guid guid_)
        {
            UpdateInfo("xEngine_Uid", guid_);
        }

        /// <summary>
        /// The module of this name, or null.
        /// </summary>
        public xConfigModule ReadModule(string module_name_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                var read = conn.Query<xConfigModule>(@"Select * From module Where module_name = ?", module_name_);
                if (read.Count == 0) return null;
                return read[0];
            }
        }

        /// <summary>
        /// The parameters of the module instance that has the given type and subtype.
        /// </summary>
        public xParamDictionary ReadParams(string type_, string subtype_, string instance_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                var read = conn.Query<xConfigParam>(@"Select p.module_name, p.name, p.value
                        From param as p
                        Join module as m On m.module_name = p.module_name
                        Where m.module_type = ? And m.module_subtype = ? And m.module_name = ?", type_, subtype_, instance_);
                return new xParamDictionary(read.ToDictionaryLastDuplicateWins(m_log, key => key.name, val => val.value));
            }
        }

        public void InsertOrReplaceModule(xConfigModule module_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                conn.InsertOrReplace(module_);
            }
        }

        /// <summary>
        /// Insert or Update the parameters of a module
        /// </summary>
        public void InsertOrReplaceParams(xParamDictionary params_, string module_)
        {
            using (SQLiteConnection conn = new SQLiteConnection(m_dbPath, true))
            {
                foreach (KeyValuePair<string, string> p in params_)
                {
                    if (conn.Execute("Update param set value = ? Where module_name = ? And name = ?", p.Value, module_, p.Key) == 0)
                        conn.Insert(new xConfigParam { module_name = module_, name = p.Key, value = p.Value });
                }
            }
        }
    }
}
