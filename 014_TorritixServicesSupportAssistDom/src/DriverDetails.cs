namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Linq;
    using Torritix.Services.SupportAssist.UtilityFiles; 

    /// <summary>
    /// One driver entry, carrying many of the same fields as Updates and DriverFiles; nothing in
    /// this class copies between them. Dependencies appear in two shapes, Guid lists in
    /// UpdateDependency and string arrays in DependencyDetails, and nothing keeps them in step.
    /// </summary>
    [Serializable]
    public class DriverDetails
    {
        /// <summary>
        /// Three identifiers coexist: RecordID (long), DriverId (string) and Id (double). They are
        /// separate values.
        /// </summary>
        public long RecordID { get; set; }

        public DriverScanDetails DriverScanDetails { get; set; }

        public string ScanPnpId { get; set; }

        public string DriverTorritixVersion { get; set; }

        public string DeviceDescription { get; set; }

        public string DriverId { get; set; }

        public string DriverTitle { get; set; }

        /// <summary>
        /// Release and update dates are strings; no date format is enforced.
        /// </summary>
        public string DriverReleaseDate { get; set; }

        public string DriverLastUpdateDate { get; set; }

        public string DriverDescription { get; set; }

        public bool DriverIsCertified { get; set; }

        public string DriverCategory { get; set; }

        public string DriverType { get; set; }

        /// <summary>
        /// ScanVersion, CatalogVersion and Version are separate strings; no comparison is made
        /// here.
        /// </summary>
        public string ScanVersion { get; set; }

        public string CatalogVersion { get; set; }

        public bool RebootRequired { get; set; }

        public string DriverImportanceLevel { get; set; }

        public string DriverUniqeID { get; set; }

        public string FileUniqueId { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// DriverSize is text while Size is a double; nothing here keeps the two consistent.
        /// </summary>
        public string DriverSize { get; set; }

        public string DriverFormat { get; set; }

        public string FileName { get; set; }

        public string DownloadUrl { get; set; }

        public bool IsManual { get; set; }

        public string LocalFolder { get; set; }

        /// <summary>
        /// When unset, this holds the enum's zero value.
        /// </summary>
        public EDriverFilterCategory FilterCategory { get; set; }

        public string CatalogPnpId { get; set; }

        public double Id { get; set; }

        public double Size { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime ModifiedTime { get; set; }

        public bool IsBios { get; set; }

        /// <summary>
        /// Gets or sets the important path to be downloaded
        /// </summary>
        public string ImportantUrl { get; set; }

        /// <summary>
        /// Gets or sets the hash algorithm by which the hash value was computed.
        /// </summary>
        public string HashAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the value to be used for integrity check.
        /// </summary>
        public string HashValue { get; set; }

        //By sent flag from Advanced catalog
        public bool IsInventoryComponent { get; set; }

        //By sentOrder key from Advanced catalog.
        public long SortOrder { get; set; }

        //By componentID key from Advanced catalog.
        public string ComponentIdMatchingInventory { get; set; }

        //New variable to hold Requires/RequriedBy dependency details from Windows Advanced Catalog.
        public UpdateDependency Dependencies { get; set; }

        //New variable to hold Requires/RequriedBy dependency details
        public DependencyDetails DriverDependencyDetails { get; set; }

        //Inventory Version for the updates
        public string InventoryVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver is a dependency of another driver.
        /// </summary>
        public bool IsDependency { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver has dependencies.
        /// </summary>
        public bool HasDependency { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver is applicable to dock device.
        /// </summary>
        public bool IsDockUpdate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this driver has been isv locked.
        /// </summary>
        public bool IsIsvLocked { get; set; }

        /// <summary>
        /// Gets or sets used to identify the driver plugin id
        /// </summary>
        public string PluginId { get; set; }

        /// <summary>
        /// Gets or sets used to identify driver shared modules
        /// </summary>
        public string SharedModules { get; set; }

        /// <summary>
        /// Gets or sets the update type name
        /// </summary>
        public string DriverTypeName { get; set; }

        /// <summary>
        /// Gets or sets the driver category name
        /// </summary>
        public string DriverCategoryName { get; set; }

        /// <summary>
        /// Gets or sets the version of catalog or installed software
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// gets or sets the versions failure rate
        /// </summary>
        public string BSodrate { get; set; }
        /// <summary>
        /// gets or sets whether version fails
        /// </summary>
        public bool IsBSodCausing { get; set; }
    }
}
