/*
 * Holds one host-linked location record with idx, host, locid and code values, each in a container
 * created at construction. Status starts as eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class hxLocation
    {
        public eStatus status;
        public NullableInt32Container idx = new NullableInt32Container();
        public NullableInt32Container host = new NullableInt32Container();
        public NullableInt32Container locid = new NullableInt32Container();
        public StringContainer code = new StringContainer();

        public hxLocation()
        {
            status = eStatus.New;
        }
    }
}
