/*
 * Holds one host-linked relationship record with its host, relid and code values in containers. A
 * new instance has status eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class HxRelationship
    {
        public eStatus status;

        public NullableInt32Container hxrel_host = new NullableInt32Container();
        public NullableInt32Container hxrel_relid = new NullableInt32Container();
        public StringContainer hxrel_code = new StringContainer();

        public HxRelationship()
        {
            status = eStatus.New;
        }
    }
}
