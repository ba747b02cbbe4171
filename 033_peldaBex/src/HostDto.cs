/*
 * Plain data records for a host link: the hosts row, the device it runs on, its connection
 * settings and the tables that map local tests, panels, results, doctors, locations, races,
 * technicians and relationships to host codes. HostDto holds one parameters record, one list per
 * map and a key-value dictionary of defaults. Each record carries its own eStatus, which decides
 * whether it is inserted or updated.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// One outside-system link (table hosts) with its device, settings and code mappings. Every
    /// list starts empty, so none is null after construction.
    /// </summary>
    public class HostDto
    {
        public int? host_id { get; set; }
        /// <summary>
        /// Holds a devices dev_id; the host queries join devices on it.
        /// </summary>
        public int? host_devid { get; set; }
        public HostType host_type { get; set; }
        public HostDirection host_dir { get; set; }
        public string host_group { get; set; } = string.Empty;
        public int? host_attributes { get; set; }
        public bool host_auto { get; set; }
        /// <summary>
        /// DateTime.MinValue until set, which stands for no date.
        /// </summary>
        public DateTime host_dt { get; set; } = DateTime.MinValue;
        public string host_guid { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }

        /// <summary>
        /// The linked device record; null until something assigns it.
        /// </summary>
        public DeviceDto device { get; set; }
        public string dev_name { get; set; } = string.Empty;
        public int? dev_facility { get; set; }
        public DeviceLocation dev_location { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until parameters are loaded, unlike the lists and the
        /// dictionary.
        /// </summary>
        public HostParametersDto parms { get; set; }
        /// <summary>
        /// Key-value defaults of the host, held in the hostparam table by param_key.
        /// </summary>
        public xParamDictionary hostDefaults { get; set; } = new xParamDictionary();

        public List<HxOrderDto> x_order { get; set; } = new List<HxOrderDto>();
        public List<HxPanelDto> x_panel { get; set; } = new List<HxPanelDto>();
        public List<hxResultDto> x_result { get; set; } = new List<hxResultDto>();
        public List<hxDoctorDto> x_doctor { get; set; } = new List<hxDoctorDto>();
        public List<hxLocationDto> x_location { get; set; } = new List<hxLocationDto>();
        public List<hxRaceDto> x_race { get; set; } = new List<hxRaceDto>();
        public List<HxTechCodeDto> x_techcode { get; set; } = new List<HxTechCodeDto>();
        public List<HxRelationshipDto> x_relationship { get; set; } = new List<HxRelationshipDto>();
        public List<rDocLocDto> docList { get; set; } = new List<rDocLocDto>();
    }

    /// <summary>
    /// Connection and message settings of a host (table hostparameters).
    /// </summary>
    public class HostParametersDto
    {
        public int? hostparmhostid { get; set; }
        public string hostparmencoding { get; set; } = string.Empty;
        public string hostparmsendapp { get; set; } = string.Empty;
        public string hostparmsendfacility { get; set; } = string.Empty;
        public string hostparmrecapp { get; set; } = string.Empty;
        public string hostparmrecfacility { get; set; } = string.Empty;
        public string hostparmtest { get; set; } = string.Empty;
        public bool hostparmack { get; set; }
        /// <summary>
        /// Stored in the table as an int; HostHelper reads a NULL column as 0.
        /// </summary>
        public HostConnection hostparmconnection { get; set; }
        public string hostparmpath { get; set; } = string.Empty;
        public HostFileType hostparmnametype { get; set; }
        public HostFileType hostparmexttype { get; set; }
        public string hostparmextname { get; set; } = string.Empty;
        public string hostparmip { get; set; } = string.Empty;
        /// <summary>
        /// Held as text, not as a number.
        /// </summary>
        public string hostparmport { get; set; } = string.Empty;
        public bool hostparmorc { get; set; }
        public int? hostparmAttrib { get; set; }
        public int? hostparmLastName { get; set; }
        public int? hostparmFirstName { get; set; }
        public int? hostparmlabel { get; set; }
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// Host code of a test (table hxorder).
    /// </summary>
    public class HxOrderDto
    {
        public int? hxo_host { get; set; }
        /// <summary>
        /// Local id that is paired with hxo_code for the host in hxo_host.
        /// </summary>
        public int? hxo_tsid { get; set; }
        public string hxo_code { get; set; } = string.Empty;
        public int? hxo_order { get; set; }
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// Host code of a panel (table hxpanel).
    /// </summary>
    public class HxPanelDto
    {
        public int? hxp_host { get; set; }
        /// <summary>
        /// Local panel id that is paired with hxp_code for the host in hxp_host.
        /// </summary>
        public int? hxp_pid { get; set; }
        public string hxp_code { get; set; } = string.Empty;
        public int? hxp_order { get; set; }
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// Host code of a user / technician (table hxtech).
    /// </summary>
    public class HxTechCodeDto
    {
        public int? hxt_host { get; set; }
        public int? hxt_UID { get; set; }
        public string hxt_code { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }
}
