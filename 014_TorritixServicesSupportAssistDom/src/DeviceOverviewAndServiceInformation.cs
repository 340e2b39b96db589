namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Class for DeviceOverviewAndServiceInformation
    /// </summary>
    public class DeviceOverviewAndServiceInformation
    {
        /// <summary>
        /// Gets or sets device model type
        /// </summary>
        public string DeviceModelType
        {
            // Every member here is a string, so values such as memory, storage size and warranty
            // expiration arrive already formatted rather than as numbers or dates.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets service tag
        /// </summary>
        public string ServiceTag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets express service code
        /// </summary>
        public string ExpressServiceCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets system name
        /// </summary>
        public string SystemName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets operating system
        /// </summary>
        public string OperatingSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets entitlement
        /// </summary>
        public string Entitlement
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets warranty expiration
        /// </summary>
        public string WarrantyExpiration
        {
            // Kept as text, so no date comparison or parsing is applied by this model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets supportAssist version
        /// </summary>
        public string SupportAssistVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets installedMemory
        /// </summary>
        public string InstalledMemory
        {
            // Holds display text; any unit is part of the string.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets storageCapacity
        /// </summary>
        public string StorageCapacity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets operating system language
        /// </summary>
        public string OperatingSystemLanguage
        {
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

        /// <summary>
        /// Gets or sets bios version
        /// </summary>
        public string BiosVersion
        {
            get;
            set;
        }
    }
}
