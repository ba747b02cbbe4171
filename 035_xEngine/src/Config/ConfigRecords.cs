using System;
using SQLite;

namespace xEngine.Framework
{
    /// <summary>
    /// A row of a configuration database's info table.
    /// </summary>
    [Table("info")]
    public class xConfigInfo
    {
        [PrimaryKey]
        public string name { get; set; }
        public string value { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// An xEngine module (or connector) instance: its name, identity, type and subtype.
    /// </summary>
    [Table("module")]
    public class xConfigModule
    {
        [PrimaryKey]
        public string module_name { get; set; }
        public Guid module_uid { get; set; }
        public string module_type { get; set; }
        public string module_subtype { get; set; }
    }

    /// <summary>
    /// One named setting of an xEngine module.
    /// </summary>
    [Table("param")]
    public class xConfigParam
    {
        public string module_name { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }
}
