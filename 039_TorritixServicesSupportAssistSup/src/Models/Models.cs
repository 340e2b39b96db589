using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Models
{
    /// <summary>
    /// This class represents the  type of features which suppose to be available in the ui based on the privilege of the user currently it is manageed for all services and for 
    /// users with limited privilege the function is disabled and have empty privilege status
    /// </summary>
    public class FeaturesBasedOnPrivilege
    {
        /// <summary>
        /// Status of the all services
        /// </summary>
        public bool GetDriversAndDownloads { get; set; }
        /// <summary>
        /// Each flag below turns one feature on or off in the UI for the current user.
        /// </summary>
        public bool ScanHardware { get; set; }
        public bool CleanFiles { get; set; }
        public bool TunePerformance { get; set; }
        public bool OptimizeNetwork { get; set; }
        public bool VirusMalware { get; set; }
        public bool ComponentScan { get; set; }
        public bool StressScan { get; set; }
        public bool BSOD { get; set; }
        public bool InternetIssues { get; set; }
        public bool StorageSpace { get; set; }
        public bool SystemActivityHistory { get; set; }
        public bool ContactOption { get; set; }
        public bool OpenSupportRequest { get; set; }
        public bool SendFilestoTechSupport { get; set; }
        public bool UploadLogFiles { get; set; }
        public bool StartTorritixConnectSession { get; set; }
        public bool Registration { get; set; }
        public bool TTK { get; set; }
        public bool Settings { get; set; }
        /// <summary>
        /// Set from the current user's privilege. The other flags can depend on it.
        /// </summary>
        public bool IsAdmin { get; set; }
        public bool GetDriversAndDownloadsSystemSupport { get; set; }
        public bool IsSetupMyPCAvailable { get; set; }
        public bool Profile { get; set; }
        public bool WarrantyBanner { get; set; }
        public bool IsCommercial { get; set; }
    }

    /// <summary>
    /// This class represents the list of component slot and error codes for hardware test.
    /// </summary>
    public class HardwareErrorCodeDetails
    {
        /// <summary>
        /// The name is spelled as it is because of serialization; renaming it changes the JSON key.
        /// </summary>
        public string DevideID { get; set; }
        /// <summary>
        /// Maps each test to its error code for the device.
        /// </summary>
        public Dictionary<string, string> TestErrorCodes { get; set; }
    }

    /// <summary>
    /// This class is used to bind the migration entitlement details against the api response
    /// </summary>
    public class MigrationEntitlementDetails
    {
        public bool IsMigrationEnabled { get; set; }
        /// <summary>
        /// Only meaningful when IsMigrationEnabled is true; otherwise it stays at the DateTime
        /// default.
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        /// <summary>
        /// Kept as a separate flag from the api response and not worked out from ExpiryDate here.
        /// </summary>
        public bool IsExpired { get; set; }
        public bool IsMigrationCompleted { get; set; }
        public bool ShowMigrationBanner { get; set; }
        public bool ShowDataMigrationFeature { get; set; }
        public bool IsMultipleMigrationCompleted { get; set; }
        public string MigrationId { get; set; }
    }

    /// <summary>
    /// This class is to parse the response from the Ui for the user Optimization feedback
    /// </summary>
    public class OptimizationResults
    {
        public EOptimizationType OptimizationType { get; set; }
        public int TitleCode { get; set; }
        /// <summary>
        /// Tells whether the optimization brought the item identified by TitleCode back to normal.
        /// </summary>
        public bool IsTitleBringsToNormal { get; set; }
    }

    /// <summary>
    /// This class is used to bind the Warranty information which gets sent to UI
    /// </summary>
    public class WarrantyAssetInfo
    {
        /// <summary>
        /// Dates are kept as strings in whatever format the source sends; nothing here parses them.
        /// </summary>
        public string FetchDate { get; set; }
        public string ShipDate { get; set; }
        public string LOB { get; set; }
        public string MachineDescription { get; set; }
        public string LOBFriendlyName { get; set; }
        public List<SLCData> SLCData { get; set; }
    }
    /// <summary>
    /// One service level entry with its own start and end dates.
    /// </summary>
    public class SLCData
    {
        public string SLC { get; set; }
        /// <summary>
        /// The lower-case names must match the incoming JSON keys.
        /// </summary>
        public string startDate { get; set; }
        public string endDate { get; set; }
    }

    /// <summary>
    /// This class holds the information about enumration device.
    /// </summary>
    public class EnumerationDevices
    {
        /// <summary>
        /// Identifies the device inside its EnumerationDiagCategory.
        /// </summary>
        public string DeviceID { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public List<string> Capabilities { get; set; }
        /// <summary>
        /// The diagnostic scripts that can run against this device.
        /// </summary>
        public List<Script> Scripts { get; set; }
        public string Type { get; set; }
        public string Model { get; set; }
        public string PPID { get; set; }

        public string Manufacturer { get; set; }
    }

    /// <summary>
    /// This class holds the information about enumration diag category.
    /// </summary>
    public class EnumerationDiagCategory
    {
        public string CategoryID { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// The devices enumerated under this category.
        /// </summary>
        public List<EnumerationDevices> Devices { get; set; }
    }

    /// <summary>
    /// Class holds the details regarding CRU 
    /// </summary>
    public class CruDetails
    {
        public string Description { get; set; }
        /// <summary>
        /// Link and Url are separate properties and both are kept.
        /// </summary>
        public string Link { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// This class holds the information on hardware issues along with alert present in it.
    /// </summary>
    public class HwIssue
    {
        /// <summary>
        /// Identifies the alert this issue belongs to.
        /// </summary>
        public int AlertId { get; set; }
        public string Issue { get; set; }
        public string SolutionTitle { get; set; }
        public string SolutionDescription { get; set; }
        public string Commodity { get; set; }
    }

    /// <summary>
    /// This class holds the  Case details
    /// </summary>
    public class IssueCaseDetails
    {
        public string SRNumber { get; set; }
        /// <summary>
        /// Typed as object, so any JSON shape can be stored here as it arrives.
        /// </summary>
        public object SummaryDescription { get; set; }
        public bool IsThisClosed { get; set; }
        public bool FRUMail { get; set; }
    }
}
