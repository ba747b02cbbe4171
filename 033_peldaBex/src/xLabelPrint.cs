/*
 * Describes a label printer that owns an xDevice created along with it. It also keeps a list of
 * location link entries, each holding the printer id, a link type, a location id and its own
 * status.
 */
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
	public class xLabelPrinter
	{
		public NullableInt32Container lpd_id = new NullableInt32Container();
		public NullableInt32Container lpd_devid = new NullableInt32Container();
		public StringContainer lpd_model = new StringContainer();
		public eStatus status;
		public xDevice device = new xDevice();
		public List<xLabelPrinterLocations> locationList = new List<xLabelPrinterLocations>();

		public xLabelPrinter() : base()
		{
			this.status = eStatus.New;
		}
	}

	public class xLabelPrinterLocations
	{
		/// <summary>
		/// These ids are plain ints, not nullable containers, so an unset id reads as 0.
		/// </summary>
		public int xlp_lpid { get; set; }
		public DocLocType xlp_type { get; set; }
		public int xlp_dlid { get; set; }
		public eStatus Status { get; set; }

		public xLabelPrinterLocations() : base() { this.Status = eStatus.New; }
	}
}
