/*
 * Holds a status and two NullableInt32Container fields. All three are set when the object is
 * constructed, so none starts null.
 */
using xEngine;

namespace peldaBex
{
    public class ReportPrinter
    {
        public eStatus status;

        public NullableInt32Container rpd_id = new NullableInt32Container();
        public NullableInt32Container rpd_devid = new NullableInt32Container();

        public ReportPrinter()
        {
            this.status = eStatus.New;
        }
    }
}
