/*
 * Moves a visit insurance record between DataRows, VisitInsuranceDto and the visitins table.
 * Initialize turns one DataRow into a DTO marked Existing. InsertOrUpdate reads the DTO's Status
 * to choose an insert, update or delete, building the first two through SetQuery. Nothing is
 * cached: after a call, only the DTO's Status and the shared static Status carry any state.
 */
namespace peldaBex
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using xEngine.Framework;
    using MySqlClient;

    /// <summary>
    /// Flat mirror of one visitins row. vins_id is the key for updates and deletes and is never
    /// written by SetQuery, and Status tells InsertOrUpdate which statement to run.
    /// </summary>
    public class VisitInsuranceDto
    {
        public int? vins_id { get; set; }
        public string vins_vid { get; set; }
        public string vins_glname { get; set; }
        public string vins_gfname { get; set; }
        public string vins_gmi { get; set; }
        public string vins_gaddr1 { get; set; }
        public string vins_gaddr2 { get; set; }
        public string vins_gcity { get; set; }
        public string vins_gcity2 { get; set; }
        public string vins_gstate { get; set; }
        public string vins_gcountry { get; set; }
        public string vins_gzip { get; set; }
        public int? vins_grelationship { get; set; }
        public bool vins_workmanscomp { get; set; }
        public int? vins_pinsurance { get; set; }
        public string vins_pgroup { get; set; }
        public string vins_pplancode { get; set; }
        public string vins_ppolicy { get; set; }
        public string vins_plname { get; set; }
        public string vins_pfname { get; set; }
        public string vins_pmi { get; set; }
        public int? vins_prelationship { get; set; }
        public int? vins_sinsurance { get; set; }
        public string vins_sgroup { get; set; }
        public string vins_splancode { get; set; }
        public string vins_spolicy { get; set; }
        public string vins_slname { get; set; }
        public string vins_sfname { get; set; }
        public string vins_smi { get; set; }
        public int? vins_srelationship { get; set; }
        public eStatus Status { get; set; }

    }

    /// <summary>
    /// Has only static members. It builds DTOs from rows and persists them, opening a new
    /// MySqlClientProxy for each InsertOrUpdate call.
    /// </summary>
    public class VisitInsuranceModel
    {
        /// <summary>
        /// InsertOrUpdate resets this at its start and marks it Error with the message only when an
        /// exception is caught. A false return from a failed Insert, Update or Delete leaves it in
        /// its reset state.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Reads each column by name through the framework's DataRow helpers and marks the result
        /// Existing, so saving it unchanged writes nothing.
        /// </summary>
        private static VisitInsuranceDto create(DataRow dr)
        {
            var r = new VisitInsuranceDto()
            {
                vins_id = dr.ToInt("vins_id"),
                vins_vid = dr.ToDbString("vins_vid"),
                vins_glname = dr.ToDbString("vins_glname"),
                vins_gfname = dr.ToDbString("vins_gfname"),
                vins_gmi = dr.ToDbString("vins_gmi"),
                vins_gaddr1 = dr.ToDbString("vins_gaddr1"),
                vins_gaddr2 = dr.ToDbString("vins_gaddr2"),
                vins_gcity = dr.ToDbString("vins_gcity"),
                vins_gcity2 = dr.ToDbString("vins_gcity2"),
                vins_gstate = dr.ToDbString("vins_gstate"),
                vins_gcountry = dr.ToDbString("vins_gcountry"),
                vins_gzip = dr.ToDbString("vins_gzip"),
                vins_grelationship = dr.ToInt("vins_grelationship"),
                vins_workmanscomp = dr.ToBool("vins_workmanscomp"),
                vins_pinsurance = dr.ToInt("vins_pinsurance"),
                vins_pgroup = dr.ToDbString("vins_pgroup"),
                vins_pplancode = dr.ToDbString("vins_pplancode"),
                vins_ppolicy = dr.ToDbString("vins_ppolicy"),
                vins_plname = dr.ToDbString("vins_plname"),
                vins_pfname = dr.ToDbString("vins_pfname"),
                vins_pmi = dr.ToDbString("vins_pmi"),
                vins_prelationship = dr.ToInt("vins_prelationship"),
                vins_sinsurance = dr.ToInt("vins_sinsurance"),
                vins_sgroup = dr.ToDbString("vins_sgroup"),
                vins_splancode = dr.ToDbString("vins_splancode"),
                vins_spolicy = dr.ToDbString("vins_spolicy"),
                vins_slname = dr.ToDbString("vins_slname"),
                vins_sfname = dr.ToDbString("vins_sfname"),
                vins_smi = dr.ToDbString("vins_smi"),
                vins_srelationship = dr.ToInt("vins_srelationship"),
                Status = eStatus.Existing
            };

            return r;
        }

        /// <summary>
        /// Public entry point that only forwards to create.
        /// </summary>
        public static VisitInsuranceDto Initialize(DataRow dr)
        {
            return create(dr);
        }

        /// <summary>
        /// Returns true when the requested change succeeded or no change was pending. Returns false
        /// for a null DTO, a failed database call or an exception.
        /// </summary>
        public static bool InsertOrUpdate(VisitInsuranceDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // The null check runs after the proxy is constructed, and returns false
                    // without touching Status beyond the reset above.
                    if (dto_ == null)
                        return false;
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // NonQuery is used rather than an id-returning insert, so vins_id on
                            // the DTO keeps whatever value it had.
                            if (!dbSQL.NonQuery(SetQuery(dto_, dbSQL, @"Insert Into visitins ", true)))
                                return false;
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update visitins ", false)))
                                return false;
                            // Status changes only after the update reports success, so a failed
                            // save stays Dirty and can be tried again.
                            dto_.Status = eStatus.Existing;
                            break;
                        // Deletes by vins_id alone, without SetQuery. The DTO keeps Status Delete
                        // afterwards, so saving it again issues the delete again.
                        case eStatus.Delete:
                            if (!dbSQL.Delete("Delete From visitins Where vins_id = " + dbSQL.SetAndAdd("@Id", dto_.vins_id, dbSQL)))
                                return false;
                            break;
                    }
                    // Also reached for Existing, which matches no case and writes nothing.
                    return true;
                }
            }
            catch (Exception e)
            {
                // The DTO's Status is left as it was, because the assignments above run only after
                // a successful call.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitInsuranceModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "VisitInsuranceModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the MySQL SET-form assignments used by both insert and update, binding each field
        /// through SetAndAdd; for an update, the WHERE clause is appended last.
        /// </summary>
        private static string SetQuery(VisitInsuranceDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // Clearing first means only the parameters added below are bound to this statement.
            dbSQL.ClearParameters();
            sQuery += @" Set vins_vid = " + dbSQL.SetAndAdd("@Vid", Dto.vins_vid, dbSQL);
            sQuery += @",vins_gfname = " + dbSQL.SetAndAdd("@gfname", Dto.vins_gfname, dbSQL);
            sQuery += @",vins_glname = " + dbSQL.SetAndAdd("@glname", Dto.vins_glname, dbSQL);
            sQuery += @",vins_gmi = " + dbSQL.SetAndAdd("@gmi", Dto.vins_gmi, dbSQL);
            sQuery += @",vins_gaddr1 = " + dbSQL.SetAndAdd("@gaddr1", Dto.vins_gaddr1, dbSQL);
            sQuery += @",vins_gaddr2 = " + dbSQL.SetAndAdd("@gaddr2", Dto.vins_gaddr2, dbSQL);
            sQuery += @",vins_gcity = " + dbSQL.SetAndAdd("@gcity", Dto.vins_gcity, dbSQL);
            sQuery += @",vins_gcity2 = " + dbSQL.SetAndAdd("@gcity2", Dto.vins_gcity2, dbSQL);
            sQuery += @",vins_gstate = " + dbSQL.SetAndAdd("@gstate", Dto.vins_gstate, dbSQL);
            sQuery += @",vins_gzip = " + dbSQL.SetAndAdd("@gzip", Dto.vins_gzip, dbSQL);
            sQuery += @",vins_grelationship = " + dbSQL.SetAndAdd("@grelationship", Dto.vins_grelationship, dbSQL);
            sQuery += @",vins_workmanscomp = " + dbSQL.SetAndAdd("@workmanscomp", Dto.vins_workmanscomp, dbSQL);
            sQuery += @",vins_pinsurance = " + dbSQL.SetAndAdd("@pinsurance", Dto.vins_pinsurance, dbSQL);
            sQuery += @",vins_pgroup = " + dbSQL.SetAndAdd("@pgroup", Dto.vins_pgroup, dbSQL);
            sQuery += @",vins_pplancode = " + dbSQL.SetAndAdd("@pplancode", Dto.vins_pplancode, dbSQL);
            sQuery += @",vins_ppolicy = " + dbSQL.SetAndAdd("@ppolicy", Dto.vins_ppolicy, dbSQL);
            sQuery += @",vins_plname = " + dbSQL.SetAndAdd("@plname", Dto.vins_plname, dbSQL);
            sQuery += @",vins_pfname = " + dbSQL.SetAndAdd("@pfname", Dto.vins_pfname, dbSQL);
            sQuery += @",vins_pmi = " + dbSQL.SetAndAdd("@pmi", Dto.vins_pmi, dbSQL);
            sQuery += @",vins_prelationship = " + dbSQL.SetAndAdd("@prelationship", Dto.vins_prelationship, dbSQL);
            sQuery += @",vins_sinsurance = " + dbSQL.SetAndAdd("@sinsurance", Dto.vins_sinsurance, dbSQL);
            sQuery += @",vins_sgroup = " + dbSQL.SetAndAdd("@sgroup", Dto.vins_sgroup, dbSQL);
            sQuery += @",vins_splancode = " + dbSQL.SetAndAdd("@splancode", Dto.vins_splancode, dbSQL);
            sQuery += @",vins_spolicy = " + dbSQL.SetAndAdd("@spolicy", Dto.vins_spolicy, dbSQL);
            sQuery += @",vins_slname = " + dbSQL.SetAndAdd("@slname", Dto.vins_slname, dbSQL);
            sQuery += @",vins_sfname = " + dbSQL.SetAndAdd("@sfname", Dto.vins_sfname, dbSQL);
            sQuery += @",vins_smi = " + dbSQL.SetAndAdd("@smi", Dto.vins_smi, dbSQL);
            sQuery += @",vins_srelationship = " + dbSQL.SetAndAdd("@srelationship", Dto.vins_srelationship, dbSQL);
            if (!fNew)
            {
                // The row is matched on its own id, bound under its own parameter name.
                sQuery += $@" Where vins_id = " + dbSQL.SetAndAdd("@Id", Dto.vins_id, dbSQL);
            }
            return sQuery;
        }
    }
}
