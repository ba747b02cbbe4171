/*
 * Holds the settings for one host. A connection value, two file-type values and a status are held
 * directly, and the remaining values sit in containers. The containers include string settings,
 * two BoolConverter flags and several nullable integers. Every container is created by its
 * initializer, so all exist from construction. The constructor sets status to eStatus.New.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
    public class HostParameters
    {
        /// <summary>
        /// These values are held directly, not in containers, so each keeps its type's default
        /// until assigned.
        /// </summary>
        public HostConnection hostparmconnection;
        public HostFileType hostparmnametype;
        public HostFileType hostparmexttype;
        public eStatus status;

        /// <summary>
        /// Only some of these containers get a property wrapper below. The rest, such as
        /// hostparmpath, hostparmip and hostparmport, are reached only through the fields
        /// themselves.
        /// </summary>
        public NullableInt32Container hostparmhostid = new NullableInt32Container();
        public StringContainer hostparmencoding = new StringContainer();
        public StringContainer hostparmsendapp = new StringContainer();
        public StringContainer hostparmsendfacility = new StringContainer();
        public StringContainer hostparmrecapp = new StringContainer();
        public StringContainer hostparmrecfacility = new StringContainer();
        public StringContainer hostparmtest = new StringContainer();
        public BoolConverter hostparmack = new BoolConverter();
        public StringContainer hostparmpath = new StringContainer();
        public StringContainer hostparmfilename = new StringContainer();
        public StringContainer hostparmextname = new StringContainer();
        public StringContainer hostparmip = new StringContainer();
        public StringContainer hostparmport = new StringContainer();
        public BoolConverter hostparmorc = new BoolConverter();
        public NullableInt32Container hostparmAttrib = new NullableInt32Container();
        public NullableInt32Container hostparmLastName = new NullableInt32Container();
        public NullableInt32Container hostparmFirstName = new NullableInt32Container();
        public NullableInt32Container hostparmlabel = new NullableInt32Container();

        public HostParameters()
        {
            status = eStatus.New;
        }

        /// <summary>
        /// Each property forwards to its container's Get and Set. Because hostparmack is a
        /// BoolConverter, Hostparmack reads and writes a bool, and HostparmAttrib reads and writes
        /// a nullable int.
        /// </summary>
        public string Hostparmencoding { get { return hostparmencoding.Get(); } set { hostparmencoding.Set(value);} }
        public string Hostparmsendapp { get { return hostparmsendapp.Get(); } set { hostparmsendapp.Set(value); } }
        public string Hostparmsendfacility { get { return hostparmsendfacility.Get(); } set { hostparmsendfacility.Set(value); } }
        public string Hostparmrecapp { get { return hostparmrecapp.Get(); } set { hostparmrecapp.Set(value); } }
        public string Hostparmrecfacility { get { return hostparmrecfacility.Get(); } set { hostparmrecfacility.Set(value); } }
        public string Hostparmtest { get { return hostparmtest.Get(); } set { hostparmtest.Set(value); } }
        public bool Hostparmack { get { return hostparmack.Get(); } set { hostparmack.Set(value); } }
        public Nullable<Int32> HostparmAttrib { get { return hostparmAttrib.Get(); } set { hostparmAttrib.Set(value); } }
    }
}
