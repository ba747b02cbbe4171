/*
 * Caches the resulttypesstatic table in the static Persistent list and offers lookups and a combo
 * box over it. ReadPersistent reloads the whole table on every call through the Init extension,
 * which maps each row to a ResultTypeDto. FromId and FromDataRow then search that cache. The
 * static sentinel dtos, with negative ids, stand for choices such as Select in combo boxes.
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
    public class ResultTypeDto
    {
        /// <summary>
        /// The sentinels carry the negative ids -1 to -4 so they can sit in the same bound lists as
        /// real rows; MakeCbOptions uses Select by default.
        /// </summary>
        public static ResultTypeDto Select = new ResultTypeDto { rts_id = -2, rts_code = ModelBs.FromType(eBsAdditions.eSelect), rts_name = "Select Result Type" };
        public static ResultTypeDto New = new ResultTypeDto { rts_id = -1, rts_code = ModelBs.FromType(eBsAdditions.eNew), rts_name = "New Result Type" };
        public static ResultTypeDto Default = new ResultTypeDto { rts_id = -3, rts_code = ModelBs.FromType(eBsAdditions.eDefault), rts_name = "Default Result Type" };
        public static ResultTypeDto None = new ResultTypeDto { rts_id = -4, rts_code = ModelBs.FromType(eBsAdditions.eNone), rts_name = "" };
        public int? rts_id { get; set; }
        public string rts_code { get; set; } = string.Empty;
        public string rts_name { get; set; } = string.Empty;
        public bool rts_enabled { get; set; }
    }

    public static class ResultTypeModelExtensions
    {
        /// <summary>
        /// Appends one dto per row to model_.lDto without clearing it first, so calling Init twice
        /// on one model lists each row twice.
        /// </summary>
        public static void Init(this ResultTypeModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new ResultTypeDto
                {
                    rts_id = dr.ToInt("rts_id"),
                    rts_code = dr.ToDbString("rts_code"),
                    rts_name = dr.ToDbString("rts_name"),
                    rts_enabled = dr.ToBool("rts_enabled")
                });
            }
        }
    }

    public class ResultTypeModel
    {
        public ResultTypeDto Dto { get; set; }
        public List<ResultTypeDto> lDto { get; set; } = new List<ResultTypeDto>();
        public static List<ResultTypeDto> Persistent = new List<ResultTypeDto>();
        public static List<ResultTypeDto> ReadPersistent()
        {
            try
            {
                using (var dbSQL = new MySqlClientProxy())
                {
                    var model = new ResultTypeModel();
                    // The cache is cleared before the query, so if the query throws, the cache
                    // stays empty and an empty list is returned.
                    Persistent.Clear();
                    var dt = dbSQL.DtQuery("SELECT * FROM resulttypesstatic");
                    model.Init(dt);
                    // Persistent becomes the model's own list, and that same list is returned, so
                    // a caller that changes the returned list changes the cache.
                    Persistent = model.lDto;
                    return Persistent;
                }
            }
            catch (Exception ex)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "ResultTypeModel-Persistent", ex.Message);
                return new List<ResultTypeDto>();
            }
        }
        /// <summary>
        /// Returns the rts_code of the first cached dto with this id, or an empty string when the
        /// id is not in the cache.
        /// </summary>
        public static string FromId(int? id_)
        {
            ResultTypeDto dto = Persistent.Find(p => p.rts_id == id_);
            if (dto == null)
            {
                return string.Empty;
            }
            return dto.rts_code;
        }
        /// <summary>
        /// Returns the cached dto whose rts_id equals the row's rts_id column, or null.
        /// </summary>
        public static ResultTypeDto FromDataRow(DataRow dr)
        {
            ResultTypeDto dto = Persistent.Find(p => p.rts_id == dr.ToInt("rts_id"));
            return dto;
        }
        public static ExCb MakeCbOptions(
            int? facility,
            string DisplayMember = "",
            string DropDownColumns = "",
            string DropDownColumnsHeaders = "",
            List<ResultTypeDto> opts = null)
        {
            ExCb cb = new ExCb
            {
                DisplayMember = "rts_name",
                ValueMember = "rts_id",
                DropDownColumns = "rts_code,rts_name",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "facility",
                FacilityId = facility
            };
            // Uses the same option rules as the flag combo: the Select sentinel when opts is null,
            // otherwise the ids of opts, none of which may be null.
            if (opts == null)
            {
                cb.Opts = new List<int> { ResultTypeDto.Select.rts_id.Value };
                cb.Bs = ModelBs.MakeBs(Persistent, new List<ResultTypeDto> { ResultTypeDto.Select });
            }
            else
            {
                var lOpts = new List<int>();
                foreach (var o in opts)
                {
                    lOpts.Add(o.rts_id.Value);
                }
                cb.Opts = lOpts;
                cb.Bs = ModelBs.MakeBs(Persistent, opts);
            }
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                cb.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                cb.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return cb;
        }
    }
}
