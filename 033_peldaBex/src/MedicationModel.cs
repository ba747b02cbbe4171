/*
 * Keeps a process-wide, name-sorted cache of medication records and writes single records back to
 * the medication table. ReadPersistent reads incrementally. It starts from the cached list and
 * fetches only rows modified at or after the last high-water mark, together with their xmedtomet
 * rows. It drops cached entries whose ids came back and rebuilds them through Init and InitX.
 * InsertOrUpdate writes one DTO according to its Status, then patches the cache and broadcasts the
 * change, so callers see the new state without a full reread. Database errors are logged and
 * recorded in the shared Status object rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using xEngine.Framework;
using MySqlClient;





namespace peldaBex
{
	public class MedicationModel
	{
		#region Fields
		/// <summary>
		/// High-water mark holding the largest lastmodified seen by the last read; at MinValue the
		/// next read fetches every row.
		/// </summary>
		private static DateTime DbLastModified = DateTime.MinValue;
		#endregion

		#region Properties
		public MedicationDto Dto { get; set; }
		public List<MedicationDto> lDto { get; set; } = new List<MedicationDto>();

		public static List<MedicationDto> Persistent = new List<MedicationDto>();
		public static DataBaseStatus Status= new DataBaseStatus();

		#endregion

		#region Constructor

		/// <summary>
		/// Clearing both the mark and the cache makes the next ReadPersistent reload the whole
		/// table.
		/// </summary>
		public static void Reset()
		{
			DbLastModified = DateTime.MinValue;
			Persistent.Clear();
		}
	
		#endregion

		#region Persistent

		public static List<MedicationDto> ReadPersistent()
		{
			try
			{
				// Status is replaced on each read, so an error from an earlier call does not carry
				// over into this one.
				Status = new DataBaseStatus();
				MedicationModel model = new MedicationModel();
				using (MySqlClientProxy dbSQL = new MySqlClientProxy())
				{
					// The read works on a copy, and Persistent is only swapped at the end. If the
					// query throws, the old cache stays in place.
					if (Persistent.Count > 0)
						model.lDto = Persistent.ToList();

					// Rows with a NULL lastmodified match on every read, so they are rebuilt each
					// time. The LEFT JOIN yields one row per medication and link pair, or one row
					// with null link columns for a medication without links.
					var posQuery = @"SELECT
m.*,
mm.*
FROM medication m
LEFT JOIN xmedtomet mm ON mm.med = m.pmed_idx
WHERE m.lastmodified IS NULL OR m.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + @"'
ORDER BY m.pmed_name";

					DataTable dt = dbSQL.DtQuery(posQuery);
					if (dt.Rows.Count > 0)
					{
						// If every returned row has a NULL lastmodified, the maximum is DBNull and
						// the mark moves to the current time instead.
						var max = dt.Compute("MAX(lastmodified)", null);
						DbLastModified = max == DBNull.Value ? DateTime.Now : (DateTime)max;

						DataView v = new DataView(dt);
						// The distinct projection over the medication's own columns collapses the
						// joined rows to one per medication. For example, a medication with three
						// links gives three rows in dt and one row in dt1.
						DataTable dt1 = v.ToTable(true, "pmed_idx","pmed_name", "pmed_class","pmed_all","lastmodified");

						var ids = new HashSet<int?>(dt1.Rows.Cast<DataRow>().Select(r => r.ToInt("pmed_idx")));
						// Removing the refreshed ids before Init keeps a changed medication from
						// appearing twice in the cache.
						model.lDto.RemoveAll(d => ids.Contains(d.pmed_idx));
						model.Init(dt1);
						foreach (var dto in model.lDto)
						{
							// Every DTO in the list, including cached ones that were not reread,
							// is matched against this batch. Only those with rows here are passed
							// to InitX, together with just their own joined rows.
							var rows = dt.AsEnumerable().Where((d) => d.Field<int>("pmed_idx") == dto.pmed_idx).ToList();
							if (rows.Count == 0)
								continue;
							DataTable dt2 = rows.CopyToDataTable();

							model.InitX(dt2, dto);
						}
					}
					// The returned list is Persistent itself. Later InsertOrUpdate calls change it
					// in place until the next read replaces it.
					Persistent = model.lDto.ToList();



					

					return Persistent;
				}
			}
			catch (Exception ex)
			{
				QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "MedicationModel-Persistent", ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "MedicationModel-Persistent, " + ex.Message;
				// On failure an empty list is returned, while Persistent keeps its previous
				// contents.
				return new List<MedicationDto>();
			}
		}

		public static MedicationDto FromDataRow(DataRow dr)
		{
			// Looks up the cached entry by the row's pmed_idx; the result is null when that id is
			// not cached.
			return Persistent.Find((p) => p.pmed_idx == dr.ToInt("pmed_idx"));
		}

		public static List<MedicationDto> FromClass(int? class_)
		{
			// The comparison is on int?, so a null class_ matches medications whose class is null.
			return Persistent.FindAll(m => m.pmed_class == class_);
		}
		public static MedicationDto FromId(int? id_)
		{
			return Persistent.Find(m => m.pmed_idx == id_);
		}





		public static void InsertOrUpdate(MedicationDto dto_)
		{
			try
			{
				using (MySqlClientProxy dbSQL = new MySqlClientProxy())
				{
					// Stamping the local time before writing keeps the stored row and the cached
					// DTO equal, and places the row at or after the read mark.
					dto_.lastmodified = DateTime.Now;

					switch (dto_.Status)
					{
						case eStatus.New:
							// Insert returns the new key. Status becomes Existing only for a
							// positive key, but the DTO is added to the cache either way.
							dto_.pmed_idx = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into medication ", true));
							if (dto_.pmed_idx > 0)
								dto_.Status = eStatus.Existing;
							AddPersistent(dto_);
							break;
						case eStatus.Dirty:
							// When the update reports failure the DTO stays Dirty, yet the cache
							// entry is still refreshed and broadcast.
							if (dbSQL.Update(SetQuery(dto_, dbSQL, "Update medication ", false)))
								dto_.Status = eStatus.Existing;
							UpdatePersistent(dto_);
							break;
						case eStatus.Delete:
							dbSQL.Delete("Delete From medication Where pmed_idx = " + dbSQL.SetAndAdd("@IDX", dto_.pmed_idx, dbSQL));
							DeletePersistent(dto_);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "MedicationModel-InsertOrUpdate", ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "MedicationModel-InsertOrUpdate, " + ex.Message;
			}
		}
		/// <summary>
		/// Appends a SET clause to sQuery; the values are registered on dbSQL through SetAndAdd, so
		/// the same proxy must run the query. Only updates (fNew false) get the WHERE on pmed_idx.
		/// </summary>
		private static string SetQuery(MedicationDto dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
		{
			sQuery += " set pmed_name = " + dbSQL.SetAndAdd("@Name", dto_.pmed_name, dbSQL);
			sQuery += ",pmed_class = " + dbSQL.SetAndAdd("@Class", dto_.pmed_class, dbSQL);
			sQuery += ",pmed_all = " + dbSQL.SetAndAdd("@All", dto_.pmed_all, dbSQL);
			sQuery += ",lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", dto_.lastmodified, dbSQL);
			if (!fNew)
				sQuery += " Where pmed_idx = " + dbSQL.SetAndAdd("@IDX", dto_.pmed_idx, dbSQL);
			return sQuery;
		}

		private static void AddPersistent(MedicationDto dto_)
		{
			Persistent.Add(dto_);
			// Re-sorting after each add keeps the cache in the same name order that
			// ReadPersistent's ORDER BY pmed_name produces.
			Persistent.Sort((x, y) => x.pmed_name.CompareTo(y.pmed_name));
			PersistentBroadcast.Broadcast(kvPersistent.Medication);
		}

		private static void DeletePersistent(MedicationDto dto_)
		{
			Persistent.Remove(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.Medication);
		}

		/// <summary>
		/// Removing and re-adding moves the DTO to its sorted place; only AddPersistent broadcasts,
		/// so one notification goes out.
		/// </summary>
		private static void UpdatePersistent(MedicationDto dto_)
		{
			Persistent.Remove(dto_);
			AddPersistent(dto_);
		}
		#endregion
	}
}
