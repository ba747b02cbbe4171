/*
 * Link record joining a workstation id to a test id, both in Int32Container rather than the
 * nullable container; status starts New.
 */
namespace peldaBex {
    public class WorkstationTests {
        public NullableInt32Container x_wstotestid = new NullableInt32Container();
        public Int32Container x_wid = new Int32Container();
        public Int32Container x_testid = new Int32Container();

        public eStatus status;
        public WorkstationTests() {
            status = eStatus.New;
        }
    }
}
