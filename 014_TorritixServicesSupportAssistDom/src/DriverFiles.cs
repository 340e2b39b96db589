namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// This class contains the driver dependency data.
    /// </summary>
    public class DriverFiles
    {
        /// <summary>
        /// Id is a string here but a double on DriverDetails.
        /// </summary>
        public string Id { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Size is a double here, while DriverDetails also keeps a separate string DriverSize.
        /// </summary>
        public double Size { get; set; }
        public string Format { get; set; }
        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
        public bool IsMup { get; set; }
        public bool Run { get; set; }
        public bool DriverIsCertified { get; set; }
        /// <summary>
        /// InstallOrder and SortOrder are independent ints; neither is checked for duplicates or
        /// range.
        /// </summary>
        public int InstallOrder { get; set; }
        public string DriverId { get; set; }
        public string DriverImportanceLevel { get; set; }
        public string CatalogVersion { get; set; }
        public string DriverReleaseDate { get; set; }
        public string DriverTitle { get; set; }
        public string ImportantUrl { get; set; }
        public string HashAlgorithm { get; set; }
        public string HashValue { get; set; }

        //New keys added with Advanced catalog.
        public int SortOrder { get; set; }
        public bool IsInventoryComponent { get; set; }
        public string ComponentIdMatchingInventory { get; set; }
        /// <summary>
        /// A plain string here, whereas Updates and DriverDetails hold an UpdateDependency; nothing
        /// in this class parses it.
        /// </summary>
        public string Dependencies { get; set; }

        //Local variables.
        public string InventoryVersion { get; set; }
        public bool IsDependency { get; set; }
        public bool HasDependency { get; set; }
        public bool IsDockUpdate { get; set; }
        public bool IsIsvLocked { get; set; }

        /// <summary>
        /// Gets or sets used to identify the driver plugin id
        /// </summary>
        public string PluginId { get; set; }

        /// <summary>
        /// Gets or sets used to identify driver shared modules
        /// </summary>
        public string SharedModules { get; set; }
    }
}
