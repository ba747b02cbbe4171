/*
 * Holds one container record as plain settable properties: nullable ids, the collection date, flag
 * and user, the total and used volume, and an eStatus save state.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// A data transfer class for the container
    /// </summary>
    public class DContainerDto
    {
        public int? cont_idx { get; set; }
        public string cont_id { get; set; }
        public int? cont_sid { get; set; }
        public int? cont_contid { get; set; }
        public DateTime cont_dtcollected { get; set; }
        public bool cont_collected { get; set; }
        public int? cont_bycollected { get; set; }
        public decimal? cont_vol { get; set; }
        public decimal? cont_usedvol { get; set; }
        public eStatus Status { get; set; }
            
    }
  }
