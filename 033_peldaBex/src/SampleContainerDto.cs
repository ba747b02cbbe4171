/*
 * Holds one row of the container table, with dates defaulting to DateTime.MinValue and a Status
 * that tells SampleContainerModel whether to insert, update or delete it. The guid is set when a
 * container is built in memory and is not among the columns SampleContainerModel writes.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
    public class SampleContainerDto
    {
        public string cont_id { get; set; } = string.Empty;
        public int? cont_idx { get; set; }
        public int? cont_sid { get; set; }
        public int? cont_contid { get; set; }
        public DateTime cont_dtcollected { get; set; } = DateTime.MinValue;
        public bool cont_collected { get; set; }
        public int? cont_bycollected { get; set; }
        public decimal? cont_vol { get; set; }
        public decimal? cont_usedvol { get; set; }
        public DateTime cont_dtordered { get; set; } = DateTime.MinValue;
        public DateTime cont_dtreceived { get; set; } = DateTime.MinValue;
        public int? cont_receivedby { get; set; }
        public int? cont_orderedby { get; set; }
        public eStatus Status { get; set; }
        public string guid { get; set; } = string.Empty;
    }
}
