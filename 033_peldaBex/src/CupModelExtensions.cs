/*
 * Helpers that map cups rows into a CupModel, plus the data holders for ctests and cresults rows.
 * Each CupDto built here is marked Existing, so a later save skips it unless its status is
 * changed. CresultsDto also carries display fields and a result-data object that are not saved
 * with the row.
 */
using System;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public static class CupModelExtensions
    {
        /// <summary>
        /// Builds one CupDto from a row, stores it in model.Dto, and returns it. The column mapping
        /// is the same one CupModel uses when reading.
        /// </summary>
        public static CupDto Init(CupModel model, DataRow dr_)
        {
            model.Dto = new CupDto()
            {
                cup_idx = dr_.ToInt("cup_idx"),
                cup_sid = dr_.ToInt("cup_sid"),
                cup_container = dr_.ToInt("cup_container"),
                cup_id = dr_.ToDbString("cup_id"),
                cup_seq = dr_.ToDbString("cup_seq"),
                cup_traycup = dr_.ToDbString("cup_traycup"),
                cup_wid = dr_.ToInt("cup_wid"),
                cup_dtcollected = dr_.DbToDateTime("cup_dtcollected"),
                cup_collected = dr_.ToBool("cup_collected"),
                cup_status = dr_.ToDbString("cup_status"),
                cup_stype = dr_.ToInt("cup_stype"),
                res_composit = dr_.ToDbString("res_composit"),
                cup_referenceby = dr_.ToInt("cup_referenceby"),
                cup_instrument = dr_.ToInt("cup_instrument"),
                Status = eStatus.Existing,
            };
            return model.Dto;
        }

        /// <summary>
        /// Appends one CupDto per row to model.lDto without clearing it or removing duplicates.
        /// Joined rows that repeat a cup would add it more than once.
        /// </summary>
        public static void Init(CupModel model, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model.lDto.Add(new CupDto()
                {
                    cup_idx = dr.ToInt("cup_idx"),
                    cup_sid = dr.ToInt("cup_sid"),
                    cup_container = dr.ToInt("cup_container"),
                    cup_id = dr.ToDbString("cup_id"),
                    cup_seq = dr.ToDbString("cup_seq"),
                    cup_traycup = dr.ToDbString("cup_traycup"),
                    cup_wid = dr.ToInt("cup_wid"),
                    cup_dtcollected = dr.DbToDateTime("cup_dtcollected"),
                    cup_collected = dr.ToBool("cup_collected"),
                    cup_status = dr.ToDbString("cup_status"),
                    cup_stype = dr.ToInt("cup_stype"), 
                    res_composit = dr.ToDbString("res_composit"),
                    cup_referenceby = dr.ToInt("cup_referenceby"),
                    cup_instrument = dr.ToInt("cup_instrument"),
                    Status = eStatus.Existing
                });
            }
        }

        public static void CrInit(CupModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
            }
        }
    }
    /// <summary>
    /// One ctests row. ct_cup links to cups.cup_idx and ct_oid links to the test's order. Both are
    /// filled in by CupModel's save methods before insert.
    /// </summary>
    public class CtestsDto
    {
        /// <summary>
        /// Drives CupModel's ctests save: New inserts and Dirty updates.
        /// </summary>
        public eStatus Status;
        public int? ct_idx { get; set; }
        public int? ct_tsid { get; set; }
        public int? ct_oid { get; set; }
        public int? ct_cup { get; set; }
        public string ct_dwn { get; set; }
        public string ct_status { get; set; }
        public int? ct_wid { get; set; }
        /// <summary>
        /// Not nullable. A test that has not been downloaded carries DateTime.MinValue.
        /// </summary>
        public DateTime ct_dtdwn { get; set; }
    }
    /// <summary>
    /// One cresults row, plus display fields (rs_type, rs_name, rs_code) and resultdata. These are
    /// filled when reading and are not part of the saved columns.
    /// </summary>
    public class CresultsDto
    {
        public eStatus Status;
        public int? cr_idx { get; set; }
        public int? cr_cup { get; set; }
        public int? cr_rid { get; set; }
        public string cr_status { get; set; }
        public string cr_dwn { get; set; }
        public int? cr_rsid { get; set; }
        public string cr_rstatus { get; set; }
        public int? cr_wid { get; set; }
        public string cr_comment { get; set; }
        public string cr_refrng { get; set; }
        public string cr_resflag { get; set; }
        public string cr_units { get; set; }
        public int? cr_ctest { get; set; }
        public string cr_raw { get; set; }
        /// <summary>
        /// ReadCupsToDownload looks for '0001-01-01 00:00:00' here, the MySQL text of
        /// DateTime.MinValue, meaning the result has not been downloaded.
        /// </summary>
        public DateTime cr_dtdwn { get; set; }
        public bool cr_resultrequired { get; set; }
        public int? rs_type { get; set; }
        public string rs_name { get; set; }
        public string rs_code { get; set; }
        /// <summary>
        /// Starts as a new object, so Clone can call resultdata.Clone unless the field has been set
        /// to null.
        /// </summary>
        public DResultDto resultdata = new DResultDto();

        /// <summary>
        /// Reads only from other_, not from this instance. The copy gets a null cr_idx and New
        /// status, so saving it inserts a new cresults row instead of updating the source row.
        /// </summary>
        public CresultsDto Clone(CresultsDto other_)
        {
            return new CresultsDto()
            {
                cr_idx = null,
                cr_cup = other_.cr_cup,
                cr_rid = other_.cr_rid,
                cr_status = other_.cr_status,
                cr_dwn = other_.cr_dwn,
                cr_rsid = other_.cr_rsid,
                cr_rstatus = other_.cr_rstatus,
                cr_wid = other_.cr_wid,
                cr_comment = other_.cr_comment,
                cr_refrng = other_.cr_refrng,
                cr_resflag = other_.cr_resflag,
                cr_units = other_.cr_units,
                cr_ctest = other_.cr_ctest,
                cr_raw = other_.cr_raw,
                cr_dtdwn = other_.cr_dtdwn,
                cr_resultrequired = other_.cr_resultrequired,
                rs_type = other_.rs_type,
                rs_code = other_.rs_code,
                rs_name = other_.rs_name,
                Status = eStatus.New,
                resultdata = other_.resultdata.Clone(other_.resultdata)
            };
        }
    }
}
