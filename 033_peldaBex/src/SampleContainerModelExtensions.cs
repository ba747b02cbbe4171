/*
 * Turns container rows into SampleContainerDto objects marked Existing. The DataTable form appends
 * one item per row to lDto and returns the model for chaining. The DataRow form replaces the
 * model's single Dto and returns nothing. Both map the same columns, so a column added to the
 * container table has to be mapped in both places. Neither sets guid, so loaded containers keep
 * its empty default.
 */
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public static class SampleContainerModelExtensions
    {
        public static SampleContainerModel Init(this SampleContainerModel model_, DataTable dt_)
        {
            // An empty table leaves lDto as it was, and items already in the list are kept because
            // rows are only appended.
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new SampleContainerDto
                {
                    cont_idx           = dr.ToInt("cont_idx", true),
                    cont_id            = dr.ToDbString("cont_id"),
                    cont_sid           = dr.ToInt("cont_sid", true),
                    cont_contid        = dr.ToInt("cont_contid", true),
                    cont_dtcollected   = dr.DbToDateTime("cont_dtcollected"),
                    cont_collected     = dr.ToBool("cont_collected"),
                    cont_bycollected   = dr.ToInt("cont_bycollected", true),
                    cont_vol           = dr.ToDecimal("cont_vol"), 
                    cont_usedvol       = dr.ToDecimal("cont_usedvol"),
                    cont_dtordered     = dr.DbToDateTime("cont_dtordered"),
                    cont_dtreceived    = dr.DbToDateTime("cont_dtreceived"),
                    cont_orderedby     = dr.ToInt("cont_orderedby", true),
                    cont_receivedby    = dr.ToInt("cont_receivedby", true),
                    Status             = eStatus.Existing
                });
            }
            return model_;
        }

        public static void Init(this SampleContainerModel model_, DataRow dr)
        {
            model_.Dto = new SampleContainerDto
            {
                cont_idx = dr.ToInt("cont_idx", true),
                cont_id = dr.ToDbString("cont_id"),
                cont_sid = dr.ToInt("cont_sid", true),
                cont_contid = dr.ToInt("cont_contid", true),
                cont_dtcollected = dr.DbToDateTime("cont_dtcollected"),
                cont_collected = dr.ToBool("cont_collected"),
                cont_bycollected = dr.ToInt("cont_bycollected", true),
                cont_vol = dr.ToDecimal("cont_vol"),
                cont_usedvol = dr.ToDecimal("cont_usedvol"),
                cont_dtordered = dr.DbToDateTime("cont_dtordered"),
                cont_dtreceived = dr.DbToDateTime("cont_dtreceived"),
                cont_orderedby = dr.ToInt("cont_orderedby", true),
                cont_receivedby = dr.ToInt("cont_receivedby", true),
                Status = eStatus.Existing
            };
        }
    }
}
