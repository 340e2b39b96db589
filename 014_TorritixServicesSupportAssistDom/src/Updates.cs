namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// This class is to get the updates info from the Advanced catalog reponse
    /// </summary>
    public class Updates
    {
        /// <summary>
        /// Gets or sets the device PNP Id which is received from Pentagon scan.
        /// </summary>
        /// <value>The Pentagon PNP device Id.</value>
        public string ScanPnpId { get; set; }

        /// <summary>
        /// Gets or sets the Pentagon device Id which is received from Advanced Catalog.
        /// </summary>
        /// <value>The Advanced device Id.</value>
        public string CatalogPnpId { get; set; }

        /// <summary>
        /// Gets or sets the Torritix driver version received from Scan.
        /// </summary>
        /// <value>Torritix driver version.</value>
        public string DriverTorritixVersion { get; set; }

        /// <summary>
        /// Gets or sets the device model name.
        /// </summary>
        /// <value>The device description.</value>
        public string DeviceDescription { get; set; }

        /// <summary>
        /// Gets or sets the Driver Id of the driver to be installed.
        /// </summary>
        /// <value>The driver id.</value>
        public string DriverId { get; set; }

        /// <summary>
        /// Gets or sets the driver name.
        /// </summary>
        /// <value>The driver title.</value>
        public string DriverTitle { get; set; }

        /// <summary>
        /// Gets or sets the release date of the driver.
        /// </summary>
        /// <value>The release date.</value>
        public string DriverReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the last updated date of the driver.
        /// </summary>
        /// <value>The last update date.</value>
        public string DriverLastUpdateDate { get; set; }

        /// <summary>
        /// Gets or sets the driver description.
        /// </summary>
        /// <value>The driver description.</value>
        public string DriverDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver is certified or not.
        /// </summary>
        /// <value><c>true</c> if the driver is certified; otherwise, <c>false</c>.</value>
        public bool DriverIsCertified { get; set; }

        /// <summary>
        /// Gets or sets the driver category.
        /// </summary>
        /// <value>The driver category.</value>
        public string DriverCategory { get; set; }

        /// <summary>
        /// Gets or sets the driver type.
        /// </summary>
        /// <value>The driver type.</value>
        public string DriverType { get; set; }

        /// <summary>
        /// Gets or sets the scan version of the driver.
        /// </summary>
        /// <value>The scan version.</value>
        public string ScanVersion { get; set; }

        /// <summary>
        /// Gets or sets the catalog version of the driver.
        /// </summary>
        /// <value>The catalog version.</value>
        public string CatalogVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver installation requires reboot.
        /// </summary>
        /// <value><c>true</c> if the driver installation requires reboot; otherwise, <c>false</c>.</value>
        public bool RebootRequired { get; set; }

        /// <summary>
        /// Gets or sets the driver importance level.
        /// </summary>
        /// <value>The driver importance.</value>
        public string DriverImportanceLevel { get; set; }

        /// <summary>
        /// Gets or sets the driver type name
        /// </summary>
        public string DriverTypeName { get; set; }

        /// <summary>
        /// Gets or sets the driver category name
        /// </summary>
        public string DriverCategoryName { get; set; }

        /// <summary>
        /// Gets or sets the driver files details.
        /// </summary>
        /// <value>The driver files details.</value>
        public List<DriverFiles> DriverFiles { get; set; }

        /// <summary>
        /// Gets or sets the driver dependency details.
        /// </summary>
        /// <value>The driver file dependency details.</value>
        public UpdateDependency Dependencies { get; set; }

        /// <summary>
        /// Gets or sets used to identify driver shared modules
        /// </summary>
        public string SharedModules { get; set; }

        /// <summary>
        /// Gets or sets used to identify the driver plugin id
        /// </summary>
        public string PluginId { get; set; }
    }
}
