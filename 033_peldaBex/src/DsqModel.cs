/*
 * Reads and writes dsqueue rows as DsqDto objects through MySqlClientProxy, with one proxy per
 * call inside a using block. Reads run a query, hand the resulting DataTable to the DsqDto Init
 * extension, and return the DTOs collected in a throwaway model's lDto. Writes build SQL text from
 * a DTO, and setupDSQueueQuery supplies the column list and the compressed payload for inserts,
 * updates and archiving. Each database method first replaces the static Status. On an exception it
 * logs through QSEnv.xLog and records the error there instead of rethrowing, then returns an empty
 * list, null or -1 where the method has a return value.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    public class DsqModel
    {
        /// <summary>
        /// Returns one page of a facility's queue, newest dsq_dtadd first, optionally filtered by
        /// status. limits.offset and limits.limit go straight into MySQL's LIMIT offset,count. The
        /// Init call below passes true, so payloads are decompressed on this path.
        /// </summary>
        public static List<DsqDto> Read(DSQueueLimit limits, int[] status,
            bool fIncludeBytes, int? facility_)
        {
            try
            {
                // A null facility falls back to QSEnv.Facility, so callers can leave it out.
                if (!facility_.HasValue)
                    facility_ = QSEnv.Facility;

                // Replaced at the start of the call, so the static Status reflects only the most
                // recent DsqModel operation.
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var sQueueLimit = string.Format("Where dsq_facility = {0} ", facility_);

                    // Joins the ids with commas: {1, 3} gives "1,3" and the filter AND dsq_status
                    // IN(1,3). An empty array adds no status filter. A null array throws on Length
                    // and ends in the catch, which returns an empty list.
                    if (status.Length > 0)
                    {
                        string sStatus = string.Empty;
                        foreach (var istatus in status)
                        {
                            if (string.IsNullOrEmpty(sStatus))
                                sStatus = string.Format("{0}", istatus);
                            else
                                sStatus = string.Format("{0},{1}", sStatus, istatus);
                        }
                        sQueueLimit += " AND dsq_status IN(" + sStatus + ") ";
                    }

                    var DsqTable = dbSQL.DtQuery(string.Format(@"SELECT * FROM dsqueue 
                                        {0} 
                                        ORDER BY dsq_dtadd DESC LIMIT {1},{2}", sQueueLimit, limits.offset, limits.limit));

                    var dsqModel = DsqModel.Create();

                    dsqModel.Init(DsqTable, true);

                    return dsqModel.lDto.ToList();
                }
            }
            catch (Exception ex)
            {
                // Errors come back as an empty list, so callers must check Status to tell a
                // failure from an empty page.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-Read", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-Read, " + ex.Message;
                return new List<DsqDto>();
            }
        }

        /// <summary>
        /// Runs any SELECT against dsqueue and returns the first row as a DTO with its payload
        /// decompressed. Returns null when nothing matches or the query fails.
        /// </summary>
        public static DsqDto FromQuery(string sQuery)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    var modelDsq = Create();

                    var dt = dbSql.DtQuery(sQuery);
                    // With zero rows it returns null before Init runs, and Status stays as freshly
                    // created, so this null does not mean an error.
                    if (dt.Rows.Count < 1)
                        return null;

                    modelDsq.Init(dt, true);
                    // When several rows match, all are converted, but only the first in the
                    // query's order is returned.
                    return modelDsq.lDto[0];
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-FromQuery", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-FromQuery, " + ex.Message;
                return null;
            }
        }

        public static DsqDto Read(int idx_)
        {
            return FromQuery(string.Format("Select * From dsqueue where dsq_id = {0}", idx_));
        }

        public static DsqDto FromDestUid(Guid Uid_)
        {
            return FromQuery(string.Format(@"Select dsq_id 
From dsqueue 
Where dsq_destdevice = '{0}'
And dsq_status = {1}
Limit 1", Uid_.ToString(), 0));
        }
        /// <summary>
        /// With fData false, only dsq_id is selected. With fData true, the query names the row's
        /// columns, including the compressed dsq_data.
        /// </summary>
        public static DsqDto FromUid(Guid Uid_, bool fData = false)
        {
            string sQuery = string.Empty;
            if (!fData)
            {
                sQuery = "Select dsq_id " + "From dsqueue " + "Where dsq_sourceUid = '" + Uid_.ToString() + "'";
            }
            else
            {
                sQuery = "Select dsq_id,dsq_messagetype, dsq_exceptions,dsq_sourceUID, dsq_status, dsq_typeid,\r\n" +
                    "                    dsq_dtadd, dsq_dtdstry,dsq_dtcomplete,dsq_destdevice,dsq_sourcedevice,dsq_datatype,dsq_facility,dsq_data \r\n" +
                    "                    From dsqueue Where dsq_sourceUid = '" + Uid_.ToString() + "'";
            }
            return FromQuery(sQuery);
        }

        /// <summary>
        /// Creates a placeholder row holding only dsq_status 0 and returns its new id. Returns -1
        /// when the insert reports a negative id or throws.
        /// </summary>
        public static int InsertEmpty()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var idx = dbSQL.Insert(string.Format("Insert Into dsQueue set dsq_status={0}", 0));
                    if (idx < 0)
                        throw new Exception("Failed to Insert and Empty dsQueue");
                    return idx;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-InsertEmpty", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-InsertEmpty, " + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Counts rows across all facilities and returns -1 on failure.
        /// </summary>
        public static int SizeOf()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var iRows = dbSQL.GetScalarInt("Select Count(*) from dsqueue");
                    if (iRows < 0)
                        throw new Exception("Failed to get dsQueue Size");
                    return iRows;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-SizeOf()", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-SizeOf(), " + ex.Message;
                return -1;
            }
        }


        /// <summary>
        /// Moves every row in status from_ to status to_ in one UPDATE, regardless of facility. A
        /// false return from Update is recorded in Status as an error.
        /// </summary>
        public static void Reset(DSQStatus from_, DSQStatus to_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    if (!dbSQL.Update(string.Format("Update dsqueue set dsq_status={0} Where dsq_status={1}",
                        (int)to_, (int)from_)))
                        throw new Exception("Failed to Reset dsQueue");
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-Reset", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-Reset, " + ex.Message;
            }
        }

        /// <summary>
        /// Persists the DTO according to its Status. New inserts, and Dirty updates by dsq_id. Any
        /// other value writes nothing, although a connection is still opened.
        /// </summary>
        public static void InsertOrUpdate(DsqDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The id from Insert is stored before it is checked, so a failed
                            // insert leaves the negative value in dsq_id.
                            dto_.dsq_id = dbSQL.Insert(setupDSQueueQuery(dto_, dbSQL, "Insert Into dsqueue ", true));
                            if (dto_.dsq_id < 0)
                                throw new Exception("Failed to Insert");
                            // An id of exactly 0 passes the check above but leaves the DTO New, so
                            // a later call takes the insert branch again.
                            if (dto_.dsq_id > 0)
                                dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSQL.Update(setupDSQueueQuery(dto_, dbSQL, "Update dsqueue ", false)))
                                throw new Exception("Failed to Update");
                            dto_.Status = eStatus.Existing;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-InsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-InsertOrUpdate, " + ex.Message;
            }
        }

        public static void Delete(DsqDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    dbSQL.Delete(string.Format("Delete From dsqueue Where dsq_id = {0}", dto_.dsq_id));
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-Delete", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-Delete, " + ex.Message;
            }
        }

        /// <summary>
        /// Purges every row added before datetime_, across all facilities. The comparison uses
        /// datetime_ written as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public static void Delete(DateTime datetime_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    dbSQL.Delete("Delete From dsqueue Where dsq_dtadd <'" + datetime_.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-Delete Datetime", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-Delete DateTime, " + ex.Message;
            }
        }

        // add exception error message to the queue entry if not already there
        public static void AddException(DsqDto dto_, string msg_, DSQStatus qstatus_)
        {
            // When dsq_exceptions is null, msg_ becomes the whole text and the row is saved
            // without the duplicate check below.
            if (dto_.dsq_exceptions == null)
            {
                dto_.dsq_dtadd = DateTime.Now;
                dto_.dsq_status = qstatus_;
                if (String.IsNullOrEmpty(dto_.dsq_exceptions))
                    dto_.dsq_exceptions = msg_;
                else
                    dto_.dsq_exceptions = dto_.dsq_exceptions + "\n" + msg_;
                dto_.Status = eStatus.Dirty;
                InsertOrUpdate(dto_);
                return;
            }
            // Contains is a substring test: with "disk full" already recorded, "full" counts as
            // present and nothing is written. Otherwise messages are joined with a newline ("A"
            // plus "B" gives "A\nB"), and dsq_dtadd is reset to now along with the new status.
            if (!dto_.dsq_exceptions.Contains(msg_))
            {
                dto_.dsq_dtadd = DateTime.Now;
                dto_.dsq_status = qstatus_;
                if (String.IsNullOrEmpty(dto_.dsq_exceptions))
                    dto_.dsq_exceptions = msg_;
                else
                    dto_.dsq_exceptions = dto_.dsq_exceptions + "\n" + msg_;
                dto_.Status = eStatus.Dirty;
                InsertOrUpdate(dto_);
            }
        }

        /// <summary>
        /// Inserts the DTO's columns into archive_dsqueue as a new row. dsq_id is not among the
        /// columns written, and the dsqueue row itself is not removed here.
        /// </summary>
        public static void Archive(DsqDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    dbSQL.Insert(setupDSQueueQuery(dto_, dbSQL, "Insert Into archive_dsqueue ", true));
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DsqModel-Archive", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DsqModel-Archive, " + ex.Message;
            }
        }

        /// <summary>
        /// Builds one SET list for INSERT and UPDATE alike, appending each column in a fixed order
        /// followed by the text SetAndAdd returns for its named value. sQuery must end where SET
        /// can follow, as "Insert Into dsqueue " does.
        /// </summary>
        private static string setupDSQueueQuery(DsqDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery = sQuery + " Set dsq_status = " + dbSQL.SetAndAdd("@Status", Dto_.dsq_status);
            sQuery = sQuery + " ,dsq_type = " + dbSQL.SetAndAdd("@Type", Dto_.dsq_type);
            sQuery = sQuery + " ,dsq_typeid = " + dbSQL.SetAndAdd("@Typeid", Dto_.dsq_typeid);
            sQuery = sQuery + " ,dsq_dtadd = " + dbSQL.SetAndAdd("@DTadd", Dto_.dsq_dtadd);
            sQuery = sQuery + " ,dsq_dtdstry = " + dbSQL.SetAndAdd("@DTdstry", Dto_.dsq_dtdstry);
            sQuery = sQuery + " ,dsq_dtcomplete = " + dbSQL.SetAndAdd("@DTcomplete", Dto_.dsq_dtcomplete);
            sQuery = sQuery + " ,dsq_destdevice = " + dbSQL.SetAndAdd("@DestDevice", Dto_.dsq_destdevice);
            sQuery = sQuery + " ,dsq_sourcedevice = " + dbSQL.SetAndAdd("@Sourcedevice", Dto_.dsq_sourcedevice);
            sQuery = sQuery + " ,dsq_datatype = " + dbSQL.SetAndAdd("@DataType", Dto_.dsq_datatype);
            sQuery = sQuery + " ,dsq_messagetype = " + dbSQL.SetAndAdd("@MessageType", Dto_.dsq_messagetype);
            // Before writing, LimitMsgSize cuts the exceptions text down to its last 1024
            // characters.
            sQuery = sQuery + " ,dsq_exceptions = " + dbSQL.SetAndAdd("@Except", LimitMsgSize(Dto_.dsq_exceptions, 1024));
            sQuery = sQuery + " ,dsq_sourceUID = " + dbSQL.SetAndAdd("@SourceUID", Dto_.dsq_sourceUID);
            sQuery = sQuery + " ,dsq_facility = " + dbSQL.SetAndAdd("@Facility", Dto_.dsq_facility);
            // The payload is compressed and carried on ClientRequest.BinaryBlob rather than as a
            // text value. The statement names it @DataBlob, and a Data_Blob value of "true" is
            // added with quotes omitted.
            sQuery += " ,dsq_data = @DataBlob";
            var data = Compression.Compress(Dto_.dsq_data);  // serialized data
            dbSQL.ClientRequest.BinaryBlob = data;
            dbSQL.AddWithValue(@"Data_Blob", "true", eStringAfiOptions.OmitQuotes);

            // The WHERE clause has to follow the last SET item, so it is appended only after the
            // payload column.
            if (!fNew)
                sQuery = sQuery + " Where dsq_id = " + dbSQL.SetAndAdd("@IDX", Dto_.dsq_id);
            return sQuery;
        }

        /// <summary>
        /// Keeps the tail of an overlong message, which is where the newest appended text sits: a
        /// 1500-character string with MaxLen 1024 becomes characters 476 to 1499. Null, empty and
        /// whitespace-only text is returned unchanged.
        /// </summary>
        private static string LimitMsgSize(string msg, int MaxLen)
        {
            if (!string.IsNullOrWhiteSpace(msg))
            {
                if (msg.Length > MaxLen)
                    msg = msg.Substring(msg.Length - MaxLen);
            }
            return msg;
        }
        public DsqDto Dto { get; set; }
        public static DsqModel Create()
        {
            return new DsqModel();
        }

        /// <summary>
        /// Filled by the Init extension. Each read method builds a new model, so this list holds
        /// only that call's rows.
        /// </summary>
        public List<DsqDto> lDto = new List<DsqDto>();
        public DsqModel()
        {

        }
        /// <summary>
        /// Static, so a single status object is shared by every caller and overwritten at the start
        /// of each database method.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
    }
}
