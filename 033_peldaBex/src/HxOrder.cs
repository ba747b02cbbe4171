/*
 * Holds one host-linked order mapping with its host, tsid, code and order values in containers
 * created at construction. A new instance starts with status eStatus.New.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
    public class HxOrder
    {
        public eStatus status;

        public NullableInt32Container hxo_host = new NullableInt32Container();
        public NullableInt32Container hxo_tsid = new NullableInt32Container();
        public StringContainer hxo_code = new StringContainer();
        public NullableInt32Container hxo_order = new NullableInt32Container();

        public HxOrder()
        {
            status = eStatus.New;
        }

        /// <summary>
        /// The properties only forward to each container's Get and Set, giving callers typed values
        /// without handling the container objects.
        /// </summary>
        public Nullable<Int32> hxo_Host { get { return hxo_host.Get(); } set { hxo_host.Set(value); } }
        public Nullable<Int32> hxo_Tsid { get { return hxo_tsid.Get(); } set { hxo_tsid.Set(value); } }
        public string hxo_Code { get { return hxo_code.Get(); } set { hxo_code.Set(value); } }
        public Nullable<Int32> hxo_Order { get { return hxo_order.Get(); } set { hxo_order.Set(value); } }
    }
}
