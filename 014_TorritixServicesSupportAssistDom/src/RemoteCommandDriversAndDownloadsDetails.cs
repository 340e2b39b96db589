namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Drivers Available for Download Details
    /// </summary>
    [DataContract]
    public class RemoteCommandDriversAndDownloadsDetails
    {
        /// <summary>
        /// Gets or sets the Number of drivers Scanned
        /// </summary>
        [DataMember(Name = "DriversScanned")]
        public IList<DriverDetails> DriversScanned
        {
            // Contract names here match the property names exactly, unlike the camel-case names
            // used by sibling contracts.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the available drivers to be downloaded
        /// </summary>
        [DataMember(Name = "YetToBeInstalledDrivers")]
        public IList<DriverDetails> YetToBeInstalledDrivers
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the installed drivers
        /// </summary>
        [DataMember(Name = "InstalledDrivers")]
        public IList<DriverInstallDetails> InstalledDrivers
        {
            // Holds install results, a different element type from the two scanned lists.
            get;
            set;
        }
    }
}
