/*
 * Holds a scan ID string. It starts as a new GUID and can be replaced by a given ID, or
 * regenerated when that ID is null or empty.
 */
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class ScanningID
    {
        public string ScanninID { get; set; }
        public ScanningID()
        {
            this.ScanninID = Guid.NewGuid().ToString();
        }
        public void Initialize(string allScanID)
        {
            if (string.IsNullOrEmpty(allScanID))
            {
                this.ScanninID = Guid.NewGuid().ToString();
                return;
            }
            this.ScanninID = allScanID;
        }
    }
}
