/*
 * Caches reflex rules, each holding a name, a script and a facility, in a static list and writes
 * them back one at a time. ReadPersistent pulls the rows changed since the last read, replaces
 * cached entries with the same idx and appends the new ones. When nothing changed, it returns the
 * existing list unchanged. InsertOrUpdate chooses between insert and update by idx alone, and
 * Delete removes a rule by idx. Both keep the cache and its broadcast in step with the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using static QSEnv;
using MySqlClient;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class ReflexDto
    {
		/// <summary>
		/// -1 marks a rule not yet stored; InsertOrUpdate inserts exactly when idx is -1.
		/// </summary>
		public int? idx { get; set; } = -1;
		public string name { get; set; } = string.Empty;
		public string script { get; set; } = string.Empty;
		/// <summary>
		/// Defaults to DateTime.MaxValue, and SetQuery writes the current time in its place unless
		/// the caller sets it.
		/// </summary>
		public DateTime lastmodified { get; set; } = DateTime.MaxValue;
		public int? facility { get; set; }

		public eStatus Status { get; set; }
		
		/// <summary>
		/// These entries use negative ids and facility -1, so they are kept apart from stored
		/// rules.
		/// </summary>
		public static ReflexDto Select = new ReflexDto() { idx = -2, name = "Select Reflex Rule", facility = -1 };
		public static ReflexDto New = new ReflexDto() { idx = -1, name = "New Reflex Rule", facility = -1 };
		public static ReflexDto Default = new ReflexDto() { idx = -3, name = "Default Reflex Rule", facility = -1 };
	}

    public static class ReflexModelExtensions
    {
        /// <summary>
        /// lastmodified is not read from the row, so cached rules keep DateTime.MaxValue, and the
        /// next save stamps them with the current time.
        /// </summary>
        public static void Init(this ReflexModel model_, DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new ReflexDto()
                {
                    idx = dr_.ToInt("idx", true),
                    name = dr_.ToDbString("name"),
                    script = dr_.ToDbString("script"),
                    facility = dr_.ToInt("facility", true),
					Status = eStatus.Existing
                });
            }
        }
    }

    public class ReflexModel
    {
        static DateTime DbLastModified = DateTime.MinValue;
        public static List<ReflexDto> Persistent = new List<ReflexDto>();
		public static DataBaseStatus Status = new DataBaseStatus();
		public ReflexDto Dto { get; set; }
		public List<ReflexDto> lDto = new List<ReflexDto>();
		
		public static void Reset()
		{
			DbLastModified = DateTime.MinValue;
			Persistent.Clear();
		}

        public static List<ReflexDto> ReadPersistent()
        {
			try
			{
				Status = new DataBaseStatus();
				using (MySqlClientProxy dbSql_ = new MySqlClientProxy())
				{
					ReflexModel model_ = new ReflexModel()
					{
					};
					
                    // first construct last read into model
                    if (Persistent.Count > 0)
						model_.lDto = Persistent.ToList();
                    
                    // Rows with a null lastmodified, or with one at or after the watermark, are
                    // returned, so boundary rows are read again on each call.
                    string qStr = "Select * From reflex " +
									"\r\n\t\t\t\t\t\t\tWhere (lastmodified Is NULL OR lastmodified >= '" + 
									DbLastModified.ToMySqlDateTimeString() + "')";
									
                    DataTable dt_ =
                        dbSql_.DtQuery(qStr);

                    if (dt_.Rows.Count > 0)
                    {
                        object obj_ = dt_.Compute("MAX(lastmodified)", null);
                        // When all returned rows have a null lastmodified, MAX gives DBNull and
                        // the watermark becomes the local clock.
                        DbLastModified = (obj_ == DBNull.Value ? 
                            DateTime.Now : (DateTime) obj_);

                        // For each returned row, cached rules with that idx are removed before
                        // Init appends the fresh ones, so an edited rule appears only once.
                        foreach (DataRow dr_ in dt_.Rows)
                            model_.lDto.RemoveAll((ReflexDto p) => (p.idx == dr_.ToInt("idx", true)));

                        model_.Init(dt_);

						// Persistent is reassigned only when rows came back; with no changes, the
						// same list instance is returned.
						Persistent = model_.lDto.ToList();
                    }

					return Persistent;
				}
			}
			catch (Exception Ex)
			{
				xLog.logEvnt(xLogger.ErrorType.Database, "ReflexModel-Persistent", Ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "ReflexModel-Persistent, " + Ex.Message;
				return new List<ReflexDto>();
			}
        }		
		
		public static ReflexDto FromDataRow(DataRow dr)
        {
            return Persistent.Find((ReflexDto p) => (p.idx == dr.ToInt("idx", true)));
        }
		
        public static ReflexDto FromName(string name_)
        {
			return Persistent.Find((ReflexDto p) => (p.name == name_));
		}
		
        public static ReflexDto FromId(int id_)
        {
			return Persistent.Find((ReflexDto p) => (p.idx == id_));
		}		
		
		/// <summary>
		/// Deletes the database row, removes the rule from the cache and broadcasts the change; a
		/// failed Delete call is not reported.
		/// </summary>
		public static void Delete(ReflexDto Dto_)
        {
			try
			{
				Status = new DataBaseStatus();
				using (MySqlClientProxy dbSql = new MySqlClientProxy())
				{
					string qStr = String.Format("Delete From reflex Where idx = {0}", Dto_.idx);
					dbSql.Delete(qStr);
					// The cached rule is looked up again by idx, so the instance removed may
					// differ from Dto_.
					DeletePersistent(Persistent.Find((ReflexDto p) => (p.idx == Dto_.idx)));
				}
			}
			catch (Exception Ex)
			{
				xLog.logEvnt(xLogger.ErrorType.Database, "ReflexModel-Delete", Ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "ReflexModel-Delete, " + Ex.Message;
			}
        }		
		
        public static ReflexDto InsertOrUpdate(ReflexDto Dto_)
        {
			try
			{
				Status = new DataBaseStatus();
				using (MySqlClientProxy dbSql = new MySqlClientProxy())
				{
					// Status is not consulted here; any idx other than -1 takes the update path.
					if (Dto_.idx == -1)
					{
						Dto_.idx = dbSql.Insert(SetQuery(Dto_, dbSql, "Insert Into reflex ", true));
						// A negative id means the insert failed; null is returned and the cache is
						// left alone.
						if (Dto_.idx < 0)
							return null;
						
						AddPersistent(Dto_);
						return Dto_;
					}
					else
					{
						if (!dbSql.Update(SetQuery(Dto_, dbSql, "Update reflex ", false)))
							return null;
					}

					UpdatePersistent(Dto_);
					return Dto_;
				}
			}
			catch (Exception Ex)
			{
				xLog.logEvnt(xLogger.ErrorType.Database, "ReflexModel-InsertOrUpdate", Ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "ReflexModel-InsertOrUpdate, " + Ex.Message;
				// On an exception, a fresh ReflexDto with idx -1 is returned instead of null.
				return new ReflexDto();
			}
        }

        static string SetQuery(ReflexDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery = sQuery + " Set `name` = " 
                        + dbSQL.SetAndAdd("@Name", Dto_.name, dbSQL);
            sQuery = sQuery + " ,script = " 
                        + dbSQL.SetAndAdd("@Script", Dto_.script, dbSQL);
            // MaxValue is the unset marker, so a rule loaded through Init is saved with
            // DateTime.Now as its lastmodified.
            sQuery = sQuery + " ,lastmodified = " 
                        + dbSQL.SetAndAdd("@DTLastModified", (Dto_.lastmodified == DateTime.MaxValue ? DateTime.Now : Dto_.lastmodified), dbSQL);
            sQuery = sQuery + " ,facility = " 
                        + dbSQL.SetAndAdd("@Facility", Dto_.facility, dbSQL);

            if (!fNew)
                sQuery = sQuery + " Where idx = " 
                            + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }		
		
		private static void AddPersistent(ReflexDto dto_)
        {
            Persistent.Add(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.reflex);
        }
        private static void DeletePersistent(ReflexDto dto_)
        {
            Persistent.Remove(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.reflex);
        }
		
		/// <summary>
		/// Remove followed by AddPersistent moves the rule to the end of the list and sends one
		/// broadcast.
		/// </summary>
		private static void UpdatePersistent(ReflexDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

		public static ReflexModel Create()
		{
			return new ReflexModel();
		}
	}
}
