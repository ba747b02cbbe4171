/*
 * Gathers what belongs to one host: its type, direction, parameters, defaults, location and device
 * references, scalar values held in containers, and lists of per-host code records for orders,
 * panels, results, doctors, locations, races, tech codes and relationships. The reference fields
 * start null. Every container and list is created at construction, so callers can fill the lists
 * at once. The constructor sets status to eStatus.New.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
    public class Host
    {
        public HostType host_type;
        public HostDirection host_dir;
        public HostParameters parms;
        public xParamDictionary hostDefaults;
        public DeviceLocation dev_location;
        public xDevice device;

        public eStatus status;

        public NullableInt32Container host_id = new NullableInt32Container();
        public StringContainer host_group = new StringContainer();
        public NullableInt32Container host_attributes = new NullableInt32Container();
        public NullableInt32Container host_devid = new NullableInt32Container();
        public BoolConverter host_auto = new BoolConverter();
        public DateTimeContainer host_dt = new DateTimeContainer();
        public StringContainer host_guid = new StringContainer();
        public StringContainer dev_name = new StringContainer();

        /// <summary>
        /// Each list starts empty rather than null, so Add and enumeration work on a new Host
        /// without a null check.
        /// </summary>
        public List<HxOrder> x_order = new List<HxOrder>();
        public List<HxPanel> x_panel = new List<HxPanel>();
        public List<hxResult> x_result = new List<hxResult>();
        public List<hxDoctor> x_doctor = new List<hxDoctor>();
        public List<hxLocation> x_location = new List<hxLocation>();
        public List<hxRace> x_race = new List<hxRace>();
        public List<HxTechCode> x_techcode = new List<HxTechCode>();
        public List<HxRelationship> x_relationship = new List<HxRelationship>();

        public List<xPhysician> docList = new List<xPhysician>();
        public List<xLocation> locList = new List<xLocation>();

        public Host() { status = eStatus.New; }

        /// <summary>
        /// These properties only forward to the matching container's Get and Set. A value written
        /// through either the property or the field is therefore read back through the other.
        /// </summary>
        public string host_Group { get { return host_group.Get(); } set { host_group.Set(value); } }
        public Nullable<Int32> host_Attributes { get { return host_attributes.Get(); } set { host_attributes.Set(value); } }
        public Nullable<Int32> host_Devid { get { return host_devid.Get(); } set { host_devid.Set(value); } }
        public bool host_Auto { get { return host_auto.Get(); } set { host_auto.Set(value); } }
        public DateTime host_Dt { get { return host_dt.Get(); } set { host_dt.Set(value); } }
        public string host_Guid { get { return host_guid.Get(); } set { host_guid.Set(value); } }
        public string dev_Name { get { return dev_name.Get(); } set { dev_name.Set(value); } }
    }
}
