/*
 * Turns database rows into result records and copies those records. Each DResultDto holds one
 * result row's columns, the ResultsDto found for its r_rsid through TestModel.FromRid, and the
 * code, name and decimal places taken from that ResultsDto. The DResultsModel extensions read each
 * column through the framework's DataRow helpers. Rows loaded this way are marked
 * eStatus.Existing, while Clone builds an eStatus.New copy with no r_id. The table-loading methods
 * differ in one way: Init also works out Porder from the facility's default print-order parameter,
 * reading pt_facility and o_testid, which InitNoTest never reads.
 */
using System;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// String properties start empty and both dates start at DateTime.MinValue, so a DTO made with
    /// the parameterless constructor has null only in the nullable numbers, dtoResult, rs_name and
    /// rs_code.
    /// </summary>
    public class DResultDto
    {
        public int? r_id { get; set; }
        public int? r_rsid { get; set; }
        public int? r_resultinby { get; set; }
        public int? r_verifiedby { get; set; }
        public float? r_fltres { get; set; }
        public int? r_sid { get; set; }
        public int? r_ctests { get; set; }
        public ResultTypes r_type { get; set; }
        public int? r_ancil { get; set; }
        public bool r_resultrequired { get; set; }
        public decimal? r_cutoff { get; set; }
        public decimal? r_limit { get; set; }
        public int? r_deviceid { get; set; }
        public string r_status { get; set; } = string.Empty;
        public string r_resultinfrom { get; set; } = string.Empty;
        public DateTime r_dtresultin { get; set; } = DateTime.MinValue;
        public DateTime r_dtverified { get; set; } = DateTime.MinValue;
        public string r_units { get; set; } = string.Empty;
        public string r_refflag { get; set; } = string.Empty;
        public string r_range { get; set; } = string.Empty;
        public string r_deltaflag { get; set; } = string.Empty;
        public string r_deltarange { get; set; } = string.Empty;
        public string r_raw { get; set; } = string.Empty;
        public string r_comment { get; set; } = string.Empty;
        /// <summary>
        /// Set to Existing by every loader below and to New by Clone.
        /// </summary>
        public eStatus Status { get; set; }
        /// <summary>
        /// Only the two Init overloads fill this; InitNoTest and Clone leave it null.
        /// </summary>
        public int? Porder { get; set; }
        /// <summary>
        /// The rs_ properties below are read from this object once, when the DTO is built, so
        /// assigning a different dtoResult later does not change them.
        /// </summary>
        public ResultsDto dtoResult { get; set; }
        public string rs_name { get; set; }
        public string rs_code { get; set; }
        public int? rs_dp { get; set; }

        public DResultDto()
        {
        }

        /// <summary>
        /// Reads only other_ and never the instance it is called on, so any DResultDto can serve as
        /// the receiver.
        /// </summary>
        public DResultDto Clone(DResultDto other_)
        {
            // r_id is set to null so the copy carries no row identifier, and Status is forced to
            // New. dtoResult is copied through its own Clone rather than shared. Porder is not
            // copied.
            return new DResultDto()
            {
                r_id = null,
                r_rsid = other_.r_rsid,
                r_status = other_.r_status,
                r_resultinfrom = other_.r_resultinfrom,
                r_resultinby = other_.r_resultinby,
                r_dtresultin = other_.r_dtresultin,
                r_dtverified = other_.r_dtverified,
                r_verifiedby = other_.r_verifiedby,
                r_units = other_.r_units,
                r_refflag = other_.r_refflag,
                r_range = other_.r_range,
                r_deltaflag = other_.r_deltaflag,
                r_deltarange = other_.r_deltarange,
                r_fltres = other_.r_fltres,
                r_raw = other_.r_raw,
                r_sid = other_.r_sid,
                r_ctests = other_.r_ctests,
                r_comment = other_.r_comment,
                r_type = other_.r_type,
                r_ancil = other_.r_ancil,
                r_resultrequired = other_.r_resultrequired,
                r_cutoff = other_.r_cutoff,
                r_limit = other_.r_limit,
                r_deviceid = other_.r_deviceid,
                Status = eStatus.New,
                dtoResult = other_.dtoResult.Clone(),
                rs_code = other_.rs_code,
                rs_name = other_.rs_name,
                rs_dp = other_.rs_dp
            };
        }
    }

    /// <summary>
    /// Four string fields that all start empty; nothing in this file fills or reads them.
    /// </summary>
    public class ReferenceRangeView
    {
        public string rflag { get; set; } = string.Empty;
        public string rlow { get; set; } = string.Empty;
        public string rhigh { get; set; } = string.Empty;
        public string rrString { get; set; } = string.Empty;
    }

    /// <summary>
    /// Each loader builds DResultDto objects from the same column names, so a new column has to be
    /// added to all three to stay consistent.
    /// </summary>
    public static class DResultsModelExtensions
    {
        /// <summary>
        /// Appends one DTO per row to model_.lDto, in table order, after any entries already there.
        /// Calling it twice on the same table adds every row twice, and an empty table adds
        /// nothing.
        /// </summary>
        public static void InitNoTest(this DResultsModel model_, DataTable dt_)
        {
            foreach (DataRow row in dt_.Rows)
            {
                // One TestModel.FromRid lookup runs for each row. The same r_rsid value is also
                // stored in r_rsid, so dtoResult and the row stay linked by that id.
                ResultsDto rdto = TestModel.FromRid(row.ToInt("r_rsid", true), false);
                model_.lDto.Add(new DResultDto()
                {
                    r_id = row.ToInt("r_id", true),
                    r_rsid = row.ToInt("r_rsid", true),
                    r_status = row.ToDbString("r_status"),
                    r_resultinfrom = row.ToDbString("r_resultinfrom"),
                    r_resultinby = row.ToInt("r_resultinby", true),
                    r_dtresultin = row.DbToDateTime("r_dtresultin"),
                    r_dtverified = row.DbToDateTime("r_dtverified"),
                    r_verifiedby = row.ToInt("r_verifiedby", true),
                    r_units = row.ToDbString("r_units"),
                    r_refflag = row.ToDbString("r_refflag"),
                    r_range = row.ToDbString("r_range"),
                    r_deltaflag = row.ToDbString("r_deltaflag"),
                    r_deltarange = row.ToDbString("r_deltarange"),
                    r_fltres = row.toFloat("r_fltres"),
                    r_raw = row.ToDbString("r_raw"),
                    r_sid = row.ToInt("r_sid", true),
                    r_ctests = row.ToInt("r_ctests", true),
                    r_comment = row.ToDbString("r_comment"),
                    r_type = (ResultTypes)row.ToInt("r_type", true),
                    r_ancil = row.ToInt("r_ancil", true),
                    r_resultrequired = row.ToBool("r_resultrequired"),
                    r_cutoff = row.ToDecimal("r_cutoff"),
                    r_limit = row.ToDecimal("r_limit"),
                    r_deviceid = row.ToInt("r_deviceid", true),
                    Status = eStatus.Existing,
                    dtoResult = rdto,
                    rs_code = rdto.rs_code,
                    rs_name = rdto.rs_name,
                    rs_dp = rdto.rs_dp
                });
            }
        }

        /// <summary>
        /// Works like InitNoTest but also sets Porder, so the table has to supply pt_facility and
        /// o_testid as well as the r_ columns.
        /// </summary>
        public static void Init(this DResultsModel model_, DataTable dt_)
        {
            foreach (DataRow row in dt_.Rows)
            {
                // The lookup happens before the DTO is built because rs_code, rs_name and rs_dp
                // are read from rdto inside the initializer.
                ResultsDto rdto = TestModel.FromRid(row.ToInt("r_rsid", true), false);
                // Porder is found per row. pt_facility selects the facility's SYSDefaultPO
                // parameter, and its sys_int value, o_testid and r_rsid are passed to
                // PrintOrderModel.ResultOrder. Two rows with the same facility, test and r_rsid
                // therefore get the same Porder.
                model_.lDto.Add(new DResultDto()
                {
                    r_id = row.ToInt("r_id", true),
                    r_rsid = row.ToInt("r_rsid", true),
                    r_status = row.ToDbString("r_status"),
                    r_resultinfrom = row.ToDbString("r_resultinfrom"),
                    r_resultinby = row.ToInt("r_resultinby", true),
                    r_dtresultin = row.DbToDateTime("r_dtresultin"),
                    r_dtverified = row.DbToDateTime("r_dtverified"),
                    r_verifiedby = row.ToInt("r_verifiedby", true),
                    r_units = row.ToDbString("r_units"),
                    r_refflag = row.ToDbString("r_refflag"),
                    r_range = row.ToDbString("r_range"),
                    r_deltaflag = row.ToDbString("r_deltaflag"),
                    r_deltarange = row.ToDbString("r_deltarange"),
                    r_fltres = row.toFloat("r_fltres"),
                    r_raw = row.ToDbString("r_raw"),
                    r_sid = row.ToInt("r_sid", true),
                    r_ctests = row.ToInt("r_ctests", true),
                    r_comment = row.ToDbString("r_comment"),
                    r_type = (ResultTypes)row.ToInt("r_type", true),
                    r_ancil = row.ToInt("r_ancil", true),
                    r_resultrequired = row.ToBool("r_resultrequired"),
                    r_cutoff = row.ToDecimal("r_cutoff"),
                    r_limit = row.ToDecimal("r_limit"),
                    r_deviceid = row.ToInt("r_deviceid", true),
                    Status = eStatus.Existing,
                    Porder = PrintOrderModel.ResultOrder(SysParamsModel.GetParam(SysParamsModel.SYSDefaultPO, row.ToInt("pt_facility", true)).sys_int, row.ToInt("o_testid", true), row.ToInt("r_rsid", true)),
                    dtoResult = rdto,
                    rs_code = rdto.rs_code,
                    rs_name = rdto.rs_name,
                    rs_dp = rdto.rs_dp
                });
            }
        }

        /// <summary>
        /// Builds a DTO from a single row and returns it without adding it to model_.lDto. model_
        /// is used only as the extension receiver, so the caller decides where the result goes.
        /// </summary>
        public static DResultDto Init(this DResultsModel model_, DataRow dr_)
        {
            // The lookup uses the same r_rsid the row supplies for r_rsid below, so dtoResult
            // matches that id.
            ResultsDto rdto = TestModel.FromRid(dr_.ToInt("r_rsid", true), false);
            // The field mapping, the Existing status and the Porder rule are the same as in the
            // table overload.
            return new DResultDto()
            {
                r_id = dr_.ToInt("r_id", true),
                r_rsid = dr_.ToInt("r_rsid", true),
                r_status = dr_.ToDbString("r_status"),
                r_resultinfrom = dr_.ToDbString("r_resultinfrom"),
                r_resultinby = dr_.ToInt("r_resultinby", true),
                r_dtresultin = dr_.DbToDateTime("r_dtresultin"),
                r_dtverified = dr_.DbToDateTime("r_dtverified"),
                r_verifiedby = dr_.ToInt("r_verifiedby", true),
                r_units = dr_.ToDbString("r_units"),
                r_refflag = dr_.ToDbString("r_refflag"),
                r_range = dr_.ToDbString("r_range"),
                r_deltaflag = dr_.ToDbString("r_deltaflag"),
                r_deltarange = dr_.ToDbString("r_deltarange"),
                r_fltres = dr_.toFloat("r_fltres"),
                r_raw = dr_.ToDbString("r_raw"),
                r_sid = dr_.ToInt("r_sid", true),
                r_ctests = dr_.ToInt("r_ctests", true),
                r_comment = dr_.ToDbString("r_comment"),
                r_type = (ResultTypes)dr_.ToInt("r_type", true),
                r_ancil = dr_.ToInt("r_ancil", true),
                r_resultrequired = dr_.ToBool("r_resultrequired"),
                r_cutoff = dr_.ToDecimal("r_cutoff"),
                r_limit = dr_.ToDecimal("r_limit"),
                r_deviceid = dr_.ToInt("r_deviceid", true),
                Status = eStatus.Existing,
                Porder = PrintOrderModel.ResultOrder(SysParamsModel.GetParam(SysParamsModel.SYSDefaultPO, dr_.ToInt("pt_facility", true)).sys_int, dr_.ToInt("o_testid", true), dr_.ToInt("r_rsid", true)),
                dtoResult = rdto,
                rs_code = rdto.rs_code,
                rs_name = rdto.rs_name,
                rs_dp = rdto.rs_dp
            };
        }
    }
}
