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
        Progress,
        changed,
        Information,
        Error,
        aborted,
        Stop,
        Completed,
        // The names another generation of the callers gives the same states.
        Info = Start,
        Processing = Work,
        Done = Stop
    }
}
