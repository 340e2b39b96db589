/*
 * Serializable record of one driver scan run: its id, scan type, handler and source, the count of
 * drivers available for update, its status and modification time.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;

    [Serializable]
    public class DriverScanDetails
    {
        public long ID { get; set; }

        public EDriverScanType ScanType { get; set; }

        public string ScanHandler { get; set; }

        public string ScanSource { get; set; }

        public int AvailableDriversForUpdate { get; set; }

        public EDriverScanStatus Status { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
