/*
 * Holds one host-linked race record with idx, host, raceid and code values, each in a container
 * created at construction. Status starts as eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class hxRace
    {
        public eStatus status;
        public NullableInt32Container idx = new NullableInt32Container();
        public NullableInt32Container host = new NullableInt32Container();
        public NullableInt32Container raceid = new NullableInt32Container();
        public StringContainer code = new StringContainer();

        public hxRace()
        {
            status = eStatus.New;
        }
    }
}
