/*
 * Holds one host-linked panel record with its host, pid, code and order values in containers. It
 * has no property wrappers, and status starts as eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class HxPanel
    {
        public eStatus status;

        public NullableInt32Container hxp_host = new NullableInt32Container();
        public NullableInt32Container hxp_pid = new NullableInt32Container();
        public StringContainer hxp_code = new StringContainer();
        public NullableInt32Container hxp_order = new NullableInt32Container();

        public HxPanel()
        {
            status = eStatus.New;
        }
    }
}
