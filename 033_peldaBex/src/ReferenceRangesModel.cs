/*
 * Holds one reference-range row per ReferenceRangesDto and fills a ReferenceRangeModel's lDto list
 * from a DataTable, one DTO per row marked eStatus.Existing. The refrng_rsid field ties each range
 * to a result's rs_id, and the results code uses it, together with sex, species and device, to
 * pick the ranges for a result.
 */
using System.Data;
using MySqlClient;
using xWidgets;
using xEngine.Framework;

namespace peldaBex {
    public class ReferenceRangesDto {
        public int? refrng_id { get; set; } = null;
        public int? refrng_rsid { get; set; } = null;
        public string refrng_sex { get; set; } = string.Empty;
        public decimal? refrng_criticallow { get; set; } = null;
        public decimal? refrng_criticalhigh { get; set; } = null;
        /// <summary>
        /// Used as the sort key when ranges are read for a result; a null value sorts ahead of any
        /// number.
        /// </summary>
        public int? refrng_agelow { get; set; } = null;
        public int? refrng_agehigh { get; set; } = null;
        public decimal? refrng_low { get; set; } = null;
        public decimal? refrng_high { get; set; } = null;
        public int? refrng_species { get; set; } = null;
        public eStatus Status { get; set; }
        public int? refrng_dev { get; set; } = null;
        public string agelow { get; set; } = string.Empty;
        public string agehigh { get; set; } = string.Empty;
        /// <summary>
        /// Returns a new DTO with every property copied one by one; all are value types or strings,
        /// so the copy shares no mutable state with the source.
        /// </summary>
        public ReferenceRangesDto Clone() {
            var retdto = new ReferenceRangesDto() {
                refrng_agehigh = this.refrng_agehigh,
                refrng_agelow = this.refrng_agelow,
                refrng_criticalhigh = this.refrng_criticalhigh,
                refrng_criticallow = this.refrng_criticallow,
                refrng_high = this.refrng_high,
                refrng_id = this.refrng_id,
                refrng_low = this.refrng_low,
                refrng_rsid = this.refrng_rsid,
                refrng_sex = this.refrng_sex,
                refrng_species = this.refrng_species,
                agelow = this.agelow,
                agehigh = this.agehigh,
                refrng_dev = this.refrng_dev,
                Status = this.Status
            };
            return retdto; 
        }
    }

    public static class ReferenceRangeModelExtensions {
        /// <summary>
        /// Appends to lDto without clearing it, so calling Init twice on the same model adds each
        /// row twice; agelow and agehigh are not read from the row and keep their empty defaults.
        /// </summary>
        public static void Init(this ReferenceRangeModel model_, DataTable dt_) {
            foreach (DataRow dr in dt_.Rows) {
                model_.lDto.Add(new ReferenceRangesDto() {
                    refrng_agehigh = dr.ToInt("refrng_agehigh",true),
                    refrng_agelow = dr.ToInt("refrng_agelow",true),
                    refrng_criticalhigh = dr.ToDecimal("refrng_criticalhigh"),
                    refrng_criticallow = dr.ToDecimal("refrng_criticallow"),
                    refrng_high = dr.ToDecimal("refrng_high"),
                    refrng_id = dr.ToInt("refrng_id",true),
                    refrng_low = dr.ToDecimal("refrng_low"),
                    refrng_rsid = dr.ToInt("refrng_rsid",true),
                    refrng_sex = dr.ToDbString("refrng_sex"),
                    refrng_species = dr.ToInt("refrng_species",true),
                    refrng_dev = dr.ToInt("refrng_dev",true),
                    Status = eStatus.Existing
                });
            }
        }
    }
}
