namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// The migration tool's pre-check result (JSON of the PreCheckResultCDM message entry): one
    /// section per check; a section the tool did not send stays null.
    /// </summary>
    public class PreCheckResultCDM
    {
        public NetworkPreCheckCDM Network { get; set; }

        public PreCheckStatusCDM Battery { get; set; }

        public ApplicationsPreCheckCDM Applications { get; set; }

        public PreCheckStatusCDM OS { get; set; }

        public PreCheckStatusCDM Locale { get; set; }

        public PreCheckStatusCDM Firewall { get; set; }

        public LoggedUserInfoResult LoggedInUserInfo { get; set; }
    }

    /// <summary>
    /// Outcome of one pre-check: Success is true when the check passed.
    /// </summary>
    public class PreCheckStatusCDM
    {
        public bool Success { get; set; }

        public string FailureCode { get; set; }
    }

    /// <summary>
    /// The network check with the connection it found.
    /// </summary>
    public class NetworkPreCheckCDM : PreCheckStatusCDM
    {
        public WifiDetailsCDM Wifi { get; set; }

        public LanDetailsCDM Lan { get; set; }
    }

    public class WifiDetailsCDM
    {
        public string WifiName { get; set; }

        /// <summary>
        /// False for an open (unsecured) network.
        /// </summary>
        public bool Authenticated { get; set; }
    }

    public class LanDetailsCDM
    {
        public string LanName { get; set; }
    }

    /// <summary>
    /// The open-applications check with the applications that must be closed.
    /// </summary>
    public class ApplicationsPreCheckCDM : PreCheckStatusCDM
    {
        public List<string> ApplicationsList { get; set; }
    }
}
