/*
 * Gives the program its SQLite data access. A static constructor builds one shared NHibernate
 * session factory from the fluent mappings, creating or updating the database schema along the
 * way. Each instance creates a fixed set of repositories and passes itself to every one of them.
 * Callers wrap writes in BeginTransaction and then Complete or Rollback: BeginTransaction waits on
 * a gate owned by the instance, then opens a new session and transaction, and either ending call
 * disposes that session and reopens the gate. A session exists only between these calls, and the
 * gate reopens once per begin, so on each instance the calls must come in pairs.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using FluentNHibernate.Cfg.Db;
using FluentNHibernate.Cfg;
using NHibernate;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using Configuration = NHibernate.Cfg.Configuration;


namespace Torritix.Services.SupportAssist.Persistence.Helpers
{
    using NHibernate.Engine;

    /// <summary>
    /// Certain queries and commands have to contact to the database, it could be thought of as a process inside the domain.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Current NHibernate session used for data access, opened when a transaction begins.
        /// </summary>
        public ISession Session { get; private set; }

        /// <summary>
        /// Get DB File path
        /// </summary>
        private static readonly string DbFile = null;

        /// <summary>
        /// NHibernate ISessionFactory is thread safe singleton object. It provides convenient way to create new objects of type ISession necessary for data access.
        /// </summary>
        private static readonly ISessionFactory SessionFactory = null;

        /// <summary>
        /// Get the current transaction
        /// </summary>
        private ITransaction _transaction;

        /// <summary>
        /// Logger for Persistence library
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UnitOfWork), string.Empty);

        /// <summary>
        /// Allows only one transaction at a time
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(true);

        /// <summary>
        /// Indicates whether no transaction has been started yet
        /// </summary>
        private volatile bool _isFirstTransaction = true;

        /// <summary>
        /// Static constructor to create NHibernate SessionFactory.
        /// </summary>
        static UnitOfWork()
        {
            // The path is read once per process. BuildSchema later checks this same field to
            // choose between creating and updating the schema, so it must be set before the
            // factory is built.
            DbFile = ApplicationConfiguration.AppSettings.DatabasePath;
            // Any failure is caught, so the type still initializes. SessionFactory then stays
            // null, and every later BeginTransaction fails at OpenSession and ends in its catch
            // block without a session.
            try
            {
                // ExposeConfiguration makes BuildSessionFactory call BuildSchema with the finished
                // configuration, so the schema is created or updated before the factory is
                // returned. Mappings are taken from the fluent ClassMap types in the assembly that
                // declares ISupportAssistIoTEntity.
                SessionFactory = Fluently.Configure()
                                    .Database(SQLiteConfiguration.Standard.UsingFile(DbFile).Driver<MonoSqliteDriver>().Provider<MonoSqliteConnectionProvider>())
                                    .Mappings(persist => persist.FluentMappings.AddFromAssemblyOf<ISupportAssistIoTEntity>())
                                    .ExposeConfiguration(BuildSchema)
                                    .BuildSessionFactory();
            }
            catch (Exception ex)
            {
                // The whole exception, stack trace included through ToString, is written to the
                // log, and nothing is rethrown.
                Logger.Info(string.Format("An error occurred while creating DB:{0}", ex));
            }
        }

        #region Constructor

        /// <summary>
        /// Constructor to initialize all repositories and session
        /// </summary>
        public UnitOfWork()
        {
            // Repositories are built for each instance, and each one receives this instance, which
            // is where the Session opened by BeginTransaction is kept.
            InitializeRepositories();
        }

        #endregion

        /// <summary>
        /// Begin Transaction is necessary while adding new entity or updating the entity to the database to ensure that data is persisted in SQLite
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                // The event starts signaled, so the first caller passes and the event resets
                // itself. A second caller on the same instance blocks here until EndSession or the
                // catch block below calls Set, which releases exactly one waiter. Example: threads
                // A and B both call BeginTransaction; A goes on, and B waits until A calls
                // Complete or Rollback. If one instance calls BeginTransaction twice without
                // ending the first, the second call blocks indefinitely, because only those paths
                // reopen the gate.
                _autoResetEvent.WaitOne();
                if (_isFirstTransaction)
                {
                    // Only the first transaction of an instance waits 3000 ms before opening a
                    // session. The flag belongs to the instance, so each new UnitOfWork pays this
                    // delay once, and the flag is cleared only after the wait finishes.
                    Thread.Sleep(3000);
                    _isFirstTransaction = false;
                }

                // A new session is opened for every transaction and stored in Session, where the
                // repositories given this instance can reach it. EndSession disposes it again.
                Session = SessionFactory.OpenSession();
                _transaction = Session.BeginTransaction();
            }
            catch (Exception e)
            {
                // On failure the session is dropped and the gate reopened so other callers are not
                // blocked; a following Complete or Rollback then finds no session.
                Logger.Error($"Error occured while setting autoreset. {e.Message}");
                Session?.Dispose();
                Session = null;
                _autoResetEvent.Set();
            }
        }

        /// <summary>
        /// Closes the transaction's session and reopens the gate, once per BeginTransaction.
        /// </summary>
        private void EndSession()
        {
            // Session also marks whether the gate is closed. Set runs only while a session exists,
            // so a second Complete or Rollback after the first cannot release an extra waiter,
            // which would let two transactions run at once on this instance.
            if (Session != null)
            {
                // The session is disposed and cleared before the gate opens, so the next caller
                // starts with no leftover session.
                Session.Dispose();
                Session = null;
                _autoResetEvent.Set();
            }
        }

        /// <summary>
        /// Invoke Commit on the UnitOfWork instance when writing changes to the database
        /// </summary>
        public void Complete()
        {
            try
            {
                // When there is no active transaction, the commit is skipped quietly, and no
                // exception reports it.
                if (_transaction != null && _transaction.IsActive)
                {
                    _transaction.Commit();
                }
            }
            catch
            {
                // A failed commit is rolled back here and the exception passed on, so the caller
                // can tell a failed commit from a successful one.
                if (_transaction != null && _transaction.IsActive)
                {
                    _transaction.Rollback();
                }
                // A bare throw keeps the original stack trace of the failed commit.
                throw;
            }
            finally
            {
                // This runs on every path, even when the commit fails, so the session is always
                // released and the gate reopened, once: a session already ended (or never opened
                // because BeginTransaction failed and reopened the gate itself) is left alone.
                EndSession();
            }
        }

        /// <summary>
        /// Rollback the transaction to discard any changes to the database in the event of an exception in Add/Update Entity
        /// </summary>
        public void Rollback()
        {
            try
            {
                // Unlike Complete, errors from the rollback itself are logged and not rethrown.
                if (_transaction != null && _transaction.IsActive)
                {
                    _transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.Error($"Exception caught during Unit of Work Rollback {Convert.ToString(ex.StackTrace)}");
            }
            finally
            {
                // As in Complete; a Rollback after Complete finds no session and leaves the gate.
                EndSession();
            }
        }

        /// <summary>
        /// eg:- StandAlone installers
        /// </summary>
        public void CreateNewDBUnitOfWork()
        {
            // The configured path is read again here, but BuildSchema decides between create and
            // update by checking the static DbFile read in the static constructor. Both values
            // come from the same setting.
            var dbPath = ApplicationConfiguration.AppSettings.DatabasePath;
            try
            {
                // The factory built here is neither stored nor used to open sessions. The call is
                // made so that BuildSchema runs against dbPath, creating tables in a new file or
                // updating an existing one. Failures are logged at error level and not rethrown.
                Fluently.Configure()
                                   .Database(SQLiteConfiguration.Standard.UsingFile(dbPath).Driver<MonoSqliteDriver>().Provider<MonoSqliteConnectionProvider>())
                                   .Mappings(persist => persist.FluentMappings.AddFromAssemblyOf<ISupportAssistIoTEntity>())
                                   .ExposeConfiguration(BuildSchema)
                                   .BuildSessionFactory();
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while creating DB:{ex}");
            }
        }

        /// <summary>
        /// The callback given to ExposeConfiguration, which runs before the session factory exists.
        /// SchemaExport.Create(false, true) skips printing the script and runs the DDL, building
        /// every mapped table. SchemaUpdate.Execute(true, true) prints the script and applies only
        /// what is new, such as added tables or columns, to the existing file.
        /// </summary>
        private static void BuildSchema(Configuration config)
        {
            // A missing file means a fresh database, because SQLite creates the file on its first
            // connection. The check therefore has to happen here, before the factory connects.
            if (!File.Exists(DbFile))
            {
                new SchemaExport(config).Create(false, true);
            }
            else
            {
                new SchemaUpdate(config).Execute(true, true);
            }
        }

        #region Repositories
        /// <summary>
        /// The repository properties are set only in InitializeRepositories, and each keeps one
        /// fixed instance for the life of this unit of work.
        /// </summary>
        public IAppSettingsRepository AppSettings { get; private set; }

        public IAlertDetailsRepository AlertDetails { get; private set; }

        public IBatchDetailsRepository BatchDetails { get; private set; }

        public ICaseDetailsRepository CaseDetails { get; private set; }

        public IContactDetailsRepository ContactDetails { get; private set; }

        public IDeviceDetailsRepository DeviceDetails { get; private set; }

        public IFileUploadDetailsRepository FileUpload { get; private set; }

        public IInstallDetailsRepository InstallDetails { get; private set; }

        public IMyAccountDetailsRepository MyAccount { get; private set; }

        public IPreferencesRepository Preferences { get; private set; }

        public IProxySettingsRepository ProxySettings { get; private set; }

        public IShippingDetailsRepository ShippingDetails { get; private set; }

        public IWarrantyDetailsRepository WarrantyDetails { get; private set; }

        public IWarrantyListRepository WarrantyList { get; private set; }

        public IWarrentyFeatureMappingRepository WarrantyFeatureMappingEntity { get; private set; }

        public IErrorCodeInformationRepository ErrorCodeInformation { get; private set; }

        public IFeatureMappingRepository FeatureMappingEntity { get; private set; }

        public IBehaviourMappingRepository BehaviourMappingEntity { get; private set; }

        public IConstantsRepository ConstantsEntity { get; private set; }

        public ITorritixConnectAndToolkitDetailsRepository TorritixConnectSessionDetails { get; private set; }

        public IPrepDetailsRepository PrepDetails { get; private set; }

        public IDriverDetailsRepository DriverDetails { get; private set; }

        public IUpdateDependencyDetailsRepository UpdateDependencyDetails { get; private set; }

        public IDriverScanDetailsRepository DriverScanDetails { get; private set; }

        public IDriverInstallDetailsRepository DriverInstallDetails { get; private set; }

        public ICheckSumDetailsRepository CheckSumDetails { get; private set; }

        public IRestorePointRepository RestorePoint { get; private set; }

        public IGreyListRepository GreyListRepository { get; private set; }

        public ICleanFileRepository CleanFile { get; private set; }

        public ICleanFileDetailsRepository CleanFileDetails { get; private set; }

        public ITunePerformanceRepository TunePerformance { get; private set; }

        public ITunePerformanceDetailsRepository TunePerformanceDetails { get; private set; }

        public IOptimizeNetworkRepository OptimizeNetwork { get; private set; }

        public IOptimizeNetworkDetailsRepository OptimizeNetworkDetails { get; private set; }

        public IAntiVirusRepository AntiVirus { get; private set; }

        public IAntiVirusDetailsRepository AntiVirusDetails { get; private set; }

        public IDIYNetworkRepository DIYNetwork { get; private set; }

        public IHashDbDetailsRepository HashDbDetails { get; private set; }
        public IConfigurationDetailsRepository ConfigurationDetails { get; private set; }

        public IFailureUploadsRepository FailureUploads { get; private set; }

        public IScheduleScanDetailsRepository ScheduleScanDetails { get; private set; }

        public INotificationsRepository Notifications { get; private set; }

        public INotificationQueueRepository NotificationQueue { get; private set; }

        public IBSoDDetailsRepository BsoDDetails { get; private set; }

        public IDiagHistoryDetailsRepository DiagHistoryDetails { get; private set; }

        public IDiagHistoriesRepository DiagHistories { get; private set; }

        public IAppCrashBsodDetailsRepository AppCrashBsodDetails { get; private set; }

        public IAppCrashDetailsRepository AppCrashDetails { get; private set; }

        public IAppCrashEventDetailsRepository AppCrashEventDetails { get; private set; }

        public IAppCrashTroubleshootingStepsRepository AppCrashTroubleshootingSteps { get; private set; }

        public IPcdrScanRepository PcdrScan { get; private set; }

        public IPcdrScanDetailsRepository PcdrScanDetails { get; private set; }

        public IPcdrScanSoftwareDetailsRepository PcdrScanSoftwareDetails { get; private set; }

        public IPcdrScanHardwareDetailsRepository PcdrScanHardwareDetails { get; private set; }

        public IPcdrScanHardwareTestsDetailsRepository PcdrScanHardwareTestsDetails { get; private set; }

        public ISystemChangesRepository SystemChanges { get; private set; }

        public ISystemProgramServiceChangeRepository SystemProgramServiceChange { get; private set; }

        public ISystemSoftwareChangesRepository SystemSoftwareChanges { get; private set; }

        public ISystemSoftwarePropertyChangesRepository SystemSoftwarePropertyChanges { get; private set; }

        public ISystemHardwareChangesRepository SystemHardwareChanges { get; private set; }

        public ISystemHardwarePropertyChangesRepository SystemHardwarePropertyChanges { get; private set; }

        public ITakeOverNotificationRepository TakeOverNotification { get; private set; }

        public IDDVPerfSettingsRepository DDVPerfSettings { get; private set; }
        public IOutOfPlanDetailsRepository OutOfPlanDetails { get; private set; }

        public IRegionDetailsRepository RegionDetails { get; private set; }

        public ICommodityDetailsRepository CommodityDetails { get; private set; }

        public IModelDetailsRepository ModelDetails { get; private set; }

        /// <summary>
        /// AppSettingsExtension rows are keyed by their Key string, which the caller assigns
        /// (GeneratedBy.Assigned) and which is not generated. A key must therefore be set before
        /// saving, and two rows cannot share one key.
        /// </summary>
        public IAppSettingsExtensionRepository AppSettingsExtension { get; private set; }

        public ISupportAssistFeatureSettingsRepository SupportAssistFeatureSettings { get; private set; }

        public ISupportAssistFeatureCollectionRepository SupportAssistFeatureCollection { get; private set; }

        public IExclusiveEntitlementDetailsRepository ExclusiveEntitlementDetails { get; private set; }

        /// <summary>
        /// DataMigrationSettings and DataMigrationCommonFiles each reference a DataMigration mapped
        /// with Not.LazyLoad, so when NHibernate loads one of these entities it loads the
        /// referenced DataMigration as well.
        /// </summary>
        public IDataMigrationSettingsRepository DataMigrationSettings { get; private set; }

        public IDataMigrationCommonFilesRepository DataMigrationCommonFiles { get; private set; }

        public IDataMigrationRepository DataMigration { get; private set; }

        /// <summary>
        /// The long ID of AssetDetails has a protected setter and a default Id mapping, so callers
        /// do not set it; the mapping supplies its value.
        /// </summary>
        public IAssetDetailsRepository AssetDetails {  get; private set; }
        #endregion

        /// <summary>
        /// Initialize all the repositories
        /// </summary>
        private void InitializeRepositories()
        {
            // Every repository property declared above is assigned here, with this instance as the
            // argument. A new repository property needs a line here too, or it stays null.
            AppSettings = new AppSettingsRepository(this);
            AlertDetails = new AlertDetailsRepository(this);
            BatchDetails = new BatchDetailsRepository(this);
            CaseDetails = new CaseDetailsRepository(this);
            ContactDetails = new ContactDetailsRepository(this);
            DeviceDetails = new DeviceDetailsRepository(this);
            FileUpload = new FileUploadDetailsRepository(this);
            InstallDetails = new InstallDetailsRepository(this);
            MyAccount = new MyAccountDetailsRepository(this);
            Preferences = new PreferencesRepository(this);
            ProxySettings = new ProxySettingsRepository(this);
            ShippingDetails = new ShippingDetailsRepository(this);
            WarrantyDetails = new WarrantyDetailsRepository(this);
            WarrantyList = new WarrantyListRepository(this);
            WarrantyFeatureMappingEntity = new WarrentyFeatureMappingRepository(this);
            FeatureMappingEntity = new FeatureMappingRepository(this);
            BehaviourMappingEntity = new BehaviourMappingRepository(this);
            ConstantsEntity = new ConstantsRepository(this);
            TorritixConnectSessionDetails = new TorritixConnectAndToolkitDetailsRepository(this);
            PrepDetails = new PrepDetailsRepository(this);
            DriverDetails = new DriverDetailsRepository(this);
            UpdateDependencyDetails = new UpdateDependencyDetailsRepository(this);
            DriverScanDetails = new DriverScanDetailsRepository(this);
            DriverInstallDetails = new DriverInstallDetailsRepository(this);
            CheckSumDetails = new CheckSumDetailsRepository(this);
            RestorePoint = new RestorePointRepository(this);
            GreyListRepository = new GreyListRepository(this);
            CleanFile = new CleanFileRepository(this);
            TunePerformance = new TunePerformanceRepository(this);
            TunePerformanceDetails = new TunePerformanceDetailsRepository(this);
            OptimizeNetwork = new OptimizeNetworkRepository(this);
            OptimizeNetworkDetails = new OptimizeNetworkDetailsRepository(this);
            AntiVirus = new AntiVirusRepository(this);
            AntiVirusDetails = new AntiVirusDetailsRepository(this);
            DIYNetwork = new DIYNetworkRepository(this);
            CleanFileDetails = new CleanFileDetailsRepository(this);
            HashDbDetails = new HashDbDetailsRepository(this);
            ConfigurationDetails = new ConfigurationDetailsRepository(this);
            FailureUploads = new FailureUploadsRepository(this);
            ScheduleScanDetails = new ScheduleScanDetailsRepository(this);
            Notifications = new NotificationsRepository(this);
            NotificationQueue = new NotificationQueueRepository(this);
            BsoDDetails = new BSoDDetailsRepository(this);
            DiagHistoryDetails = new DiagHistoryDetailsRepository(this);
            DiagHistories = new DiagHistoriesRepository(this);
            AppCrashBsodDetails = new AppCrashBsodDetailsRepository(this);
            AppCrashDetails = new AppCrashDetailsRepository(this);
            AppCrashEventDetails = new AppCrashEventDetailsRepository(this);
            AppCrashTroubleshootingSteps = new AppCrashTroubleshootingStepsRepository(this);
            PcdrScan = new PcdrScanRepository(this);
            PcdrScanDetails = new PcdrScanDetailsRepository(this);
            PcdrScanSoftwareDetails = new PcdrScanSoftwareDetailsRepository(this);
            PcdrScanHardwareDetails = new PcdrScanHardwareDetailsRepository(this);
            PcdrScanHardwareTestsDetails = new PcdrScanHardwareTestsDetailsRepository(this);
            SystemChanges = new SystemChangesRepository(this);
            SystemProgramServiceChange = new SystemProgramServiceChangeRepository(this);
            SystemSoftwareChanges = new SystemSoftwareChangesRepository(this);
            SystemSoftwarePropertyChanges = new SystemSoftwarePropertyChangesRepository(this);
            SystemHardwareChanges = new SystemHardwareChangesRepository(this);
            SystemHardwarePropertyChanges = new SystemHardwarePropertyChangesRepository(this);
            TakeOverNotification = new TakeOverNotificationRepository(this);
            DDVPerfSettings = new DDVPerfSettingsRepository(this);
            OutOfPlanDetails = new OutOfPlanDetailsRepository(this);
            RegionDetails = new RegionDetailsRepository(this);
            CommodityDetails = new CommodityDetailsRepository(this);
            ModelDetails = new ModelDetailsRepository(this);
            AppSettingsExtension = new AppSettingsExtensionRepository(this);
            SupportAssistFeatureSettings = new SupportAssistFeatureSettingsRepository(this);
            SupportAssistFeatureCollection = new SupportAssistFeatureCollectionRepository(this);
            ModelDetails = new ModelDetailsRepository(this);
            ExclusiveEntitlementDetails = new ExclusiveEntitlementDetailsRepository(this);
            DataMigrationSettings = new DataMigrationSettingsRepository(this);
            DataMigrationCommonFiles = new DataMigrationCommonFilesRepository(this);
            DataMigration = new DataMigrationRepository(this);
            ErrorCodeInformation = new ErrorCodeInformationRepository(this);
            AssetDetails = new AssetDetailsRepository(this);
        }
    }
}
