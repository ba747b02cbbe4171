/*
 * Turns result rows from a DataTable or the results table into DResultDto objects, writes them
 * back, and works out a reference range and flag for one result value. Each read creates a new
 * model and lets its Init or InitNoTest fill lDto. Initialize also replaces the static results
 * list that GetResults returns, so every instance sees the results of the last call. Saving picks
 * insert, update or delete from each dto's Status. SetResultQuery builds the column list and
 * registers its parameters on the same proxy that runs the command. FromSid and the single-result
 * save reset the static Status and record failures there, returning an empty list or false instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Results model reads and saves the results for a sample
    /// and calculates their reference ranges.
    /// </summary>
    public class DResultsModel
    {
        
        /// <summary>
        /// Result transfer object
        /// </summary>
        public DResultDto Dto { get; set; }

        /// <summary>
        /// This is shared by every caller. FromSid and InsertOrUpdate(DResultDto) replace it with a
        /// fresh DataBaseStatus on entry and set Error plus a message on an exception, so it
        /// describes only the latest of those calls; the sample-level InsertOrUpdate leaves it
        /// untouched.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// This per-instance list is filled by Init or InitNoTest. Each static reader builds its
        /// own model, so separate calls never share this list.
        /// </summary>
        public List<DResultDto> lDto { get; set; } = new List<DResultDto>();
        /// <summary>
        /// Each Initialize call replaces this static list, and GetResults returns it. It holds the
        /// last initialized sample's results in load order, not in the Porder order that Initialize
        /// returns.
        /// </summary>
        public static List<DResultDto> results = new List<DResultDto>();

        /// <summary>
        /// Read a rows in the data table into dtos and store them in a List and return the list.
        /// </summary>
        /// <param name="dt_"></param>
        /// <returns></returns>
        public static List<DResultDto> Read(DataTable dt_)
        {
            // A throwaway model keeps these rows out of the static results list, unlike
            // Initialize.
            DResultsModel model = new DResultsModel();
            model.Init(dt_);
            return model.lDto;
        }

        /// <summary>
        /// Maps one row to a dto by column name. r_type is cast straight from the stored int.
        /// Status is Existing, so a later save skips the row until something marks it Dirty or
        /// Delete.
        /// </summary>
        private static DResultDto create(DataRow dr)
        {
            DResultDto dto = new DResultDto
            {
                r_id = dr.ToInt("r_id"),
                r_rsid = dr.ToInt("r_rsid"),
                r_status = dr.ToDbString("r_status"),
                r_resultinfrom = dr.ToDbString("r_resultinfrom"),
                r_resultinby = dr.ToInt("r_resultinby"),
                r_dtresultin = dr.DbToDateTime("r_dtresultin"),
                r_dtverified = dr.DbToDateTime("r_dtverified"),
                r_verifiedby = dr.ToInt("r_verifiedby"),
                r_units = dr.ToDbString("r_units"),
                r_refflag = dr.ToDbString("r_refflag"),
                r_range = dr.ToDbString("r_range"),
                r_deltaflag = dr.ToDbString("r_deltaflag"),
                r_deltarange = dr.ToDbString("r_deltarange"),
                r_fltres = dr.toFloat("r_fltres"),
                r_raw = dr.ToDbString("r_raw"),
                r_sid = dr.ToInt("r_sid"),
                r_ctests = dr.ToInt("r_ctests"),
                r_comment = dr.ToDbString("r_comment"),
                r_type = (ResultTypes)dr.ToInt("r_type"),
                r_ancil = dr.ToInt("r_ancil"),
                r_resultrequired = dr.ToBool("r_resultrequired"),
                r_cutoff = dr.ToDecimal("r_cutoff"),
                r_limit = dr.ToDecimal("r_limit"),
                r_deviceid = dr.ToInt("r_deviceid"),                
                Status = eStatus.Existing
            };

            return dto;
        }

        /// <summary>
        /// Like Initialize, but it goes through InitNoTest, leaves the static results list alone
        /// and does not sort. SampleModel.PreviousResults uses it for rows joined only from samples
        /// and results.
        /// </summary>
        public static List<DResultDto> InitializeNoTest(DataTable dtResults)
        {
            DResultsModel model = new DResultsModel();
            model.InitNoTest(dtResults);
            return model.lDto;
        }
        /// <summary>
        /// Reads and initializes results for the sample and sorts results by porder
        /// before updating the result list
        /// </summary>
        /// <param name="dtResults"></param>
        public static List<DResultDto> Initialize(DataTable dtResults)
        {
            // Clear empties the list object that GetResults may have handed out earlier, before
            // the reference is swapped, so a caller still holding it sees it emptied.
            results.Clear();
            DResultsModel model = new DResultsModel();
            model.Init(dtResults);
            results = model.lDto;
            // OrderBy returns a new sorted list and results stays in load order. Because OrderBy
            // is stable, results with equal Porder keep their load order.
            return results.OrderBy(o => o.Porder).ToList();
        }
                
        /// <summary>
        /// Select all results for the sample id from the results table
        /// </summary>
        /// <param name="sid_"></param>
        public static List<DResultDto> FromSid(int? sid_)
        {
            try
            {
                // Reset first so that a status left by an earlier failure is not reported for this
                // call.
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSql = new MySqlClientProxy())
                {
                    DResultsModel model = new DResultsModel();
                    // Selects every column so the rows carry whatever Init reads.
                    string sQuery = $"Select * from results\r\n" + $"Where r_sid = {sid_}";
                    DataTable dt = dbSql.DtQuery(sQuery);
                    model.Init(dt);
                    return model.lDto;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DResultsModel-FromSid", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DResultsModel-FromSid, " + ex.Message;
                // An empty list comes back both for a sample with no results and for a failure;
                // only Status.Status tells the two apart.
                return new List<DResultDto>();
            }         
        }

        /// <summary>
        /// Create one result
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static DResultDto createDResults(DataRow dr)
        {
            // Public entry to the private row mapper; the dto comes back with Status Existing.
            return create(dr);
        }

        /// <summary>
        /// Calculate reference range given the patient, sample and result and value
        /// </summary>
        /// <param name="DtoPatient"></param>
        /// <param name="DtoSample"></param>
        /// <param name="DtoResult"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ReferenceRangeView CalculateReferenceRange(PatientDto DtoPatient, SampleDto DtoSample, DResultDto DtoResult, string value)
        {
            // The view starts empty and is returned unchanged whenever the type, the value or the
            // range lookup leaves nothing to compare.
            ReferenceRangeView refrngview = new ReferenceRangeView();
            // patient dob diff in hrs
            int age = DtoPatient.pt_dob.DiffInHours(DtoSample.s_dtcollected);           
            // Only Numeric and Calculated results are compared; any other type falls to default
            // and gets the empty view.
            switch (DtoResult.r_type)
            {
                // only these types of results are calculated
                case ResultTypes.Numeric:
                case ResultTypes.Calculated:
                    // ensure the result is numeric
                    if (!decimal.TryParse(value, out decimal number))
                    {
                        // Reached only when the whole string is not a decimal. An empty string
                        // stops here, before Substring(0, 1) is called.
                        if (value.Length == 0)
                            return refrngview;
                        // A leading '<' or '>' is dropped and the rest must parse, so '<5'
                        // compares as 5 and '>12.5' as 12.5. Any other unparseable text, such as
                        // 'POS', returns the empty view.
                        string sFirstChr = value.Substring(0, 1);
                        switch (sFirstChr)
                        {
                            // ensure indicator is followed by a digit
                            case "<":
                                if (!decimal.TryParse(value.Substring(1), out number))
                                    return refrngview;
                                break;
                            case ">":
                                if (!decimal.TryParse(value.Substring(1), out number))
                                    return refrngview;
                                break;
                            default:
                                return refrngview;
                        }
                    }
                    // query database for the reference range criteria using the age
                    List<peldaBex.ReferenceRangesDto> lstReferenceRanges = ResultsModel.ReadReferenceRanges(DtoResult.r_rsid, age, DtoPatient.pt_sex, DtoPatient.pt_species);
                    if (lstReferenceRanges.Count == 0) return refrngview;
                    // get the first record found
                    ReferenceRangesDto refrngdto = lstReferenceRanges[0];
                   List<ReferenceRangesDto> lstrefrngdto;
                   ReferenceRangesDto referenceRangesDto;
                    // if there are extra records then reduce the number of candidates
                    if (lstReferenceRanges.Count > 1)
                    {
                        // find the sex value if one exists
                        lstrefrngdto = lstReferenceRanges.FindAll(r => r.refrng_sex == DtoPatient.pt_sex);
                        // With several candidates, rows for the patient's sex are preferred, then
                        // rows marked 'U'. If neither matches, the first candidate is kept.
                        if (lstrefrngdto.Count == 0)
                        {
                            // if sex not found try for unknown
                            lstrefrngdto = lstReferenceRanges.FindAll(r => r.refrng_sex == "U");
                        }
                        // A single match is taken as it is. Several matches are narrowed by
                        // comparing refrng_species with pt_race. If none is equal, refrngdto stays
                        // the first row of the unfiltered list, not the first of the matches.
                        if (lstrefrngdto.Count == 1)
                            refrngdto = lstrefrngdto[0];
                        // if more than one row found
                        if (lstrefrngdto.Count > 1)
                        {
                            // find whether there is species match
                            referenceRangesDto = lstrefrngdto.Find(r => r.refrng_species == DtoPatient.pt_race);
                            // if such an entry found then ok to change the result to that entry
                            if (referenceRangesDto != null)
                                refrngdto = referenceRangesDto;
                        }
                    }

                    // calculte the flag indicator using the critical low
                    if (refrngdto.refrng_criticallow != null && number <= refrngdto.refrng_criticallow)
                    {
                        // This is the first of four checks, in the order critical low, low,
                        // critical high, high, and the comparisons include the bound. With
                        // criticallow 2.5 and low 3.5, a value of 2.0 gets CL and 3.0 gets L.
                        refrngview.rflag = ResultFlagModel.FromCode("CL", QSEnv.Facility);
                        // When SYSUseRefRng is set, a critical result still shows the normal low
                        // and high; otherwise it shows the critical limits.
                        if (SysParamsModel.GetParam(SysParamsModel.SYSUseRefRng).sys_bool)
                        {
                            refrngview.rlow = refrngdto.refrng_low.FromDecimal((int)DtoResult.rs_dp);
                            refrngview.rhigh = refrngdto.refrng_high.FromDecimal((int)DtoResult.rs_dp);
                        }
                        else
                        {
                            refrngview.rlow = refrngdto.refrng_criticallow.FromDecimal((int)DtoResult.rs_dp);
                            refrngview.rhigh = refrngdto.refrng_criticalhigh.FromDecimal((int)DtoResult.rs_dp);
                        }
                        // This break leaves the whole switch, so no later bound is tested and the
                        // view is returned as set here.
                        break;
                    }
                    // low
                    if (refrngdto.refrng_low != null && number <= refrngdto.refrng_low)
                    {
                        // A '<' value uses its bound as the number, so '<3' against low 3 compares
                        // 3 <= 3 and is flagged L.
                        refrngview.rflag = ResultFlagModel.FromCode("L", QSEnv.Facility);
                        refrngview.rlow = refrngdto.refrng_low.FromDecimal((int)DtoResult.rs_dp);
                        refrngview.rhigh = refrngdto.refrng_high.FromDecimal((int)DtoResult.rs_dp);
                        break;
                    }
                    // for high
                    if (refrngdto.refrng_criticalhigh != null && number >= refrngdto.refrng_criticalhigh)
                    {
                        // Critical high is tested before high, so a value past both gets CH; for
                        // example, 25 with high 20 and critical high 24.
                        refrngview.rflag = ResultFlagModel.FromCode("CH", QSEnv.Facility);
                        if (SysParamsModel.GetParam(SysParamsModel.SYSUseRefRng).sys_bool)
                        {
                            refrngview.rlow = refrngdto.refrng_low.FromDecimal((int)DtoResult.rs_dp);
                            refrngview.rhigh = refrngdto.refrng_high.FromDecimal((int)DtoResult.rs_dp);
                        }
                        else
                        {
                            refrngview.rlow = refrngdto.refrng_criticallow.FromDecimal((int)DtoResult.rs_dp);
                            refrngview.rhigh = refrngdto.refrng_criticalhigh.FromDecimal((int)DtoResult.rs_dp);
                        }
                        break;
                    }
                    if (refrngdto.refrng_high != null && number >= refrngdto.refrng_high)
                    {
                        refrngview.rflag = ResultFlagModel.FromCode("H", QSEnv.Facility);
                        refrngview.rlow = refrngdto.refrng_low.FromDecimal((int)DtoResult.rs_dp);
                        refrngview.rhigh = refrngdto.refrng_high.FromDecimal((int)DtoResult.rs_dp);
                        break;
                    }
                    
                    // Within range no flag is set; only the normal low and high are filled in.
                    refrngview.rlow = refrngdto.refrng_low.FromDecimal((int)DtoResult.rs_dp);
                    refrngview.rhigh = refrngdto.refrng_high.FromDecimal((int)DtoResult.rs_dp);
                    break;
                // Text and other result types get no range.
                default:
                    break;
            }
             return refrngview;
        }


        /// <summary>
        /// Saves the sample along with its associated results (if any) to the results table.
        /// </summary>
        /// <param name="sampledto"></param>
        /// <returns></returns>
        public static bool InsertOrUpdate(SampleDto sampledto)
        {
            try
            {
                // One proxy serves every result in the sample, so the command parameters have to
                // be cleared between results.
                using (MySqlClientProxy dbSql = new MySqlClientProxy())
                {
                    foreach (DResultDto dto in sampledto.resultList)
                    {
                                // Every result's command reuses the same names, such as @RSid, so
                                // the previous result's parameters are removed first.
                                dbSql.ClearParameters();
                                switch (dto.Status)
                                {
                                    case eStatus.New:
                                        // The result takes the sample's id, so the sample row must
                                        // already be written; SampleModel.UpdateChildren calls
                                        // this only after that.
                                        dto.r_sid = sampledto.s_id;
                                        dto.r_id = dbSql.Insert(SetResultQuery(dto, dbSql, "Insert Into results ", true));
                                        // A negative id ends the save at once with false. Results
                                        // earlier in the list are already written, and later ones
                                        // are not attempted.
                                        if (dto.r_id < 0)
                                            return false;
                                        dto.Status = eStatus.Existing;
                                        break;
                                    case eStatus.Dirty:
                                        // A failed update leaves the dto Dirty and the loop goes
                                        // on; the method still returns true at the end.
                                        if (dbSql.Update(SetResultQuery(dto, dbSql, "Update results", false)))
                                            dto.Status = eStatus.Existing;
                                        break;
                                    case eStatus.Delete:
                                        // The row is deleted, but the dto keeps Status Delete and
                                        // stays in resultList.
                                        dbSql.Delete($"Delete From results Where r_id={dto.r_id}");
                                        break;
                                    default:
                                        break;
                                }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here; this overload does not update the static Status.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DResultsModel-SampleInsertOrUpdate", ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// insert one result for the sample
        /// </summary>
        public static bool InsertOrUpdate(DResultDto dto_)
        {            
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSql = new MySqlClientProxy())
                {
                    // Unlike the sample overload, this one does not set r_sid, so the caller must
                    // fill it in before saving a New result.
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.r_id = dbSql.Insert(SetResultQuery(dto_, dbSql, "Insert Into results ", true));
                            if (dto_.r_id < 0)
                                return false;
                            dto_.Status = eStatus.Existing;
                            break;                            
                        case eStatus.Dirty:
                            // Dirty and Delete return the database call's outcome directly and
                            // leave Status unchanged, so even a successful update stays Dirty.
                            return (dbSql.Update(SetResultQuery(dto_, dbSql, "Update results", false)));
                        case eStatus.Delete:
                            return (dbSql.Delete(string.Format("Delete From results Where r_id={0}", dto_.r_id)));
                        default:
                            break;
                    }
                    // Existing and any other state write nothing and count as success.
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DResultsModel-ResultsInsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DResultsModel-FromSid, " + ex.Message;
                return false;
            }           
        }

        /// <summary>
        /// Sets up Sql for saving results
        /// </summary>
        /// <param name="Dto"></param>
        /// <param name="dbSQL"></param>
        /// <param name="sQuery"></param>
        /// <param name="fNew"></param>
        /// <returns></returns>
        static string SetResultQuery(DResultDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // Builds MySQL's INSERT or UPDATE ... SET form. Each SetAndAdd call takes a name and
            // value on dbSQL, and its return is spliced into the text, so the command must run on
            // this same proxy. With fNew the text starts 'Insert Into results  Set r_rsid = ' and
            // leaves r_id to the database; otherwise a Where on r_id is appended.
            sQuery += " Set r_rsid = " + dbSQL.SetAndAdd("@RSid", Dto.r_rsid);
            sQuery += " ,r_status =  " + dbSQL.SetAndAdd("@RStatus", Dto.r_status);
            sQuery += " ,r_resultinfrom =  " + dbSQL.SetAndAdd("@InFrom", Dto.r_resultinfrom);
            sQuery += " ,r_resultinby =  " + dbSQL.SetAndAdd("@ResBy", Dto.r_resultinby);
            sQuery += " ,r_dtresultin =  " + dbSQL.SetAndAdd("@DTResin", Dto.r_dtresultin);
            sQuery += " ,r_dtverified =  " + dbSQL.SetAndAdd("@DTVer", Dto.r_dtverified);
            sQuery += " ,r_verifiedby =  " + dbSQL.SetAndAdd("@VerBy", Dto.r_verifiedby);
            sQuery += " ,r_units =  " + dbSQL.SetAndAdd("@Units", Dto.r_units);
            sQuery += " ,r_refflag =  " + dbSQL.SetAndAdd("@Refflag", Dto.r_refflag);
            sQuery += " ,r_range =  " + dbSQL.SetAndAdd("@Range", Dto.r_range);
            sQuery += " ,r_deltaflag =  " + dbSQL.SetAndAdd("@DeltaF", Dto.r_deltaflag);
            sQuery += " ,r_deltarange =  " + dbSQL.SetAndAdd("@DeltaRnf", Dto.r_deltarange);
            sQuery += " ,r_fltres =  " + dbSQL.SetAndAdd("@Fltres", Dto.r_fltres);
            sQuery += " ,r_raw =  " + dbSQL.SetAndAdd("@Raw", Dto.r_raw);
            sQuery += " ,r_sid =  " + dbSQL.SetAndAdd("@Sid", Dto.r_sid);
            sQuery += " ,r_ctests =  " + dbSQL.SetAndAdd("@Ctests", Dto.r_ctests);
            sQuery += " ,r_comment =  " + dbSQL.SetAndAdd("@Comment", Dto.r_comment);
            sQuery += " ,r_type =  " + dbSQL.SetAndAdd("@Rtype", Dto.r_type);
            sQuery += " ,r_ancil =  " + dbSQL.SetAndAdd("@Ancil", Dto.r_ancil);
            sQuery += " ,r_resultrequired =  " + dbSQL.SetAndAdd("@Required", Dto.r_resultrequired);
            sQuery += " ,r_cutoff =  " + dbSQL.SetAndAdd("@Cutoff", Dto.r_cutoff);
            sQuery += " ,r_limit =  " + dbSQL.SetAndAdd("@Limit", Dto.r_limit);
            sQuery += " ,r_deviceid =  " + dbSQL.SetAndAdd("@DeviceId", Dto.r_deviceid);
            if (!fNew) sQuery += " Where r_id =  " + dbSQL.SetAndAdd("@IDX", Dto.r_id);
            return sQuery;
        }

        /// <summary>
        /// Returns the current results list
        /// </summary>
        /// <returns></returns>
        public List<DResultDto> GetResults()
        { return DResultsModel.results; }

        /// <summary>
        /// Copies the stored columns and Status field by field into a new dto, so the copy saves
        /// the same way as the source and changing the copy's values leaves the source alone.
        /// </summary>
        public static DResultDto Clone(DResultDto dto)
        {
            DResultDto dtodec = new DResultDto
            {
                r_id = dto.r_id,
                r_rsid = dto.r_rsid,
                r_status = dto.r_status,
                r_resultinfrom = dto.r_resultinfrom,
                r_resultinby = dto.r_resultinby,
                r_dtresultin = dto.r_dtresultin,
                r_dtverified = dto.r_dtverified,
                r_verifiedby = dto.r_verifiedby,
                r_units = dto.r_units,
                r_refflag = dto.r_refflag,
                r_range = dto.r_range,
                r_deltaflag = dto.r_deltaflag,
                r_deltarange = dto.r_deltarange,
                r_fltres = dto.r_fltres,
                r_raw = dto.r_raw,
                r_sid = dto.r_sid,
                r_ctests = dto.r_ctests,
                r_comment = dto.r_comment,
                r_type = dto.r_type,
                r_ancil = dto.r_ancil,
                r_resultrequired = dto.r_resultrequired,
                r_deviceid = dto.r_deviceid,
                r_limit = dto.r_limit,
                r_cutoff = dto.r_cutoff,
                Status = dto.Status
            };
            return dtodec;
        }
    }

}
