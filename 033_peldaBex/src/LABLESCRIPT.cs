/*
 * Holds one lblscript row as a container per column, with a status that decides what a save does.
 */
namespace peldaBex
{
    public class LABLESCRIPT
    {
        public eStatus status;

        public NullableInt32Container lbl_id;
        public StringContainer lbl_name;
        public StringContainer lbl_model;
        public NullableInt32Container lbl_inst;
        public StringContainer lbl_script;

        public LABLESCRIPT()
        {
            lbl_id = new NullableInt32Container();
            lbl_name = new StringContainer();
            lbl_model = new StringContainer();
            lbl_inst = new NullableInt32Container();
            lbl_script = new StringContainer();

            // New until the object is loaded from a row or inserted.
            status = eStatus.New;
        }
    }
}
