/*
 * Holds one Westgard assignment, pairing a rule id with an instrument and a control material, and
 * a Status for saving it. The Init extension fills a model's list from a query result.
 */
using xEngine.Framework;
using System;
using System.Data;
using System.Data.SqlClient;
using static QSEnv;
using MySqlClient;
using System.Windows.Forms;
using xWidgets;

namespace peldaBex
{
    public class QcWestgardDto
    {
        public int? qcw_id { get; set; }
        public int? qcw_wgid { get; set; }
        public int? qcw_instid { get; set; }
        public int? qcw_qcmid { get; set; }
        public eStatus Status { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
    }

    public static class QcWestgardModelExtensions
    {
        /// <summary>
        /// Appends one DTO per row and marks each as Existing, so rows read from the table count as
        /// unchanged until their Status is set.
        /// </summary>
        public static void Init(this QcWestgardModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new QcWestgardDto
                {
                    qcw_id = dr.ToInt("qcw_id"),
                    qcw_wgid = dr.ToInt("qcw_wgid"),
                    qcw_instid = dr.ToInt("qcw_instid"),
                    qcw_qcmid = dr.ToInt("qcw_qcmid"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }
}
