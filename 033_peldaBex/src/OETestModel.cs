/*
 * Caches the xoets rows, each tying a test code to an order position and a facility, and writes
 * lists of changed rows back. ReadPersistent refreshes the cache from a lastmodified mark. It uses
 * Init to update cached rows in place or add new ones, rather than removing and rebuilding them.
 * Read returns one facility's tests sorted by xoe_order. InsertOrUpdate applies each DTO's pending
 * action and keeps the cache in step. The Clone helpers make copies detached from the cached
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;








namespace peldaBex
{
	public class OETestDto
	{
		public string xoe_tscode { get; set; } = string.Empty;
		public int? xoe_idx { get; set; }
		/// <summary>
		/// A new DTO starts with its creation time; ReadPersistent and the save paths overwrite it.
		/// </summary>
		public DateTime lastmodified { get; set; } = DateTime.Now;
		public int? xoe_order { get; set; }
		public int? xoe_facility { get; set; }
		public eStatus Status { get; set; }

		/// <summary>
		/// Copies from the argument, not from this. Status is not copied, so the copy has the
		/// default eStatus value.
		/// </summary>
		public OETestDto Clone(OETestDto other)
		{
			return new OETestDto { xoe_tscode = other.xoe_tscode, xoe_idx = other.xoe_idx, xoe_order = other.xoe_order,xoe_facility = other.xoe_facility, lastmodified = other.lastmodified };
		}
	}
	public static class OETestModelExtensions
	{

		/// <summary>
		/// Adds rows whose xoe_idx is not cached yet; changed values of a cached row are
		/// taken over.
		/// </summary>
		public static void Init(this OETestModel model_, DataTable dt_)
		{
			foreach (DataRow dr in dt_.Rows)
			{
				// The lookup is a linear scan of the cache for each row, so cost grows with rows
				// times cache size.
				OETestDto dto = model_.lDto.Find(o => o.xoe_idx == dr.ToInt("xoe_idx"));
				if (dto == null)
				{
					model_.lDto.Add(new OETestDto()
					{
						xoe_idx = dr.ToInt("xoe_idx"),
						xoe_tscode = dr.ToDbString("xoe_tscode"),
						xoe_order = dr.ToInt("xoe_order"),
						xoe_facility = dr.ToInt("xoe_facility"),
						lastmodified = dr.ToDbDateTime("lastmodified"),
						Status = eStatus.Existing
					});
				}
				else
				{
					// A cached DTO keeps its object identity and its Status; only the data columns
					// are overwritten.
					dto.xoe_tscode = dr.ToDbString("xoe_tscode");
					dto.xoe_order = dr.ToInt("xoe_order");
					dto.xoe_facility = dr.ToInt("xoe_facility");
					dto.lastmodified = dr.ToDbDateTime("lastmodified");
				}
			}
		}
	}

	public class OETestModel
	{

		public OETestDto Dto { get; set; }
		public static OETestModel Create()
		{
			return new OETestModel();
		}

		/// <summary>
		/// Working list; ReadPersistent fills it from the cache and Init, then copies it into
		/// Persistent.
		/// </summary>
		public List<OETestDto> lDto = new List<OETestDto>();
      
		#region Fields

		/// <summary>
		/// High-water mark of lastmodified; MinValue makes the next read load the whole table.
		/// </summary>
		private static DateTime DbLastModified = DateTime.MinValue;

		#endregion
		#region Persistent
		public static void Reset()
		{
			// Resetting both fields forces a full reload on the next ReadPersistent.
			DbLastModified = DateTime.MinValue;
			Persistent.Clear();
		}
		public static List<OETestDto> Persistent = new List<OETestDto>();
		public static List<OETestDto> ReadPersistent()
		{
			try
			{
				using (MySqlClientProxy dbSQL = new MySqlClientProxy())
				{
					OETestModel model = new OETestModel();
					// A copy is refreshed so Persistent only changes once the read has succeeded.
					if (Persistent.Count > 0)
						model.lDto = Persistent.ToList();

					// ">=" rereads rows at the mark; Init refreshes those already cached.
					string sQuery = $@"Select * from xoets
Where lastModified IS NULL OR
lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "'";


					DataTable dt = dbSQL.DtQuery(sQuery);
					if (dt.Rows.Count > 0)
					{
						var max = dt.Compute("MAX(lastmodified)", null);
						// If every returned row has a NULL lastmodified, the mark becomes the
						// current time.
						DbLastModified = max == DBNull.Value ? DateTime.Now : (DateTime)max;

						model.Init(dt);
					}

					// Persistent gets a new list, but cached DTOs updated by Init are the same
					// objects as before.
					Persistent = model.lDto.ToList();

					return Persistent;
				}
			}
			catch (Exception ex)
			{
				QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OETestModel-Persistent", ex.Message);
				// On failure the error is logged, an empty list returns, and the cache is
				// unchanged.
				return new List<OETestDto>();
			}
		}

		public static List<OETestDto> Read(int facility_)
		{
			// The list is new, but its DTOs are the cached objects, so editing them edits the
			// cache; Clone avoids that.
			List<OETestDto> l = Persistent.FindAll(o => o.xoe_facility == facility_);
			// Tests with a null xoe_order sort first.
			l.Sort((x, y) => Nullable.Compare(x.xoe_order, y.xoe_order));
			return l;
		}
		public static List<OETestDto> Clone(List<OETestDto> list)
		{
			// Each item is copied through Clone, so the copies lose their Status.
			List<OETestDto> x = new List<OETestDto>();
			foreach(var item in list)
				x.Add(item.Clone(item));
			return x;
		}
		public static bool Exists(string test_)
		{
			// Matches the code across all facilities.
			return Persistent.Find(o => o.xoe_tscode == test_) != null;
		}
		/// <summary>
		/// Items are processed in order. The first failure throws, is logged, and makes the method
		/// return false; items before it are already written and cached. An empty list returns
		/// true.
		/// </summary>
		public static bool InsertOrUpdate(List<OETestDto> lDto_)
		{
			try
			{
				using (MySqlClientProxy dbSQL = new MySqlClientProxy())
				{
					foreach (var Dto_ in lDto_)
					{
						// SetQuery re-registers the same parameter names for every item, so the
						// previous item's values are cleared first.
						dbSQL.ClearParameters();

						switch (Dto_.Status)
						{
							case eStatus.New:
								Dto_.lastmodified = DateTime.Now;
								Dto_.xoe_idx = dbSQL.Insert(SetQuery(Dto_, dbSQL, "Insert Into xoets ", true));
								// A negative key is treated as a failed insert and aborts the
								// remaining items.
								if (Dto_.xoe_idx < 0)
									throw new Exception("Failed to insert into xoets");

								Dto_.Status = eStatus.Existing;

								AddPersistent(Dto_);
								break;
							case eStatus.Dirty:
								Dto_.lastmodified = DateTime.Now;
								if (!dbSQL.Update(SetQuery(Dto_, dbSQL, "Update xoets ", false)))
									throw new Exception("Failed to update xoets");
								Dto_.Status = eStatus.Existing;
								UpdatePersistent(Dto_);
								break;
							case eStatus.Delete:
								// A delete that reports failure also aborts the loop;
								// DeletePersistent runs only after success.
								if (!dbSQL.Delete(string.Format($@"Delete from xoets Where xoe_idx = {Dto_.xoe_idx}")))
									throw new Exception("Failed to Delete from xoets");
								DeletePersistent(Dto_);
								break;
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "FacilityModel-Persistent", ex.Message);
				return false;
			}
		}

		private static void AddPersistent(OETestDto dto_)
		{
			// No sort happens here; Read sorts its result on each call.
			Persistent.Add(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.OETest);
		}

		private static void DeletePersistent(OETestDto dto_)
		{
			Persistent.Remove(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.OETest);
		}

		private static void UpdatePersistent(OETestDto dto_)
		{
			Persistent.Remove(dto_);
			AddPersistent(dto_);
		}
		/// <summary>
		/// Appends a SET clause, with values registered on dbSQL through SetAndAdd. Only updates
		/// (fNew false) get the WHERE on xoe_idx.
		/// </summary>
		private static string SetQuery(OETestDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
		{
			sQuery += " Set xoe_tscode = " + dbSQL.SetAndAdd("@Tcode", Dto_.xoe_tscode, dbSQL);
			sQuery += " ,xoe_order = " + dbSQL.SetAndAdd("@Order", Dto_.xoe_order, dbSQL);
			sQuery += " ,xoe_facility = " + dbSQL.SetAndAdd("@Facility", Dto_.xoe_facility, dbSQL);
			sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL);
			if (!fNew)
				sQuery += " Where xoe_idx=" + dbSQL.SetAndAdd("@IDX", Dto_.xoe_idx, dbSQL);
			return sQuery;
		}
		#endregion
	}
}
