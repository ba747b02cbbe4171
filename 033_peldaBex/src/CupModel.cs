/*
 * Loads cups together with their child ctests and cresults rows from MySQL, rebuilding a tree from
 * one left-joined result set. It saves that tree back according to each record's eStatus: New
 * inserts, Dirty updates, Delete deletes, and Existing is skipped. FromQuery does the reading: it
 * picks one row per cup_idx, then takes each cup's tests and results out of the same table.
 * Initialize, FromId, ReadWorkstationCups and ReadCupsToDownload only build the SQL for it. Saving
 * writes the cup first, so its new cup_idx can be copied into the children's foreign keys before
 * they are written. CupResultCompositStatus folds cresult statuses into one letter per result via
 * CrStatus. Failures are logged into the shared static Status, and most methods then return an
 * empty value or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static QSEnv;
using xEngine.Framework;
using MySqlClient;




namespace peldaBex
{
    //####################################################
    // CupModel
    //####################################################
    public class CupModel
    {
        //####################################################
        //
        private static CupDto createCup(DataRow dr)
        {
            // Maps one row to a CupDto marked Existing. The row must carry every cups column named
            // here, which is why the read queries select c.* or *.
            CupDto cup = new CupDto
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
            };
            return cup;
        }
        //
        //####################################################
        //
        private static CtestsDto createCtest(DataRow dr)
        {
            // Maps the ctests columns of a joined row to a CtestsDto marked Existing.
            CtestsDto ct = new CtestsDto
            {
                ct_idx = dr.ToInt("ct_idx"),
                ct_tsid = dr.ToInt("ct_tsid"),
                ct_oid = dr.ToInt("ct_oid"),
                ct_cup = dr.ToInt("ct_cup"),
                ct_dwn = dr.ToDbString("ct_dwn"),
                ct_status = dr.ToDbString("ct_status"),
                ct_wid = dr.ToInt("ct_wid"),
                ct_dtdwn = dr.DbToDateTime("ct_dtdwn"),
                Status = eStatus.Existing
            };
            return ct;
        }
        //
        //####################################################
        //
        private static CresultsDto createCresult(DataRow dr)
        {
            // Result-definition fields (type, code, name) come from TestModel.FromRid for the
            // row's cr_rsid. If that returns null, reading rs throws and the caller's catch
            // handles it.
            ResultsDto rs = TestModel.FromRid(dr.ToInt("cr_rsid"),false);

            CresultsDto crDto = new CresultsDto
            {
                cr_idx = dr.ToInt("cr_idx"),
                cr_cup = dr.ToInt("cr_cup"),
                cr_rid = dr.ToInt("cr_rid"),
                cr_status = dr.ToDbString("cr_status"),
                cr_dwn = dr.ToDbString("cr_dwn"),
                cr_rsid = dr.ToInt("cr_rsid"),
                cr_rstatus = dr.ToDbString("cr_rstatus"),
                cr_wid = dr.ToInt("cr_wid"),
                cr_comment = dr.ToDbString("cr_comment"),
                cr_refrng = dr.ToDbString("cr_refrng"),
                cr_resflag = dr.ToDbString("cr_resflag"),
                cr_units = dr.ToDbString("cr_units"),
                cr_ctest = dr.ToInt("cr_ctest"),
                cr_raw = dr.ToDbString("cr_raw"),
                cr_dtdwn = dr.DbToDateTime("cr_dtdwn"),
                cr_resultrequired = dr.ToBool("cr_resultrequired"),
                rs_type = rs.rs_type,
                rs_code = rs.rs_code,
                rs_name = rs.rs_name,
                Status = eStatus.Existing
            };
            return crDto;
        }
        //
        //####################################################
        // 
        public static DataTable FromQuery(string sQuery_, out List<CupDto> list)
        {
            // The out list is assigned first, so the empty-result and error paths both hand back
            // an empty list rather than null.
            list = new List<CupDto>();
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // The model instance serves only as a holder for the cups being built.
                    CupModel cupModel = new CupModel();
                    cupModel.lDto.Clear();

                    string sQuery = sQuery_;
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    // This early return is needed: CopyToDataTable below throws on an empty
                    // sequence. Rows that exist but all have a null cup_idx still reach it, throw,
                    // and end in the catch.
                    if (dt.Rows.Count == 0)
                    {
                        return dt;
                    }
                    // The two left joins multiply rows. A cup with 2 tests and 3 results comes
                    // back as 6 rows, and this step keeps one row per cup_idx.
                    DataTable cups = dt.AsEnumerable().Where(d => d.Field<int?>("cup_idx") != null).Distinct(new DataRowComparer("cup_idx")).CopyToDataTable();
                    foreach (DataRow dr in cups.Rows)
                    {
                        CupDto cup = createCup(dr);

                        cupModel.lDto.Add(cup);
                        // Collapses the join copies of each test by ct_tsid. In the 2×3 example,
                        // each test appears 3 times and is kept once. Two ctests rows with the
                        // same test id in one cup also collapse to one.
                        DataRow[] ct = dt.AsEnumerable().Where(d => d.Field<int?>("ct_tsid") != null && d.Field<int?>("cup_idx") == cup.cup_idx).Distinct(new DataRowComparer("ct_tsid")).ToArray();
                        foreach (DataRow r in ct)
                        {
                            cup.ctlist.Add(createCtest(r));
                        }

                        // Results are collapsed by cr_rid, so each result appears once per cup
                        // however many tests were joined with it.
                        DataRow[] crDT = dt.AsEnumerable().Where(d => d.Field<int?>("cr_idx") != null && d.Field<int?>("cup_idx") == cup.cup_idx).Distinct(new DataRowComparer("cr_rid")).ToArray();
                        // Every result kept for this cup becomes a CresultsDto whose type, code
                        // and name come from TestModel.FromRid.
                        foreach (DataRow dr2 in crDT)
                        {
                            CresultsDto cr = createCresult(dr2);
                            cup.crlist.Add(createCresult(dr2));
                        }
                    }
                    // The full joined table is also returned, so callers can read columns that
                    // CupDto does not carry.
                    list = cupModel.lDto;
                    return dt;
                }
            }
            catch (Exception e)
            {
                // On error the caller gets an empty table and the empty list assigned at the
                // start, and Status holds the message.
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-FromQuery", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-FromQuery, " + e.Message;
                return new DataTable();
            }
        }
        //
        //####################################################
        // 
        public static List<CupDto> FromQuery(string query, SampleDto dto_ = null)
        {
            // Uses the same grouping as the DataTable overload. When a sample is passed, only
            // results whose cr_rid is in the sample's resultList are kept, and their display
            // fields come from that sample result.
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    CupModel cupModel = new CupModel();
                    cupModel.lDto.Clear();

                    string sQuery = query;
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    // Returning early here avoids CopyToDataTable on an empty sequence, which
                    // would throw.
                    if (dt.Rows.Count == 0)
                        return new List<CupDto>();
                    DataTable cups = dt.AsEnumerable().Where(d => d.Field<int?>("cup_idx") != null).Distinct(new DataRowComparer("cup_idx")).CopyToDataTable();
                    foreach (DataRow dr in cups.Rows)
                    {
                        CupDto cup = createCup(dr);

                        cupModel.lDto.Add(cup);
                        DataRow[] ct = dt.AsEnumerable().Where(d => d.Field<int?>("ct_tsid") != null && d.Field<int?>("cup_idx") == cup.cup_idx).Distinct(new DataRowComparer("ct_tsid")).ToArray();
                        foreach (DataRow r in ct)
                        {
                            cup.ctlist.Add(createCtest(r));
                        }

                        DataRow[] crDT = dt.AsEnumerable().Where(d => d.Field<int?>("cr_idx") != null && d.Field<int?>("cup_idx") == cup.cup_idx).Distinct(new DataRowComparer("cr_rid")).ToArray();
                        foreach (DataRow dr2 in crDT)
                        {
                            //create CresultDto and add it to cup.crlist
                            if (dto_ == null)
                            {
                                CresultsDto cr = createCresult(dr2);
                                cup.crlist.Add(createCresult(dr2));
                            }
                            else
                            {
                                // Results whose cr_rid is not in the sample's resultList are left
                                // out of cup.crlist. Nothing is deleted in the database.
                                DResultDto rDto = dto_.resultList.Find(r => r.r_id == dr2.ToInt("cr_rid"));
                                if (rDto != null)
                                {
                                    CresultsDto cr = createCresult(dr2);
                                    // The TestModel values set by createCresult are overwritten
                                    // with the sample's own result data, and that result is
                                    // attached as resultdata.
                                    cr.rs_code = rDto.rs_code;
                                    cr.rs_name = rDto.rs_name;
                                    cr.rs_type = (int)rDto.r_type;
                                    cr.resultdata = rDto;
                                    cup.crlist.Add(cr);
                                }
                            }
                        }
                    }
                    return cupModel.lDto;
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-FromQuery", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-FromQuery, " + e.Message;
                // Errors yield an empty list. The cause is in Status.
                return new List<CupDto>();
            }
        }

        //
        //####################################################
        //
        public static List<CupDto> Initialize(SampleDto dto_)
        {
            //-------------------------- 
            string sQuery = string.Format(
            @"Select *
From cups c
Left Join ctests ct on ct.ct_cup = c.cup_idx
Left Join cresults cr on cr.cr_cup = c.cup_idx
LEFT JOIN results r ON r_id = cr.cr_rid
where c.cup_sid = {0}
Order By c.cup_idx, ct.ct_idx, cr.cr_idx", dto_.s_id);
            // The sample's s_id is formatted straight into the SQL. The ORDER BY, together with
            // Distinct keeping first occurrences, lists the cups in ascending cup_idx order. The
            // sample is passed along so that only its results are kept.
            return FromQuery(sQuery, dto_);
            //--------------------------
        }

        //
        //####################################################
        //  
        public static CupDto ReadCupSid(string container_, InstrumentDto inst_)
        {
            // Finds one cup by its scanned code on the given instrument. The instrument's
            // reference mode picks the column to match. Returns null for an unknown mode or when
            // nothing matches, and an empty CupDto on error.
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())

                {

                    string sCriteria = string.Empty;
                    // Accession, Container and Sequence all match cup_id. Only TrayCup matches
                    // cup_traycup. Any other mode returns null before a connection query is made.
                    switch (inst_.inst_referenceby)
                    {
                        case WorkstationRefBy.Accession:
                        case WorkstationRefBy.Container:
                            // escapeSql doubles quotes and backslashes, because the code is placed
                            // inside a quoted SQL literal rather than passed as a parameter.
                            sCriteria = string.Format("Select * from cups where cup_id = '{0}' AND cup_instrument = {1}", escapeSql(container_), inst_.inst_id);
                            break;
                        case WorkstationRefBy.Sequence:
                            sCriteria = string.Format("Select * from cups where cup_id = '{0}' AND cup_instrument = {1}", escapeSql(container_), inst_.inst_id);
                            break;
                        case WorkstationRefBy.TrayCup:
                            sCriteria = string.Format("Select * from cups where cup_traycup = '{0}' AND cup_instrument = {1}", escapeSql(container_), inst_.inst_id);
                            break;

                        default:
                            {
                                return null;
                            }

                    }
                    //-----------------------
                    DataTable dt = dbSQL.DtQuery(sCriteria);
                    if (dt.Rows.Count > 0)
                    {
                        // There is no ORDER BY, so if several cups on one instrument share the
                        // code, the row the server returns first is used.
                        return createCup(dt.Rows[0]);
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-ReadCupSid", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-ReadCupSid, " + e.Message;
                // The error path returns a new CupDto, not null, so callers can tell it apart from
                // "not found" only by checking Status.
                return new CupDto();
            }
        }

        //
        //####################################################
        //  
        public static CupDto FromId(int? id_)
        {
            //-------------------------- 
            string sQuery = string.Format(
            @"Select *
From cups c
Left Join ctests ct on ct.ct_cup = c.cup_idx
Left Join cresults cr on cr.cr_cup = c.cup_idx
LEFT JOIN results r ON r_id = cr.cr_rid
where c.cup_idx = {0}
Order By c.cup_idx, ct.ct_idx, cr.cr_idx", id_);
            // A null id_ formats as an empty string and produces invalid SQL. FromQuery catches
            // that and returns an empty list, so the result is a new CupDto.
            List<CupDto> list = FromQuery(sQuery);
            //--------------------------
            if (list.Count == 0)
                return new CupDto();
            // cup_idx is unique per cup, so the query yields at most one cup.
            return list[0];
        }

        //
        //####################################################
        //  
        public static List<CupDto> ReadWorkstationCups(WorkstationDto dtoWs, string status_)
        {
            //-------------------------- 
            string sQuery = string.Format(
            @"Select *
From cups c
Left Join ctests ct on ct.ct_cup = c.cup_idx
Left Join cresults cr on cr.cr_cup = c.cup_idx
LEFT JOIN results r ON r_id = cr.cr_rid
where c.cup_wid = {0}
And c.cup_status != '{1}' 
Order By c.cup_idx, ct.ct_idx, cr.cr_idx", dtoWs.Id, escapeSql(status_));
            // Cups with a NULL cup_status are left out as well, because SQL's != is not true
            // against NULL. The status text is escaped because it is placed in a quoted literal.
            return FromQuery(sQuery);
            //--------------------------
        }

        //
        //####################################################
        //  
        public static List<CupDto> ReadCupsToDownload()
        {
            // Lists cups that still have completed results waiting to be downloaded. A connection
            // is opened here, but the rows are read through FromQuery on its own connection.
            try
            {
                Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // The WHERE conditions on cr columns drop cups that have no qualifying result,
                    // so the cresults join acts like an inner join. The date literal equals
                    // DateTime.MinValue written as MySQL text. Only results with status 'C' on
                    // workstation types 1 or 2 are listed.
                    string sCriteria = string.Format(
                        @"SELECT c.*,
cr.cr_idx, cr.cr_cup, cr.cr_rid, cr.cr_status, cr.cr_dtdwn, cr.cr_rsid, 
cr.cr_rstatus, cr.cr_wid, cr.cr_comment, cr.cr_refrng, cr.cr_resflag,
cr.cr_units, cr.cr_ctest, cr.cr_raw, cr.cr_dwn,
ws.w_id,ws.w_code,ws.w_name, ws.w_instrument,ws.w_type,ws.w_status,ws.w_facility,ws.w_download,ws.w_referenceby,ws.w_sampletype,
ins.inst_id,ins.inst_type,inst_referenceby,ins.inst_attributes,ins.inst_devid,ins.inst_wstype,
ct.*
    FROM cups AS c
    LEFT JOIN ctests ct ON ct.ct_cup = c.cup_idx
    LEFT JOIN cresults AS cr ON cr.cr_cup = c.cup_idx 
    LEFT JOIN workstations AS ws ON ws.w_id = c.cup_wid 
    LEFT JOIN instruments AS ins ON ins.inst_id = c.cup_instrument
    WHERE cr.cr_dtdwn = '0001-01-01 00:00:00'
    AND cr.cr_rstatus = 'C'
    AND ws.w_type IN ({0},{1})", 1, 2);
                    // Because the WHERE clause filters cresults, each returned cup's crlist holds
                    // only its qualifying results, while all of its ctests rows are joined.
                    return FromQuery(sCriteria);  

                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-ReadCupsToDownload", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-ReadCupsToDownload, " + e.Message;
                return new List<CupDto>();
            }
        }

        //
        //####################################################
        //   
        public static List<ResultCompositStatus> CupResultCompositStatus(CupDto cup)
        {
            // Groups the cup's results by cr_rsid and computes one composite status per group. For
            // example, a group with statuses C and S gives "S" with the raw value of its S row.
            List<ResultCompositStatus> lResults = new List<ResultCompositStatus>();
            // Works on a DataTable made from crlist. If crlist is empty, CopyToDataTable on the
            // next line throws, and this method does not catch it.
            DataTable dt = cup.crlist.ToDataTable("");
            DataTable dtResults = dt.AsEnumerable().Distinct(new DataRowComparer("cr_rsid")).CopyToDataTable();
            string sCompo = string.Empty;
            foreach (DataRow dr in dtResults.Rows) //for each cr_rsid(resultID)
            {
                // Selects every result row for this cr_rsid, so the composite covers all rows of
                // one result in the cup.
                DataTable tab = dt.AsEnumerable().Where(r => r.Field<int>("cr_rsid") == dr.ToInt("cr_rsid")).CopyToDataTable();

                string val = string.Empty;
                sCompo = CresultCompositStatus(tab, out val);
                lResults.Add(new ResultCompositStatus { cr_rsid = dr.ToInt("cr_rsid"), value = val, CompositStatus = sCompo });
            }
            return lResults;
        }

        //
        //####################################################
        //   
        public static string CresultCompositStatus(DataTable dt_, out string Value_)
        {
            // Folds all cr_rstatus values, starting from "O", through CrStatus. Value_ is filled
            // only when the fold ends at S.
            Value_ = string.Empty;
            string composit = "O";
            foreach (DataRow dr in dt_.Rows)
            {
                // The fold depends on order only through the V and R rules. For example, C, S, R,
                // S gives O→C→S→R→R.
                composit = CrStatus(composit, dr.ToDbString("cr_rstatus"));
            }
            //Set value
            if (composit == "S")
            {
                // When several rows are 'S', the first one in table order supplies the value.
                DataRow[] drs = dt_.Select("cr_rstatus = 'S'");
                if (drs.Length > 0)
                    Value_ = drs[0].ToDbString("cr_raw");
            }
            return composit;
        }

        //
        //####################################################
        //   
        private static string CrStatus(string composit, string status)
        {
            // Precedence rules. V always wins. R wins over everything except V. S lifts O, C or D
            // to S but never lowers R or V. C lifts only O. O, D and unknown statuses keep the
            // current composite.
            switch (status)
            {
                case "O":
                    {
                        return composit;
                    }
                case "C":
                    {
                        // A C result over S, R or V falls through to the final return, which keeps
                        // the stronger status.
                        if (composit == "O")
                        {
                            return status;
                        }
                        break;
                    }
                case "S":
                    {
                        // S does not replace R or V. For example, an S arriving after R keeps R.
                        if (composit == "O" ||
                            composit == "C" ||
                            composit == "D")
                            return "S";
                        return composit;
                    }
                case "D":
                    {
                        return composit;
                    }
                case "R":
                    {
                        // After a V, later R rows cannot lower the composite.
                        if (composit == "V")
                            return composit;
                        return "R";
                    }
                case "V":
                    {
                        return "V";
                    }
                default:
                    {
                        return composit;
                    }
            }
            // Reached only from the C case when the current composite is not O.
            return composit;
        }

        //
        //####################################################
        //   

        public static void DeleteCup(CupDto dto_, PatientDto dtoPatient_,bool fRemoveAll=false)
        {
            // Marks tests and their orders as deleted in memory. Nothing is written here, and the
            // cup's own Status is not changed. The sample is located through the patient's visits
            // by the cup's cup_sid. If no sample is found, nothing happens.
            SampleDto dtoSample = null;
            foreach (VisitDto v in dtoPatient_.Visits)
            {
                dtoSample = v.Samples.Find(s => s.s_id == dto_.cup_sid);
                if (dtoSample != null)
                    break;
            }
            if (dtoSample == null)
                return;
            // On a sample with status "U", affected orders are marked for deletion outright.
            // Otherwise they are marked Dirty with status "D", so a later save updates them
            // instead.
            bool fPending = dtoSample.s_status == "U" ? true : false;

            foreach (CtestsDto test in dto_.ctlist)
            {
                // Orders are matched by the test's ct_oid. A test without a matching order is left
                // unchanged.
                OrderDto order = dtoSample.orders.Find(o => o.o_id == test.ct_oid);
                if (order != null)
                {
                    // A test is dropped only when no other cup of the sample still holds it
                    // undeleted, unless fRemoveAll forces the drop.
                    if (!otherCupsContainTest(dtoSample, test.ct_tsid, dto_.cup_idx) || fRemoveAll)
                    {
                        order.o_status = "D";
                        test.Status = eStatus.Dirty;
                        test.ct_status = "D";
                        if (fPending)
                            order.Status = eStatus.Delete;
                        else order.Status = eStatus.Dirty;
                    }
                }
            }
        }

        //
        //####################################################
        //  
        public static bool UpdateCupOnly(CupDto dto)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // Writes only the cups row. Its children and the DTO's Status are left as they
                    // are, and the result is the Update's success flag.
                    return dbSQL.Update(SetQuery(dto, dbSQL, @"Update cups ",false));
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-UpdateCupOnly", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-UpdateCupOnly, " + e.Message;
                return false;
            }
        }


        //
        //####################################################
        //  
        public static void InsertOrUpdateAll(List<CupDto> lDto_, SampleDto dtoSample)
        {
            // Saves every cup in the list on one connection. The first failure throws into the
            // catch, which stops the loop. Cups saved before it stay saved, and later ones are not
            // written. There is no return value, so callers must check Status.
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    int count = lDto_.Count;
                    for (int k = 0; k < count; k++)
                    {
                        // The save queries reuse the same parameter names (@Status, @IDX and
                        // others), so the previous cup's parameters are cleared before this cup's
                        // query is built.
                        dbSQL.ClearParameters();
                        // Cup Record
                        CupDto dto = lDto_[k];
                        switch (dto.Status)
                        {
                            case eStatus.Existing:
                                break;
                            //
                            // InsertCup
                            //
                            case eStatus.New:
                                {
                                    // The new cup is tied to the sample before insert, because
                                    // cup_sid is part of the SET list.
                                    dto.cup_sid = dtoSample.s_id;
                                    // cup_referenceby must be set, or .Value throws and the catch
                                    // ends the save. Accession takes the sample's accession
                                    // number, and Container takes the workstation's next auto
                                    // number. TrayCup and Sequence keep the cup_id already on the
                                    // DTO.
                                    switch((WorkstationRefBy)dto.cup_referenceby.Value)
                                    {
                                        case WorkstationRefBy.Accession:
                                            {
                                                dto.cup_id = dtoSample.s_accno;
                                                break;
                                            }
                                        case WorkstationRefBy.Container:
                                            {
                                                dto.cup_id = AutoNumberModel.GetNextCup(dto.cup_wid);
                                                break;
                                            }
                                        case WorkstationRefBy.TrayCup:
                                            {
                                                break;
                                            }
                                        case WorkstationRefBy.Sequence:
                                            {
                                                break;
                                            }
                                    }
                                    //---------------------------
                                    dto.cup_idx = dbSQL.Insert(SetQuery(dto, dbSQL, @"Insert Into cups ", true));
                                    if (dto.cup_idx < 0)
                                    {
                                        throw new Exception("Failed to Insert Cup: " + dto.cup_id);
                                    }
                                    dto.Status = eStatus.Existing;
                                    //
                                    // Insert Observations, child Record
                                    //
                                    foreach (CresultsDto cr in dto.crlist)
                                    {
                                        // Children get the new cup_idx before their own insert, so
                                        // their cr_cup and ct_cup point at the row just created.
                                        cr.cr_cup = dto.cup_idx;
                                        if (!InsertOrUpdateCresults(cr, dbSQL))
                                        {
                                            throw new Exception("Failed to Insert Cresult");
                                        }
                                    }
                                    //-------------------------------------------
                                    // save ctest
                                    //
                                    foreach (CtestsDto ct in dto.ctlist) //Insert Ctest
                                    {
                                        ct.ct_cup = dto.cup_idx;

                                        if (!InsertOrUpdateCtests(ct, dbSQL))
                                        {
                                            throw new Exception("Failed to Insert Ctests");
                                        }

                                    }
                                    dto.Status = eStatus.Existing;
                                    break;
                                }
                            //
                            // Update Cup, Observations,
                            //
                            case eStatus.Dirty:
                                {
                                    // fNew=false adds "Where cup_idx = @IDX".
                                    if (!dbSQL.Update(SetQuery(dto, dbSQL, @"Update cups ", false)))
                                    {
                                        throw new Exception("Failed to Update Cup: " + dto.cup_id);
                                    }

                                    // Copies cup_idx onto every child, including children added
                                    // since the cup was loaded. New children are then inserted and
                                    // Dirty ones updated. A cresult marked Delete is removed.
                                    updateCupChildren(dto);
                                    foreach (CresultsDto cr in dto.crlist)
                                    {
                                        if (!InsertOrUpdateCresults(cr, dbSQL))
                                        {
                                            throw new Exception("Failed to Update Cresult");
                                        }
                                    }

                                    foreach (CtestsDto ct in dto.ctlist)
                                    {
                                        if (!InsertOrUpdateCtests(ct, dbSQL))
                                        {
                                            throw new Exception("Failed to Update Ctests");
                                        }
                                    }
                                    dto.Status = eStatus.Existing;
                                    break;
                                }
                            //
                            // Delete Cup, Observations
                            //
                            case eStatus.Delete:
                                {
                                    // The statement names only the cups row. The DTO keeps its
                                    // Delete status and stays in the list.
                                    if (!dbSQL.Delete(string.Format("Delete From cups Where cup_idx={0}", dto.cup_idx)))
                                    {
                                        throw new Exception("Failed to Delete Cup: " + dto.cup_id);
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-InsertOrUpdateAll", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-InsertOrUpdateAll, " + e.Message;
            }
        }
        //
        //####################################################
        //  
        public static bool InsertOrUpdate(SampleDto dtoSample)
        {
            // A sample-level save that returns a bool. Unlike InsertOrUpdateAll, it does not reset
            // Status. A failed cup update or delete returns false without logging. New children
            // get their cr_rid and ct_oid from the sample before insert.
            try 
            { 
            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                int count = dtoSample.cuplist.Count;
                for (int k = 0; k < count; k++)
                {
                    // The parameters are cleared per cup, because every cup query reuses the same
                    // parameter names.
                    dbSQL.ClearParameters();
                    // Cup Record
                    CupDto dto = dtoSample.cuplist[k];
                    switch (dto.Status)
                    {
                        case eStatus.Existing:
                            break;
                        //
                        // InsertCup
                        //
                        case eStatus.New:
                            {
                                dto.cup_sid = dtoSample.s_id;
                                // A null cup_referenceby throws on .Value, and the catch returns
                                // false.
                                switch ((WorkstationRefBy)dto.cup_referenceby.Value)
                                {
                                    case WorkstationRefBy.Accession:
                                        {
                                            dto.cup_id = dtoSample.s_accno;
                                            break;
                                        }
                                    case WorkstationRefBy.Container:
                                        {
                                            dto.cup_id = AutoNumberModel.GetNextCup(dto.cup_wid);
                                            break;
                                        }
                                    case WorkstationRefBy.TrayCup:
                                        {
                                            break;
                                        }
                                    case WorkstationRefBy.Sequence:
                                        {
                                            break;
                                        }
                                }
                                //---------------------------
                                dto.cup_idx = dbSQL.Insert(SetQuery(dto, dbSQL, @"Insert Into cups ", true));
                                // A negative id throws and is logged. A zero id is neither
                                // negative nor positive, so it reaches the else branch and returns
                                // false without a log entry.
                                if (dto.cup_idx < 0)
                                {
                                    throw new Exception("Failed to Insert Cup: " + dto.cup_id);
                                }
                                if (dto.cup_idx > 0)
                                {
                                    dto.Status = eStatus.Existing;
                                    //
                                    // Insert Observations, child Record
                                    //
                                    foreach (CresultsDto cr in dto.crlist)
                                    {
                                        cr.cr_cup = dto.cup_idx;
                                        // The sample result is matched by r_rsid, and the first
                                        // match is used. If none matches, Find returns null,
                                        // reading r_id throws, and the save ends in the catch with
                                        // false.
                                        cr.cr_rid = dtoSample.resultList.Find(r => r.r_rsid == cr.cr_rsid).r_id;
                                        if (!InsertOrUpdateCresults(cr, dbSQL))
                                        {
                                            throw new Exception("Failed to Insert Cresult");
                                        }
                                    }
                                    //-------------------------------------------
                                    // save ctest
                                    //
                                    foreach (CtestsDto ct in dto.ctlist) //Insert Ctest
                                    {
                                        ct.ct_cup = dto.cup_idx;
                                        // The order is matched by test id. If none matches, ct_oid
                                        // keeps the value the test already had.
                                        OrderDto od = dtoSample.orders.Find(o => o.o_testid == ct.ct_tsid);
                                        if (od != null)
                                        {
                                            ct.ct_oid = od.o_id;
                                        }
                                        if (!InsertOrUpdateCtests(ct, dbSQL))
                                        {
                                            throw new Exception("Failed to Insert Ctest");
                                        }

                                    }
                                    dto.Status = eStatus.Existing;
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            }
                        //
                        // Update Cup, Observations,
                        //
                        case eStatus.Dirty:
                            {
                                if (dbSQL.Update(SetQuery(dto, dbSQL, @"Update cups ", false)))
                                {
                                    updateCupChildren(dto);

                                    foreach (CresultsDto cr in dto.crlist)
                                    {
                                        if (!InsertOrUpdateCresults(cr, dbSQL))
                                        {
                                            throw new Exception("Failed to Update Cresult");
                                        }
                                    }

                                    foreach (CtestsDto ct in dto.ctlist)
                                    {
                                        if (!InsertOrUpdateCtests(ct, dbSQL))
                                        {
                                            throw new Exception("Failed to Update CTest");
                                        }
                                    }
                                    dto.Status = eStatus.Existing;
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            }
                        //
                        // Delete Cup, Observations
                        //
                        case eStatus.Delete:
                            {
                                // A failed delete ends the save with false; otherwise the cups
                                // after it are saved too.
                                if (!dbSQL.Delete(string.Format("Delete From cups Where cup_idx={0}", dto.cup_idx)))
                                {
                                    return false;
                                }
                                break;
                            }
                    }
                }
                // Reached only when every cup was saved or skipped. Existing cups count as
                // success.
                return true;
            }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }
        //
        //####################################################
        //  
        public static bool InsertOrUpdate(CupDto dto_, SampleDto dtoSample)
        {
            // Saves one cup and its children on one connection. Existing falls through to true
            // without writing. A Delete returns the delete's own result. Thrown failures are
            // logged and return false.
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // Cup Record
                    switch (dto_.Status)
                    {
                        //
                        // InsertCup
                        //
                        case eStatus.New:
                            {
                                dto_.cup_sid = dtoSample.s_id;
                                // The same reference-mode rules as the list saves decide cup_id
                                // before insert.
                                switch ((WorkstationRefBy)dto_.cup_referenceby.Value)
                                {
                                    case WorkstationRefBy.Accession:
                                        {
                                            dto_.cup_id = dtoSample.s_accno;
                                            break;
                                        }
                                    case WorkstationRefBy.Container:
                                        {
                                            dto_.cup_id = AutoNumberModel.GetNextCup(dto_.cup_wid);
                                            break;
                                        }
                                    case WorkstationRefBy.TrayCup:
                                        {
                                            break;
                                        }
                                    case WorkstationRefBy.Sequence:
                                        {
                                            break;
                                        }
                                }
                                //---------------------------
                                dto_.cup_idx = dbSQL.Insert(SetQuery(dto_, dbSQL, @"Insert Into cups ", true));
                                if (dto_.cup_idx < 0)
                                {
                                    throw new Exception("Failed to Insert Cup: " + dto_.cup_id);
                                }
                                // As in the sample save, an id of zero returns false without a log
                                // entry.
                                if (dto_.cup_idx > 0)
                                {
                                    dto_.Status = eStatus.Existing;

                                    //
                                    // Insert Observations, child Record
                                    //
                                    foreach (CresultsDto cr in dto_.crlist)
                                    {
                                        cr.cr_cup = dto_.cup_idx;
                                        if (!InsertOrUpdateCresults(cr, dbSQL))
                                        {
                                            throw new Exception("Failed to Insert Cresult");
                                        }
                                    }
                                    //-------------------------------------------
                                    // save ctest
                                    //
                                    foreach (CtestsDto ct in dto_.ctlist) //Insert Ctest
                                    {
                                        ct.ct_cup = dto_.cup_idx;
                                        if (!InsertOrUpdateCtests(ct, dbSQL))
                                        {
                                            throw new Exception("Failed to Insert Ctest");
                                        }

                                    }
                                    dto_.Status = eStatus.Existing;
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            }
                        //
                        // Update Cup, Observations,
                        //
                        case eStatus.Dirty:
                            {
                                if (dbSQL.Update(SetQuery(dto_, dbSQL, @"Update cups ", false)))
                                {
                                    // Children are re-pointed at this cup before they are written,
                                    // so newly added ones carry the right cup_idx.
                                    updateCupChildren(dto_);

                                    foreach (CresultsDto cr in dto_.crlist)
                                    {
                                        if (!InsertOrUpdateCresults(cr, dbSQL))
                                        {
                                            throw new Exception("Failed to Update Cresult");
                                        }
                                    }

                                    foreach (CtestsDto ct in dto_.ctlist)
                                    {
                                        if (!InsertOrUpdateCtests(ct, dbSQL))
                                        {
                                            throw new Exception("Failed to Update CTest");
                                        }
                                    }
                                    dto_.Status = eStatus.Existing;
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            }
                        //
                        // Delete Cup, Observations
                        //
                        case eStatus.Delete:
                            {
                                // Only the cups row is named, and dto_.Status stays Delete.
                                return dbSQL.Delete(string.Format("Delete From cups Where cup_idx={0}", dto_.cup_idx));
                            }
                    }
                }
                    return true;
                }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }
                

        //
        //####################################################
        //  
        public static void Delete(List<CupDto> dtoList)
        {
            // Deletes each cup by cup_idx on one connection. The first failure stops the loop
            // through the catch, and cups already deleted stay deleted. The DTOs' statuses are not
            // changed, and the outcome is reported only through Status.
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    foreach (CupDto dto in dtoList)
                    {
                        if (!dbSQL.Delete(string.Format("Delete From cups Where cup_idx={0} ", dto.cup_idx)))
                        {
                            throw new Exception("Failed to Delete Cup " + dto.cup_id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-Delete", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-Delete, " + e.Message;
            }
        }

        //
        //####################################################
        // 
        private static void updateCupChildren(CupDto dtoCup)
        {
            // Copies the parent key onto every child so that the update statements write the
            // current cup_idx into ct_cup and cr_cup.
            foreach (CtestsDto ct in dtoCup.ctlist)
            {
                ct.ct_cup = dtoCup.cup_idx;
            }
            foreach (CresultsDto cr in dtoCup.crlist)
            {
                cr.cr_cup = dtoCup.cup_idx;
            }
        }

        //
        //####################################################
        // 
        private static bool otherCupsContainTest(SampleDto sample, int? test, int? cupIdx_)
        {
            // Cups are compared by cup_idx. When both are null, as with unsaved cups, every
            // unsaved cup counts as the same cup and is skipped.
            foreach(CupDto cup in sample.cuplist)
            {
                if (cup.cup_idx != cupIdx_)
                {
                    // Tests already marked "D" do not count, so deleting a second cup with the
                    // same test can still drop the order.
                    if (cup.ctlist.Find(ct => ct.ct_tsid == test && ct.ct_status != "D" )!= null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //
        //####################################################
        // 
        private static string escapeSql(string value_)
        {
            // A null input stays null, which string.Format renders as empty, giving ''. For
            // example, ab'c\d becomes ab''c\\d inside the quoted literal.
            if (value_ == null)
                return null;
            return value_.Replace("\\", "\\\\").Replace("'", "''");
        }

        //
        //####################################################
        // 
        private static bool InsertOrUpdateCresults(CresultsDto dto_, MySqlClientProxy dbSQL)
        {
            // Helper for saving on a shared connection. Failures throw, so the caller's catch ends
            // the whole save. Existing results return true without writing.
            dbSQL.ClearParameters();
            switch (dto_.Status)
            {
                case eStatus.New:
                    dto_.cr_idx = dbSQL.Insert(SetCrQuery(dto_, dbSQL, @"Insert Into cresults ", true));
                    if (dto_.cr_idx < 0)
                    {
                        throw new Exception("Failed to Insert Cresults");
                    }
                    dto_.Status = eStatus.Existing;
                    return true;
                case eStatus.Dirty:
                    if (!dbSQL.Update(SetCrQuery(dto_, dbSQL, @"Update cresults ", false)))
                    {
                        throw new Exception("Failed to Update Cresults");
                    }
                    dto_.Status = eStatus.Existing;
                    return true;
                case eStatus.Delete:
                    // A deleted result keeps its Delete status in memory.
                    if (!dbSQL.Delete(string.Format("Delete From cresults Where cr_idx = {0}", dto_.cr_idx)))
                    {
                        throw new Exception("Failed to Delete Cresults");
                    }
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Saves one result on its own connection. Failures return false instead of throwing, and
        /// exceptions are logged into Status.
        /// </summary>
        public static bool InsertOrUpdateCresults(CresultsDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.cr_idx = dbSQL.Insert(SetCrQuery(dto_, dbSQL, @"Insert Into cresults ", true));
                            if (dto_.cr_idx < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSQL.Update(SetCrQuery(dto_, dbSQL, @"Update cresults ", false)))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            // Returns the delete's own result. The DTO keeps its Delete status.
                            return dbSQL.Delete(string.Format("Delete From cresults Where cr_idx = {0}", dto_.cr_idx));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-InsertOrUpdateCresults", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-InsertOrUpdateCresults, " + e.Message;
                return false;
            }
        }
        //
        //####################################################
        // 
        private static bool InsertOrUpdateCtests(CtestsDto dto_, MySqlClientProxy dbSQL)
        {
            // Helper for saving on a shared connection. Only New and Dirty are written, so a test
            // in any other status returns true with no database call. Failures throw into the
            // caller's catch.
            dbSQL.ClearParameters();
            switch (dto_.Status)
            {
                case eStatus.New:
                    dto_.ct_idx = dbSQL.Insert(SetCtQuery(dto_, dbSQL, @"Insert Into ctests ", true));
                    if (dto_.ct_idx < 0)
                    {
                        throw new Exception("Failed to Insert Ctest");
                    }
                    dto_.Status = eStatus.Existing;
                    return true;
                case eStatus.Dirty:
                    // A Dirty test is updated here, but its Status is not set back to Existing.
                    if (!dbSQL.Update(SetCtQuery(dto_, dbSQL, @"Update ctests ", false)))
                    {
                        throw new Exception("Failed to Update Ctest");
                    }
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Saves one test on its own connection. Errors are logged and return false. Statuses other
        /// than New and Dirty reach the final return true without a write.
        /// </summary>
        public static bool InsertOrUpdateCtests(CtestsDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.ct_idx = dbSQL.Insert(SetCtQuery(dto_, dbSQL, @"Insert Into ctests ", true));
                            if (dto_.ct_idx < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            // Returns the Update's success flag directly, and the DTO's Status is
                            // not changed.
                            return dbSQL.Update(SetCtQuery(dto_, dbSQL, @"Update ctests ", false));
                    }
                }
            }
            catch (Exception e)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "CupModel-InsertOrUpdateCtests", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "CupModel-InsertOrUpdateCtests, " + e.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies the result with its cr_idx and Status kept, so the copy still refers to the same
        /// cresults row. The result data is copied through DResultsModel.Clone.
        /// </summary>
        public static CresultsDto Clone(CresultsDto dto)
        {
            CresultsDto cr = new CresultsDto
            {
                cr_idx = dto.cr_idx,
                cr_cup = dto.cr_cup,
                cr_rid = dto.cr_rid,
                cr_status = dto.cr_status,
                cr_dwn = dto.cr_dwn,
                cr_rsid = dto.cr_rsid,
                cr_rstatus = dto.cr_rstatus,
                cr_wid = dto.cr_wid,
                cr_comment = dto.cr_comment,
                cr_refrng = dto.cr_refrng,
                cr_resflag = dto.cr_resflag,
                cr_units = dto.cr_units,
                cr_ctest = dto.cr_ctest,
                cr_raw = dto.cr_raw,
                cr_dtdwn = dto.cr_dtdwn,
                rs_type = dto.rs_type,
                rs_name = dto.rs_name,
                rs_code = dto.rs_code,
                Status = dto.Status,
                resultdata = DResultsModel.Clone(dto.resultdata)
            };
            return cr;
        }

        /// <summary>
        /// Appends a MySQL "Set col = value, ..." list to an Insert or Update prefix, so both
        /// statements share one column list. cup_idx is not in the SET list: on insert it comes
        /// back from dbSQL.Insert, and on update it appears only in the WHERE clause. res_composit
        /// is read by createCup but never written here.
        /// </summary>
        private static string SetQuery(CupDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set cup_sid = " + dbSQL.SetAndAdd("@Sid", Dto.cup_sid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_container =  " + dbSQL.SetAndAdd("@Container", Dto.cup_container, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_stype =  " + dbSQL.SetAndAdd("@Stype", Dto.cup_stype, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_id =  " + dbSQL.SetAndAdd("@Cupid", Dto.cup_id, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_seq =  " + dbSQL.SetAndAdd("@Cupseq", Dto.cup_seq, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_traycup =  " + dbSQL.SetAndAdd("@Traycup", Dto.cup_traycup, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_wid =  " + dbSQL.SetAndAdd("@Wid", Dto.cup_wid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_status =  " + dbSQL.SetAndAdd("@Status", Dto.cup_status, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_referenceby =  " + dbSQL.SetAndAdd("@Referenceby", Dto.cup_referenceby, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_dtcollected =  " + dbSQL.SetAndAdd("@Dtcollected", Dto.cup_dtcollected, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_collected =  " + dbSQL.SetAndAdd("@Collected", Dto.cup_collected, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cup_instrument =  " + dbSQL.SetAndAdd("@Instrument", Dto.cup_instrument, dbSQL, eStringAfiOptions.None);
            if (!fNew)
            {
                sQuery += " Where cup_idx =  " + dbSQL.SetAndAdd("@IDX", Dto.cup_idx, dbSQL, eStringAfiOptions.None);
            }
            return sQuery;
        }
        /// <summary>
        /// Same SET pattern for ctests rows. The WHERE clause on ct_idx is added only for updates.
        /// </summary>
        private static string SetCtQuery(CtestsDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set ct_tsid = " + dbSQL.SetAndAdd("@Testid", Dto.ct_tsid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,ct_cup =  " + dbSQL.SetAndAdd("@CupId", Dto.ct_cup, dbSQL, eStringAfiOptions.None);
            sQuery += " ,ct_dwn =  " + dbSQL.SetAndAdd("@Dwn", Dto.ct_dwn, dbSQL, eStringAfiOptions.None);
            sQuery += " ,ct_status =  " + dbSQL.SetAndAdd("@Status", Dto.ct_status, dbSQL, eStringAfiOptions.None);
            sQuery += " ,ct_wid =  " + dbSQL.SetAndAdd("@Wid", Dto.ct_wid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,ct_oid =  " + dbSQL.SetAndAdd("@Oid", Dto.ct_oid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,ct_dtdwn =  " + dbSQL.SetAndAdd("@DTdwn", Dto.ct_dtdwn, dbSQL, eStringAfiOptions.None);
            if (!fNew)
            {
                sQuery += " Where ct_idx =  " + dbSQL.SetAndAdd("@IDX", Dto.ct_idx, dbSQL, eStringAfiOptions.None);
            }
            return sQuery;
        }
        /// <summary>
        /// Same SET pattern for cresults rows. The rs_ display fields and resultdata are not
        /// written, because they are not columns of cresults.
        /// </summary>
        private static string SetCrQuery(CresultsDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set cr_cup = " + dbSQL.SetAndAdd("@Cupid", Dto.cr_cup, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_rid =  " + dbSQL.SetAndAdd("@Rid", Dto.cr_rid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_status =  " + dbSQL.SetAndAdd("@Status", Dto.cr_status, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_dwn =  " + dbSQL.SetAndAdd("@Dwn", Dto.cr_dwn, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_rsid =  " + dbSQL.SetAndAdd("@Rsid", Dto.cr_rsid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_rstatus =  " + dbSQL.SetAndAdd("@Rstatus", Dto.cr_rstatus, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_wid =  " + dbSQL.SetAndAdd("@Wid", Dto.cr_wid, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_comment =  " + dbSQL.SetAndAdd("@Comment", Dto.cr_comment, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_refrng =  " + dbSQL.SetAndAdd("@RefRng", Dto.cr_refrng, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_resflag =  " + dbSQL.SetAndAdd("@ResFlag", Dto.cr_resflag, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_units =  " + dbSQL.SetAndAdd("@Units", Dto.cr_units, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_ctest =  " + dbSQL.SetAndAdd("@Ctest", Dto.cr_ctest, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_raw =  " + dbSQL.SetAndAdd("@Craw", Dto.cr_raw, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_dtdwn =  " + dbSQL.SetAndAdd("@DTdwn", Dto.cr_dtdwn, dbSQL, eStringAfiOptions.None);
            sQuery += " ,cr_resultrequired =  " + dbSQL.SetAndAdd("@Required", Dto.cr_resultrequired, dbSQL, eStringAfiOptions.None);
            if (!fNew)
            {
                sQuery += " Where cr_idx =  " + dbSQL.SetAndAdd("@IDX", Dto.cr_idx, dbSQL, eStringAfiOptions.None);
            }
            return sQuery;
        }

        /// <summary>
        /// Shared error slot for every static method. Most calls replace it on entry, so it
        /// reflects the latest call that reset it.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        public CupDto Dto { get; set; }
        public static CupModel Create()
        {
            CupModel obj = new CupModel();
            return obj;
        }
        /// <summary>
        /// Shared static list. GetCups returns this list itself, not a copy.
        /// </summary>
        public static List<CupDto> Cups = new List<CupDto>();

        /// <summary>
        /// Accumulator that FromQuery fills with one CupDto per distinct cup_idx.
        /// </summary>
        public List<CupDto> lDto { get; set; } = new List<CupDto>();
        public CupModel()
        {
        }

        public static List<CupDto> GetCups()
        {
            return Cups;
        }
    }
}
