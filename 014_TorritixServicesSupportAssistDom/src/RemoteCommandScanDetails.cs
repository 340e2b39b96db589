namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Scan Details
    /// </summary>
    [DataContract]
    public class RemoteCommandScanDetails
    {
        /// <summary>
        /// Gets or sets the AntiVirus Scan Details
        /// </summary>
        [DataMember(Name = "antiVirusScan")]
        public RemoteCommandAntiVirusScanDetails AntiVirusScan
        {
            // Each scan section is optional and left null when that scan did not run.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Drivers Scan Details
        /// </summary>
        [DataMember(Name = "driversScan")]
        public IList<DriverRemoteScanDetails> DriversScan
        {
            // Unlike the other sections this is a list of drivers, not one details object.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of CleanFiles Scan Details
        /// </summary>
        [DataMember(Name = "cleanFilesScan")]
        public RemoteCommandCleanFilesDetails CleanFilesScan
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TunePerformance Command Details
        /// </summary>
        [DataMember(Name = "tunePerformanceScan")]
        public RemoteCommandTunePerformanceDetails TunePerformanceScan
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Optimize Network Details
        /// </summary>
        [DataMember(Name = "optimizeNetworkScan")]
        public RemoteCommandOptimizeNetworkDetails OptimizeNetworkScan
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Hardware Scan Details
        /// </summary>
        [DataMember(Name = "hardwareScan")]
        public RemoteCommandHardwareScanDetails HardwareScan
        {
            // Hardware results carry an overall text result plus per-device entries.
            get;
            set;
        }
    }
}
