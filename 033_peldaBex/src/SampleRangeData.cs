/*
 * Bundles date of birth, race and sex as containers, with no logic of its own.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class SampleRangeData
    {
        public DateTimeContainer DOB = new DateTimeContainer();
        public NullableInt32Container race = new NullableInt32Container();
        public StringContainer sex = new StringContainer();
    }
}
