/*
 * Link record pairing a workstation id (x_wid) with an x_rsid value under its own id x_id; new
 * records start with status New.
 */
namespace peldaBex {
    public class WorkstationResults {
        public NullableInt32Container x_id = new NullableInt32Container();
        public NullableInt32Container x_wid = new NullableInt32Container();
        public NullableInt32Container x_rsid = new NullableInt32Container();

        public eStatus status;

        public WorkstationResults() {
            status = eStatus.New;
        }
    }
}
