/*
 * Extends the report printer record with two index containers, a file path and username, password
 * and domain fields. Its constructor sets status New again after the base constructor.
 */
using xEngine.Framework;

namespace peldaBex
{
	public class xFileIO : xReportPrinter
	{
		public NullableInt32Container idx = new NullableInt32Container();
		public NullableInt32Container rpidx = new NullableInt32Container();
		public StringContainer filepath = new StringContainer();
		public StringContainer username = new StringContainer();
		public StringContainer password = new StringContainer();
		public StringContainer domain = new StringContainer();
		public xFileIO() : base() { this.status = eStatus.New; }
	}
	
}
