/*
 * Plain data holders for panels and their tests, with every field a public container or list.
 * PANELS and PANELTESTS both start as New. PanelHelper's readers set them to Existing, and its
 * writers choose insert, update or link delete by status.
 */
using xEngine.Framework;

namespace peldaBex
{
    public class PANELSALL
    {
        /// <summary>
        /// Filled by readPanelsAll and walked in order by writePanelsAll.
        /// </summary>
        public ABList<PANELS> panels = new ABList<PANELS>();
    }

    public class PANELS
    {
        public eStatus status;
        public NullableInt32Container pan_id = new NullableInt32Container();
        public StringContainer pan_code = new StringContainer();
        public StringContainer pan_name = new StringContainer();
        public StringContainer pan_uid = new StringContainer();
        public StringContainer pan_loinc = new StringContainer();
        public StringContainer pan_cpt = new StringContainer();
        /// <summary>
        /// Each test's own status decides whether writePtests inserts or deletes its xpantotest
        /// row.
        /// </summary>
        public ABList<PANELTESTS> testlist = new ABList<PANELTESTS>();
        public PANELS()
        {
            status = eStatus.New;
        }
    }

    public class PANELTESTS
    {
        public eStatus status;
        public NullableInt32Container ts_id = new NullableInt32Container();
        public StringContainer ts_code = new StringContainer();
        public StringContainer ts_name = new StringContainer();
        public PANELTESTS()
        {
            status = eStatus.New;
        }
    }
}
