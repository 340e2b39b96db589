using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Type holds all the necessary information for SupportAssist Windows Service to run
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// Gets or sets Repository
        /// </summary>
        IRepository Repository { get; set; }

        /// <summary>
        /// Gets or sets MyAccount settings
        /// </summary>
        IMyAccountSettings MyAccountSettings { get; set; }

        /// <summary>
        /// Gets or sets DDV settings
        /// </summary>
        IDDVSettings DDVSettings { get; set; }

        /// <summary>
        /// Gets or sets DDV complete waiting time
        /// </summary>
        int DDVCompleteInstallationWaitTime { get; set; }

        /// <summary>
        /// Gets or sets application folder path
        /// </summary>
        string SupportAssistAppDataPath { get; set; }

        /// <summary>
        /// Gets or sets Database Path
        /// </summary>
        string DatabasePath { get; set; }

        /// <summary>
        /// Gets or sets commercial registry key
        /// </summary>
        string CommercialRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets consumer registry key
        /// </summary>
        string ConsumerRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets Registry key for managed systems 
        /// </summary>
        string PromanageRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets bool if system commercial
        /// </summary>
        bool IsCommercial { get; set; }

        /// <summary>
        /// Gets or sets bool if the system is managed
        /// </summary>
        bool IsPromanage { get; set; }

        /// <summary>
        /// Gets or sets autoupdate Settings
        /// </summary>
        IAutoUpdateSettings AutoUpdateSettings { get; set; }
        
        /// <summary>
        /// Gets or sets Environment type
        /// </summary>
        EEnvironmentType EnvironmentType { get; set; }

        /// <summary>
        /// Gets or sets bool to log webrequest
        /// </summary>
        bool EnableWebRequestLogging { get; set; }

        /// <summary>
        /// Gets or sets Signed Xml file containing alert policy
        /// </summary>
        string AlertPolicyFile { get; set; }

        /// <summary>
        /// Gets or sets Signed Xml file containing diagnostic policy
        /// </summary>
        string DiagnosticPolicyFile { get; set; }

        /// <summary>
        /// Gets or sets Connectivity test URL
        /// </summary>
        string ConnectivityTestUrl { get; set; }

        /// <summary>
        /// Gets or sets UICulture set by config
        /// </summary>
        string UICulture { get; set; }

        /// <summary>
        /// Gets or sets value for FrequencyType for Log files
        /// </summary>
        int PurgeLogFilesFrequency { get; set; }

        /// <summary>
        /// Gets or sets value for FrequencyType for Database
        /// </summary>
        int PurgeDataBaseFrequency { get; set; }

        /// <summary>
        /// Gets or sets value for FrequencyType for Reports table
        /// </summary>
        int PurgeReportsDataFrequency { get; set; }

        /// <summary>
        /// Gets or sets Bool to fetch service tag from system
        /// </summary>
        bool UseSystemServiceTag { get; set; }

        /// <summary>
        /// Gets or sets whether to send Dfs Request to Ui
        /// </summary>
        bool EnableDfsNotification { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server url
        /// </summary>
        string PhoneHomeServer { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server Rest url
        /// </summary>
        string PhoneHomeServerRest { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server Warranty Rest url
        /// </summary>
        string PhoneHomeServerWarrantyRest { get; set; }
        
        /// <summary>
        /// Gets or sets PhoneHomeServerCreateCaseRest
        /// </summary>
        string PhoneHomeServerCreateCaseRest { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server Client Services Rest url
        /// </summary>
        string PhoneHomeServerClientServicesRest { get; set; }
        
        /// <summary>
        /// Gets or sets Phonehome server Recommendation Services Rest url
        /// </summary>
        string PhoneHomeServerRecommendationServicesRest { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server Asset Rest url
        /// </summary>
        string PhoneHomeServerAssetRest { get; set; }

        /// <summary>
        /// Gets or sets TORRITIX connect Rest url
        /// </summary>
        string TorritixConnectRest { get; set; }

        /// <summary>
        /// Gets or sets FileUpload server url
        /// </summary>
        string FileUploadServer { get; set; }

        /// <summary>
        /// Gets or sets FileUploadServerAzure server url
        /// </summary>
        string FileUploadServerAzure { get; set; }

        /// <summary>
        /// Gets or sets ClickStream FileUpload server url
        /// </summary>
        string ClickStreamFileUploadServer { get; set; }

        /// <summary>
        /// Gets or sets TechDirect server url
        /// </summary>
        string TechDirectServer { get; set; }
      
        /// <summary>
        /// Gets or sets MyAccountServiceServer server url
        /// </summary>
        string MyAccountServiceServer { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistSource
        /// </summary>
        string SupportAssistSource { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistAgentSource
        /// </summary>
        string SupportAssistAgentSource { get; set; }

        /// <summary>
        /// Gets or sets WorkflowJob Timer Value.
        /// </summary>
        double WorkflowJobFrequency { get; set; }

        /// <summary>
        /// Gets or sets WorkflowDailyJob Timer Value.
        /// </summary>
        double WorkflowDailyJobFrequency { get; set; }

        /// <summary>
        /// Gets or sets AlertProcessing Timer Value.
        /// </summary>
        double AlertProcessingFrequency { get; set; }

        /// <summary>
        /// Gets or sets NotificationEndpoint
        /// </summary>
        string NotificationEndpoint { get; set; }

        /// <summary>
        /// Gets or sets WebServer
        /// </summary>
        string WebServer { get; set; }
      
        /// <summary>
        /// Gets or sets Anonymous registration random day
        /// </summary>
        int AnonymousRegistrationRandomDay { get; set; }

        /// <summary>
        /// Gets or sets Anonymous registration Period
        /// </summary>
        int AnonymousRegistrationPeriod { get; set; }
        /// <summary>
        /// Gets or sets FriendlyName of the application.
        /// </summary>
        string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets WssPort
        /// </summary>
        string WssPort { get; set; }

        /// <summary>
        /// Gets or sets Katana Port
        /// </summary>
        string KatanaPort { get; set; }

        /// <summary>
        /// Gets or sets Web Server Url port.
        /// </summary>
        string WebServerPort { get; set; }
        
        /// <summary>
        /// Product code specific with X64 Architecture
        /// </summary>
        string ProductCodeX64 { get; set; }

        /// <summary>
        /// Product Code specific with X86 Architecture
        /// </summary>
        string ProductCodeX86 { get; set; }

        /// <summary>
        /// Gets or sets EGWAddress for RealTime Hardware Alert
        /// </summary>
        string EGWAddress { get; set; }

        /// <summary>
        /// Gets or sets EnableHotKey
        /// </summary>
        string EnableHotKey { get; set; }

        /// <summary>
        /// Gets or sets Host Name that installer is using.
        /// </summary>
        string HostName { get; set; }

        /// <summary>
        /// Gets or sets IsSRERunning 
        /// </summary>
        bool IsSRERunning { get; set; }

        /// <summary>
        /// Gets or sets HeartBeatServer
        /// </summary>
        string HeartBeatServer { get; set; }

        /// <summary>
        /// Gets or sets IsUIBusy
        /// </summary>
        bool IsUIBusy { get; set; }

        /// <summary>
        /// TCP mode for switching between MsgQueue and namepipe for communicating btwn WSS and UI
        /// </summary>
        string NamePipeMode { get; set; }

        /// <summary>
        /// Gets or sets SupportAssist Support URL
        /// </summary>
        string ESupportUrl { get; set; }

        /// <summary>
        /// Gets or sets HashLookupURL
        /// </summary>
        string HashLookupURL { get; set; }

        /// <summary>
        /// Gets or sets ScheduleScan Timer value in minutes. 
        /// </summary>
        int ScheduleScanTimerValue { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server site configuration url
        /// </summary>
        string PhoneHomeServerSiteConfiguration { get; set; }

        /// <summary>
        /// Gets or sets IsUserJourneyTestsInitialized
        /// </summary>
        bool IsUserJourneyTestsInitialized { get; set; }

        /// <summary>
        /// Gets or sets SupportAssist TechDirect service url
        /// </summary>
        string SupportAssistTechDirectServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets IsUWPSupportedOS
        /// </summary>
        bool IsUWPSupportedOS { get; set; }
    }
}
