/*
 * Plain property bag with no logic, holding a screen field's description, tag, default text,
 * required flag, client key and eStatus value.
 */
namespace peldaBex
{
	public class PortalDefaultsBaseDto
	{
		public int idx { get; set; }

		public string clientUid { get; set; }

		public string screen { get; set; }
		public string field_description { get; set; }
		public string field_tag { get; set; }
		public string field_default { get; set; }
		public bool field_required { get; set; }

		public eStatus Status { get; set; }
		
	}
}
