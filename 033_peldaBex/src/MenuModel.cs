/*
 * Defines the menu item DTO with four sentinel entries, maps joined rows into it, and keeps an
 * incrementally refreshed cache of the mainmenu table. ReadPersistent reads menu rows changed
 * since the last mark. With each row it reads the facility of the device behind a linked
 * workstation and that workstation's status. It replaces cached entries with matching ids and
 * swaps in the new list. The query helpers filter the cache by m_Parent to split top-level items
 * from children. MakeCbOptions wraps one of those lists, plus leading extra options, into an ExCb
 * combo box setup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using xEngine.Framework;
using MySqlClient;
using xWidgets;




namespace peldaBex
{
	public class MenuDto
	{
		/// <summary>
		/// Sentinel entries with fixed negative ids, whose text comes from ModelBs for the matching
		/// eBsAdditions value. MakeCbOptions uses Select (-2) as its default extra option.
		/// </summary>
		public static MenuDto Select = new MenuDto() { m_id = -2, m_Text = ModelBs.FromType(eBsAdditions.Select) };
		public static MenuDto New = new MenuDto() { m_id = -1, m_Text = ModelBs.FromType(eBsAdditions.New) };
		public static MenuDto Default = new MenuDto() { m_id = -3, m_Text = ModelBs.FromType(eBsAdditions.Default) };
		public static MenuDto None = new MenuDto() { m_id = -4, m_Text = ModelBs.FromType(eBsAdditions.None) };



		public int? m_id { get; set; }
		public string m_Item { get; set; }
		public string m_Text { get; set; }
		public string m_Tag { get; set; }
		public int? m_Parent { get; set; }
		public string m_device { get; set; }
		public int? m_FormID { get; set; }
		public string m_Type { get; set; }
		public DateTime lastmodified { get; set; }
		public eStatus Status { get; set; }
		public int? Facility { get; set; }
		public WorkstationStatus w_status { get; set; }
	}

	public static class MenuModelExtenstions
	{
		/// <summary>
		/// Appends one DTO per row without checking for ids already present; ReadPersistent removes
		/// the matching ids beforehand. Facility and w_status come from the joined devices and
		/// workstations columns.
		/// </summary>
		public static void Init(this MenuModel model_, DataTable dt_)
		{
			foreach (DataRow dr in dt_.Rows)
				model_.lDto.Add(new MenuDto()
				{
					m_id = dr.ToInt("m_id"),
					m_Item = dr.ToDbString("m_Item"),
					m_Text = dr.ToDbString("m_Text"),
					m_Tag = dr.ToDbString("m_Tag"),
					m_Parent = dr.ToInt("m_Parent"),
					m_device = dr.ToDbString("m_device"),
					m_FormID = dr.ToInt("m_FormID"),
					m_Type = dr.ToDbString("m_Type"),
					lastmodified = dr.DbToDateTime("lastmodified"),
					Status = eStatus.Existing,
					Facility = dr.ToInt("dev_facility"),
					w_status = (WorkstationStatus)(dr.ToInt("w_status") ?? 0),
				});
		}
	}
	

	//
	//Menu Table = mainmenu
	//
	public class MenuModel
	{
		
		#region Fields

		/// <summary>
		/// High-water mark of lastmodified from the last read; MinValue means the next read loads
		/// all rows.
		/// </summary>
		private static DateTime DbLastModified = DateTime.MinValue;

		#endregion
		#region Properties
		public MenuDto Dto { get; set; }
		public List<MenuDto> lDto { get; set; } = new List<MenuDto>();


		#endregion

		#region Persistent

		public static List<MenuDto> Persistent=new List<MenuDto>();
		
		public static List<MenuDto> ReadPersistent()
		{
			try
			{
				using (MySqlClientProxy dbSQL = new MySqlClientProxy())
				{
					MenuModel model = new MenuModel();
					// Works on a copy of the cache, so a failed query leaves Persistent untouched.
					if (Persistent.Count > 0)
						model.lDto = Persistent.ToList();

					// The LEFT JOIN chain keeps menu items whose m_FormID matches no workstation;
					// their dev_facility and w_status come back null.
					DataTable dt = dbSQL.DtQuery(@"SELECT m.*, d.dev_facility,w.w_status
                        FROM mainmenu m
                        LEFT JOIN workstations w ON w.w_id = m.m_FormID 
                        LEFT JOIN instruments i ON i.inst_id = w.w_instrument
                        LEFT JOIN devices d ON d.dev_id = i.inst_devid
                        WHERE (m.lastmodified Is NULL OR m.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')");
					if (dt.Rows.Count > 0)
					{
						var max = dt.Compute("MAX(lastmodified)", null);
						// When every row has a NULL lastmodified, the mark moves to the current
						// time.
						DbLastModified = max == DBNull.Value ? DateTime.Now : (DateTime)max;
						// Ids returned by this read are dropped from the copy before Init re-adds
						// them, so changed items are not duplicated.
						var ids = new HashSet<int?>(dt.Rows.Cast<DataRow>().Select(r => r.ToInt("m_id")));
						model.lDto.RemoveAll(d => ids.Contains(d.m_id));
						model.Init(dt);
					}

					// Persistent is replaced by a new list; lists returned by earlier calls keep
					// the old contents.
					Persistent = model.lDto.ToList();

					return Persistent;
				}
			}
			catch (Exception ex)
			{
				QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "UserModel-Persistent", ex.Message);
				// On failure the error is only logged, unlike the other models there is no Status
				// object here, and an empty list comes back while the cache stays as it was.
				return new List<MenuDto>();
			}
		}

		public static MenuDto FromDataRow(DataRow dr)
		{
			// Looks up by the row's m_id; the result is null when that id is not cached.
			return Persistent.Find((p) => p.m_id == dr.ToInt("m_id"));
		}
		/// <summary>
		/// mtype picks the source list, and Children uses the parameterless overload, so it covers
		/// children of every parent. The defaults show m_Text under the header "Menu Item" with
		/// m_id as the value; any non-empty argument replaces the matching default.
		/// </summary>
		public static ExCb MakeCbOptions(int? facility, eMainMenuType mtype=eMainMenuType.All, string DisplayMember = "",
			string DropDownColumns = "", string DropDownColumnsHeaders = "", List<MenuDto> opts = null)
		{
			List<MenuDto> lMenus = new List<MenuDto>();
			switch (mtype)
			{
				case eMainMenuType.All:
					// The All case passes the live cache list itself, not a copy.
					lMenus = MenuModel.Persistent;
					break;
				case eMainMenuType.Children:
					lMenus = MenuModel.ReadChildren();
					break;
				case eMainMenuType.Parent:
					lMenus = MenuModel.ReadParents();
					break;
			}
			ExCb cb = new ExCb(){DisplayMember="m_Text",ValueMember= "m_id",DropDownColumns="m_Text",DropDownColumnsHeaders="Menu Item", FacilityCol=string.Empty,FacilityId=null};
			// Without opts, only the Select sentinel (-2) is added as an extra option. Otherwise
			// each entry of opts contributes its m_id, which must be non-null because of .Value.
			if (opts == null)
			{
				cb.Opts = new List<int> { MenuDto.Select.m_id.Value };
				cb.Bs = ModelBs.MakeBs(lMenus, new List<MenuDto> { MenuDto.Select });
			}
			else
			{
				List<int> l = new List<int>();
				foreach (MenuDto m in opts)
					l.Add(m.m_id.Value);
				cb.Opts = l;
				cb.Bs = ModelBs.MakeBs(lMenus, opts);
			}
			if (!string.IsNullOrEmpty(DisplayMember))
				cb.DisplayMember = DisplayMember;
			if (!string.IsNullOrEmpty(DropDownColumns))
				cb.DropDownColumns = DropDownColumns;
			if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
				cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
			return cb;
		}
		public static List<MenuDto> ReadParents()
		{
			// m_Parent 0 marks a top-level item; a null m_Parent never equals 0, and items without
			// text are left out.
			return Persistent.FindAll(m => m.m_Parent == 0 && m.m_Text != null);
		}
		public static List<MenuDto> ReadChildren(int? id_)
		{
			// A null id_ matches items whose m_Parent is null.
			return Persistent.FindAll(m => m.m_Parent == id_ && m.m_Text != null);
		}
		public static List<MenuDto> ReadChildren()
		{
			// Any positive parent id counts as a child; a null m_Parent compares false and is
			// excluded.
			return Persistent.FindAll(m => m.m_Parent > 0 && m.m_Text != null);
		}
		private static void AddPersistent(MenuDto dto_)
		{
			// Unlike the medication cache, no re-sort happens, so added items go to the end of the
			// list.
			Persistent.Add(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.MenuRules);
		}

		private static void DeletePersistent(MenuDto dto_)
		{
			Persistent.Remove(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.MenuRules);
		}

		private static void UpdatePersistent(MenuDto dto_)
		{
			// An updated item is removed and appended, so it moves to the end of the cache.
			Persistent.Remove(dto_);
			AddPersistent(dto_);
		}

		#endregion
	}
}
