namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Device Details
    /// </summary>
    [Serializable]
    public class DeviceDetails
    {
        /// <summary>
        /// Gets or sets the Name of the System
        /// </summary>
        public string Name
        {
            // Most members are strings filled from system queries.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the IP Address of the System
        /// </summary>
        public string IPAddress
        {
            // One address string is held, not a list.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system model details
        /// </summary>
        public string Model
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system model type
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the operating system details
        /// </summary>
        public string OperatingSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device Service Tag information
        /// </summary>
        public string ServiceTag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device company attribute
        /// </summary>
        public string Company
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the software version attribute
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time zone attribute
        /// </summary>
        public string TimeZone
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system country information
        /// </summary>
        public string Country
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the 11 digit Express Service Code attribute
        /// </summary>
        public string ExpressServiceCode
        {
            // The code is kept as a string, so leading zeros are preserved.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device client type attribute
        /// </summary>
        public string ClientType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the systen type attribute
        /// </summary>
        public string SystemType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the processor attribute
        /// </summary>
        public string Processor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system RAM attribute
        /// </summary>
        public string SystemRam
        {
            // RAM is kept as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system Id attribute
        /// </summary>
        public string SystemId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device platform attribute
        /// </summary>
        public string Platform
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device manufacture date attribute
        /// </summary>
        public DateTime ManufacturingDate
        {
            // DateTime.MinValue when the date was not found.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the first boot date attribute
        /// </summary>
        public DateTime FirstBootDate
        {
            // DateTime.MinValue when the date was not found.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets BIOS version
        /// </summary>
        public string biosVersion
        {
            // These camel-case members are part of the serialized shape; renaming them changes it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets OS version
        /// </summary>
        public string osVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets OS SP version
        /// </summary>
        public string osSPVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets last boot up time
        /// </summary>
        public DateTime lastBootUpTime
        {
            // DateTime.MinValue when not set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets disk size
        /// </summary>
        public string diskSize
        {
            // Disk size is kept as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets identification information
        /// </summary>
        public string IdentificationInformation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets mac address
        /// </summary>
        public string MacAddress
        {
            // MAC address kept as a string.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets service pack
        /// </summary>
        public string ServicePack
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets edtion id
        /// </summary>
        public string EditionID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets OS architecture
        /// </summary>
        public string OSArchitecture
        {
            // Architecture kept as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets install Id
        /// </summary>
        public string InstallID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets manufacturer code
        /// </summary>
        public string ManufacturerCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets serial number
        /// </summary>
        public string SerialNumber
        {
            // Serial number kept apart from ServiceTag.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets SystemImageSrc
        /// </summary>
        public string SystemImageSrc
        {
            get;
            set;
        }
    }
}
