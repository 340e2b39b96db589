/*
 * Pairs each persisted entity type with an empty repository interface and a class that only hands
 * its UnitOfWork to the generic Repository base. Every read and write therefore runs through that
 * base. Get converts the int id to the mapped key type, GetAll and Find materialise lists, and
 * Add, AddRange, Remove and RemoveRange pass entities to the unit of work's session. No pair adds
 * a member, so a query specific to one table is written by the caller as a Find predicate. A
 * repository built once keeps working across transactions, because it reads the session at each
 * call.
 */
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;

namespace Torritix.Services.SupportAssist.Persistence.Repositories
{
    // One repository per table, each over the unit of work's current session (see Repository<TEntity>).
    public interface IAppSettingsRepository : IRepository<AppSettings> { }
    /// <summary>
    /// AppSettings goes through the base Get, which converts the int id to the identifier type
    /// NHibernate maps. With a long key, Get(5) asks for 5L; with a string key it asks for "5";
    /// with an int key, 5 passes unchanged.
    /// </summary>
    public class AppSettingsRepository : Repository<AppSettings>, IAppSettingsRepository { public AppSettingsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAlertDetailsRepository : IRepository<AlertDetails> { }
    /// <summary>
    /// Get on AlertDetails, as on every table here, uses Session.Get, so an id with no row yields
    /// null rather than a proxy or an exception.
    /// </summary>
    public class AlertDetailsRepository : Repository<AlertDetails>, IAlertDetailsRepository { public AlertDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IBatchDetailsRepository : IRepository<BatchDetails> { }
    /// <summary>
    /// GetAll on BatchDetails loads the whole table into a new list at each call. An empty table
    /// gives an empty list, never null, and two calls give two separate lists.
    /// </summary>
    public class BatchDetailsRepository : Repository<BatchDetails>, IBatchDetailsRepository { public BatchDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ICaseDetailsRepository : IRepository<CaseDetails> { }
    /// <summary>
    /// Find on CaseDetails takes an expression tree, so NHibernate's LINQ provider turns the
    /// predicate into the query itself instead of filtering loaded rows in memory. The result is
    /// listed at once, so enumerating it again runs no second query.
    /// </summary>
    public class CaseDetailsRepository : Repository<CaseDetails>, ICaseDetailsRepository { public CaseDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IContactDetailsRepository : IRepository<ContactDetails> { }
    /// <summary>
    /// Passing a null predicate to Find on ContactDetails ends in Queryable.Where, which throws
    /// ArgumentNullException; use GetAll to read every row.
    /// </summary>
    public class ContactDetailsRepository : Repository<ContactDetails>, IContactDetailsRepository { public ContactDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDeviceDetailsRepository : IRepository<DeviceDetails> { }
    /// <summary>
    /// Add on DeviceDetails hands the entity to Session.Save of whatever session the unit of work
    /// holds when the call is made.
    /// </summary>
    public class DeviceDetailsRepository : Repository<DeviceDetails>, IDeviceDetailsRepository { public DeviceDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IFileUploadDetailsRepository : IRepository<FileUploadDetails> { }
    /// <summary>
    /// AddRange on FileUploadDetails saves the entities one at a time in the order given. If a save
    /// throws, the entities before it stay in the session, so undoing them is left to the unit of
    /// work's Rollback. A null sequence throws NullReferenceException from the foreach.
    /// </summary>
    public class FileUploadDetailsRepository : Repository<FileUploadDetails>, IFileUploadDetailsRepository { public FileUploadDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IInstallDetailsRepository : IRepository<InstallDetails> { }
    /// <summary>
    /// Remove on InstallDetails needs the entity instance for Session.Delete, not its id, so the
    /// row is first read with Get or Find.
    /// </summary>
    public class InstallDetailsRepository : Repository<InstallDetails>, IInstallDetailsRepository { public InstallDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IMyAccountDetailsRepository : IRepository<MyAccountDetails> { }
    /// <summary>
    /// RemoveRange on MyAccountDetails copies the sequence with ToList before deleting, so a lazy
    /// query or a live collection passed in is read once and cannot change under the loop. An empty
    /// sequence deletes nothing.
    /// </summary>
    public class MyAccountDetailsRepository : Repository<MyAccountDetails>, IMyAccountDetailsRepository { public MyAccountDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPreferencesRepository : IRepository<Preferences> { }
    /// <summary>
    /// The constructor, like every one in this file, takes the concrete UnitOfWork class and keeps
    /// only it, so a PreferencesRepository cannot be built over another unit-of-work type.
    /// </summary>
    public class PreferencesRepository : Repository<Preferences>, IPreferencesRepository { public PreferencesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IProxySettingsRepository : IRepository<ProxySettings> { }
    /// <summary>
    /// Get on ProxySettings reads the class metadata from the session factory before loading, so
    /// the ProxySettings type has to be mapped there for Get to learn its identifier type.
    /// </summary>
    public class ProxySettingsRepository : Repository<ProxySettings>, IProxySettingsRepository { public ProxySettingsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IShippingDetailsRepository : IRepository<ShippingDetails> { }
    /// <summary>
    /// ShippingDetails gets nothing beyond the base members. A filter, such as a lookup by one
    /// column, is written at the call as Find(s =&gt; ...) and becomes part of the query.
    /// </summary>
    public class ShippingDetailsRepository : Repository<ShippingDetails>, IShippingDetailsRepository { public ShippingDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IWarrantyDetailsRepository : IRepository<WarrantyDetails> { }
    public class WarrantyDetailsRepository : Repository<WarrantyDetails>, IWarrantyDetailsRepository { public WarrantyDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IWarrantyListRepository : IRepository<WarrantyList> { }
    /// <summary>
    /// WarrantyList has a repository of its own. Reading it through GetAll and then filtering in
    /// memory loads every row, whereas Find filters within the query.
    /// </summary>
    public class WarrantyListRepository : Repository<WarrantyList>, IWarrantyListRepository { public WarrantyListRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IWarrentyFeatureMappingRepository : IRepository<WarrantyFeatureMappingEntity> { }
    /// <summary>
    /// The interface and class names spell Warrenty while the entity is
    /// WarrantyFeatureMappingEntity; a search for this table's repository has to use the names as
    /// they stand.
    /// </summary>
    public class WarrentyFeatureMappingRepository : Repository<WarrantyFeatureMappingEntity>, IWarrentyFeatureMappingRepository { public WarrentyFeatureMappingRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IErrorCodeInformationRepository : IRepository<ErrorCodeInformation> { }
    public class ErrorCodeInformationRepository : Repository<ErrorCodeInformation>, IErrorCodeInformationRepository { public ErrorCodeInformationRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IFeatureMappingRepository : IRepository<FeatureMappingEntity> { }
    /// <summary>
    /// FeatureMappingEntity, like BehaviourMappingEntity below, carries the Entity suffix in its
    /// type name, which the repository names drop.
    /// </summary>
    public class FeatureMappingRepository : Repository<FeatureMappingEntity>, IFeatureMappingRepository { public FeatureMappingRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IBehaviourMappingRepository : IRepository<BehaviourMappingEntity> { }
    public class BehaviourMappingRepository : Repository<BehaviourMappingEntity>, IBehaviourMappingRepository { public BehaviourMappingRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IConstantsRepository : IRepository<Constants> { }
    public class ConstantsRepository : Repository<Constants>, IConstantsRepository { public ConstantsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ITorritixConnectAndToolkitDetailsRepository : IRepository<TorritixConnectDetails> { }
    /// <summary>
    /// The repository name says ConnectAndToolkit, but its table type is TorritixConnectDetails,
    /// the type that every Get, Find, Add and Remove of this pair works on.
    /// </summary>
    public class TorritixConnectAndToolkitDetailsRepository : Repository<TorritixConnectDetails>, ITorritixConnectAndToolkitDetailsRepository { public TorritixConnectAndToolkitDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPrepDetailsRepository : IRepository<PrepDetails> { }
    public class PrepDetailsRepository : Repository<PrepDetails>, IPrepDetailsRepository { public PrepDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDriverDetailsRepository : IRepository<DriverDetails> { }
    public class DriverDetailsRepository : Repository<DriverDetails>, IDriverDetailsRepository { public DriverDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IUpdateDependencyDetailsRepository : IRepository<UpdateDependencyDetails> { }
    /// <summary>
    /// Add on UpdateDependencyDetails goes straight to Session.Save; the base makes no check for an
    /// entity already added or already present in the table.
    /// </summary>
    public class UpdateDependencyDetailsRepository : Repository<UpdateDependencyDetails>, IUpdateDependencyDetailsRepository { public UpdateDependencyDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDriverScanDetailsRepository : IRepository<DriverScanDetails> { }
    public class DriverScanDetailsRepository : Repository<DriverScanDetails>, IDriverScanDetailsRepository { public DriverScanDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDriverInstallDetailsRepository : IRepository<DriverInstallDetails> { }
    /// <summary>
    /// DriverInstallDetails and DriverScanDetails are separate entity types with separate
    /// repositories, and each repository sees only its own type through TEntity.
    /// </summary>
    public class DriverInstallDetailsRepository : Repository<DriverInstallDetails>, IDriverInstallDetailsRepository { public DriverInstallDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ICheckSumDetailsRepository : IRepository<CheckSumDetails> { }
    public class CheckSumDetailsRepository : Repository<CheckSumDetails>, ICheckSumDetailsRepository { public CheckSumDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IRestorePointRepository : IRepository<RestorePoint> { }
    public class RestorePointRepository : Repository<RestorePoint>, IRestorePointRepository { public RestorePointRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IGreyListRepository : IRepository<GreyList> { }
    public class GreyListRepository : Repository<GreyList>, IGreyListRepository { public GreyListRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ICleanFileRepository : IRepository<CleanFile> { }
    /// <summary>
    /// Remove on a CleanFile passes only that entity to Session.Delete; whatever happens to any
    /// associated rows is decided by the NHibernate mapping, not by this class.
    /// </summary>
    public class CleanFileRepository : Repository<CleanFile>, ICleanFileRepository { public CleanFileRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ICleanFileDetailsRepository : IRepository<CleanFileDetails> { }
    public class CleanFileDetailsRepository : Repository<CleanFileDetails>, ICleanFileDetailsRepository { public CleanFileDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ITunePerformanceRepository : IRepository<TunePerformance> { }
    public class TunePerformanceRepository : Repository<TunePerformance>, ITunePerformanceRepository { public TunePerformanceRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ITunePerformanceDetailsRepository : IRepository<TunePerformanceDetails> { }
    public class TunePerformanceDetailsRepository : Repository<TunePerformanceDetails>, ITunePerformanceDetailsRepository { public TunePerformanceDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IOptimizeNetworkRepository : IRepository<OptimizeNetwork> { }
    public class OptimizeNetworkRepository : Repository<OptimizeNetwork>, IOptimizeNetworkRepository { public OptimizeNetworkRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IOptimizeNetworkDetailsRepository : IRepository<OptimizeNetworkDetails> { }
    public class OptimizeNetworkDetailsRepository : Repository<OptimizeNetworkDetails>, IOptimizeNetworkDetailsRepository { public OptimizeNetworkDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAntiVirusRepository : IRepository<AntiVirus> { }
    public class AntiVirusRepository : Repository<AntiVirus>, IAntiVirusRepository { public AntiVirusRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAntiVirusDetailsRepository : IRepository<AntiVirusDetails> { }
    public class AntiVirusDetailsRepository : Repository<AntiVirusDetails>, IAntiVirusDetailsRepository { public AntiVirusDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDIYNetworkRepository : IRepository<DIYNetwork> { }
    public class DIYNetworkRepository : Repository<DIYNetwork>, IDIYNetworkRepository { public DIYNetworkRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IHashDbDetailsRepository : IRepository<HashDbDetails> { }
    /// <summary>
    /// Get takes an int, so on a long key an id above int.MaxValue cannot be requested through Get
    /// and must be found with Find instead.
    /// </summary>
    public class HashDbDetailsRepository : Repository<HashDbDetails>, IHashDbDetailsRepository { public HashDbDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IConfigurationDetailsRepository : IRepository<ConfigurationDetails> { }
    public class ConfigurationDetailsRepository : Repository<ConfigurationDetails>, IConfigurationDetailsRepository { public ConfigurationDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IFailureUploadsRepository : IRepository<FailureUploads> { }
    public class FailureUploadsRepository : Repository<FailureUploads>, IFailureUploadsRepository { public FailureUploadsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IScheduleScanDetailsRepository : IRepository<ScheduleScanDetails> { }
    public class ScheduleScanDetailsRepository : Repository<ScheduleScanDetails>, IScheduleScanDetailsRepository { public ScheduleScanDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface INotificationsRepository : IRepository<Notification> { }
    /// <summary>
    /// The repository is named in the plural but its entity type is Notification; NotificationQueue
    /// has its own pair just below.
    /// </summary>
    public class NotificationsRepository : Repository<Notification>, INotificationsRepository { public NotificationsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface INotificationQueueRepository : IRepository<NotificationQueue> { }
    public class NotificationQueueRepository : Repository<NotificationQueue>, INotificationQueueRepository { public NotificationQueueRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IBSoDDetailsRepository : IRepository<BSoDDetails> { }
    public class BSoDDetailsRepository : Repository<BSoDDetails>, IBSoDDetailsRepository { public BSoDDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDiagHistoryDetailsRepository : IRepository<DiagHistoryDetails> { }
    public class DiagHistoryDetailsRepository : Repository<DiagHistoryDetails>, IDiagHistoryDetailsRepository { public DiagHistoryDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDiagHistoriesRepository : IRepository<DiagHistories> { }
    /// <summary>
    /// DiagHistories and DiagHistoryDetails are distinct entity types with distinct repositories,
    /// and nothing in this file links the two.
    /// </summary>
    public class DiagHistoriesRepository : Repository<DiagHistories>, IDiagHistoriesRepository { public DiagHistoriesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAppCrashBsodDetailsRepository : IRepository<AppCrashBsodDetails> { }
    public class AppCrashBsodDetailsRepository : Repository<AppCrashBsodDetails>, IAppCrashBsodDetailsRepository { public AppCrashBsodDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAppCrashDetailsRepository : IRepository<AppCrashDetails> { }
    public class AppCrashDetailsRepository : Repository<AppCrashDetails>, IAppCrashDetailsRepository { public AppCrashDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAppCrashEventDetailsRepository : IRepository<AppCrashEventDetails> { }
    public class AppCrashEventDetailsRepository : Repository<AppCrashEventDetails>, IAppCrashEventDetailsRepository { public AppCrashEventDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAppCrashTroubleshootingStepsRepository : IRepository<AppCrashTroubleshootingSteps> { }
    /// <summary>
    /// A Find over AppCrashTroubleshootingSteps returns rows in whatever order the query yields,
    /// because the base applies no ordering; sort the list if order matters.
    /// </summary>
    public class AppCrashTroubleshootingStepsRepository : Repository<AppCrashTroubleshootingSteps>, IAppCrashTroubleshootingStepsRepository { public AppCrashTroubleshootingStepsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPcdrScanRepository : IRepository<PcdrScan> { }
    public class PcdrScanRepository : Repository<PcdrScan>, IPcdrScanRepository { public PcdrScanRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPcdrScanDetailsRepository : IRepository<PcdrScanDetails> { }
    public class PcdrScanDetailsRepository : Repository<PcdrScanDetails>, IPcdrScanDetailsRepository { public PcdrScanDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPcdrScanSoftwareDetailsRepository : IRepository<PcdrScanSoftwareDetails> { }
    public class PcdrScanSoftwareDetailsRepository : Repository<PcdrScanSoftwareDetails>, IPcdrScanSoftwareDetailsRepository { public PcdrScanSoftwareDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPcdrScanHardwareDetailsRepository : IRepository<PcdrScanHardwareDetails> { }
    public class PcdrScanHardwareDetailsRepository : Repository<PcdrScanHardwareDetails>, IPcdrScanHardwareDetailsRepository { public PcdrScanHardwareDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IPcdrScanHardwareTestsDetailsRepository : IRepository<PcdrScanHardwareTestsDetails> { }
    /// <summary>
    /// GetAll has no paging or limit, so every PcdrScanHardwareTestsDetails row is loaded on each
    /// call. Find also narrows only by predicate and offers no Take.
    /// </summary>
    public class PcdrScanHardwareTestsDetailsRepository : Repository<PcdrScanHardwareTestsDetails>, IPcdrScanHardwareTestsDetailsRepository { public PcdrScanHardwareTestsDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISystemChangesRepository : IRepository<SystemChanges> { }
    public class SystemChangesRepository : Repository<SystemChanges>, ISystemChangesRepository { public SystemChangesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISystemProgramServiceChangeRepository : IRepository<SystemProgramServiceChange> { }
    public class SystemProgramServiceChangeRepository : Repository<SystemProgramServiceChange>, ISystemProgramServiceChangeRepository { public SystemProgramServiceChangeRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISystemSoftwareChangesRepository : IRepository<SystemSoftwareChanges> { }
    public class SystemSoftwareChangesRepository : Repository<SystemSoftwareChanges>, ISystemSoftwareChangesRepository { public SystemSoftwareChangesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISystemSoftwarePropertyChangesRepository : IRepository<SystemSoftwarePropertyChanges> { }
    /// <summary>
    /// AddRange accepts any IEnumerable, and unlike RemoveRange it does not copy it first, so a
    /// lazy LINQ sequence is enumerated inside the loop while the entities are saved.
    /// </summary>
    public class SystemSoftwarePropertyChangesRepository : Repository<SystemSoftwarePropertyChanges>, ISystemSoftwarePropertyChangesRepository { public SystemSoftwarePropertyChangesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISystemHardwareChangesRepository : IRepository<SystemHardwareChanges> { }
    public class SystemHardwareChangesRepository : Repository<SystemHardwareChanges>, ISystemHardwareChangesRepository { public SystemHardwareChangesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISystemHardwarePropertyChangesRepository : IRepository<SystemHardwarePropertyChanges> { }
    public class SystemHardwarePropertyChangesRepository : Repository<SystemHardwarePropertyChanges>, ISystemHardwarePropertyChangesRepository { public SystemHardwarePropertyChangesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ITakeOverNotificationRepository : IRepository<TakeOverNotification> { }
    public class TakeOverNotificationRepository : Repository<TakeOverNotification>, ITakeOverNotificationRepository { public TakeOverNotificationRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDDVPerfSettingsRepository : IRepository<DDVPerfSettings> { }
    public class DDVPerfSettingsRepository : Repository<DDVPerfSettings>, IDDVPerfSettingsRepository { public DDVPerfSettingsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IOutOfPlanDetailsRepository : IRepository<OutOfPlanDetails> { }
    /// <summary>
    /// Remove and RemoveRange on OutOfPlanDetails only pass entities to Session.Delete; the
    /// repository itself neither flushes nor commits.
    /// </summary>
    public class OutOfPlanDetailsRepository : Repository<OutOfPlanDetails>, IOutOfPlanDetailsRepository { public OutOfPlanDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IRegionDetailsRepository : IRepository<RegionDetails> { }
    public class RegionDetailsRepository : Repository<RegionDetails>, IRegionDetailsRepository { public RegionDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ICommodityDetailsRepository : IRepository<CommodityDetails> { }
    public class CommodityDetailsRepository : Repository<CommodityDetails>, ICommodityDetailsRepository { public CommodityDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IModelDetailsRepository : IRepository<ModelDetails> { }
    public class ModelDetailsRepository : Repository<ModelDetails>, IModelDetailsRepository { public ModelDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAppSettingsExtensionRepository : IRepository<AppSettingsExtension> { }
    /// <summary>
    /// AppSettingsExtension has a pair apart from AppSettings. Each base query covers one entity
    /// type, so reading both takes two repositories and two queries.
    /// </summary>
    public class AppSettingsExtensionRepository : Repository<AppSettingsExtension>, IAppSettingsExtensionRepository { public AppSettingsExtensionRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISupportAssistFeatureSettingsRepository : IRepository<SupportAssistFeatureSettings> { }
    public class SupportAssistFeatureSettingsRepository : Repository<SupportAssistFeatureSettings>, ISupportAssistFeatureSettingsRepository { public SupportAssistFeatureSettingsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface ISupportAssistFeatureCollectionRepository : IRepository<SupportAssistFeatureCollection> { }
    public class SupportAssistFeatureCollectionRepository : Repository<SupportAssistFeatureCollection>, ISupportAssistFeatureCollectionRepository { public SupportAssistFeatureCollectionRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IExclusiveEntitlementDetailsRepository : IRepository<ExclusiveEntitlementDetails> { }
    public class ExclusiveEntitlementDetailsRepository : Repository<ExclusiveEntitlementDetails>, IExclusiveEntitlementDetailsRepository { public ExclusiveEntitlementDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDataMigrationSettingsRepository : IRepository<DataMigrationSettings> { }
    /// <summary>
    /// Two repositories given the same UnitOfWork read and write through the same session, so their
    /// changes fall within the same transaction of that unit of work.
    /// </summary>
    public class DataMigrationSettingsRepository : Repository<DataMigrationSettings>, IDataMigrationSettingsRepository { public DataMigrationSettingsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDataMigrationCommonFilesRepository : IRepository<DataMigrationCommonFiles> { }
    public class DataMigrationCommonFilesRepository : Repository<DataMigrationCommonFiles>, IDataMigrationCommonFilesRepository { public DataMigrationCommonFilesRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IDataMigrationRepository : IRepository<DataMigration> { }
    public class DataMigrationRepository : Repository<DataMigration>, IDataMigrationRepository { public DataMigrationRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
    public interface IAssetDetailsRepository : IRepository<AssetDetails> { }
    /// <summary>
    /// A new table gets a repository the way every pair here does: an empty interface over
    /// IRepository of its entity, and a class that passes the UnitOfWork to the base.
    /// </summary>
    public class AssetDetailsRepository : Repository<AssetDetails>, IAssetDetailsRepository { public AssetDetailsRepository(UnitOfWork unitOfWork) : base(unitOfWork) { } }
}
