/*
 * Caches the email table in a static list ordered by email_id. The Init extension of this model
 * and the one for EmailLogModel both turn each row into an Existing EmailLogDto through the shared
 * ToEmailLogDto mapper, so a column change is made in one place. ReadPersistent swaps in the new
 * list only on success; otherwise it logs the error, sets Status to Error and returns an empty
 * list.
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
    /// An e-mail queued or sent (table email).
    /// </summary>
    public class EmailLogDto
    {
        public int? email_id { get; set; }
        public string email_to { get; set; } = string.Empty;
        public eEmailStatus email_status { get; set; }
        public string email_message { get; set; } = string.Empty;
        public int? email_facility { get; set; }
        public eStatus Status { get; set; }
    }

    public static class EmailModelExtensions
    {
        public static void Init(this EmailModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(dr.ToEmailLogDto());
            }
        }

        /// <summary>
        /// Shared by both Init extensions. email_status is read with .Value, so a row where ToInt
        /// gives null for it throws rather than producing a record.
        /// </summary>
        internal static EmailLogDto ToEmailLogDto(this DataRow dr)
        {
            return new EmailLogDto
            {
                email_id = dr.ToInt("email_id"),
                email_to = dr.ToDbString("email_to"),
                email_status = (eEmailStatus)dr.ToInt("email_status", false).Value,
                email_message = dr.ToDbString("email_message"),
                email_facility = dr.ToInt("email_facility"),
                Status = eStatus.Existing
            };
        }
    }

    /// <summary>
    /// Cache of the email table.
    /// </summary>
    public class EmailModel
    {
        public static List<EmailLogDto> Persistent = new List<EmailLogDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<EmailLogDto> lDto { get; set; } = new List<EmailLogDto>();

        public static List<EmailLogDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    EmailModel model = new EmailModel();
                    model.Init(dbSQL.DtQuery("Select * From email Order By email_id"));
                    // The old cache is replaced only after every row has mapped.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "EmailModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "EmailModel-Persistent, " + e.Message;
                return new List<EmailLogDto>();
            }
        }
    }
}
