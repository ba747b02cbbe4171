/*
 * Caches the drugorder table, which ranks each metabolite within its drug class, in a static list
 * sorted by the order column. ReadPersistent rebuilds the list from a query through the Init
 * extension. FromMetabolite filters that cache and can reload it first. On a read exception the
 * error is logged, Status is set to Error and the old cache is kept.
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
    /// Report order of a metabolite within its drug class (table drugorder).
    /// </summary>
    public class DrugOrderDto
    {
        public int idx { get; set; }
        public int class_idx { get; set; }
        public int metabolite_idx { get; set; }
        public int order { get; set; }
        public eStatus Status { get; set; }
    }

    public static class DrugOrderModelExtensions
    {
        /// <summary>
        /// All four columns are read with .Value, so a row where ToInt gives null throws, and the
        /// catch in ReadPersistent handles it.
        /// </summary>
        public static void Init(this DrugOrderModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new DrugOrderDto
                {
                    idx = dr.ToInt("idx", false).Value,
                    class_idx = dr.ToInt("class_idx", false).Value,
                    metabolite_idx = dr.ToInt("metabolite_idx", false).Value,
                    order = dr.ToInt("order", false).Value,
                    Status = eStatus.Existing
                });
            }
        }
    }

    /// <summary>
    /// Cache of the drugorder table.
    /// </summary>
    public class DrugOrderModel
    {
        public static List<DrugOrderDto> Persistent = new List<DrugOrderDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<DrugOrderDto> lDto { get; set; } = new List<DrugOrderDto>();

        public static List<DrugOrderDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DrugOrderModel model = new DrugOrderModel();
                    // order is a reserved SQL word, hence the backquotes.
                    model.Init(dbSQL.DtQuery("Select * From drugorder Order By `order`"));
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DrugOrderModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DrugOrderModel-Persistent, " + e.Message;
                return new List<DrugOrderDto>();
            }
        }

        /// <summary>
        /// The order entries of one metabolite; fRead reloads the cache first.
        /// </summary>
        public static List<DrugOrderDto> FromMetabolite(int? metabolite_, bool fRead)
        {
            // The result of ReadPersistent is ignored; if the reload fails, the filter runs on the
            // cache as it was before.
            if (fRead)
            {
                ReadPersistent();
            }
            // A null metabolite_ matches no entry, because metabolite_idx is a plain int. An id
            // with no entries gives an empty list.
            return Persistent.FindAll(d => d.metabolite_idx == metabolite_);
        }
    }
}
