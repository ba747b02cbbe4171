/*
 * Two plain data holders. DContainer keeps each field of a record in its own value wrapper, and a
 * new instance starts with status New and a collected time of DateTime.MinValue. AutoNum keeps
 * four string fields and a boolean.
 */
using System;

namespace peldaBex
{
    public class DContainer
    {
        public eStatus status;
        public string guid;

        /// <summary>
        /// Each wrapper is created when its field is declared, so no wrapper starts out null.
        /// </summary>
        public NullableInt32Container cont_idx = new NullableInt32Container();
        public StringContainer cont_id = new StringContainer();
        public NullableInt32Container cont_sid = new NullableInt32Container();
        public NullableInt32Container cont_contid = new NullableInt32Container();
        public DateTimeContainer cont_dtcollected = new DateTimeContainer();
        public BoolConverter cont_collected = new BoolConverter();
        public NullableInt32Container cont_bycollected = new NullableInt32Container();
        public DecimalContainer cont_vol = new DecimalContainer();
        public DecimalContainer cont_usedvol = new DecimalContainer();
        public DateTimeContainer cont_dtReceived = new DateTimeContainer();
        public NullableInt32Container cont_byReceived = new NullableInt32Container();

        public DContainer()
        {
            this.status = eStatus.New;
            // The collected time starts at DateTime.MinValue, not left unset.
            this.cont_dtcollected.Set(DateTime.MinValue);
        }
    }

    public class AutoNum
    {

        public string an_id;
        public string an_num;
        public string an_max;
        public string an_start;
        /// <summary>
        /// Nothing sets this in the constructor, so it starts false.
        /// </summary>
        public bool an_wrap;

        public AutoNum()
        {

        }
    }
}
