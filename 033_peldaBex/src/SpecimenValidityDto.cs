/*
 * Defines a specimen validity rule, which ties a result to a list of interpretations, each a
 * numeric range with a comment. It also defines the Init extension that rebuilds these rules from
 * a joined query. Init expects one row per rule and interpretation pair and folds those rows back
 * into one dto per rule.
 */
using MySqlClient;
using static QSEnv;
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class SpecimenValidityDto
    {
        public int? dsv_idx { get; set; }
        public int? dsv_rsid { get; set; }
        public string ResultCode { get; set; } = string.Empty;
        public string ResultName { get; set; } = string.Empty;
        /// <summary>
        /// Stays MaxValue until Init sets it from the row's lastmodified column.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.MaxValue;
        public eStatus Status { get; set; }
        /// <summary>
        /// Filled by Init from the joined rows and written to the database by
        /// SpecimenValidityModel.InsertOrUpdate.
        /// </summary>
        public List<SpecimenValidityInterp> Interpretation = new List<SpecimenValidityInterp>();
    }

    public class SpecimenValidityInterp
    {
        public int? dsvi_idx { get; set; }
        public int? dsvi_dsv_idx { get; set; }
        /// <summary>
        /// The low and high ends of the range this interpretation covers; either may be null.
        /// </summary>
        public decimal? dsvi_rnglow { get; set; }
        public decimal? dsvi_rnghigh { get; set; }
        public string dsvi_comment { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }

    public static class SpecimenValidityModelExtensions
    {
        public static void Init(this SpecimenValidityModel model_, DataTable dt_)
        {
            // Looks up only the rules built earlier in this call, by dsv_idx; dtos already in
            // model_.lDto before the call are not in it and are never matched.
            var byIdx = new Dictionary<int, SpecimenValidityDto>();
            foreach (DataRow dr in dt_.Rows)
            {
                // A rule joined to several interpretation rows is made once,
                // and each row adds its interpretation to that rule.
                int? idx = dr.ToInt("dsv_idx");
                SpecimenValidityDto existing = null;
                // A row with a null dsv_idx is never looked up or stored, so each such row makes a
                // rule of its own.
                if (idx.HasValue)
                    byIdx.TryGetValue(idx.Value, out existing);
                if (existing != null)
                {
                    model_.Dto = existing;
                }
                else
                {
                    model_.Dto = new SpecimenValidityDto
                    {
                        dsv_idx = dr.ToInt("dsv_idx"),
                        dsv_rsid = dr.ToInt("dsv_rsid"),
                        ResultCode = dr.ToDbString("ResultCode"),
                        ResultName = dr.ToDbString("ResultName"),
                        lastmodified = dr.ToDbDateTime("lastmodified"),
                        Status = eStatus.Existing
                    };
                    model_.lDto.Add(model_.Dto);
                    if (idx.HasValue)
                        byIdx[idx.Value] = model_.Dto;
                }
                // With a left join, a rule that has no interpretation still yields one row, so it
                // gets one interpretation built from that row's empty join columns. Example: rows
                // (rule 5, interp 10), (5, 11) and (7, none) give rule 5 two interpretations and
                // rule 7 one empty one.
                model_.Dto.Interpretation.Add(new SpecimenValidityInterp
                {
                    dsvi_idx = dr.ToInt("dsvi_idx"),
                    dsvi_dsv_idx = dr.ToInt("dsvi_dsv_idx"),
                    dsvi_rnglow = dr.ToDecimal("dsvi_rnglow"),
                    dsvi_rnghigh = dr.ToDecimal("dsvi_rnghigh"),
                    dsvi_comment = dr.ToDbString("dsvi_comment")
                });
                // The dto of the last row is also left in model_.Dto.
            }
        }
    }
}
