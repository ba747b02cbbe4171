namespace peldaBex
{
    /// <summary>
    /// The outcome of a model's last database call: Status and, on error, the message.
    /// </summary>
    public class DataBaseStatus
    {
        public eDbStatus Status { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
