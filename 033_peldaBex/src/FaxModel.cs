/*
 * Defines the fax printer DTO with its device, document and location lists and four placeholder
 * instances, along with the small fDocLocDto item type held in those lists.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
    public class FaxPrinterDto
    {
        public int? fax_id { get; set; }
        public int? fax_devid { get; set; }
        public int? fax_flags { get; set; } = 0;
        public string fax_port { get; set; } = string.Empty;
        public DateTime fax_dt { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Has no default and stays null until set, for example by the row mapping when fax_devid
        /// matches a cached device.
        /// </summary>
        public DeviceDto device { get; set; }
        public string dev_name { get; set; } = string.Empty;
        public bool fax_auto { get; set; }
        /// <summary>
        /// docList and locList are public fields rather than properties and start empty, and the
        /// row-mapping extensions leave them untouched.
        /// </summary>
        public List<fDocLocDto> docList = new List<fDocLocDto>();
        public List<fDocLocDto> locList = new List<fDocLocDto>();
        public int? dev_facility { get; set; }
        public eStatus Status { get; set; }

        /// <summary>
        /// Placeholders are told apart by negative fax_id values (-2 Select, -1 New, -3 Default, -4
        /// None), and each has dev_facility -1.
        /// </summary>
        public static FaxPrinterDto Select = new()
        {
            fax_id = -2,
            dev_name = "Select Label Printer",
            dev_facility = -1
        };

        public static FaxPrinterDto New = new()
        {
            fax_id = -1,
            dev_name = "New Label Printer",
            dev_facility = -1
        };

        public static FaxPrinterDto Default = new()
        {
            fax_id = -3,
            dev_name = "Default Label Printer",
            dev_facility = -1
        };
        public static FaxPrinterDto None = new()
        {
            fax_id = -4,
            dev_name = "",
            dev_facility = -1
        };
    }
    public class fDocLocDto
    {
        public int? xdif_dlid { get; set; }
        public int? xdlf_fpid { get; set; }
        public DocLocType xdlf_type { get; set; }
        public eStatus Status { get; set; }
        public fDocLocDto()
        {
        }

    }
}
