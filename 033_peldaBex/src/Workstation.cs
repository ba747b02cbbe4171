/*
 * Workstation holds one workstation row: its code, name, facility, download type and label
 * settings, the id and object of its instrument, and lists of linked tests and result ids. A new
 * instance has status New and its instrument id set to null.
 */
namespace peldaBex {
    public class Workstation {
        public NullableInt32Container w_id = new NullableInt32Container();
        public StringContainer w_code = new StringContainer();
        public StringContainer w_name = new StringContainer();
        public NullableInt32Container w_instrument = new NullableInt32Container();
        public NullableInt32Container w_facility = new NullableInt32Container();
        public BoolConverter w_download = new BoolConverter();
        public WorkstationDownloadType w_type;
        public NullableInt32Container w_sampletype = new NullableInt32Container();
        public NullableInt32Container w_labelprinter = new NullableInt32Container();
        public NullableInt32Container w_labelscript = new NullableInt32Container();
        public NullableInt32Container w_labelscount = new NullableInt32Container();

        public WorkstationStatus w_status;
        public WorkstationRefBy w_referenceby;
        /// <summary>
        /// Object form of the instrument alongside the w_instrument id; nothing here keeps the two
        /// in step.
        /// </summary>
        public Instrument instrument;

        public eStatus status;

        public Workstation() {
            status = eStatus.New;
            w_instrument.Set( null );
        }

        /// <summary>
        /// Holds WorkstationTests link records, while resultList below holds WorkstationResults
        /// links.
        /// </summary>
        public ABList<WorkstationTests> testlist = new ABList<WorkstationTests>();

        public ABList<WorkstationResults> resultList = new ABList<WorkstationResults>();

        public StringContainer faclility = new StringContainer();
    }
}
