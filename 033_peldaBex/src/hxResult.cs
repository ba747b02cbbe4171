/*
 * Holds one host-linked result mapping with its host, rsid, code and order values in containers
 * created at construction. A new instance starts with status eStatus.New.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{
    public class hxResult
    {
        public eStatus status;

        public NullableInt32Container hxr_host = new NullableInt32Container();
        public NullableInt32Container hxr_rsid = new NullableInt32Container();
        public StringContainer hxr_code = new StringContainer();
        public NullableInt32Container hxr_order = new NullableInt32Container();

        public hxResult()
        {
            status = eStatus.New;
        }

        /// <summary>
        /// The properties only forward to each container's Get and Set, so reading or writing
        /// through them acts on the same container the field exposes.
        /// </summary>
        public Nullable<Int32> hxr_Host { get { return hxr_host.Get(); } set { hxr_host.Set(value); } }
        public Nullable<Int32> hxr_Rsid { get { return hxr_rsid.Get(); } set { hxr_rsid.Set(value); } }
        public string hxr_Code { get { return hxr_code.Get(); } set { hxr_code.Set(value); } }
        public Nullable<Int32> hxr_Order { get { return hxr_order.Get(); } set { hxr_order.Set(value); } }
    }
}
