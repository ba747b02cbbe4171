/*
 * Fills an EmailLogModel from email rows with the same row mapping that EmailModel uses.
 */
using System.Data;

namespace peldaBex
{
    public static class EmailLogModelExtensions
    {
        public static void Init(this EmailLogModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(dr.ToEmailLogDto());
            }
        }
    }
}
