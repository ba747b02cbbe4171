/*
 * Define two record shapes with matching fields: a key, a *_devid, a *_dt timestamp, an OutType,
 * an OutRptType and an eStatus. Order.OutList holds oolist entries and Sample.OutList holds solist
 * entries.
 */
namespace peldaBex
{
    public class oolist
    {
        public NullableInt32Container oo_oid = new NullableInt32Container();
        public NullableInt32Container oo_devid = new NullableInt32Container();
        public DateTimeContainer oo_dt = new DateTimeContainer();
        public OutType oo_outtype;
        public OutRptType oo_rpttype;
        public eStatus status;
    }

    public class solist
    {
        public NullableInt32Container so_sid = new NullableInt32Container();
        public NullableInt32Container so_devid = new NullableInt32Container();
        public DateTimeContainer so_dt = new DateTimeContainer();
        public OutType so_outtype;
        public OutRptType so_rpttype;
        public eStatus status;
    }

}
