/*
 * Plain data holders: one cups row with its child ctests and cresults lists, and the per-result
 * composite status that CupModel.CupResultCompositStatus produces.
 */
using System;
using System.Collections.Generic;

namespace peldaBex
{
    public class CupDto
    {
        /// <summary>
        /// Save state. CupModel's save methods branch on it and set it to Existing after a
        /// successful insert or update.
        /// </summary>
        public eStatus Status;
        public int? cup_idx { get; set; }
        public int? cup_sid { get; set; }
        public int? cup_container { get; set; }
        public string cup_id { get; set; }
        public string cup_seq { get; set; }
        public string cup_traycup { get; set; }
        public int? cup_wid { get; set; }
        public DateTime cup_dtcollected { get; set; }
        public bool cup_collected { get; set; }
        public string cup_status { get; set; }
        public int? cup_stype { get; set; }
        public string res_composit { get; set; }
        public int? cup_referenceby { get; set; }
        public int? cup_instrument { get; set; }
        /// <summary>
        /// The child lists start empty, not null. CupModel.FromQuery fills them from the joined
        /// rows of the same query.
        /// </summary>
        public List<CresultsDto> crlist = new List<CresultsDto>();
        public List<CtestsDto> ctlist = new List<CtestsDto>();
    }
    public class ResultCompositStatus
    {
        public int? cr_rsid { get; set; }
        /// <summary>
        /// Holds the raw value of the first 'S' result when the composite status is S, and stays
        /// empty otherwise.
        /// </summary>
        public string value { get; set; } // comma separated List of status 
        public string CompositStatus { get; set; }
    }
}
