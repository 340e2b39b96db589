/*
 * Serializable record of one cleanup run, holding its status, elapsed time, scan id and type, DIY
 * and launch context values and last modification time.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    [Serializable]
    public class CleanFile
    {
        public int ElapsedTime { get; set; }

        public string Status { get; set; }

        public string ScanningID { get; set; }

        public string DIY { get; set; }

        public string ScanType { get; set; }

        public string LaunchContext { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
