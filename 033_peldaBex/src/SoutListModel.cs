/*
 * Reads, checks and saves soutlist rows, each pairing a sample id with a device id, a timestamp,
 * an output type and a report type. Read returns the rows for one device or for the whole sample.
 * WasReported counts rows whose so_dt has been set, and Remove deletes a device's rows for a
 * sample. InserOrUpdateAll, InsertOrUpdate and SetSoutReported save items by their Status through
 * the local SetQuery, while the extension methods use InitQuery. Each database method opens its
 * own connection, and the ones that catch errors log them and record them in the shared Status
 * field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace peldaBex
{
	public class SoutListModel
	{
		#region variables
		#endregion

		#region Properties
		/// <summary>
		/// Single row used by the extension methods AddNew, Insert, Update and Delete.
		/// </summary>
		public SoutListDto Dto { get; set; }
		/// <summary>
		/// Rows filled by the Init extension and saved by the Write extension.
		/// </summary>
		public List<SoutListDto> lDto { get; set; } = new List<SoutListDto>();
        public static DataBaseStatus Status = new DataBaseStatus();
		#endregion

		#region initializations

		public SoutListModel() { }

        #region queries
        internal static string InitQuery(SoutListDto sout, MySqlClient.MySqlClientProxy dbSQL, string select, bool fNew)
        {
            string query = select + " set so_devid=@Devid,so_sid=@SID,so_dt=@Date,so_outtype=@OutType,so_rpttype=@ReportType";

            if (!fNew)
            {
                query += " Where so_sid=@SID And so_devid=@Devid And so_idx = @IDX";
            }

            dbSQL.AddWithValue("@IDX", sout.so_idx);
            dbSQL.AddWithValue("@Devid", sout.so_devid);
            dbSQL.AddWithValue("@SID", sout.so_sid);
            dbSQL.AddWithValue("@Date", sout.so_dt);
            dbSQL.AddWithValue("@OutType", sout.so_outtype);
            dbSQL.AddWithValue("@ReportType", sout.so_rpttype);

            return query;
        }

        #endregion
        #endregion

        #region methods
        public static void SampleStatusChanged(SampleDto sample, string previous_, bool fReverseAction = false)
		{
		}

        /// <summary>
        /// Wraps the Init extension for callers that already hold a DataTable, and returns a new
        /// list copied from the temporary model's lDto.
        /// </summary>
        public static List<SoutListDto> FromDt(DataTable dt_)
        {
            var model = new SoutListModel();
            model.Init(dt_);
            return model.lDto.ToList();
        }

        public static List<SoutListDto> Read(int sid, int? devid, bool fAll = false)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSql = new MySqlClient.MySqlClientProxy())
                {
                    string query = string.Empty;
                    List<SoutListDto> Outs = new List<SoutListDto>();

                    if (fAll)
                    {
                        query = "Select * from soutlist Where so_sid=@SID Order By so_dt ASC;";
                    }
                    else
                        query = "Select * from soutlist Where so_sid=@SID And so_devid = @Devid;";

                    dbSql.AddWithValue("@SID", sid);
                    dbSql.AddWithValue("@Devid", devid);

                    DataTable dt = dbSql.DtQuery(query);
                    foreach (DataRow dr in dt.Rows)
                    {
                        Outs.Add(setClass(dr));
                    }
                    return Outs;
                }
            }
            catch (Exception ec)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SoutListModel-Read", ec.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SoutListModel-Read, " + ec.Message;
                return new List<SoutListDto>();
            }
        }


        /// <summary>
        /// A row counts as reported once its so_dt differs from DateTime.MinValue, the value AddNew
        /// writes. A failed query also returns false, and only Status shows the difference.
        /// </summary>
        public static bool WasReported(int? sid_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSql = new MySqlClient.MySqlClientProxy())
                {
                    string query = @"Select Count(*) from soutlist 
                    Where so_sid = @Sid 
                    And so_dt != '0001-01-01 00:00:00' 
                    Order By so_dt DESC";

                    dbSql.AddWithValue("@SID", sid_);
                    int cnt = dbSql.GetScalarInt(query);
                    if (cnt>0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ec)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SoutListModel-WasReported", ec.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SoutListModel-WasReported, " + ec.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs the same delete as the two-key Delete extension, but errors are logged and stored
        /// in Status instead of thrown.
        /// </summary>
        public static void Remove(int? devid_, int sid_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSql = new MySqlClient.MySqlClientProxy())
                {
                    string query = "Delete From soutlist Where so_devid = @Devid AND so_sid = @SID;";

                    dbSql.AddWithValue("@Devid", devid_);
                    dbSql.AddWithValue("@SID", sid_);

                    dbSql.Delete(query);
                }
            }
            catch (Exception ec)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SoutListModel-Remove", ec.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SoutListModel-Remove, " + ec.Message;
            }
        }

        public static void InsertNew(int? sid_, int? devid_)
        {
            SoutListModel model = new SoutListModel();
            model.AddNew(sid_, OutType.Final, devid_);
            model.Insert();
        }

        /// <summary>
        /// Saves a sample's soutList. New items take the sample's s_id before insert and become
        /// Existing when a positive key comes back. Dirty items are updated by so_idx but keep
        /// Dirty status, and Delete items are removed by so_idx.
        /// </summary>
        public static void InserOrUpdateAll(SampleDto sampledto)
        {
            try
            {
                using (MySqlClient.MySqlClientProxy dbSql = new MySqlClient.MySqlClientProxy())
                {
                    foreach (var soutdto in sampledto.soutList)
                    {
                        // SetQuery and the Delete case add their parameter names again for every
                        // item on the shared connection, so the previous item's values must be
                        // cleared first.
                        dbSql.ClearParameters();
                        switch (soutdto.Status)
                        {
                            case eStatus.New:
                                soutdto.so_sid = sampledto.s_id;
                                soutdto.so_idx = dbSql.Insert(SetQuery(soutdto, dbSql, "Insert Into soutlist ", true));
                                if (soutdto.so_idx > 0)
                                { soutdto.Status = eStatus.Existing; }
                                break;
                            case eStatus.Dirty:
                                dbSql.Update(SetQuery(soutdto, dbSql, "Update soutlist ", false));
                                break;
                            case eStatus.Delete:
                                dbSql.AddWithValue("@IDX", soutdto.so_idx);
                                dbSql.Delete("Delete from soutlist Where so_idx = @IDX");
                                break;
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SoutListModel-InserOrUpdateAll", ec.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SoutListModel-InserOrUpdateAll, " + ec.Message;
            }

        }

        /// <summary>
        /// Saves one item by Status in the same way as InserOrUpdateAll, but leaves so_sid as the
        /// caller set it.
        /// </summary>
        public static void InsertOrUpdate(SoutListDto Dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSql = new MySqlClient.MySqlClientProxy())
                {
                    switch (Dto_.Status)
                    {
                        case eStatus.New:
                            Dto_.so_idx = dbSql.Insert(SetQuery(Dto_, dbSql, "Insert Into soutlist ", true));
                            if (Dto_.so_idx > 0)
                            { Dto_.Status = eStatus.Existing; }
                            break;
                        case eStatus.Dirty:
                            dbSql.Update(SetQuery(Dto_, dbSql, "Update soutlist ", false));
                            break;
                        case eStatus.Delete:
                            dbSql.AddWithValue("@IDX", Dto_.so_idx);
                            dbSql.Delete("Delete from soutlist Where so_idx = @IDX");
                            break;
                    }
                }
            }
            catch (Exception ec)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SoutListModel-InsertOrUpdate", ec.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SoutListModel-InsertOrUpdate, " + ec.Message;
            }
        }

        /// <summary>
        /// Handles New items the same way as InsertOrUpdate, but a successful update also sets a
        /// Dirty item back to Existing, and Delete items are ignored.
        /// </summary>
        public static void SetSoutReported(SoutListDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClient.MySqlClientProxy dbSql = new MySqlClient.MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.so_idx = dbSql.Insert(SetQuery(dto_, dbSql, "Insert Into soutlist ", true));
                            if (dto_.so_idx > 0)
                            { dto_.Status = eStatus.Existing; }
                            break;
                        case eStatus.Dirty:
                            if (dbSql.Update(SetQuery(dto_, dbSql, "Update soutlist ", false)))
                            {
                                dto_.Status = eStatus.Existing;
                            }
                            break;
                    }
                }
            }
            catch (Exception ec)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SoutListModel-SetSoutReported", ec.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SoutListModel-SetSoutReported, " + ec.Message;
            }
        }

        #region misc
        /// <summary>
        /// Uses direct casts, so a null column throws, and Read catches that and returns an empty
        /// list. The built item keeps the default Status.
        /// </summary>
        private static SoutListDto setClass(DataRow row)
        {
            return new SoutListDto()
            {
                so_idx = (int)row["so_idx"],
                so_devid = (int)row["so_devid"],
                so_sid = (int)row["so_sid"],
                so_dt = (DateTime)row["so_dt"],
                so_outtype = (OutType)row["so_outtype"],
                so_rpttype = (OutRptType)row["so_rpttype"],
            };
        }

        private static string SetQuery(SoutListDto Dto, MySqlClient.MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set so_sid = " + dbSQL.SetAndAdd("@Sid", Dto.so_sid, dbSQL);
            sQuery += ", so_devid = " + dbSQL.SetAndAdd("@Devid", Dto.so_devid, dbSQL);
            sQuery += ", so_dt = " + dbSQL.SetAndAdd("@DT", Dto.so_dt, dbSQL);
            sQuery += ", so_outtype = " + dbSQL.SetAndAdd("@Otype", Dto.so_outtype, dbSQL);
            sQuery += ", so_rpttype = " + dbSQL.SetAndAdd("@Rtype", Dto.so_rpttype, dbSQL);

            if (!fNew)
            {
                sQuery += " Where so_idx = " + dbSQL.SetAndAdd("@IDX", Dto.so_idx, dbSQL);
            }

            return sQuery;
        }
        #endregion
        #endregion
    }

}
