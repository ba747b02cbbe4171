/*
 * Defines a three-level data tree: a PrintOrder owns a list of TestPo, and each TestPo owns a list
 * of ResultPo. Each class's constructor sets status to eStatus.New, and every container and list
 * field is created at declaration, so a new object has no null fields.
 */
using xEngine;
using System.Collections.Generic;

namespace peldaBex
{
    public class PrintOrder
    {
        /// <summary>
        /// Public and not validated; after the constructor, only outside code changes it.
        /// </summary>
        public eStatus status;

        public NullableInt32Container po_id = new NullableInt32Container();
        public StringContainer po_name = new StringContainer();
        /// <summary>
        /// Starts empty, and each instance gets its own list, so children are never shared between
        /// orders.
        /// </summary>
        public List<TestPo> testlist = new List<TestPo>();

        public PrintOrder()
        {
            this.status = eStatus.New;
        }
    }

    public class TestPo
    {
        public eStatus status;

        public NullableInt32Container x_idx = new NullableInt32Container();
        public NullableInt32Container x_pid = new NullableInt32Container();
        public NullableInt32Container x_pts = new NullableInt32Container();
        public NullableInt32Container x_ptsorder = new NullableInt32Container();
        /// <summary>
        /// Starts empty, like testlist above.
        /// </summary>
        public List<ResultPo> resultlist = new List<ResultPo>();
        public StringContainer ts_code = new StringContainer();
        public StringContainer ts_name = new StringContainer();

        public TestPo()
        {
            this.status = eStatus.New;
        }
    }

    public class ResultPo
    {
        public eStatus status;

        public NullableInt32Container x_idx = new NullableInt32Container();
        public NullableInt32Container x_poid = new NullableInt32Container();
        public NullableInt32Container x_tspid = new NullableInt32Container();
        public NullableInt32Container x_rs = new NullableInt32Container();
        public NullableInt32Container x_rsorder = new NullableInt32Container();
        public StringContainer rs_code = new StringContainer();
        public StringContainer rs_name = new StringContainer();

        public ResultPo()
        {
            this.status = eStatus.New;
        }
    }
}
