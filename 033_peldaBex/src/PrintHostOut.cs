/*
 * Keeps the given logger and creates a PatientHelper, DateTimeHandler and RenderReport in its
 * constructor, plus a reference to GlobalData.Instance. Its two private checks build COUNT
 * queries, run them through PatientHelper.genericCountQuery and treat any non-zero count as
 * unfinished work: one check covers a whole sample, the other a single order.
 */
using System.ServiceProcess;
using Reporting;
using xEngine.Connector.ServerSocket;
using xEngine.Framework;
using peldaBex;

namespace peldaBex {
    /// <summary>
    /// Host in its simplest form
    /// </summary>
    public class PrintHostOut {
        private Logger m_log;
        private PatientHelper ph;
        private DateTimeHandler dth;
        private RenderReport reporting;
        private readonly GlobalData globalData = GlobalData.Instance;

        public PrintHostOut(Logger log_) {
            m_log = log_;
            ph = new PatientHelper();
            dth = new DateTimeHandler();
            reporting = new RenderReport();
        }

        /// <summary>
        /// Checks for an existing race condition that would prevent printing. 
        /// Incomplete validation of a sample's results/orders is the condition
        /// </summary>
        private bool isRaceCondition(int sid) {
            // Pairs every result row of the sample with each order of that sample, and counts a
            // pair if either status is outside V and D. Example: three V results and one order in
            // status P give three counted rows, so the method returns true. When there is no
            // order, o_status is null and NOT IN does not match it, so the result status alone
            // decides.
            string sql = "SELECT COUNT(*) " +
                         "FROM results LEFT JOIN orders ON o_sid = " + sid +
                         " WHERE (r_status NOT IN ('V','D') OR o_status NOT IN ('V','D')) AND r_sid = " + sid
                ;
            int cnt = ph.genericCountQuery(sql);
            if (cnt > 0) {
                m_log.Debug4("Validated Sample d_id " + sid + " Has non validated results or orders");
                return true;
            }
            return false;
        }

        private bool isOrderRaceCondition(int oid) {
            // Counts the results whose status is outside V and D, taking the order's sample and
            // each result id that xtsrs maps to the order's test. A mapped result with no row in
            // results joins as null, and a null r_status fails NOT IN. Missing results therefore
            // do not count; only results that are present but unfinished make this return true.
            string sql =
                "SELECT COUNT(*) FROM xtsrs  LEFT JOIN orders ON o_id = " + oid +
                " LEFT JOIN results ON r_rsid = x_rs And r_sid = o_sid " +
                " WHERE x_ts = o_testid AND r_status NOT IN ('V','D')";
                int rec = ph.genericCountQuery(sql);
            return rec > 0;
        }
    }
    
}
