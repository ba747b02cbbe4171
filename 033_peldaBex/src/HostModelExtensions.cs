/*
 * Turns one database row into a HostDto marked as existing, appends it to the model's lDto list
 * and returns it. Device details are taken from DeviceModel.Persistent by matching dev_id against
 * the row's host_devid.
 */
using System.Data;
using xEngine.Framework;

namespace peldaBex {
    public static class HostModelExtensions {

        public static HostDto Init(this HostModel model_, DataRow dr) {
            // The device lookup runs twice; if no device in DeviceModel.Persistent matches
            // host_devid, device and dev_facility stay null.
            HostDto host = new HostDto() {
                host_attributes = dr.ToInt("host_attributes", true),
                host_auto = dr.ToBool("host_auto"),
                host_devid = dr.ToInt("host_devid", true),
                host_dir = (HostDirection)dr.ToInt("host_dir", true).Value,
                host_type = (HostType)dr.ToInt("host_type", true).Value,
                host_dt = dr.DbToDateTime("host_dt"),
                host_group = dr.ToDbString("host_group"),
                host_id = dr.ToInt("host_id", true),
                lastmodified = dr.DbToDateTime("lastmodified"),

                device = DeviceModel.Persistent.Find(p => p.dev_id == dr.ToInt("host_devid", true)),
                dev_facility = DeviceModel.Persistent.Find(p => p.dev_id == dr.ToInt("host_devid", true))?.dev_facility,

                Status = eStatus.Existing
            };
            // The add runs on every call without checking for an existing entry, so initialising
            // the same row twice leaves two DTOs in lDto.
            model_.lDto.Add(host);
            return host;
        }
    }
}
