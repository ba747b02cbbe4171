/*
 * Loads calculation entries from the calcustatic table into a static list and finds an entry by
 * result id. ReadPersistent carries over entries with no calc_rsid, appends one entry per table
 * row through Init, and then replaces Persistent with that list.
 */
using MySqlClient;
using System.Collections.Generic;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
	public class CalculatedDto
	{
		public int? calc_rsid { get; set; }
		public string calc_calc { get; set; } = string.Empty;
		public eStatus Status { get; set; }

		public CalculatedDto Clone()
		{
			CalculatedDto r = new CalculatedDto
			{
				calc_calc = calc_calc,
				calc_rsid = calc_rsid,
				Status = Status
			};
			return r;
		}
	}

	public static class CalculatedModelExtensions
	{
		public static void Init(this CalculatedModel model_, System.Data.DataTable dt)
		{
			foreach(System.Data.DataRow dr in dt.Rows)
			{
				CalculatedDto dto = new CalculatedDto() {
					calc_rsid = dr.ToInt("calc_rsid"),
					calc_calc = dr.ToDbString("calc_calc"),
					Status = eStatus.Existing,
				};
				model_.lDto.Add(dto);
			}
		}
	}

	public class CalculatedModel
	{
		public static void ReadPersistent()
		{
			using (MySqlClientProxy proxy = new MySqlClientProxy())
			{
				CalculatedModel m = new CalculatedModel();
				if (Persistent.Count > 0)
				{
					// Only entries with a null calc_rsid survive the reload. For example, 2 such
					// entries plus 4 table rows leave 6 entries in Persistent.
					m.lDto = Persistent.Where(c => c.calc_rsid == null).ToList();
				}
				string sql = "SELECT *\r\nFROM calcustatic";
				System.Data.DataTable dt = proxy.DtQuery(sql);
				// With no rows, Persistent keeps only the carried-over entries.
				if (dt.Rows.Count > 0 && dt.Rows.Count > 0)
				{ m.Init(dt); }

				Persistent = m.lDto;
			}
		}

		public static CalculatedDto FromRsid(int? rsid_)
		{
			// Find returns the first match, or null if there is none. A null rsid_ matches a
			// carried-over entry whose calc_rsid is null.
			return Persistent.Find(c => c.calc_rsid == rsid_);
		}

		public CalculatedDto Dto { get; set; }
		public List<CalculatedDto> lDto { get; set; } = new List<CalculatedDto>();
		public static List<CalculatedDto> Persistent = new List<CalculatedDto>();
	}
}
