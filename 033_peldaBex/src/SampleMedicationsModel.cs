/*
 * Reads and writes the sampledrug rows that link medications to a sample. FromSid queries the
 * links for one sample joined to medication and maps each row with Create. The two InsertOrUpdate
 * overloads walk a list of dtos and issue an insert, update or delete for each according to its
 * Status, with SetQuery building the statement. Errors are not thrown to callers: each public
 * database method resets the static Status at its start and, on failure, logs the exception and
 * records it there, so callers must check Status afterwards.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class SampleMedicationsModel
    {
        public static List<SampleMedicationsDto> SampleMeds = new List<SampleMedicationsDto>();
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Shortcut that reads the medications for the sample's s_id.
        /// </summary>
        public static List<SampleMedicationsDto> FromSample(SampleDto dtoSample_)
        {
            return FromSid(dtoSample_.s_id);
        }
        public static List<SampleMedicationsDto> FromSid(int? sid_)
        {

            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    List<SampleMedicationsDto> l = new List<SampleMedicationsDto>();
                    // The left join keeps link rows whose medication is missing; their pmed
                    // columns then come back null.
                    var dt = dbSQL.DtQuery(
                        string.Format(
                            @"Select *
From sampledrug sd
Left Join medication m on m.pmed_idx = sd.sd_mid
Where sd.sd_sid = {0}", sid_));
                    foreach (DataRow dr in dt.Rows)
                    {
                        l.Add(Create(dr));
                    }
                    return l;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleMedicationsModel-FromSid", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SampleMedicationsModel-FromSId, " + ex.Message;
                return new List<SampleMedicationsDto>();
            }
        }

        /// <summary>
        /// Saves the sample's medications in list order. An exception stops the loop, so the items
        /// after the failing one are neither sent nor changed.
        /// </summary>
        public static void InsertOrUpdate(SampleDto sampledto)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    foreach (SampleMedicationsDto med in sampledto.medications)
                    {
                        dbSQL.ClearParameters();
                        switch (med.Status)
                        {
                            case eStatus.New:
                                // New links are tied to the sample here, so the sample must
                                // already have its s_id when this runs.
                                med.sd_sid = sampledto.s_id;
                                med.sd_idx = dbSQL.Insert(SetQuery(med, dbSQL, "Insert Into sampledrug "));
                                // Only a positive id marks the row as saved; otherwise it stays
                                // New and a later call tries the insert again.
                                if (med.sd_idx > 0)
                                    med.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                // The result of Update is not checked and the status stays Dirty,
                                // so every later call sends this update again.
                                dbSQL.Update(SetQuery(med, dbSQL, "Update sampledrug ", false));
                                break;
                            case eStatus.Delete:
                                // After the row is removed, the dto stays in the list and keeps
                                // its Delete status.
                                dbSQL.Delete("Delete From sampledrug Where sd_idx = " + dbSQL.SetAndAdd("@Idx", med.sd_idx, dbSQL));
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleMedicationsModel-InsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SampleMedicationsModel-InsertOrUpdate, " + ex.Message;
            }
        }
        /// <summary>
        /// Works like the SampleDto overload, except that sd_sid is not filled in, so each New dto
        /// must already carry its sample id.
        /// </summary>
        public static void InsertOrUpdate(List<SampleMedicationsDto> lDto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    foreach (SampleMedicationsDto med in lDto_)
                    {
                        dbSQL.ClearParameters();
                        switch (med.Status)
                        {
                            case eStatus.New:
                                med.sd_idx = dbSQL.Insert(SetQuery(med, dbSQL, "Insert Into sampledrug "));
                                if (med.sd_idx > 0)
                                    med.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                dbSQL.Update(SetQuery(med, dbSQL, "Update sampledrug ", false));
                                break;
                            case eStatus.Delete:
                                dbSQL.Delete("Delete From sampledrug Where sd_idx = " + dbSQL.SetAndAdd("@Idx", med.sd_idx, dbSQL));
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleMedicationsModel-InsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SampleMedicationsModel-InsertOrUpdate, " + ex.Message;
            }
        }
        /// <summary>
        /// Writes only the link columns sd_sid, sd_mid and sd_hrs; the pmed fields come from the
        /// join and are never saved. With fNew false, the Where on sd_idx limits the update to one
        /// row.
        /// </summary>
        private static string SetQuery(SampleMedicationsDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery = sQuery + " Set sd_sid = " + dbSQL.SetAndAdd("@Sid", Dto.sd_sid, dbSQL);

            sQuery = sQuery + " ,sd_mid = " + dbSQL.SetAndAdd("@Med", Dto.sd_mid, dbSQL);

            sQuery = sQuery + " ,sd_hrs = " + dbSQL.SetAndAdd("@Hrs", Dto.sd_hrs, dbSQL);

            if (!fNew)
            {
                sQuery = sQuery + " Where sd_idx = " + dbSQL.SetAndAdd("@Idx", Dto.sd_idx, dbSQL);
            }
            return sQuery;
        }
        /// <summary>
        /// Maps one joined row to a dto. Status is not set here, so it keeps the default value of
        /// eStatus.
        /// </summary>
        private static SampleMedicationsDto Create(DataRow dr)
        {
            SampleMedicationsDto Dto = new SampleMedicationsDto();
                       
                Dto.sd_idx = dr.ToInt("sd_idx");

                Dto.sd_sid = dr.ToInt("sd_sid");

                Dto.sd_mid = dr.ToInt("sd_mid");

                Dto.sd_hrs = dr.ToInt("sd_hrs");

                Dto.pmed_name = dr.ToDbString("pmed_name");

                Dto.pmed_class = dr.ToInt("pmed_class");

                Dto.pmed_all = dr.ToBool("pmed_all");

                return Dto;
        }
    }
}
