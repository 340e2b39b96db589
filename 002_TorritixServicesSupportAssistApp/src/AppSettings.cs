using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Settings object for the service. Plain properties keep what is assigned. Every property
    /// backed by one of the private fields below keeps its value encrypted and decrypts it each
    /// time it is read.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// Each backing field holds the encrypted text exactly as it was assigned through its
        /// setter. A field that was never assigned stays empty, and that empty string is still
        /// passed to DecryptString on read.
        /// </summary>
        private string _phoneHomeServer = string.Empty;
        private string _phoneHomeServerRest = string.Empty;
        private string _phoneHomeServerWarrantyRest = string.Empty ;
        private string _phoneHomeServerCreateCaseRest = string.Empty;
        private string _phoneHomeServerClientServicesRest = string.Empty;
        private string _phoneHomeServerRecommendationServicesRest = string.Empty;
        private string _phoneHomeServerAssetRest = string.Empty;
        private string _torritixConnectRest = string.Empty;
        private string _fileUploadServer = string.Empty;
        private string _fileUploadServerAzure = string.Empty;
        private string _clickStreamFileUploadServer = string.Empty;
        private string _techDirectServer = string.Empty;
        private string _myAccountServiceServer = string.Empty;
        private string _ftpServer = string.Empty;
        /// <summary>
        /// The connection ids share the encrypted handling with the URLs, so they also have to be
        /// assigned in encrypted form.
        /// </summary>
        private string _myAccountConnectionId = string.Empty;
        private string _newMyAccountConnectionId = string.Empty;
        private string _myAccountResponseUrl = string.Empty;
        private string _heartBeatServer = string.Empty;
        private string _eGWAddress = string.Empty;
        private string _hashLookupURL = string.Empty;
        private string _connectivityTestUrl = string.Empty;
        private string _myAccountServer = string.Empty;
        private string _eSupportUrl = string.Empty;
        private string _phoneHomeServerSiteConfiguration = string.Empty;
        private string _supportAssistTechDirectServiceUrl = string.Empty;

        #region Static Field

        /// <summary>
        /// Shared by every instance, so all encrypted properties are decrypted through the same
        /// encrypter and key provider.
        /// </summary>
        private static readonly IEncryptionDecryption _encrypter;
        private static readonly IKeyProvider _keyProvider;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once per process, before the type is first used. If either constructor throws, the
        /// type cannot be used, and every later access raises TypeInitializationException.
        /// </summary>
        static AppSettings()
        {
            _encrypter = new EncryptionDecryption();
            _keyProvider = new CodeAccessProvider();
        }

        #endregion

        #region IAppSettings

        /// <summary>
        /// Used for data manipulation
        /// </summary>
        public IRepository Repository { get; set; }

        /// <summary>
        /// Gets or sets MyAccount settings
        /// </summary>
        public IMyAccountSettings MyAccountSettings { get; set; }

        /// <summary>
        /// Gets or sets DDV settings
        /// </summary>
        public IDDVSettings DDVSettings { get; set; }

        /// <summary>
        /// Gets or sets bool if system commercial
        /// </summary>
        public bool IsCommercial { get; set; }

        /// <summary>
        /// Gets or sets bool if the system is managed
        /// </summary>
        public bool IsPromanage { get; set; }

        /// <summary>
        /// Gets or sets Registry key for managed systems 
        /// </summary>
        public string PromanageRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets application data path
        /// </summary>
        public string SupportAssistAppDataPath { get; set; }

        /// <summary>
        /// Gets or sets commercial registry key
        /// </summary>
        public string CommercialRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets consumer registry key
        /// </summary>
        public string ConsumerRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets Database Path
        /// </summary>
        public string DatabasePath { get; set; }

        /// <summary>
        /// Gets or sets DDV complete waiting time
        /// </summary>
        public int DDVCompleteInstallationWaitTime { get; set; }

        /// <summary>
        /// Gets or sets autoupdate Settings
        /// </summary>
        public IAutoUpdateSettings AutoUpdateSettings { get; set; }

        /// <summary>
        /// Gets or sets Environment type
        /// </summary>
        public EEnvironmentType EnvironmentType { get; set; }

        /// <summary>
        /// Gets or sets bool to log webrequest
        /// </summary>
        public bool EnableWebRequestLogging { get; set; }

        /// <summary>
        /// Gets or sets Signed Xml file containing alert policy
        /// </summary>
        public string AlertPolicyFile { get; set; }

        /// <summary>
        /// Gets or sets Signed Xml file containing diagnostic policy
        /// </summary>
        public string DiagnosticPolicyFile { get; set; }

        /// <summary>
        /// Gets or sets Connectivity test URL
        /// </summary>
        public string ConnectivityTestUrl
        {
            // Decrypts on every read and never caches the plaintext. Each access pays the
            // decryption cost and returns a new string.
            get { return _encrypter.DecryptString(_connectivityTestUrl, _keyProvider); }
            // Stores the value unchanged, so it must be the encrypted form. Writing back a value
            // read from the getter would store plaintext, and the next read would try to decrypt
            // it.
            set { _connectivityTestUrl = value; }
        }

        /// <summary>
        /// Gets or sets UICulture set by config
        /// </summary>
        public string UICulture { get; set; }

        /// <summary>
        /// Gets or sets Bool to fetch service tag from system
        /// </summary>
        public bool UseSystemServiceTag { get; set; }

        /// <summary>
        /// Gets or sets value for FrequencyType for Reports table
        /// </summary>
        public int PurgeReportsDataFrequency { get; set; }

        /// <summary>
        /// Gets or sets value for AnonymousRegistrationRandomDay
        /// </summary>
        public int AnonymousRegistrationRandomDay { get; set; }

        /// <summary>
        /// Gets or sets value for AnonymousRegistration
        /// </summary>
        public int AnonymousRegistrationPeriod { get; set; }

        /// <summary>
        /// Gets or sets value for FrequencyType for Log files
        /// </summary>
        public int PurgeLogFilesFrequency { get; set; }

        /// <summary>
        /// Gets or sets value for FrequencyType for Database
        /// </summary>
        public int PurgeDataBaseFrequency { get; set; }

        /// <summary>
        /// Gets or sets whether to send Dfs Request to Ui
        /// </summary>
        public bool EnableDfsNotification { get; set; }

        /// <summary>
        /// Gets or sets Phonehome server url
        /// </summary>
        public string PhoneHomeServer
        {
            // Works the same way as ConnectivityTestUrl: a read returns plaintext and a write
            // expects encrypted text. This holds for every property in this class that has a
            // private backing field.
            get { return _encrypter.DecryptString(_phoneHomeServer, _keyProvider); }
            set { _phoneHomeServer = value; }
        }

        /// <summary>
        /// Gets or sets Phonehome server Rest Json url
        /// </summary>
        public string PhoneHomeServerRest
        {
            get { return _encrypter.DecryptString(_phoneHomeServerRest, _keyProvider); }
            set { _phoneHomeServerRest = value; }
        }

        /// <summary>
        /// Gets or sets Phonehome server Warranty Rest Json url
        /// </summary>
        public string PhoneHomeServerWarrantyRest
        {
            get { return _encrypter.DecryptString(_phoneHomeServerWarrantyRest, _keyProvider); }
            set { _phoneHomeServerWarrantyRest = value; }
        }

        /// <summary>
        /// Gets or sets Phonehome server Create Case Rest Json url
        /// </summary>
        public string PhoneHomeServerCreateCaseRest
        {
            get { return _encrypter.DecryptString(_phoneHomeServerCreateCaseRest, _keyProvider); }
            set { _phoneHomeServerCreateCaseRest = value; }
        }

        /// <summary>
        /// Gets or sets PhoneHome Server Client Services Rest Json url
        /// </summary>
        public string PhoneHomeServerClientServicesRest
        {
            get { return _encrypter.DecryptString(_phoneHomeServerClientServicesRest, _keyProvider); }
            set { _phoneHomeServerClientServicesRest = value; }
        }

        /// <summary>
        /// Gets or sets PhoneHome Server Recommendation Services Rest Json url
        /// </summary>
        public string PhoneHomeServerRecommendationServicesRest
        {
            get { return _encrypter.DecryptString(_phoneHomeServerRecommendationServicesRest, _keyProvider); }
            set { _phoneHomeServerRecommendationServicesRest = value; }
        }

        /// <summary>
        /// Gets or sets PhoneHome Server Asset Rest Json url
        /// </summary>
        public string PhoneHomeServerAssetRest
        {
            get { return _encrypter.DecryptString(_phoneHomeServerAssetRest, _keyProvider); }
            set { _phoneHomeServerAssetRest = value; }
        }
        
        /// <summary>
        /// Gets or sets Phonehome TORRITIX connect server Rest Json url
        /// </summary>
        public string TorritixConnectRest
        {
            get { return _encrypter.DecryptString(_torritixConnectRest, _keyProvider); }
            set { _torritixConnectRest = value; }
        }

        /// <summary>
        /// Gets or sets FileUpload server url
        /// </summary>
        public string FileUploadServer
        {
            get { return _encrypter.DecryptString(_fileUploadServer, _keyProvider); }
            set { _fileUploadServer = value; }
        }

        /// <summary>
        /// Gets or sets ClickStream FileUpload server url
        /// </summary>
        public string ClickStreamFileUploadServer
        {
            get { return _encrypter.DecryptString(_clickStreamFileUploadServer, _keyProvider); }
            set { _clickStreamFileUploadServer = value; }
        }

        /// <summary>
        /// Gets or sets FileUploadServerAzure server url
        /// </summary>
        public string FileUploadServerAzure
        {
            get { return _encrypter.DecryptString(_fileUploadServerAzure, _keyProvider); }
            set { _fileUploadServerAzure = value; }
        }

        /// <summary>
        /// Gets or sets TechDirect server url
        /// </summary>
        public string TechDirectServer
        {
            get { return _encrypter.DecryptString(_techDirectServer, _keyProvider); }
            set { _techDirectServer = value; }
        }

        /// <summary>
        /// Gets or sets MyAccountServiceServer url
        /// </summary>
        public string MyAccountServiceServer
        {
            get { return _encrypter.DecryptString(_myAccountServiceServer, _keyProvider); }
            set { _myAccountServiceServer = value; }
        }

        /// <summary>
        /// Gets or sets WorkflowJob Timer Value.
        /// </summary>
        public double WorkflowJobFrequency { get; set; }
        /// <summary>
        /// Timer value for the daily workflow job. It is separate from WorkflowJobFrequency, and no
        /// relation between the two is enforced here.
        /// </summary>
        public double WorkflowDailyJobFrequency { get; set; }

        /// <summary>
        /// Gets or sets AlertProcessing Timer Value.
        /// </summary>
        public double AlertProcessingFrequency { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistSource
        /// </summary>
        public string SupportAssistSource { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistAgentSource
        /// </summary>
        public string SupportAssistAgentSource { get; set; }

        /// <summary>
        /// Gets or sets NotificationEndpoint
        /// </summary>
        public string NotificationEndpoint { get; set; }

        /// <summary>
        /// Gets or sets WebServer
        /// </summary>
        public string WebServer { get; set; }
      
        /// <summary>
        /// Gets or sets Host Name that installer is using.
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// Gets or sets Web Server Url port.
        /// </summary>
        public string WebServerPort { get; set; }

        /// <summary>
        /// Gets or sets FriendlyName of the application.
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets WssPort
        /// </summary>
        public string WssPort { get; set; }

        /// <summary>
        /// Gets or sets Katana Port
        /// </summary>
        public string KatanaPort { get; set; }

        /// <summary>
        /// Product code specific with X64 Architecture
        /// </summary>
        public string ProductCodeX64 { get; set; }

        /// <summary>
        /// Product Code specific with X86 Architecture
        /// </summary>
        public string ProductCodeX86 { get; set; }

        /// <summary>
        /// Gets or sets EGWAddress for RealTime Hardware Alert
        /// </summary>
        public string EGWAddress
        {
            get { return _encrypter.DecryptString(_eGWAddress, _keyProvider); }
            set { _eGWAddress = value; }
        }

        /// <summary>
        /// Gets or sets EnableHotKey
        /// </summary>
        public string EnableHotKey { get; set; }

        /// <summary>
        /// Gets or sets IsSRERunning 
        /// </summary>
        public bool IsSRERunning { get; set; }

        /// <summary>
        /// Gets or sets HeartBeatServer
        /// </summary>
        public string HeartBeatServer
        {
            get { return _encrypter.DecryptString(_heartBeatServer, _keyProvider); }
            set { _heartBeatServer = value; }
        }

        /// <summary>
        /// Gets or sets IsUIBusy
        /// </summary>
        public bool IsUIBusy { get; set; }
        
        /// <summary>
        /// TCP mode for switching between MsgQueue and namepipe for communicating btwn WSS and UI
        /// </summary>
        public string NamePipeMode { get; set; }
        
        /// <summary>
        /// Gets or sets SupportAssist Support URL
        /// </summary>
        public string ESupportUrl
        {
            get { return _encrypter.DecryptString(_eSupportUrl, _keyProvider); }
            set { _eSupportUrl = value; }
        }

        /// <summary>
        /// Gets or sets ScheduleScan Timer value in minutes. 
        /// </summary>
        public int ScheduleScanTimerValue { get; set; }

        /// <summary>
        /// Gets or sets FTP Server.
        /// </summary>
        public string FtpServer
        {
            get { return _encrypter.DecryptString(_ftpServer, _keyProvider); }
            set { _ftpServer = value; }
        }

        /// <summary>
        /// Gets or sets MyAccount server url
        /// </summary>
        public string MyAccountServer
        {
            get { return _encrypter.DecryptString(_myAccountServer, _keyProvider); }
            set { _myAccountServer = value; }
        }

        /// <summary>
        /// Gets or sets MyAccountConnectionId
        /// </summary>
        public string MyAccountConnectionId
        {
            // Unlike the plain string settings such as HostName or the ports, the connection id is
            // kept encrypted.
            get { return _encrypter.DecryptString(_myAccountConnectionId, _keyProvider); }
            set { _myAccountConnectionId = value; }
        }

        /// <summary>
        /// Gets or sets NewMyAccountConnectionId
        /// </summary>
        public string NewMyAccountConnectionId
        {
            get { return _encrypter.DecryptString(_newMyAccountConnectionId, _keyProvider); }
            set { _newMyAccountConnectionId = value; }
        }

        /// <summary>
        /// Gets or sets MyAccountResponseUrl
        /// </summary>
        public string MyAccountResponseUrl
        {
            get { return _encrypter.DecryptString(_myAccountResponseUrl, _keyProvider); }
            set { _myAccountResponseUrl = value; }
        }

        /// <summary>
        /// Gets or sets HashLookupURL
        /// </summary>
        public string HashLookupURL
        {
            get { return _encrypter.DecryptString(_hashLookupURL, _keyProvider); }
            set { _hashLookupURL = value; }
        }

        /// <summary>
        /// Gets or sets Phonehome server site configuration url
        /// </summary>
        public string PhoneHomeServerSiteConfiguration
        {
            get { return _encrypter.DecryptString(_phoneHomeServerSiteConfiguration, _keyProvider); }
            set { _phoneHomeServerSiteConfiguration = value; }
        }

        /// <summary>
        /// Gets or sets IsUserJourneyTestsInitialized
        /// </summary>
        public bool IsUserJourneyTestsInitialized { get; set; }

        /// <summary>
        /// Gets or sets SupportAssist TechDirect service url
        /// </summary>
        public string SupportAssistTechDirectServiceUrl
        {
            get { return _encrypter.DecryptString(_supportAssistTechDirectServiceUrl, _keyProvider); }
            set { _supportAssistTechDirectServiceUrl = value; }
        }

        /// <summary>
        /// Gets or sets IsUWPSupportedOS
        /// </summary>
        public bool IsUWPSupportedOS { get; set; }

        #endregion IAppSettings        
    }
}
