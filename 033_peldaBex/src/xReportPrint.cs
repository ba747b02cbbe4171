using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
	/// <summary>
	/// Describes a report printer with stored containers, a name/value/flag trio for a
	/// registry-style setting, a device link and lists of physician and location links. xFileIO
	/// derives from this class and inherits all of it.
	/// </summary>
	public class xReportPrinter
	{
		public NullableInt32Container rpd_id = new NullableInt32Container();
		public NullableInt32Container rpd_devid = new NullableInt32Container();
		public BoolConverter rpd_auto = new BoolConverter();
		public NullableInt32Container rpd_flags = new NullableInt32Container();
		public DateTimeContainer rpd_dt = new DateTimeContainer();

		public StringContainer dev_name = new StringContainer();
		public StringContainer rpd_regname = new StringContainer();
		public StringContainer rpd_regvalue = new StringContainer();
		public BoolConverter rpd_regset = new BoolConverter();

		public eStatus status;
		/// <summary>
		/// The constructor does not create this field, so it is null until assigned.
		/// </summary>
		public xDevice device;
		public List<xPhysician> docList = new List<xPhysician>();
		public List<xLocation> loclist = new List<xLocation>();

		public xReportPrinter() : base() { this.status = eStatus.New; }
	}
	
	/// <summary>
	/// Holds fixed string constants. The member names are spelled differently from the strings they
	/// hold, so code should refer to the member names as they stand.
	/// </summary>
	public class eFileName
	{
		public const string assession = "Accession";
		public const string Pattient = "Patient";
		public const string Mrn = "Mrn";
	}
}
