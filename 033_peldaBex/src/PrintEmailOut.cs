/*
 * Holds a reference to GlobalData.Instance and nothing else.
 */
using Reporting;
using peldaBex;

namespace peldaBex {
    public class PrintEmailOut {
        private readonly GlobalData globalData = GlobalData.Instance;
    }
}
