/*
 * Holds one host-linked doctor record with its host, docid and code values in containers. A new
 * instance starts as eStatus.New.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class hxDoctor
    {
        public eStatus status;
        public NullableInt32Container hxd_host = new NullableInt32Container();
        public NullableInt32Container hxd_docid = new NullableInt32Container();
        public StringContainer hxd_code = new StringContainer();

        public hxDoctor()
        {
            status = eStatus.New;
        }
    }
}
