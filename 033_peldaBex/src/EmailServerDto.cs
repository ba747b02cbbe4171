/*
 * Holds an email server row joined to its device and that device's facility, plus four placeholder
 * instances for pick lists. The extension methods build these DTOs from DataRows: the single-row
 * form replaces the model's Dto, and the table form appends one DTO per row to lDto. Both find the
 * device in DeviceModel.Persistent by device_id and then the facility in FacilityModel.Persistent
 * by the device's dev_facility, so devices and facilities must be loaded first.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
    public class EmailServerDto
    {
        public int? idx { get; set; }
        public int? device_id { get; set; }
        public string name { get; set; } = string.Empty;
        public string emailaddress { get; set; } = string.Empty;
        public string server { get; set; } = string.Empty;
        public int? port { get; set; }
        public string username { get; set; } = string.Empty;
        public string password { get; set; } = string.Empty;
        public bool ssl { get; set; } = false;
        /// <summary>
        /// Defaults to DateTime.MaxValue until a database row supplies a value.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.MaxValue;

        // parent
        public DeviceDto? device { get; set; }

        public string FacilityName {get; set;} = String.Empty;

        public string FacilityState {get; set;}  = String.Empty;

        public string FacilityCity {get; set;}  = String.Empty;

        public int? dev_facility {get;set;}

        /// <summary>
        /// Placeholders are told apart by negative idx values (-2 Select, -1 New, -3 Default, -4
        /// None), and each has dev_facility -1. MakeCbOptions uses Select as the default extra
        /// combo box option.
        /// </summary>
        public static EmailServerDto Select = new()
        {
            idx = -2,
            name = "Select Email Server",
            dev_facility = -1
        };

        public static EmailServerDto New = new()
        {
            idx = -1,
            name = "New Email Server",
            dev_facility = -1
        };

        public static EmailServerDto Default = new()
        {
            idx = -3,
            name = "Default Email Server",
            dev_facility = -1
        };

        public static EmailServerDto None = new()
        {
            idx = -4,
            name = "",
            dev_facility = -1
        };

        /// <summary>
        /// Rows read from the database start as Existing, and InsertOrUpdate acts only on New and
        /// Dirty.
        /// </summary>
        public eStatus Status { get; set; }
    }

   public static class EmailServerModelExtensions
    {
        public static void Init(this EmailServerModel model_, System.Data.DataRow dr)
        {
            // The device_id must match a cached device, because the inner Find's result is
            // dereferenced directly. A facility that is not cached only leaves dev_facility and
            // the facility text fields null.
            var facility  = FacilityModel.Persistent.Find(f=>f.fid == DeviceModel.Persistent.Find(d=>d.dev_id == dr.ToInt("device_id")).dev_facility);
            model_.Dto = new EmailServerDto()
            {
                idx = dr.ToInt("idx"),
                device_id = dr.ToInt("device_id"),
                name = dr.ToDbString("name"),
                emailaddress = dr.ToDbString("emailaddress"),
                server = dr.ToDbString("server"),
                port = dr.ToInt("port"),
                username = dr.ToDbString("username"),
                password = dr.ToDbString("password"),
                ssl = dr.ToBool("ssl"),
                lastmodified = dr.ToDbDateTime("lastmodified"),
                Status = eStatus.Existing,
                device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("device_id")),
                dev_facility = facility?.fid,
                FacilityName = facility?.fname,
                FacilityCity = facility?.fcity,
                FacilityState = facility?.fstate,
            };
        }

        /// <summary>
        /// Appends rather than clearing, so rows already in lDto stay; ReadPersistent relies on
        /// this to merge refreshed rows into its cached list.
        /// </summary>
        public static void Init(this EmailServerModel model_, System.Data.DataTable dt_)
        {
            foreach (System.Data.DataRow dr in dt_.Rows)
            {
                 var facility  = FacilityModel.Persistent.Find(f=>f.fid == DeviceModel.Persistent.Find(d=>d.dev_id == dr.ToInt("device_id")).dev_facility);
                model_.lDto.Add(new EmailServerDto()
                {
                    idx = dr.ToInt("idx"),
                    device_id = dr.ToInt("device_id"),
                    name = dr.ToDbString("name"),
                    server = dr.ToDbString("server"),
                    emailaddress = dr.ToDbString("emailaddress"),
                    port = dr.ToInt("port"),
                    username = dr.ToDbString("username"),
                    password = dr.ToDbString("password"),
                    ssl = dr.ToBool("ssl"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    Status = eStatus.Existing,
                    device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("device_id")),
                    dev_facility = facility?.fid,
                    FacilityName = facility?.fname,
                    FacilityCity = facility?.fcity,
                    FacilityState = facility?.fstate,
                });
            }

        }

    }
}
