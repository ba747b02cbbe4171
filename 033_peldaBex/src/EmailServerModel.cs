/*
 * Keeps a static cache of email servers in Persistent and refreshes it incrementally from the
 * emailserver table. ReadPersistent pulls only rows whose lastmodified is null or at or after a
 * remembered watermark. It drops cached entries with the same idx, appends the fresh rows and
 * links each device back to its server. Lookups and combo box setup read only the cache, while
 * InsertOrUpdate writes to the database, then updates the cache and broadcasts the change. Reset
 * clears both cache and watermark so the next read loads every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlClient;
using xEngine.Framework;
using xWidgets;
using static QSEnv;

namespace peldaBex
{
    public class EmailServerModel
    {
        /// <summary>
        /// Watermark for incremental reads: the newest lastmodified seen by ReadPersistent, or
        /// MinValue to read everything.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        public static List<EmailServerDto> Persistent = new List<EmailServerDto>();
        public EmailServerDto Dto { get; set; }
        public List<EmailServerDto> lDto { get; set; } = new List<EmailServerDto>();


        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent = new List<EmailServerDto>();
        }

        /// <summary>
        /// Take a watermark of 10:00 and rows stamped 10:00 and 10:05. Both rows replace their
        /// cached copies and the watermark becomes 10:05. Because the comparison is &gt;=, the
        /// 10:05 row is read again next time and replaced again. On an exception the error is
        /// logged and the cache is returned as it stands.
        /// </summary>
        public static List<EmailServerDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy sql = new MySqlClientProxy())
                {
                    EmailServerModel model = new EmailServerModel();
                    // Merges into the cached list itself rather than a copy, so refreshed rows
                    // replace their cached copies in Persistent.
                    if (Persistent.Count > 0)
                        model.lDto = Persistent;
                    DataTable dt = sql.DtQuery($@"Select * from emailserver 
                Where lastmodified IS NULL Or lastModified >= '{DbLastModified.ToMySqlDateTimeString()}'");
                    if ((dt.Rows.Count == 0))
                    {
                        return Persistent;
                    }
                    
                    object obj = dt.Compute("MAX(lastModified)", null);
                    // When every returned row has a null lastmodified, MAX yields DBNull and the
                    // watermark moves to the current time.
                    DbLastModified = (obj == DBNull.Value) ? DateTime.Now : (DateTime)obj;
                    foreach (DataRow dr in dt.Rows)
                        model.lDto.RemoveAll(p => p.idx == dr.ToInt("idx"));
                    model.Init(dt);
                    // patch up the dto's since they are a circular reference
                    foreach (EmailServerDto dto in model.lDto)
                    {
                        dto.device.eMailServer = dto;
                    }

                    Persistent = model.lDto;
                    return Persistent;
                }

            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "EmailServerModel-Persistent", Ex.Message);
                return Persistent;
            }
        }
        public static EmailServerDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.idx == dr.ToInt("idx"));
        }
        
        /// <summary>
        /// Opts holds the idx values of the extra options passed with the cached list to
        /// ModelBs.MakeBs. When opts is null this is just Select; otherwise it is each given DTO,
        /// whose idx must be non-null for the cast. The three string parameters replace the default
        /// display member and drop-down columns only when non-empty.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "",string DropDownColumns = "",string DropDownColumnsHeaders = "", List<EmailServerDto>? opts = null)
        {
            ExCb cb_ = new()
            {
                DisplayMember = "name",
                ValueMember = "idx",
                DropDownColumns = $"name,FacilityName,FacilityCity,FacilityState",
                DropDownColumnsHeaders = $"Name\r\nFacility\r\nCity\r\nState",
                FacilityCol = "dev_facility",
                FacilityId = facility,


            };
            if (opts == null)
            {
                cb_.Opts = new List<int>() { (int)peldaBex.EmailServerDto.Select.idx! };
                cb_.Bs = ModelBs.MakeBs(Bs: Persistent,opts: new List<EmailServerDto>() { peldaBex.EmailServerDto.Select });
            }
            else
            {

                List<int> optlst_ = new();
                foreach (var dto in opts)
                {
                    optlst_.Add((int)dto.idx!);
                }
                cb_.Opts = optlst_;
                cb_.Bs = ModelBs.MakeBs(Bs: Persistent,opts: opts);
            }
            if (!string.IsNullOrEmpty(DisplayMember)) cb_.DisplayMember = DisplayMember;
            if (!string.IsNullOrEmpty(DropDownColumns)) cb_.DropDownColumns = DropDownColumns;
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders)) cb_.DropDownColumnsHeaders = DropDownColumnsHeaders;
            return cb_;
        }


        public static List<EmailServerDto> ReadEmailServers(int? facility_)
        {
            // A null facility returns the cache list itself, not a filtered copy, so changes to it
            // change Persistent.
            if (facility_ == null) return Persistent;
            return Persistent.FindAll(p=>p.dev_facility == facility_);
        }

        public static EmailServerDto Read(int? facility_)
        {
            // Returns the first cached server for the facility, or null when none match.
            return Persistent.Find(p =>p.dev_facility == facility_);
        }

        /// <summary>
        /// Failures are logged and swallowed, so the caller can tell only from the DTO's Status. It
        /// becomes Existing after success and stays New or Dirty after a failure. Other statuses
        /// write nothing.
        /// </summary>
        public static void InsertOrUpdate(EmailServerDto dto_)
        {
            try
            {
                using (MySqlClientProxy sql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            {
                                dto_.idx = sql.Insert(SetQuery(dto_, "Insert Into emailserver ", sql, true));
                                if (dto_.idx < 0)
                                {
                                    throw new System.Exception("Failed to Insert: ");
                                }
                                AddPersistent(dto_);
                                dto_.Status = eStatus.Existing;
                                break;
                            }

                        case eStatus.Dirty:
                            {
                                if (!sql.Update(SetQuery(dto_, "Update emailserver ", sql, false)))
                                {
                                    throw new System.Exception("Failed to Delete: ");
                                }
                                UpdatePersistent(dto_);
                                dto_.Status = eStatus.Existing;
                                break;
                            }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "EmailServerModel-InsertOrUpdate", Ex.Message);
            }
        }

        private static string SetQuery(EmailServerDto Dto_, string sQuery, MySqlClientProxy dbSQL, bool fNew)
        {
            sQuery += " Set device_id = " + dbSQL.SetAndAdd("@Devid", Dto_.device_id, dbSQL);
            sQuery += " ,`name` = " + dbSQL.SetAndAdd("@eName", Dto_.name, dbSQL);
            sQuery += " ,`server` = " + dbSQL.SetAndAdd("@eServer", Dto_.server, dbSQL);
            sQuery += " ,`port` = " + dbSQL.SetAndAdd("@ePort", Dto_.port, dbSQL);
            sQuery += " ,username = " + dbSQL.SetAndAdd("@UserName", Dto_.username, dbSQL);
            sQuery += " ,password = " + dbSQL.SetAndAdd("@Password", Dto_.password, dbSQL);
            sQuery += " ,`ssl` = " + dbSQL.SetAndAdd("@eSsl", Dto_.ssl, dbSQL);
            sQuery += " ,emailaddress = " + dbSQL.SetAndAdd("@Email", Dto_.emailaddress, dbSQL);
            // Every write stamps lastmodified with the current time, which lets the watermark
            // query in ReadPersistent pick the change up.
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@xLastModified", DateTime.Now, dbSQL);

            if (!fNew)
            {
                sQuery += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);
            }
            return sQuery;
        }

        private static void AddPersistent(peldaBex.EmailServerDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.EmailServer);
        }

        private static void DeletePersistent(peldaBex.EmailServerDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.EmailServer);
        }

        /// <summary>
        /// Remove matches by reference, because EmailServerDto does not override Equals, so the
        /// instance passed must be the cached one. It is then re-added at the end, with one
        /// broadcast.
        /// </summary>
        private static void UpdatePersistent(peldaBex.EmailServerDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
