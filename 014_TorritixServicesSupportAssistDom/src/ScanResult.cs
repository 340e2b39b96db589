namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Scan result model.
    /// </summary>
    public class ScanResult : ScanResultBase
    {
        /// <summary>
        /// Gets or sets scanned files.
        /// </summary>
        public long ScannedFiles
        {
            // ScannedFiles and FilesScanned are separate members and either may be set
            // independently.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets deleted files.
        /// </summary>
        public long DeletedFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets recovered storage in MB.
        /// </summary>
        public long RecoveredStorageInMB
        {
            // Recovered and potential recovery are both in megabytes.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets PotentialRecoveryInMB.
        /// </summary>
        public long PotentialRecoveryInMB
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets optimizations available.
        /// </summary>
        public long OptimizationsAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets optimizations done.
        /// </summary>
        public long OptimizationsDone
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets start time.
        /// </summary>
        public string StartTime
        {
            // Start and end times are strings, so no ordering or duration is checked by the model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets end time.
        /// </summary>
        public string EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets triggered.
        /// </summary>
        public string Triggered
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets virus deleted.
        /// </summary>
        public long VirusDeleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets virus detected.
        /// </summary>
        public long VirusDetected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets spyware detected.
        /// </summary>
        public long SpywareDetected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets spyware deleted.
        /// </summary>
        public long SpywareDeleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets fix status.
        /// </summary>
        public bool FixStatus
        {
            // False by default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets total unknows.
        /// </summary>
        public long TotalUnknowns
        {
            // Matches the antivirus contract counts member for member.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets uploaded to SGS.
        /// </summary>
        public long UploadedtoSGS
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets File scanned.
        /// </summary>
        public long FilesScanned
        {
            // Mirrors the antivirus "FilesScanned" value, distinct from ScannedFiles.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Restore id.
        /// </summary>
        public int RestoreId
        {
            // An int here while DNDHistory and RestorePoint use long.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Updates available.
        /// </summary>
        public int UpdatesAvailable
        {
            // An int here while DNDHistory uses long for the same count.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets fix description.
        /// </summary>
        public string FixDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets scan description.
        /// </summary>
        public string ScanDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets scan id and count.
        /// </summary>
        public List<ScanIdAndCount> ScanIdAndCountList
        {
            // Each list holds id and count pairs; any of them may be null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets deleted files list.
        /// </summary>
        public List<ScanIdAndCount> DeletedFilesList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets recovered storage in MB list.
        /// </summary>
        public List<ScanIdAndCount> RecoveredStorageInMBList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets drivers details.
        /// </summary>
        public List<AvailableDrivers> DriversDetails
        {
            // Flat driver rows for display, separate from the scanned driver details below.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DriverScanDetails.
        /// </summary>
        public List<DriverDetails> DriverScanDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets RemoteCommandDriversAndDownloadsDetails.
        /// </summary>
        public RemoteCommandDriversAndDownloadsDetails RemoteCommandDriversAndDownloadsDetails
        {
            // Remote command details for each scan kind, null when that kind did not run.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets RemoteCommandCleanFilesDetails.
        /// </summary>
        public RemoteCommandCleanFilesDetails RemoteCommandCleanFilesDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets RemoteCommandOptimizeNetworkDetails.
        /// </summary>
        public RemoteCommandOptimizeNetworkDetails RemoteCommandOptimizeNetworkDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets RemoteCommandTunePerformanceDetails.
        /// </summary>
        public RemoteCommandTunePerformanceDetails RemoteCommandTunePerformanceDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets RemoteCommandHardwareScanDetails.
        /// </summary>
        public RemoteCommandHardwareScanDetails RemoteCommandHardwareScanDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets LaunchContext.
        /// </summary>
        public string LaunchContext
        {
            // Launch context is free text.
            get;
            set;
        }
    }
}
