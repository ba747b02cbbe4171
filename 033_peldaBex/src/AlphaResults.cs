/*
 * Loads alpha result definitions and their cross-references from the database into static lists,
 * and answers lookups against those lists. AlphaStaticModel.ReadPersistent fills the definition
 * list from one table. AlphaResultsModel.ReadPersistent first refreshes that list, then joins
 * cross-reference rows to their definitions and, through the Init extension, builds a DTO list and
 * a parallel view list. Both ReadPersistent methods carry over DTO entries whose Status is not
 * Existing and append freshly read rows after them. The lookup, Clone and combo-box helpers read
 * the shared static lists, so they see data only after ReadPersistent has run.
 */
using MySqlClient;
using System.Collections.Generic;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
	/// <summary>
	/// One alpha result definition paired with one cross-reference row. Init marks rows read from
	/// the database as Existing, and only entries with another Status survive a reload.
	/// </summary>
	public class AlphaResultsDto
	{
		public int? ars_id { get; set; }
		public string ars_code { get; set; } = string.Empty;
		public string ars_desc { get; set; } = string.Empty;
		public int? ars_flag { get; set; }
		public eStatus Status { get; set; }
		public AlphaCrossRefDto CrossRef { get; set; } = new AlphaCrossRefDto();

		/// <summary>
		/// Builds a new AlphaCrossRefDto from the five id fields, so editing the copy's CrossRef
		/// does not change the original's.
		/// </summary>
		public AlphaResultsDto Clone()
		{
			AlphaResultsDto r = new AlphaResultsDto
			{
				ars_code = ars_code,
				ars_desc = ars_desc,
				ars_flag = ars_flag,
				ars_id = ars_id,
				Status = Status
			};

			r.CrossRef = new AlphaCrossRefDto
			{
				x_idx = CrossRef.x_idx,
				x_rsid = CrossRef.x_rsid,
				x_arsid = CrossRef.x_arsid,
				x_devid = CrossRef.x_devid,
				x_flagid = CrossRef.x_flagid
			};
			return r;
		}
	}

	public class AlphaCrossRefDto
	{
		public int? x_idx { get; set; }
		public int? x_rsid { get; set; }
		public int? x_arsid { get; set; }
		public int? x_flagid { get; set; }
		public int? x_devid { get; set; }
		public eStatus Status { get; set; }
	}

	/// <summary>
	/// Display form of an alpha result. ResultId repeats CrossRef.x_rsid and is the key
	/// ViewFromRsid matches on.
	/// </summary>
	public class AlphaResultView
	{
		public int? ars_id { get; set; }
		public string ars_code { get; set; } = string.Empty;
		public string ars_desc { get; set; } = string.Empty;
		public int? ResultId { get; set; }
		public AlphaCrossRefDto CrossRef { get; set; } = new AlphaCrossRefDto();
		public eStatus Status { get; set; }
		/// <summary>
		/// CrossRef is assigned by reference, so the clone and its source share one cross-reference
		/// object, and an edit through either shows in both.
		/// </summary>
		public AlphaResultView Clone()
		{
			AlphaResultView v = new AlphaResultView
			{
				ars_id = ars_id,
				ars_code = ars_code,
				ars_desc = ars_desc,
				ResultId = ResultId,
				CrossRef = CrossRef,
				Status = Status
			};
			return v;
		}
	}

	public static class AlphaResultsModelExtensions
	{
		/// <summary>
		/// Appends one DTO to lDto and one view to vDto per row. Entries already in lDto before the
		/// call get no matching view.
		/// </summary>
		public static void Init(this AlphaResultsModel model_, System.Data.DataTable dt)
		{
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				// Each row must carry a non-null ars_id because .Value is taken. x_arsid is filled
				// from that same ars_id column rather than from x_arsid, and both the DTO and its
				// CrossRef start as Existing.
				AlphaResultsDto dto = new AlphaResultsDto
				{
					ars_id = dr.ToInt("ars_id").Value,
					ars_code = dr.ToDbString("ars_code"),
					ars_desc = dr.ToDbString("ars_desc"),
					ars_flag = dr.ToInt("ars_flag"),
					Status = eStatus.Existing,
					CrossRef = new AlphaCrossRefDto
					{
						x_idx = dr.ToInt("x_idx"),
						x_arsid = dr.ToInt("ars_id"),
						x_devid = dr.ToInt("x_devid"),
						x_flagid = dr.ToInt("x_flagid"),
						x_rsid = dr.ToInt("x_rsid"),
						Status = eStatus.Existing
					}
				};
				model_.lDto.Add(dto);

				// The view gets its own CrossRef copy, so its cross-reference is separate from the
				// DTO's. ResultId is set to x_rsid.
				AlphaResultView v = new AlphaResultView
				{
					ars_code = dto.ars_code,
					ars_desc = dto.ars_desc,
					ars_id = dto.ars_id,
					ResultId = dto.CrossRef.x_rsid,
					Status = eStatus.Existing,
					CrossRef = new AlphaCrossRefDto
					{
						x_rsid = dto.CrossRef.x_rsid,
						x_arsid = dto.CrossRef.x_arsid,
						x_devid = dto.CrossRef.x_devid,
						x_flagid = dto.CrossRef.x_flagid,
						x_idx = dto.CrossRef.x_idx,
						Status = eStatus.Existing
					}
				};
				model_.vDto.Add(v);
			}
		}
	}

	public class AlphaResultsModel
	{
		/// <summary>
		/// Refreshes the definition list first, then rebuilds Persistent and PersistentView from
		/// the join.
		/// </summary>
		public static void ReadPersistent()
		{
			AlphaStaticModel.ReadPersistent();
			using (MySqlClientProxy proxy = new MySqlClientProxy())
			{
				AlphaResultsModel m = new AlphaResultsModel();
				if (Persistent.Count > 0)
				{
					// Example: Persistent holds 3 Existing entries and 1 entry of another Status,
					// and the query returns 5 rows. Persistent ends with 6 entries, with the
					// carried-over one first.
					m.lDto = Persistent.Where(d => d.Status != eStatus.Existing).ToList();
				}
				string sql = "SELECT xr.*, ars.*\r\nFROM xrsars xr\r\nLEFT JOIN alpharesultstatic ars ON ars.ars_id = xr.x_arsid";
				System.Data.DataTable dt = proxy.DtQuery(sql);

				// On an empty result Init is skipped, and Persistent keeps only the carried-over
				// entries.
				if (dt.Rows.Count > 0 && dt.Rows.Count > 0)
				{ m.Init(dt); }
				Persistent = m.lDto;
				// PersistentView holds views only for rows from this query; carried-over entries
				// have none.
				PersistentView = m.vDto;
			}
		}

		/// <summary>
		/// Each clone still shares its CrossRef with the source view.
		/// </summary>
		public static List<AlphaResultView> Clone(List<AlphaResultView> other_)
		{
			List<AlphaResultView> r = new List<AlphaResultView>();
			foreach (AlphaResultView dto in other_)
			{
				r.Add(dto.Clone());
			}
			return r;
		}

		/// <summary>
		/// FindAll returns a new list, which is empty when nothing matches. Its entries are the
		/// same instances held in Persistent.
		/// </summary>
		public static List<AlphaResultsDto> FromRsid(int? rsid_)
		{
			return Persistent.FindAll(d => d.CrossRef.x_rsid == rsid_);
		}

		public static List<AlphaResultView> ViewFromRsid(int? rsid_)
		{
			return PersistentView.FindAll(v => v.ResultId == rsid_);
		}

		public AlphaResultsDto Dto { get; set; }
		public List<AlphaResultsDto> lDto { get; set; } = new List<AlphaResultsDto>();
		public List<AlphaResultView> vDto { get; set; } = new List<AlphaResultView>();
		/// <summary>
		/// Each ReadPersistent replaces this list rather than editing it, so references taken
		/// earlier keep the old contents.
		/// </summary>
		public static List<AlphaResultsDto> Persistent = new List<AlphaResultsDto>();
		public static List<AlphaResultView> PersistentView = new List<AlphaResultView>();
	}

	#region Static DTO
	public class AlphaStaticDto
	{
		public int? ars_id { get; set; }
		public string ars_code { get; set; } = string.Empty;
		public string ars_desc { get; set; } = string.Empty;
		public int? ars_flag { get; set; }
		public eStatus Status { get; set; }

		/// <summary>
		/// Sentinel entries whose ids and codes come from eBsAdditions. MakeCbOptions adds Select
		/// to the combo source by default.
		/// </summary>
		public static AlphaStaticDto Select = new AlphaStaticDto() { ars_id = (int)eBsAdditions.Select, ars_code = ModelBs.FromType(eBsAdditions.Select), ars_desc = "Select Alpha Result" };
		public static AlphaStaticDto New = new AlphaStaticDto() { ars_id = (int)eBsAdditions.New, ars_code = ModelBs.FromType(eBsAdditions.New), ars_desc = "New Alpha Result" };
		public static AlphaStaticDto Default = new AlphaStaticDto() { ars_id = (int)eBsAdditions.Default, ars_code = ModelBs.FromType(eBsAdditions.Default), ars_desc = "Default Alpha Result" };
	}

	public static class AlphaStaticModelExtensions
	{
		/// <summary>
		/// Appends one entry per row to model_.lDto. ars_id must be non-null because .Value is
		/// taken.
		/// </summary>
		public static void Init(this AlphaStaticModel model_, System.Data.DataTable dt)
		{
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				AlphaStaticDto dto = new AlphaStaticDto
				{
					ars_id = dr.ToInt("ars_id").Value,
					ars_code = dr.ToDbString("ars_code"),
					ars_desc = dr.ToDbString("ars_desc"),
					ars_flag = dr.ToInt("ars_flag", true),
					Status = eStatus.Existing,
				};

				model_.lDto.Add(dto);
			}
		}
	}

	public class AlphaStaticModel
	{
		public static void ReadPersistent()
		{
			using (MySqlClientProxy proxy = new MySqlClientProxy())
			{
				AlphaStaticModel m = new AlphaStaticModel();
				if (Persistent.Count > 0)
				{
					// Carries over entries not marked Existing. Rows from the query are appended
					// after them.
					m.lDto = Persistent.Where(d => d.Status != eStatus.Existing).ToList();
				}
				string sql = "SELECT * from alpharesultstatic";
				System.Data.DataTable dt = proxy.DtQuery(sql);
				// With no rows, Persistent is left with only the carried-over entries.
				if (dt.Rows.Count > 0 && dt.Rows.Count > 0)
				{ m.Init(dt); }

				Persistent = m.lDto;
			}
		}

		/// <summary>
		/// Field-by-field copies, so the result can be edited without altering Persistent.
		/// </summary>
		public static List<AlphaStaticDto> Clone(List<AlphaStaticDto> other_)
		{
			List<AlphaStaticDto> rDtos = new List<AlphaStaticDto>();
			foreach (AlphaStaticDto p in other_)
			{
				AlphaStaticDto r = new AlphaStaticDto
				{
					ars_id = p.ars_id,
					ars_code = p.ars_code,
					ars_desc = p.ars_desc,
					ars_flag = p.ars_flag,
					Status = p.Status
				};
				rDtos.Add(r);
			}
			return rDtos;
		}

		/// <summary>
		/// Find returns null when no entry has the id, which includes the case where nothing has
		/// been loaded yet.
		/// </summary>
		public static AlphaStaticDto FromId(int? id_)
		{
			return Persistent.Find(a => a.ars_id == id_);
		}

		/// <summary>
		/// Matches on the row's ars_id and returns null when no entry has it.
		/// </summary>
		public static AlphaStaticDto FromDataRow(System.Data.DataRow dr)
		{
			return Persistent.Find(p => p.ars_id == dr.ToInt("ars_id"));
		}

		/// <summary>
		/// Builds a combo box over Persistent that shows code and description. With opts null, Opts
		/// holds only Select's id and Select is added to the binding source. Otherwise Opts holds
		/// each given id in order and those entries are added. Non-empty string arguments override
		/// the defaults.
		/// </summary>
		public static xWidgets.ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<AlphaStaticDto> opts = null)
		{
			xWidgets.ExCb r = new xWidgets.ExCb
			{
				DisplayMember = "ars_code",
				ValueMember = "ars_id",
				DropDownColumns = "ars_code,ars_desc",
				DropDownColumnsHeaders = "Code\r\nDescription",
				FacilityCol = "facility",
				FacilityId = null,
			};

			if (opts == null)
			{
				r.Opts = new List<int>() { AlphaStaticDto.Select.ars_id.Value };
				r.Bs = ModelBs.MakeBs(Persistent, new List<AlphaStaticDto>() { AlphaStaticDto.Select });
			}
			else
			{
				r.Opts = new List<int>() { };
				foreach (AlphaStaticDto o in opts)
				{
					// Every entry in opts needs a non-null ars_id.
					r.Opts.Add(o.ars_id.Value);
				}
				r.Bs = ModelBs.MakeBs(Persistent, opts);
			}
			if (!string.IsNullOrEmpty(DisplayMember)) { r.DisplayMember = DisplayMember; }
			if (!string.IsNullOrEmpty(DropDownColumns)) { r.DropDownColumns = DropDownColumns; }
			if (!string.IsNullOrEmpty(DropDownColumnsHeaders)) { r.DropDownColumnsHeaders = DropDownColumnsHeaders; }

			return r;
		}

		public AlphaStaticDto Dto { get; set; }
		public List<AlphaStaticDto> lDto { get; set; } = new List<AlphaStaticDto>();
		public static List<AlphaStaticDto> Persistent = new List<AlphaStaticDto>();


	}
	#endregion
}
