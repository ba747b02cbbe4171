/*
 * Carries panel columns and the panel's linked tests between the database and PanelModel; the
 * Status on each object tells the save code whether to insert, update or delete it.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    public class PanelDto
    {
        public int? pan_id { get; set; }
        public string pan_code { get; set; } = string.Empty;
        public string pan_name { get; set; } = string.Empty;
        public string pan_uid { get; set; } = string.Empty;
        public string pan_loinc { get; set; } = string.Empty;
        public string pan_cpt { get; set; } = string.Empty;
        public int? facility { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }
        public List<PanelTestDto> testlist = new List<PanelTestDto>();//these are the permanant tests for this panel...

    }

    public class PanelTestDto
    {
        /// <summary>
        /// Add or Delete here drives link-row inserts and deletes when the owning panel is saved as
        /// Dirty.
        /// </summary>
        public eStatus Status;
        public int? ts_id { get; set; }
        public string ts_code { get; set; }
        public string ts_name { get; set; }
    }
}
