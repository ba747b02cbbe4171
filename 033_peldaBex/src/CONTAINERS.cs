/*
 * Holds one containerstatic row for ContainerHelper, with each column in a typed container. Its
 * status lets writeContainer choose insert, update or nothing. count and usedVolume are not
 * columns that ContainerHelper reads or writes.
 */
namespace peldaBex
{
    public class CONTAINERS
    {
        public eStatus status;
        public NullableInt32Container cs_id = new NullableInt32Container();
        public StringContainer cs_code = new StringContainer();
        public StringContainer cs_name = new StringContainer();
        public StringContainer cs_notes = new StringContainer();
        public DecimalContainer cs_volume = new DecimalContainer();
        public NullableInt32Container cs_type = new NullableInt32Container();
        public NullableInt32Container cs_labels = new NullableInt32Container();
        public NullableInt32Container count = new NullableInt32Container();
        public DecimalContainer usedVolume = new DecimalContainer();
    }
}
