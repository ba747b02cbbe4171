/*
 * Reads, creates, updates and deletes visit rows in MySQL and builds visit DTOs from query
 * results. Initialize groups a joined result table by v_id, builds one visit from the first row of
 * each group, and can hand the whole group to SampleModel for that visit's samples. The
 * single-visit reads embed v_id as a quoted literal through SqlLiteral, while InsertOrUpdate
 * builds its column list through SetAndAdd. Every database method first replaces the shared Status
 * and, on an exception, logs it and records it there before returning a fallback value.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using peldaBex;

namespace peldaBex {
    public class VisitModel {
        public VisitDto Dto { get; set; }

        private List<VisitDto> Visits = new List<VisitDto>();
        public List<VisitDto> lDto { get; set; } = new List<VisitDto>();

        private VisitDto create(DataRow dr)
        {
            VisitDto retDto = new VisitDto
            {
                v_id = dr.ToDbString("v_id"),
                v_ptmrn = dr.ToDbString("v_ptmrn"),
                v_type = dr.ToInt("v_type", true),
                v_dtadmit = dr.DbToDateTime("v_dtadmit"),
                v_emr = dr.ToDbString("v_emr"),
                v_ward = dr.ToDbString("v_ward"),
                v_room = dr.ToDbString("v_room"),
                v_heightunits = dr.ToDbString("v_heightunits"),
                v_height = dr.ToDecimal("v_height"),
                v_weightunits = dr.ToDbString("v_weightunits"),
                v_weight = dr.ToDecimal("v_weight"),
                v_billtype = dr.ToInt("v_billtype", true),
                v_placerVisit = dr.ToDbString("v_placerVisit"),
                Status = eStatus.Existing,
                insurance = VisitInsuranceModel.Initialize(dr)
            };
            return retDto;
        }

        public static List<VisitDto> Initialize(DataTable dt_, eModelFlags flags)
        {
            VisitModel model = new VisitModel();
            // Anonymous types compare by value, so Distinct gives each v_id once, in order of
            // first appearance.
            var query = dt_.AsEnumerable().Select(r => new { vs = r.Field<string>("v_id") }).Distinct().ToList();
            foreach (var visitrow in query) {
                if (visitrow.vs == null) continue;
                // Example: rows (V1,s1), (V1,s2), (V2,s3) give two groups; V1's copy holds two
                // rows, and its first row supplies the visit fields while both rows go to
                // SampleModel.
                DataTable newTable = dt_.AsEnumerable().Where(d => d.Field<string>("v_id") == visitrow.vs).CopyToDataTable();
                VisitDto dto = model.Init(newTable.Rows[0]);
                if (flags.HasFlag(eModelFlags.Samples))
                    dto.Samples.AddRange(SampleModel.Initialize(newTable, flags));
            }
            // Every visit built above was added to model.lDto by Init, so the grouped visits are
            // returned from there.
            return model.lDto;
        }
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Quotes a value for direct use in SQL by doubling backslashes and single quotes; null
        /// becomes ''. Example: O'Brien becomes 'O''Brien'.
        /// </summary>
        static string SqlLiteral(string value_)
        {
            return "'" + (value_ ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Returns a blank VisitDto both when no row matches and when the query fails; only Status
        /// tells the two apart.
        /// </summary>
        public static VisitDto FromVid(string vid_)
        {
            try {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy()) {

                    var dt = dbSql.DtQuery(@"Select * From visit
 Where v_id = " + SqlLiteral(vid_));
                    if (dt.Rows.Count == 0) return new VisitDto();

                    var m = new VisitModel();
                    return m.Init(dt.Rows[0]);
                }
            } catch (Exception ex) {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitModel-FromVid", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "VisitModel-FromVid, " + ex.Message;
                return new VisitDto();
            }
        }

        public static bool VisitExists(string vid_)
        {
            try {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy()) {

                    var vid = dbSql.GetScalarString(@"Select v_id From visit
 Where v_id = " + SqlLiteral(vid_));
                    if (string.IsNullOrWhiteSpace(vid))
                        return false;
                    return true;
                }
            } catch (Exception ex) {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitModel-VisitExists", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "VisitModel-VisitExists, " + ex.Message;
                return true;
            }
        }

        /// <summary>
        /// Creates the visit with a non-null insurance object, because InsertOrUpdate writes
        /// vins_vid on it when inserting, and attaches it to the patient's Visits list.
        /// </summary>
        public static VisitDto AddNewVisit(PatientDto dto_)
        {
            VisitDto visit = new VisitDto
            {
                insurance = new VisitInsuranceDto()
            };
            dto_.Visits.Add(visit);
            return visit;
        }

        /// <summary>
        /// Returns true for a Delete that succeeds, a New that inserts, and for every Dirty or
        /// other Status; only a failed insert or delete, or an exception, returns false.
        /// </summary>
        public static bool InsertOrUpdate(VisitDto dto_)
        {
            try {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy()) {
                    switch (dto_.Status) {
                        case eStatus.New:
                            // The "<AUTO>" check runs before the id is copied to the insurance and
                            // before the insert, so every later step uses the generated number.
                            if (dto_.v_id.ToUpper() == "<AUTO>")
                                dto_.v_id = AutoNumberModel.GetNextVisit();
                            dto_.insurance.vins_vid = dto_.v_id;
                            var res = dbSql.Insert(SetQuery(dto_, dbSql, "Insert Into visit ", true));
                            if (res < 0) return false;

                            dto_.Status = eStatus.Existing;
                            dto_.insurance.vins_vid = dto_.v_id;
                            // Insurance is saved only after the visit row exists, and samples get
                            // the final v_id here but are not saved by this method.
                            VisitInsuranceModel.InsertOrUpdate(dto_.insurance);
                            foreach (SampleDto mdto in dto_.Samples) {
                                mdto.s_visit = dto_.v_id;
                            }
                            break;
                        case eStatus.Dirty:
                            // SetQuery's Where reuses @Vid, which holds the DTO's current v_id, so
                            // an update finds the row by that value and cannot change the key.
                            if (dbSql.Update(SetQuery(dto_, dbSql, "Update visit ", false))) {
                                dto_.Status = eStatus.Existing;
                                foreach (SampleDto mdto in dto_.Samples) {
                                    mdto.s_visit = dto_.v_id;
                                }
                            }
                            break;
                        case eStatus.Delete:
                            // Only the visit row is removed; Delete below also removes the
                            // visitins rows first.
                            var del = dbSql.Delete("Delete From visit Where v_id = " + SqlLiteral(dto_.v_id));
                            if (!del)
                                return false;
                            break;
                    }
                    return true;
                }
            } catch (Exception ex) {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitModel-InsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "VisitModel-InsertOrUpdate, " + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// For each visit, deletes the insurance rows before the visit row. Results of the
        /// individual deletes are not checked, and an exception stops the remaining visits and is
        /// recorded in Status.
        /// </summary>
        public static void Delete(List<VisitDto> dtoList)
        {
            try {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy()) {
                    foreach (VisitDto vdto in dtoList) {
                        dbSql.Delete("Delete From visitins Where vins_vid = " + SqlLiteral(vdto.v_id));
                        dbSql.Delete("Delete From visit Where v_id = " + SqlLiteral(vdto.v_id));
                    }
                }
            } catch (Exception ex) {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitModel-Delete", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "VisitModel-Delete, " + ex.Message;
            }
        }

        /// <summary>
        /// Unlike xclient, v_id is written on insert too, because visit ids come from the caller or
        /// AutoNumberModel rather than from the database.
        /// </summary>
        static string SetQuery(VisitDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += @" Set v_id = " + dbSQL.SetAndAdd("@Vid", Dto.v_id, dbSQL);
            sQuery += @",v_ptmrn = " + dbSQL.SetAndAdd("@Ptmrn", Dto.v_ptmrn, dbSQL);
            sQuery += @",v_type = " + dbSQL.SetAndAdd("@Type", Dto.v_type, dbSQL);
            sQuery += @",v_dtadmit = " + dbSQL.SetAndAdd("@DTadmit", Dto.v_dtadmit, dbSQL);
            sQuery += @",v_emr = " + dbSQL.SetAndAdd("@Emr", Dto.v_emr, dbSQL);
            sQuery += @",v_ward = " + dbSQL.SetAndAdd("@Ward", Dto.v_ward, dbSQL);
            sQuery += @",v_room = " + dbSQL.SetAndAdd("@Room", Dto.v_room, dbSQL);
            sQuery += @",v_heightunits = " + dbSQL.SetAndAdd("@Heightunits", Dto.v_heightunits, dbSQL);
            sQuery += @",v_height = " + dbSQL.SetAndAdd("@Height", Dto.v_height, dbSQL);
            sQuery += @",v_weightunits = " + dbSQL.SetAndAdd("@Weightunits", Dto.v_weightunits, dbSQL);
            sQuery += @",v_weight = " + dbSQL.SetAndAdd("@Weight", Dto.v_weight, dbSQL);
            sQuery += @",v_billtype = " + dbSQL.SetAndAdd("@Billtype", Dto.v_billtype, dbSQL);
            sQuery += @",v_placerVisit = " + dbSQL.SetAndAdd("@PlacerVisit", Dto.v_placerVisit, dbSQL);

            if (!fNew)
                sQuery += " Where v_id = @Vid";
            return sQuery;
        }
    }
}
