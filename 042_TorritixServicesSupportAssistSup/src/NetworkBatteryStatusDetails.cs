/*
 * Carries the battery and network check state for one job and describes at most one reported
 * problem through its failure code, details, priority and display status. Both success flags and
 * IgnoreBatteryNetworkEvents start as true. WifiName and LanName start as empty strings rather
 * than null, so they can be read without a null check.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.UtilityFiles;
    public class NetworkBatteryStatusDetails
    {
        public bool NewPC { get; set; }

        public bool IgnoreBatteryNetworkEvents { get; set; } = true;

        public bool IsBatteryStatusSuccess { get; set; } = true;

        public bool IsNetworkStatusSuccess { get; set; } = true;

        public string JobID { get; set; }

        public string Component { get; set; }

        public string FailureCode { get; set; }

        public string Details { get; set; }

        public int PriorityNo { get; set; }

        public ECDMDisplayStatus DisplayStatus { get; set; }

        public string WifiName { get; set; } = string.Empty;

        public string LanName { get; set; } = string.Empty;

        public List<string> NetworkNameList { get; set; }

        public string WifiType { get; set; }

        public string LanType { get; set; }
    }
}
