/*
 * Declares two classes with identical fields: a link type, two nullable id containers and a status
 * starting at New. The report and fax printers keep lists of one for physician links and of the
 * other for location links.
 */
using xEngine.Framework;

namespace peldaBex
{
	public class xPhysician
	{
		public DocLocType xdl_type;
		public NullableInt32Container xdl_rpid = new NullableInt32Container();
		public NullableInt32Container xdl_dlid = new NullableInt32Container();
		public eStatus status;

		public xPhysician() : base() { this.status = eStatus.New; }
	}

	public class xLocation
	{
		public DocLocType xdl_type;
		public NullableInt32Container xdl_rpid = new NullableInt32Container();
		public NullableInt32Container xdl_dlid = new NullableInt32Container();
		public eStatus status;
		public xLocation() : base() { this.status = eStatus.New; }
	}
}
