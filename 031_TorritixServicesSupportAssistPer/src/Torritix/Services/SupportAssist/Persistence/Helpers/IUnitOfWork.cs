using Torritix.Services.SupportAssist.Persistence.Repositories;

namespace Torritix.Services.SupportAssist.Persistence.Helpers
{
    /// <summary>
    /// Provides APIs for accessing the data exposed by all the repositories.
    /// Manages the underlying context and transactions.
    /// </summary>
    public interface IUnitOfWork
    {
        #region Methods...
        /// <summary>
        /// Opens a new database transaction.
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// Commits the database transaction.
        /// </summary>
        void Complete();

        /// <summary>
        /// Rollback the database transaction.
        /// </summary>
        void Rollback();

        /// <summary>
        /// Creates a new unit of work with a new database session.
        /// </summary>
        void CreateNewDBUnitOfWork();

        #endregion

        /// <summary>
        /// AppSettings Repository
        /// </summary>
        IAppSettingsRepository AppSettings { get; }

        /// <summary>
        /// AlertDetails Repository
        /// </summary>
        IAlertDetailsRepository AlertDetails { get; }

        /// <summary>
        /// BatchDetails Repository
        /// </summary>
        IBatchDetailsRepository BatchDetails { get; }

        /// <summary>
        /// CaseDetails Repository
        /// </summary>
        ICaseDetailsRepository CaseDetails { get; }

        /// <summary>
        /// ContactDetails Repository
        /// </summary>
        IContactDetailsRepository ContactDetails { get; }

        /// <summary>
        /// DeviceDetails Repository
        /// </summary>
        IDeviceDetailsRepository DeviceDetails { get; }

        /// <summary>
        /// FileUploadDetails Repository
        /// </summary>
        IFileUploadDetailsRepository FileUpload { get; }

        /// <summary>
        /// InstallDetails Repository
        /// </summary>
        IInstallDetailsRepository InstallDetails { get; }

        /// <summary>
        /// MyAccountDetails Repository
        /// </summary>
        IMyAccountDetailsRepository MyAccount { get; }

        /// <summary>
        /// Preferences Repository
        /// </summary>
        IPreferencesRepository Preferences { get; }

        /// <summary>
        /// Proxy Settings Repository
        /// </summary>
        IProxySettingsRepository ProxySettings { get; }

        /// <summary>
        /// ShippingDetails Repository
        /// </summary>
        IShippingDetailsRepository ShippingDetails { get; }

        /// <summary>
        /// WarrantyDetails Repository
        /// </summary>
        IWarrantyDetailsRepository WarrantyDetails { get; }

        /// <summary>
        /// WarrantyList Repository
        /// </summary>
        IWarrantyListRepository WarrantyList { get; }

        /// <summary>
        /// WarrantyFeatureMappingEntity Repository
        /// </summary>
        IWarrentyFeatureMappingRepository WarrantyFeatureMappingEntity { get; }

        /// <summary>
        /// ErrorCodeInformation Repository
        /// </summary>
        IErrorCodeInformationRepository ErrorCodeInformation { get; }

        /// <summary>
        /// FeatureMapping Repository 
        /// </summary>
        IFeatureMappingRepository FeatureMappingEntity { get; }

        /// <summary>
        /// object for BehaviourMappingEntity class
        /// </summary>
        IBehaviourMappingRepository BehaviourMappingEntity { get; }

        /// <summary>
        ///  object for Constants entity
        /// </summary>
        IConstantsRepository ConstantsEntity { get; }

        /// <summary>
        /// Torritix Connect and Toolkit Session details 
        /// </summary>
        ITorritixConnectAndToolkitDetailsRepository TorritixConnectSessionDetails { get; }

        /// <summary>
        /// PrepDetails Repository
        /// </summary>
        IPrepDetailsRepository PrepDetails { get; }

        /// <summary>
        /// Driver Details Repository
        /// </summary>
        IDriverDetailsRepository DriverDetails { get; }

        /// <summary>
        /// Update dependency details repository
        /// </summary>
        IUpdateDependencyDetailsRepository UpdateDependencyDetails { get; }

        /// <summary>
        /// Driver Scan details repository
        /// </summary>
        IDriverScanDetailsRepository DriverScanDetails { get; }

        /// <summary>
        /// Driver Install Details Repository
        /// </summary>
        IDriverInstallDetailsRepository DriverInstallDetails { get; }

        /// <summary>
        /// CheckSumDetails Repository
        /// </summary>
        ICheckSumDetailsRepository CheckSumDetails { get; }
        /// <summary>
        /// RestoreSnapshot Repository
        /// </summary>
        IRestorePointRepository RestorePoint { get; }
        /// <summary>
        /// GreyList Repository 
        /// </summary>
        IGreyListRepository GreyListRepository { get; }
        /// <summary>
        /// clean file repository
        /// </summary>
        ICleanFileRepository CleanFile { get; }
        /// <summary>
        /// clean file details repository
        /// </summary>
        ICleanFileDetailsRepository CleanFileDetails { get; }
        /// <summary>
        /// Tune performance repository
        /// </summary>
        ITunePerformanceRepository TunePerformance { get; }
        /// <summary>
        /// Tune performance details repository
        /// </summary>
        ITunePerformanceDetailsRepository TunePerformanceDetails { get; }
        /// <summary>
        /// Optimize network repository
        /// </summary>
        IOptimizeNetworkRepository OptimizeNetwork { get; }
        /// <summary>
        /// Optimize network details repository
        /// </summary>
        IOptimizeNetworkDetailsRepository OptimizeNetworkDetails { get; }

        /// <summary>
        /// AntiVirus repository
        /// </summary>
        IAntiVirusRepository AntiVirus { get; }

        /// <summary>
        /// AntiVirus details repository
        /// </summary>
        IAntiVirusDetailsRepository AntiVirusDetails { get; }

        /// <summary>
        /// DIY Network Repository
        /// </summary>
        IDIYNetworkRepository DIYNetwork { get; }
        /// <summary>
        /// _hashDbDetails Repository
        /// </summary>
        IHashDbDetailsRepository HashDbDetails { get; }
        /// <summary>
        /// _configurationDetails Repository
        /// </summary>
        IConfigurationDetailsRepository ConfigurationDetails { get; }
        /// <summary>
        /// FailureUploads Repository
        /// </summary>
        IFailureUploadsRepository FailureUploads { get; }

        /// <summary>
        /// ScheduleScanDetails Repository
        /// </summary>
        IScheduleScanDetailsRepository ScheduleScanDetails { get; }

        /// <summary>
        /// NotificationsEntity Repository
        /// </summary>
        INotificationsRepository Notifications { get; }

        /// <summary>
        /// Notifications Queue Repository
        /// </summary>
        INotificationQueueRepository NotificationQueue { get; }
        /// <summary>
        /// BSoDDetails Repository
        /// </summary>
        IBSoDDetailsRepository BsoDDetails { get; }

        /// <summary>
        /// Diagnostic History Details Repository
        /// </summary>
        IDiagHistoryDetailsRepository DiagHistoryDetails { get; }

        /// <summary>
        /// Diagnostic History Repository
        /// </summary>
        IDiagHistoriesRepository DiagHistories { get; }

        /// <summary>
        /// App Crash/BSoD collection details
        /// </summary>
        IAppCrashBsodDetailsRepository AppCrashBsodDetails { get; }

        /// <summary>
        /// App Crash/BSoD collection details
        /// </summary>
        IAppCrashDetailsRepository AppCrashDetails { get; }

        /// <summary>
        /// App Crash/BSoD collection details
        /// </summary>
        IAppCrashEventDetailsRepository AppCrashEventDetails { get; }

        /// <summary>
        /// App Crash/BSoD collection details
        /// </summary>
        IAppCrashTroubleshootingStepsRepository AppCrashTroubleshootingSteps { get; }

        /// <summary>
        /// SystemScan Repository
        /// </summary>
        IPcdrScanRepository PcdrScan { get; }

        /// <summary>
        /// SystemScanDetails Repository
        /// </summary>
        IPcdrScanDetailsRepository PcdrScanDetails { get; }

        /// <summary>
        /// SystemScanSoftwareDetails Repository
        /// </summary>
        IPcdrScanSoftwareDetailsRepository PcdrScanSoftwareDetails { get; }

        /// <summary>
        /// SystemScanHardwareDetails Repository
        /// </summary>
        IPcdrScanHardwareDetailsRepository PcdrScanHardwareDetails { get; }

        /// <summary>
        /// PcdrScanHardwareTestsDetails Repository
        /// </summary>
        IPcdrScanHardwareTestsDetailsRepository PcdrScanHardwareTestsDetails { get; }

        /// <summary>
        /// SystemChangesRepository 
        /// </summary>
        ISystemChangesRepository SystemChanges { get; }

        /// <summary>
        /// ProgramServiceChangeRepository
        /// </summary>
        ISystemProgramServiceChangeRepository SystemProgramServiceChange { get; }

        /// <summary>
        /// SystemSoftwareChangesRepository 
        /// </summary>
        ISystemSoftwareChangesRepository SystemSoftwareChanges { get; }

        /// <summary>
        /// SystemSoftwarePropertyChanges Repository
        /// </summary>
        ISystemSoftwarePropertyChangesRepository SystemSoftwarePropertyChanges { get; }

        /// <summary>
        /// SystemHardwareChangesRepository
        /// </summary>
        ISystemHardwareChangesRepository SystemHardwareChanges { get; }

        /// <summary>
        /// SystemHardwarePropertyChanges Repository
        /// </summary>
        ISystemHardwarePropertyChangesRepository SystemHardwarePropertyChanges { get; }

        /// <summary>
        /// TakeOverNotification Repository
        /// </summary>
        ITakeOverNotificationRepository TakeOverNotification { get; }

        /// <summary>
        /// DDVPerfSettings Repository
        /// </summary>
        IDDVPerfSettingsRepository DDVPerfSettings { get; }

        /// <summary>
        /// Region Details Repository
        /// </summary>
        IRegionDetailsRepository RegionDetails { get; }

        /// <summary>
        /// Commodity Details Repository
        /// </summary>
        ICommodityDetailsRepository CommodityDetails { get; }

        /// <summary>
        /// Model Details Repository
        /// </summary>
        IModelDetailsRepository ModelDetails { get; }

        /// <summary>
        /// Out Of Plan Details Repository
        /// </summary>
        IOutOfPlanDetailsRepository OutOfPlanDetails { get; }
        /// <summary>
        /// SupportAssistFeatureSettings Repository
        /// </summary>
        ISupportAssistFeatureSettingsRepository SupportAssistFeatureSettings { get; }

        /// <summary>
        /// SupportAssistFeatureCollection Repository
        /// </summary>
        ISupportAssistFeatureCollectionRepository SupportAssistFeatureCollection { get; }

        /// <summary>
        /// ExclusiveEntitlement Repository
        /// </summary>
        IExclusiveEntitlementDetailsRepository ExclusiveEntitlementDetails { get; }

        /// <summary>
        /// Data migration repository 
        /// </summary>
        IDataMigrationSettingsRepository DataMigrationSettings { get; }

        /// <summary>
        /// Data migration common account files repository 
        /// </summary>
        IDataMigrationCommonFilesRepository DataMigrationCommonFiles { get; }

        /// <summary>
        /// Data migration repository 
        /// </summary>
        IDataMigrationRepository DataMigration { get; }

        /// <summary>
        /// AppSettingsExtension Repository
        /// </summary>
        IAppSettingsExtensionRepository AppSettingsExtension { get; }
        /// <summary>
        /// AssetDetails Repository
        /// </summary>
        IAssetDetailsRepository AssetDetails { get; }
        
    }
}
