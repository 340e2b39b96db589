/*
 * Holds one preparation entry: its type, approximate time text and last scan time.
 */
using System;

namespace Torritix.Services.SupportAssist.DomainModel
{
    [Serializable]
    public class PrepDetails
    {
        public string PrepType { get; set; }
        public string ApproxTime { get; set; }
        public DateTime LastScanTime { get; set; }
    }
}
