/*
 * Describes one row of the versions table; VersionType's two constants tell a database entry from
 * a workstation entry in ver_type, and ver_dt defaults to the DTO's creation time.
 */
using System;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    public class VersionType
    {
        public const int Database = 0;
        public const int Workstation = 1;
    }

    public class VersionDto
    {
        public int ver_type { get; set; }
        public DateTime ver_dt { get; set; } = DateTime.Now;
        public string ver_who { get; set; } = string.Empty;
        public string ver_major { get; set; } = string.Empty;
        public string ver_minor { get; set; } = string.Empty;
        public string ver_build { get; set; } = string.Empty;
        public string ver_revision { get; set; } = string.Empty;
    }
}
