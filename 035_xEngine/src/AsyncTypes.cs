namespace AsyncTypes
{
    /// <summary>
    /// The state reported to a progress callback Action&lt;State, string message, long total, long done&gt;.
    /// </summary>
    public enum State
    {
        None,
        Start,
        started,
        Busy,
        Work,
        running,
        Processing,
        Progress,
        changed,
        Info,
        Information,
        Error,
        aborted,
        Stop,
        Done,
        Completed
    }
}
