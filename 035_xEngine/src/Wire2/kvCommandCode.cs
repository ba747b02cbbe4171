namespace xEngine.Framework
{
    /// <summary>
    /// The answer to a command carried in a response message.
    /// </summary>
    public enum kvCommandCode
    {
        Ok
    }
}
