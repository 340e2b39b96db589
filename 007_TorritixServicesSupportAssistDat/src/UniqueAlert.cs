namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// The identity of an alert (event, trap, source and commodity) that the maintenance-mode
    /// throttling counts, with the time it was seen.
    /// </summary>
    public class UniqueAlert
    {
        public string EventId { get; set; }

        public string TrapId { get; set; }

        public string EventSource { get; set; }

        public string Commodity { get; set; }

        public string Timestamp { get; set; }
    }
}
