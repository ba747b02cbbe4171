/*
 * Holds the feeschedule table, with the cost and price of each billable item per billing type and
 * facility, in a static list sorted by bs_billtype and then bs_item. ReadPersistent refreshes the
 * list through the model's Init. On an exception it logs the error, sets Status to Error and
 * returns an empty list while the previous list stays.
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
    /// Price of one billable item (test, panel ...) under one billing type and facility.
    /// </summary>
    public class FeeScheduleDto
    {
        public int? bs_id { get; set; }
        public int? bs_billtype { get; set; }
        public int? bs_item { get; set; }
        public BillItemType bs_itemtype { get; set; }
        public decimal? bs_cost { get; set; }
        public decimal? bs_price { get; set; }
        public string bs_workload { get; set; } = string.Empty;
        public int? bs_facility { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// Cache of the feeschedule table.
    /// </summary>
    public class FeeScheduleModel
    {
        /// <summary>
        /// Shared by the whole process. Only a successful ReadPersistent replaces it, so after a
        /// failed read the previous fees stay in use.
        /// </summary>
        public static List<FeeScheduleDto> Persistent = new List<FeeScheduleDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<FeeScheduleDto> lDto { get; set; } = new List<FeeScheduleDto>();

        public static List<FeeScheduleDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    FeeScheduleModel model = new FeeScheduleModel();
                    // The sort keeps all items of one billing type together in the cache.
                    model.Init(dbSQL.DtQuery("Select * From feeschedule Order By bs_billtype, bs_item"));
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "FeeScheduleModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "FeeScheduleModel-Persistent, " + e.Message;
                return new List<FeeScheduleDto>();
            }
        }
    }
}
