/*
 * Loads fee schedule rows from a DataTable into a FeeScheduleModel, turning each row's bs_ columns
 * into a FeeScheduleDto marked as existing.
 */
using System.Data;

using xEngine.Framework;

namespace peldaBex
{
    public static class FeeScheduleModelExtensions
    {
        public static void Init(this FeeScheduleModel model_, DataTable dt_)
        {
            // Rows are appended without clearing lDto first, so calling Init twice on one model
            // lists each row twice.
            foreach(DataRow r in dt_.Rows)
            {
                model_.lDto.Add(new FeeScheduleDto()
                {
                    bs_id = r.ToInt("bs_id", true),
                    bs_billtype = r.ToInt("bs_billtype", true),
                    bs_item = r.ToInt("bs_item", true),
                    bs_itemtype = (BillItemType)(r.ToInt("bs_itemtype", true).Value),
                    bs_cost = r.ToDecimal("bs_cost"),
                    bs_price = r.ToDecimal("bs_price"),
                    bs_workload = r.ToDbString("bs_workload"),
                    bs_facility = r.ToInt("bs_facility", true),
                    lastmodified = r.ToDbDateTime("lastmodified"),
                    Status = eStatus.Existing
                }); 
            }
        }
    }
}
