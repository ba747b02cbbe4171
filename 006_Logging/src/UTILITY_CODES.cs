namespace Logging
{
    /// <summary>
    /// Exit codes the install utilities return.
    /// </summary>
    public enum UTILITY_CODES
    {
        OK = 0,
        UNCAUGHT_EXCEPTION = 5
    }
}
