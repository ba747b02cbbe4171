/*
 * Reads and writes emaillog rows through MySqlClientProxy and reports failure through return
 * values instead of exceptions. Read and ReadNext share the static Limit cursor: Read copies the
 * caller's offset and limit into it and filters by facility, then both advance Limit.offset by the
 * rows returned, so a later ReadNext continues from that point but without the facility filter.
 * Every public call first replaces the static Status and sets it to an error when an exception is
 * caught, so callers check Status to tell a failure from an empty result.
 */
using MySqlClient;
using static QSEnv;
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class EmailLogModel
    {
        public static List<EmailLogDto> Persistent = new List<EmailLogDto>();
        public static ReadLimit Limit = new ReadLimit();
        public static DataBaseStatus Status = new DataBaseStatus();

        public EmailLogDto Dto { get; set; }
        public List<EmailLogDto> lDto { get; set; } = new List<EmailLogDto>();

        /// <summary>
        /// Returns one page for the facility. For example, offset 0 and limit 50 with 50 matching
        /// rows returns those 50 and leaves Limit.offset at 50. An empty page returns a new empty
        /// list and leaves the cursor unchanged.
        /// </summary>
        public static List<EmailLogDto> Read(ReadLimit limit_, int? facility_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy sql = new MySqlClientProxy())
                {
                    // The passed limit is copied into the shared static cursor rather than used
                    // directly, so later ReadNext calls page on from it.
                    Limit.offset = limit_.offset;
                    Limit.limit = limit_.limit;
                    EmailLogModel model = new EmailLogModel();
                    DataTable dt = sql.DtQuery(string.Format($@"Select * From emaillog
                Where email_facility = {facility_}
                LIMIT {Limit.offset},{Limit.limit}"));
                    if ((dt.Rows.Count == 0)) {
                        return new List<EmailLogDto>();
                    }
                    Limit.offset += dt.Rows.Count;
                    model.Init(dt);
                    return model.lDto;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "EmailLogModel-Persistent", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "EmailLogModel-Persistent, " + ex.Message;
                return new List<EmailLogDto>();
            }
        }

        /// <summary>
        /// Returns the row id, or -1 when the insert, update or delete reports failure or an
        /// exception is caught. On success a New or Dirty DTO becomes Existing, while Delete keeps
        /// its status. For any other status nothing is written and email_id is returned, and a null
        /// email_id makes the int cast throw, which the catch turns into -1.
        /// </summary>
        public static int InsertOrUpdate(EmailLogDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy sql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            {
                                dto_.email_id = sql.Insert(SetQuery(dto_, sql, "Insert Into emaillog ", true));
                                // The insert result is stored before the check, so a failed insert
                                // leaves the negative value in email_id and the status still New.
                                if (dto_.email_id < 0)
                                {
                                    return -1;
                                }
                                dto_.Status = eStatus.Existing;
                                break;
                            }

                        case eStatus.Dirty:
                            {
                                if (!sql.Update(SetQuery(dto_, sql, "Update emaillog ", false)))
                                {
                                    return -1;
                                }
                                dto_.Status = eStatus.Existing;
                                break;
                            }

                        case eStatus.Delete:
                            {
                                if (!sql.Delete(string.Format($"Delete From emaillog Where email_id={dto_.email_id}")))
                                {
                                    return -1;
                                }
                                break;
                            }
                    }
                    return (int)dto_.email_id;
                }
            }

            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ReportPrinterModel-InsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ReportPrinterModel-InsertOrUpdate, " + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Appends column assignments to sQuery to make an INSERT ... SET or UPDATE ... SET
        /// statement. Each value is bound through SetAndAdd under its own parameter name, so the
        /// names must stay distinct within one statement. Only an update gets the email_id WHERE
        /// clause.
        /// </summary>
        private static string SetQuery(EmailLogDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {

            sQuery += " Set email_to = " + dbSQL.SetAndAdd("@To", Dto_.email_to, dbSQL);
            sQuery += " ,email_status = " + dbSQL.SetAndAdd("@Status", Dto_.email_status, dbSQL);
            sQuery += " ,email_message = " + dbSQL.SetAndAdd("@Msg", Dto_.email_message, dbSQL);
            sQuery += " ,email_facility = " + dbSQL.SetAndAdd("@Facility", Dto_.email_facility, dbSQL);
            if (!fNew)
            {
                sQuery += " Where email_id = " + dbSQL.SetAndAdd("@IDX", Dto_.email_id, dbSQL);
            }

            return sQuery;
        }
        /// <summary>
        /// Pages on from the shared cursor over the whole table, whatever the facility. With offset
        /// 50 and limit 50 it returns rows 50 to 99 and moves the offset to 100.
        /// </summary>
        public static List<EmailLogDto> ReadNext()
        {
            try
            {
                Status = new DataBaseStatus();
                using MySqlClientProxy sql = new MySqlClientProxy();
                var model = new EmailLogModel();
                DataTable dt = sql.DtQuery(string.Format($@"Select * From emaillog
                LIMIT {Limit.offset},{Limit.limit}"));
                if ((dt.Rows.Count == 0)) return new List<EmailLogDto>();
                Limit.offset += dt.Rows.Count;
                model.Init(dt);
                return model.lDto;
            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "EmailLogModel-ReadNext", Ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "EmailLogModel-ReadNext, " + Ex.Message;
                return new List<EmailLogDto>();
            }
        }
    }
}
