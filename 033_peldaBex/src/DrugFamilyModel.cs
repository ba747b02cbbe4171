/*
 * Loads the drugfamily table, ordered by name, into a static cache of DrugFamily records.
 * ReadPersistent fills a fresh model through the Init extension, which marks every row Existing,
 * and then swaps a copy into Persistent. On an exception it logs the error, sets the shared Status
 * to Error and returns an empty list while the old cache stays.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    public static class DrugFamilyModelExtensions
    {
        /// <summary>
        /// Appends one record per row to lDto without clearing it, so each call needs a fresh
        /// model.
        /// </summary>
        public static void Init(this DrugFamilyModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new DrugFamily
                {
                    _drgf_idx = dr.ToInt("drgf_idx"),
                    _drgf_name = dr.ToDbString("drgf_name"),
                    _drgf_order = dr.ToInt("drgf_order"),
                    status = eStatus.Existing
                });
            }
        }
    }

    /// <summary>
    /// Cache of the drugfamily table.
    /// </summary>
    public class DrugFamilyModel
    {
        public static List<DrugFamily> Persistent = new List<DrugFamily>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<DrugFamily> lDto { get; set; } = new List<DrugFamily>();

        public static List<DrugFamily> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DrugFamilyModel model = new DrugFamilyModel();
                    model.Init(dbSQL.DtQuery("Select * From drugfamily Order By drgf_name"));
                    // Replaced only after every row has converted.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DrugFamilyModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DrugFamilyModel-Persistent, " + e.Message;
                return new List<DrugFamily>();
            }
        }
    }
}
