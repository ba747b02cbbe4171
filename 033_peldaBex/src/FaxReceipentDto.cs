/*
 * Defines the fax recipient record, the mapping from faxrecipients rows into a FaxReceipentModel,
 * and four fixed placeholder recipients with negative ids and facility -1 for pick lists. Init
 * replaces any entry already in the model with the same idx, so loading changed rows into a copy
 * of the cache updates entries instead of duplicating them.
 */
using System;
using System.Data;
using System.Linq;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    public class FaxReceipentDto
    {
        public int? idx { get; set; }
        public string fname { get; set; } = string.Empty;
        public string lname { get; set; } = string.Empty;

        /// <summary>
        /// Always joins with a space, so a recipient with no last name ends in one.
        /// </summary>
        public string FullName { get { return fname + " " + lname; } }
        public string company { get; set; } = string.Empty;
        public string faxnumber { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.Now;
        public int? facility { get; set; } = null;
        public eStatus Status { get; set; }

        /// <summary>
        /// Select is the entry MakeCbOptions offers when no options list is given.
        /// </summary>
        public static FaxReceipentDto Select = new FaxReceipentDto()
        { idx = -2, fname = "Select Fax Receipent", facility = -1};
        public static FaxReceipentDto New = new FaxReceipentDto()
        { idx = -1, fname = "New Fax Receipent", facility = -1};
        public static FaxReceipentDto Default = new FaxReceipentDto()
        { idx = -3, fname = "Default Fax Receipent", facility = -1};
        public static FaxReceipentDto None = new FaxReceipentDto()
        { idx = -4, fname = "", facility = -1};
    }
    public static class FaxReceipentModelExtensions
    {
        public static void Init(this FaxReceipentModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                FaxReceipentDto item = new FaxReceipentDto()
                {
                    idx = dr.ToInt("idx"),
                    fname = dr.ToDbString("fname"),
                    lname = dr.ToDbString("lname"),
                    company = dr.ToDbString("company"),
                    faxnumber = dr.ToDbString("faxnumber"),
                    facility = dr.ToInt("facility"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    Status = eStatus.Existing
                };
                // Example: the model holds idx 1, 2 and 3 when a changed row for 2 arrives; the
                // old 2 is removed and the new one appended, giving 1, 3, 2.
                var existing = model_.lDto.FirstOrDefault(d => d.idx == item.idx);
                if (existing != null)
                    model_.lDto.Remove(existing);
                model_.lDto.Add(item);
            }
        }
    }
}
