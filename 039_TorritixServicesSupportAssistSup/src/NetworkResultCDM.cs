namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The migration tool's network check result: the Wi-Fi and wired connections it found, each
    /// sent as its own JSON entry.
    /// </summary>
    public class NetworkResultCDM
    {
        public WifiResult Wifi { get; set; }

        public LanResult Lan { get; set; }
    }

    /// <summary>
    /// The Wi-Fi connection of a network check.
    /// </summary>
    public class WifiResult
    {
        public string WifiName { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// The wired connection of a network check.
    /// </summary>
    public class LanResult
    {
        public string LanName { get; set; }

        public string Type { get; set; }
    }
}
