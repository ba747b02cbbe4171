/*
 * Holds one host-linked tech code record with its host, UID and code values in containers. A new
 * instance starts as eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class HxTechCode
    {
        public eStatus status;

        public NullableInt32Container hxt_host = new NullableInt32Container();
        public NullableInt32Container hxt_UID = new NullableInt32Container();
        public StringContainer hxt_code = new StringContainer();

        public HxTechCode()
        {
            status = eStatus.New;
        }
    }
}
