/*
 * Holds one device record. Its identifier and text values live in framework container objects, and
 * the typed properties pass each read and write through that container's Get and Set. Enum fields
 * hold the status, type, location and direction, and a separate Guid field sits beside them. A new
 * instance starts with status New.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
	public class xDevice
	{
		public NullableInt32Container dev_id = new NullableInt32Container();
		public StringContainer dev_guid = new StringContainer();
		public StringContainer dev_alias = new StringContainer();
		public StringContainer dev_name = new StringContainer();
		public StringContainer dev_parent = new StringContainer();
		public DeviceStatus dev_status;
		public kvDeviceType dev_type;
		public DeviceLocation dev_location;
		public DeviceDirection dev_dir;
		public eStatus status;
		/// <summary>
		/// This System.Guid is separate from the string held in dev_guid, and nothing here keeps
		/// the two in step.
		/// </summary>
		public Guid gGuid;

		public xDevice() : base()
		{
			this.status = eStatus.New;
		}

		/// <summary>
		/// These properties store nothing of their own, so a write through the property or through
		/// the container field is seen by both.
		/// </summary>
		public string dev_Guid{ get { return this.dev_guid.Get(); } set { this.dev_guid.Set(value); } }
		public string dev_Alias { get { return this.dev_alias.Get(); } set { this.dev_alias.Set(value); } }
		public string dev_Name { get { return this.dev_name.Get(); } set { this.dev_name.Set(value); } }
		public string dev_Parent { get { return this.dev_parent.Get(); } set { this.dev_parent.Set(value); } }
		public int? dev_ID { get { return this.dev_id.Get(); } set { this.dev_id.Set(value); } }
	}
}
