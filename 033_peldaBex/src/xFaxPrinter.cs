/*
 * Describes a fax printer. It holds its stored columns in framework containers, keeps a device
 * name, and links to its xDevice and to lists of physician and location links. A new instance
 * starts with status New.
 */
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
	public class xFaxPrinter
	{
		//databases
		public NullableInt32Container fax_id = new NullableInt32Container();
		public NullableInt32Container fax_devid = new NullableInt32Container();
		public BoolConverter fax_auto = new BoolConverter();
		public NullableInt32Container fax_flags = new NullableInt32Container();
		public StringContainer fax_port = new StringContainer();
		public DateTimeContainer fax_dt = new DateTimeContainer();

		//readonly
		public StringContainer dev_name = new StringContainer();

		//internal data structure	
		public eStatus status;
		/// <summary>
		/// The constructor does not create this field, so it stays null until assigned, unlike the
		/// device field in xLabelPrinter.
		/// </summary>
		public xDevice device;
		public List<xPhysician> docList = new List<xPhysician>();
		public List<xLocation> locList = new List<xLocation>();

		public xFaxPrinter() : base() { this.status = eStatus.New; }
	}

}
