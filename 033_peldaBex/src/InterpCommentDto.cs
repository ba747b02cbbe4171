/*
 * Defines the entry type for interpretation comments and the extension that fills an
 * InterpCommentModel's list from a query result, one Existing entry per row.
 */
using System;
using System.Data;
using xEngine.Framework;
using MySqlClient;
using xWidgets;

namespace peldaBex
{
    public class InterpCommentDto
    {
        public int? ic_idx { get; set; } = null;
        public eStatus Status { get; set; } = eStatus.New;

        public string ic_name { get; set; } = String.Empty;

        public string ic_script { get; set; } = String.Empty;

        public String ic_text { get; set; } = String.Empty;
        public int? ic_rsid { get; set; } = null;

        /// <summary>
        /// Defaults to the time of construction rather than DateTime.MinValue; Init overwrites it
        /// with the row's value, and InsertOrUpdate resets it before writing.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.Now;

        public int? ic_facility { get; set; } = null;

        public InterpCommentDto() { }

        /// <summary>
        /// Shared sentinel entries with negative ic_idx and ic_facility -1; the type has no Equals
        /// override, so List.Remove on these or any entry matches by reference.
        /// </summary>
        public static InterpCommentDto Select = new InterpCommentDto()
        {
            ic_idx = -2,
            ic_name = "Select Comment",
            ic_facility = -1,
        };

        public static InterpCommentDto New = new InterpCommentDto()
        {
            ic_idx = -1,
            ic_name = "New Comment",
            ic_facility = -1,
        };

        public static InterpCommentDto Default = new InterpCommentDto()
        {
            ic_idx = -3,
            ic_name = "Default Comment",
            ic_facility = -1,
        };

        public static InterpCommentDto None = new InterpCommentDto()
        {
            ic_idx = -4,
            ic_name = "",
            ic_facility = -1,
        };
    }

    public static class InterpCommentModelExtensions
    {
        /// <summary>
        /// Appends after whatever lDto already holds without checking for duplicates;
        /// ReadPersistent removes matching ic_idx values before calling it.
        /// </summary>
        public static void Init(this InterpCommentModel model_, System.Data.DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new InterpCommentDto()
                {
                    ic_idx = dr_.ToInt("ic_idx"),
                    ic_script = dr_.ToDbString("ic_script"),
                    ic_text = dr_.ToDbString("ic_text"),
                    ic_rsid = dr_.ToInt("ic_rsid"),
                    ic_name = dr_.ToDbString("ic_name"),
                    lastmodified = dr_.DbToDateTime("lastmodified"),
                    ic_facility = dr_.ToInt("ic_facility"),
                    Status = eStatus.Existing
                });
            }
        }
    }
}
