/*
 * Holds one sampletype row; the constructor marks new instances New, and ContainerHelper's readers
 * reset loaded ones to Existing.
 */
namespace peldaBex
{
    public class SampleTypes
    {
        public eStatus status;
        public NullableInt32Container st_idx = new NullableInt32Container();
        public StringContainer st_code = new StringContainer();
        public StringContainer st_name = new StringContainer();
        public SampleTypes()
        {
            status = eStatus.New;
        }
    }
}
