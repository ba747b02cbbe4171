/*
 * Holds reference ranges, delta ranges and limit/cutoff values in static lists, each reloaded from
 * its own table and filtered by result id. The three ReadPersistent methods share one pattern:
 * copy the current list, run the query, and only when rows come back clear the copy and refill it;
 * then Persistent is replaced. An empty query result therefore leaves the previous entries in
 * place instead of emptying the list. FromRsid returns the matching entries, and Clone yields
 * per-entry copies that can be edited without touching Persistent.
 */
using MySqlClient;
using System.Collections.Generic;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
	public class ReferenceRangeModel
	{
		public static void ReadPersistent()
		{
			using (MySqlClientProxy proxy = new MySqlClientProxy())
			{
				ReferenceRangeModel m = new ReferenceRangeModel();
				if (Persistent.Count > 0)
				{
					// ToList makes a separate list, so clearing it later does not empty the list
					// that earlier callers still hold.
					m.lDto = Persistent.ToList();
				}

				string sql = "SELECT *\r\nFROM refrngnum";
				System.Data.DataTable dt = proxy.DtQuery(sql);
				if (dt.Rows.Count > 0 && dt.Rows.Count > 0)
				{ m.lDto.Clear(); m.Init(dt); }
				Persistent = m.lDto;
			}
		}

		/// <summary>
		/// Returns a new list of per-entry clones, leaving Persistent untouched by edits.
		/// </summary>
		public static List<ReferenceRangesDto> Clone(List<ReferenceRangesDto> other_)
		{
			List<ReferenceRangesDto> r = new List<ReferenceRangesDto>();
			foreach (ReferenceRangesDto dto in other_)
			{
				r.Add(dto.Clone());
			}
			return r;
		}

		public static List<ReferenceRangesDto> FromRsid(int? rsid_)
		{
			// FindAll returns a new list, which is empty when nothing matches.
			return Persistent.FindAll(r => r.refrng_rsid == rsid_);
		}

		public ReferenceRangesDto Dto { get; set; }
		public List<ReferenceRangesDto> lDto { get; set; } = new List<ReferenceRangesDto>();
		/// <summary>
		/// Replaced, not edited, on each reload.
		/// </summary>
		public static List<ReferenceRangesDto> Persistent = new List<ReferenceRangesDto>();
	}

	/// <summary>
	/// One delta range row. Init does not set agelow and agehigh, so they stay empty after a load.
	/// </summary>
	public class DeltaRangesDto
	{
		public int? delta_id { get; set; }
		public int? delta_rsid { get; set; }
		public int? delta_agelow { get; set; }
		public int? delta_agehigh { get; set; }
		public decimal? delta_rnga { get; set; }
		public decimal? delta_rngb { get; set; }
		public int? delta_species { get; set; }
		public int? delta_facility { get; set; }
		public string delta_sex { get; set; } = string.Empty;
		public string delta_typea { get; set; } = string.Empty;
		public string delta_typeb { get; set; } = string.Empty;
		public string agelow { get; set; } = string.Empty;
		public string agehigh { get; set; } = string.Empty;
		public eStatus Status { get; set; }

		/// <summary>
		/// Copies every property, including agelow and agehigh.
		/// </summary>
		public DeltaRangesDto Clone()
		{
			DeltaRangesDto d = new DeltaRangesDto
			{
				delta_agehigh = delta_agehigh,
				delta_agelow = delta_agelow,
				delta_id = delta_id,
				delta_rnga = delta_rnga,
				delta_rngb = delta_rngb,
				delta_rsid = delta_rsid,
				delta_sex = delta_sex,
				delta_species = delta_species,
				delta_typea = delta_typea,
				delta_typeb = delta_typeb,
				delta_facility = delta_facility,
				agehigh = agehigh,
				agelow = agelow,
				Status = Status
			};
			return d;
		}
	}

	public static class DeltaRangeModelExtensions
	{
		/// <summary>
		/// Appends one entry per row. Ages are read as integers and the two range bounds as
		/// decimals.
		/// </summary>
		public static void Init(this DeltaRangeModel model_, System.Data.DataTable dt_)
		{
			foreach (System.Data.DataRow dr in dt_.Rows)
			{
				DeltaRangesDto dto = new DeltaRangesDto
				{ delta_agehigh = dr.ToInt("delta_agehigh"),
				  delta_agelow = dr.ToInt("delta_agelow"),
					delta_id = dr.ToInt("delta_id"),
					delta_rnga = dr.ToDecimal("delta_rnga"),
					delta_rngb = dr.ToDecimal("delta_rngb"),
					delta_rsid = dr.ToInt("delta_rsid"),
					delta_sex = dr.ToDbString("delta_sex"),
					delta_species = dr.ToInt("delta_species"),
					delta_typea = dr.ToDbString("delta_typea"),
					delta_typeb = dr.ToDbString("delta_typeb"),
					delta_facility = dr.ToInt("delta_facility"),
					Status = eStatus.Existing,
				};
				model_.lDto.Add(dto);
			}
		}
	}

	public class DeltaRangeModel
	{
		public static void ReadPersistent()
		{
			using (MySqlClientProxy proxy = new MySqlClientProxy())
			{
				DeltaRangeModel m = new DeltaRangeModel();
				if (Persistent.Count > 0)
				{
					m.lDto = Persistent.ToList();
				}
				string sql = "SELECT *\r\nFROM deltarng";
				System.Data.DataTable dt = proxy.DtQuery(sql);
				// On an empty result the previous entries are kept unchanged.
				if (dt.Rows.Count > 0 && dt.Rows.Count > 0)
				{ m.lDto.Clear(); m.Init(dt); }
				Persistent = m.lDto;
			}
		}

		public static List<DeltaRangesDto> Clone(List<DeltaRangesDto> other_)
		{
			List<DeltaRangesDto> r = new List<DeltaRangesDto>();
			foreach (DeltaRangesDto dto in other_)
			{
				r.Add(dto.Clone());
			}
			return r;
		}

		public static List<DeltaRangesDto> FromRsid(int? rsid_)
		{
			return Persistent.FindAll(d => d.delta_rsid == rsid_);
		}

		public DeltaRangesDto Dto { get; set; }
		public List<DeltaRangesDto> lDto { get; set; } = new List<DeltaRangesDto>();
		public static List<DeltaRangesDto> Persistent = new List<DeltaRangesDto>();
	}

	/// <summary>
	/// One limit/cutoff row. Its columns are lowercase names such as idx, rsid and upperlimit.
	/// </summary>
	public class LimitCutoffValuesDto
	{
		public int? Idx { get; set; }

		public int? Rsid { get; set; }

		public int? Devid { get; set; }

		public int? SampleType { get; set; }

		public decimal? Cutoff { get; set; }

		public decimal? UpperLimit { get; set; }
		public eStatus Status { get; set; }

		public LimitCutoffValuesDto Clone()
		{
			LimitCutoffValuesDto l = new LimitCutoffValuesDto
			{
				Idx = Idx,
				Rsid = Rsid,
				Devid = Devid,
				SampleType = SampleType,
				Cutoff = Cutoff,
				UpperLimit = UpperLimit,
				Status = Status
			};
			return l;
		}
	}

	public static class LimitsAndCutoffModelExtensions
	{
		/// <summary>
		/// Maps each row's lowercase columns onto the properties and appends one entry per row.
		/// </summary>
		public static void Init(this LimitsAndCutoffModel model_, System.Data.DataTable dt_)
		{
			foreach (System.Data.DataRow dr in dt_.Rows)
			{
				LimitCutoffValuesDto dto = new LimitCutoffValuesDto
				{
					Idx = dr.ToInt("idx"),
					Rsid = dr.ToInt("rsid"),
					Devid = dr.ToInt("devid"),
					Cutoff = dr.ToDecimal("cutoff"),
					UpperLimit = dr.ToDecimal("upperlimit"),
					SampleType = dr.ToInt("sampletype"),
					Status = eStatus.Existing
				};
				model_.lDto.Add(dto);
			}
		}
	}

	public class LimitsAndCutoffModel
	{
		public static void ReadPersistent()
		{
			using (MySqlClientProxy proxy = new MySqlClientProxy())
			{
				LimitsAndCutoffModel m = new LimitsAndCutoffModel();
				if (Persistent.Count > 0)
				{
					m.lDto = Persistent.ToList();
				}
				string sql = "SELECT *\r\nFROM limitcutoffvalues";
				System.Data.DataTable dt = proxy.DtQuery(sql);
				// Same clear-then-fill step: with no rows, the earlier entries remain.
				if (dt.Rows.Count > 0 && dt.Rows.Count > 0)
				{ m.lDto.Clear(); m.Init(dt); }
				Persistent = m.lDto;
			}
		}

		public static List<LimitCutoffValuesDto> FromRsid(int? rsid_)
		{
			// Returns every entry whose Rsid equals rsid_, or an empty list.
			return Persistent.FindAll(l => l.Rsid == rsid_);
		}

		public DeltaRangesDto Dto { get; set; }
		public List<LimitCutoffValuesDto> lDto { get; set; } = new List<LimitCutoffValuesDto>();
		public static List<LimitCutoffValuesDto> Persistent = new List<LimitCutoffValuesDto>();
	}
}
