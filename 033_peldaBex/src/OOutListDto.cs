/*
 * Holds one ooutlist row and maps DataRows into it. The row holds an order, an output device, the
 * report time and the output and report types. The DataRow overload builds the DTO, stores it in
 * the model's Dto and returns it. The table overload appends one DTO per row to lDto, leaving Dto
 * on the last row.
 */
using System;
using System.Data;
using MySqlClient;
using xEngine.Framework;





namespace peldaBex
{
	public class OOutListDto
	{
		public int? oo_idx { get; set; }
		public int? oo_oid { get; set; }
		public int? oo_devid { get; set; }
		/// <summary>
		/// DateTime.MinValue means not yet reported.
		/// </summary>
		public DateTime oo_dt { get; set; } = DateTime.MinValue;
		public OutType oo_outtype { get; set; }
		public OutRptType oo_rpttype { get; set; }
		public eStatus Status { get; set; }
	}

	public static class OOutListModelExtensions
	{
		public static void Init(this OOutListModel model_, DataTable dt_)
		{
			foreach (DataRow dr in dt_.Rows)
				model_.lDto.Add(model_.Init(dr));
		}

		public static OOutListDto Init(this OOutListModel model_, DataRow dr_)
		{
			model_.Dto = new OOutListDto()
			{
				oo_idx = dr_.ToInt("oo_idx"),
				oo_oid = dr_.ToInt("oo_oid"),
				oo_devid = dr_.ToInt("oo_devid"),
				oo_dt = dr_.ToDbDateTime("oo_dt"),
				oo_outtype = (OutType)dr_.ToInt("oo_outtype"),
				oo_rpttype = (OutRptType)dr_.ToInt("oo_rpttype"),
				Status = eStatus.Existing
			};

			return model_.Dto;

		}



	}
}
