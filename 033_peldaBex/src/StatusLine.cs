namespace peldaBex
{
    /// <summary>
    /// Stores the text associated with patient, sample and result status.
    /// Container for a status line.
    /// </summary>
    public class StatusLine
    {
        /// <summary>
        /// Decides what WriteStatusLine does with this line.
        /// </summary>
        public eStatus status;                                      //Current state.
        public NullableInt32Container sl_idx = new NullableInt32Container();     //Primary key
        public StringContainer sl_name = new StringContainer();     //Unique name associated with the status line
        public StringContainer sl_text = new StringContainer();     //Text displayed on the status line
        public StringContainer sl_dialog = new StringContainer();  //Dialog definition
        /// <summary>
        /// Contructor
        /// </summary>
        public StatusLine() { }
    }
}
