/*
 * Holds one racestatic row, with sr_type telling race entries from species entries; status starts
 * New, so RaceHelper.saveRace inserts it.
 */
using System.Data.Common;


namespace peldaBex
{
    public class RACE
    {
        public RaceType sr_type;
        public eStatus status;
        public NullableInt32Container sr_idx = new NullableInt32Container();
        public StringContainer sr_code = new StringContainer();
        public StringContainer sr_desc = new StringContainer();

        public RACE()
        {
            status = eStatus.New;
        }
    }
}
