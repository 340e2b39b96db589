namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Driver details
    /// </summary>
    [DataContract]
    public class DriverRemoteScanDetails
    {
        /// <summary>
        /// Gets or sets the Driver ID
        /// </summary>
        [DataMember(Name = "driverId")]
        public string DriverId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Title
        /// </summary>
        [DataMember(Name = "driverTitle")]
        public string DriverTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Latest Version
        /// </summary>
        [DataMember(Name = "catalogVersion")]
        public string CatalogVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Released Date
        /// </summary>
        [DataMember(Name = "driverReleaseDate")]
        public long DriverReleaseDate
        {
            // The release date is carried as a long number rather than a DateTime.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Criticality level
        /// </summary>
        [DataMember(Name = "driverImportanceLevel")]
        public string DriverImportanceLevel
        {
            // Criticality is carried as free text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver PNP ID
        /// </summary>
        [DataMember(Name = "catalogPnpId")]
        public string CatalogPnpId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Scanned Driver Version
        /// </summary>
        [DataMember(Name = "scanVersion")]
        public string ScanVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Description
        /// </summary>
        [DataMember(Name = "driverDescription")]
        public string DriverDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Type
        /// </summary>
        [DataMember(Name = "driverType")]
        public string DriverType
        {
            // DriverType ("driverType") and Type ("type") are separate wire members; both describe
            // a type and must not be merged.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Category
        /// </summary>
        [DataMember(Name = "driverCategory")]
        public string DriverCategory
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver DownloadURL
        /// </summary>
        [DataMember(Name = "downloadUrl")]
        public string DownloadUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver ID for downloaded drivers
        /// </summary>
        [DataMember(Name = "driverUniqueID")]
        public string DriverUniqueId
        {
            // Serialized as "driverUniqueID" with upper-case ID, distinct from "driverId".
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FileName of the Driver
        /// </summary>
        [DataMember(Name = "fileName")]
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Driver Type
        /// </summary>
        [DataMember(Name = "type")]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Size of the Driver
        /// </summary>
        [DataMember(Name = "driverSize")]
        public float DriverSize
        {
            // The only float in this contract, so sizes keep fractional parts with single
            // precision.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DriverFormat
        /// </summary>
        [DataMember(Name = "driverFormat")]
        public string DriverFormat
        {
            // Format is free text.
            get;
            set;
        }
    }
}
