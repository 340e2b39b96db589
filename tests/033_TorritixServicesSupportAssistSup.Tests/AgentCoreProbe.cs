using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Moq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.PolicyManager;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// Runs inside the agent's application domain: 033's classes built by a Unity container as the
    /// agent builds them ([Dependency] properties) over the real data layer, settings and server clients.
    /// What a job doesn't exercise (the processor whose calls the daily task makes, the workflow engine
    /// that runs a scan, ...) is a Moq stand-in, so the calls it gets can be read back. Each job hands
    /// back what came of it as text.
    /// </summary>
    public sealed class AgentCoreProbe : MarshalByRefObject
    {
        private readonly IUnityContainer container = new UnityContainer();
        private readonly string db = ApplicationConfiguration.AppSettings.DatabasePath;

        public AgentCoreProbe(string root, string connectivityUrl)
        {
            container.RegisterInstance(ApplicationConfiguration.AppSettings);
            container.RegisterInstance<IUnitOfWork>(new UnitOfWork());
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterType<IEncryptionDecryption, EncryptionDecryption>();
            container.RegisterSingleton<IDataAccess, DataAccess>();
            container.RegisterType<IPrivacySettingsCheck, PrivacySettingsCheck>();
            container.RegisterType<ISupportAssistProcessorUtility, SupportAssistProcessorUtility>();
            container.RegisterType<ISupportAssistHelper, SupportAssistHelper>();
            container.RegisterType<IAnonymousRegistration, AnonymousRegistration>();
            container.RegisterType<ICommunication, ConsumerCommunication>();
            container.RegisterType<IConfigurationReaderWriter, ConfigurationReaderWriter>();
            container.RegisterInstance<INetworkConnectivityProcessor>(new NetworkConnectivityProcessor(connectivityUrl));
            container.RegisterType<IPhoneHomeServer, PhoneHomeServer.PhoneHomeServer>();
            container.RegisterType<ITechDirectServer, TechDirectServer.TechDirectServer>();
            container.RegisterType<IBindingProvider, BindingProvider>();
            container.RegisterType<IFeatureMappingFileReader, FeatureMappingFileReader>();
            container.RegisterType<IWarrantyFeatureMappingFileReader, WarrantyFeatureMappingFileReader>();
            container.RegisterType<IBehaviourMappingFileReader, BehaviourMappingFileReader>();
            container.RegisterType<IConstantsMappingFileReader, ConstantsMappingFileReader>();
            container.RegisterType<IAlertPolicyReader, AlertPolicyReader>();
            container.RegisterType<IAlertPolicyManager, AlertPolicyManager>();
            container.RegisterType<IDDVAlertReader, DDVAlertReader>();
            container.RegisterType<IDDVDataTransformer, DDVDataTransformer>();
            container.RegisterType<ISupportAssistPackage, ConsumerSupportAssistPackage>();
            MockTheRest(typeof(ConsumerDailyWorkflowTask), typeof(ConsumerScheduledWorkflowTask), typeof(ConsumerSupportAssistProcessor),
                typeof(ConsumerCommunication), typeof(AnonymousRegistration), typeof(SupportAssistProcessorUtility), typeof(SupportAssistHelper),
                typeof(AlertPolicyManager), typeof(DDVDataTransformer), typeof(ConsumerSupportAssistPackage), typeof(PhoneHomeServer.PhoneHomeServer),
                typeof(TechDirectServer.TechDirectServer), typeof(BindingProvider), typeof(NetworkConnectivityProcessor));
            // As the agent's start does (the table of the workflow commands the jobs send).
            CommandTable.Load();
            DataAccess.SaveAppSettingValue(EAppSetting.CommonApplicationData, root, false);
            DataAccess.SaveAppSettingValue(EAppSetting.WorkingDirectory, Path.Combine(root, "work"), false);
        }

        private IDataAccess DataAccess => container.Resolve<IDataAccess>();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Daily task

        /// <summary>
        /// The daily task run five times: fresh, again at once, with the last run 25 hours back, again at
        /// once, and over a stored value that is no time. Each run: the processor's calls in order (or
        /// "none") and whether a time is stored after it.
        /// </summary>
        public string[] DailyTask()
        {
            var task = container.Resolve<ConsumerDailyWorkflowTask>();
            Mock<ISupportAssistProcessor> processor = Mock.Get(task.SupportAssistProcessor);
            var runs = new List<string>();
            void Run(string name)
            {
                processor.Invocations.Clear();
                string outcome = string.Empty;
                try
                {
                    task.ProcessDailyTask();
                }
                catch (Exception ex)
                {
                    // The free-space check reads the Windows system drive; elsewhere it throws after
                    // every other step ran. The service's timer catches it.
                    outcome = " (" + ex.GetType().Name + ")";
                }
                string calls = string.Join(",", processor.Invocations.Select(i => i.Method.Name));
                bool stored = long.TryParse(DataAccess.GetAppSettingValue(EAppSetting.DailyHBServiceTrigger), out long stamp)
                    && Math.Abs((stamp.ConvertToSystemDateTimeFromUnixTimeStamp() - DateTime.Now).TotalMinutes) < 5;
                runs.Add($"{name}: {(calls.Length == 0 ? "none" : calls)}{outcome}; stored now={stored}");
            }

            Run("fresh");
            Run("again");
            DataAccess.SaveAppSettingValue(EAppSetting.DailyHBServiceTrigger, DateTime.Now.AddHours(-25).ToUnixTimeStamp().ToString(), false);
            Run("due");
            Run("after");
            DataAccess.SaveAppSettingValue(EAppSetting.DailyHBServiceTrigger, "not a time", false);
            Run("garbage");
            runs.Add("weekly stored=" + !string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.WeeklyHBServiceTrigger)));
            return runs.ToArray();
        }

        #endregion

        #region Scheduled scans

        /// <summary>
        /// Saves the three weekly schedules (every period days, from the hour 0) with scheduled scans on.
        /// </summary>
        public void SaveWeeklySchedules(int period)
        {
            DataAccess.SaveAppSettingValue(EAppSetting.IsScheduledScanEnabled, "True", false);
            DataAccess.SaveScheduleScanDetails(new[] { EScheduleScanName.DriverDownloadScheduleScan, EScheduleScanName.SoftwareOptimizationScheduleScan, EScheduleScanName.HardwareInformationScheduleScan }
                .Select(name => new ScheduleScan { ScanName = name, IsAutoScanEnabled = true, FrequencyType = EScanScheduled.Weekly, FrequencyPeriod = period, FrequencyTime = 0 }).ToList());
        }

        /// <summary>
        /// The installation date as the installer stores it (a Unix time in InstallDetails).
        /// </summary>
        public void SetInstalledDaysAgo(int days)
        {
            Execute("DELETE FROM InstallDetails WHERE Key = @p0", EInstallSetting.InstallDate.ToString());
            Execute("INSERT INTO InstallDetails (Key, Value, ModifiedTime, ModifiedTimeUnixFormat) VALUES (@p0, @p1, @p2, @p3)",
                EInstallSetting.InstallDate.ToString(), DateTime.Now.AddDays(-days).ToUnixTimeStamp().ToString(), DateTime.Now, DateTime.Now.ToUnixTimeStamp());
        }

        /// <summary>
        /// One pass of the scheduled task (the UI running or not): the scans the workflow engine was asked
        /// to run, the flags left set, the defer counts and the scans recorded as run today.
        /// </summary>
        public string ScheduledTask(bool uiRunning)
        {
            var task = container.Resolve<ConsumerScheduledWorkflowTask>();
            Mock.Get(task.SupportAssistProcessor).Setup(p => p.CheckIfUIIsRunning()).Returns(uiRunning);
            Mock<IWorkflowEngineManager> engine = Mock.Get(task.WorkflowEngineManager);
            engine.Invocations.Clear();
            task.ProcessScheduledTask();
            string executed = string.Join(",", engine.Invocations.Select(i => (BaseModel)i.Arguments[0]).Select(m => m.MessageHeader.MessageID + "/" + m.MessageHeader.Command));
            string flags = $"{(ApplicationConstant.DriverDownloadScheduleScanStatus ? "D" : "")}{(ApplicationConstant.SoftwareOptScheduleScanStatus ? "S" : "")}{(ApplicationConstant.HardwareScheduleScanStatus ? "H" : "")}";
            string defers = string.Join(",", new[] { EAppSetting.DriverDnDDeferCount, EAppSetting.SoftwareOptDeferCount, EAppSetting.HardwareActivityScheduleDeferCount }
                .Select(setting => DataAccess.GetAppSettingValue(setting) ?? ""));
            int ranToday = new[] { EScheduleScanName.DriverDownloadScheduleScan, EScheduleScanName.SoftwareOptimizationScheduleScan, EScheduleScanName.HardwareInformationScheduleScan }
                .Count(name => DataAccess.GetScheduleScanRunTime(name.ToString()).Date == DateTime.Today);
            return $"executed={executed}; flags={flags}; defers={defers}; ranToday={ranToday}";
        }

        /// <summary>
        /// The end of a scan clears the scan flags (the workflow engine's part).
        /// </summary>
        public void EndScans()
        {
            ApplicationConstant.DriverDownloadScheduleScanStatus = false;
            ApplicationConstant.SoftwareOptScheduleScanStatus = false;
            ApplicationConstant.HardwareScheduleScanStatus = false;
        }

        /// <summary>
        /// The run-all scan a manual case starts and waits for: the message the workflow engine is asked to
        /// run; the engine's run reports its end at once (as 039's DiagnosticsManager reports it).
        /// </summary>
        public string RunAllScanForManualCase()
        {
            var engine = new Mock<IWorkflowEngineManager>();
            engine.Setup(e => e.Execute(It.IsAny<BaseModel>()))
                .Callback(() => Diagnostics.ScanFramework.ScanFlowAdapter.SetFlowExecutionCompletedStatus("ScheduleScan", "FactoryExecutionCompleted"));
            new ConsumerSupportAssistAlertProcessor { WorkflowEngineManager = engine.Object }.TriggerRunAllScan();
            BaseModel run = (BaseModel)engine.Invocations.Single().Arguments[0];
            return run.MessageHeader.MessageID + "/" + run.MessageHeader.Command + " IsManualCase=" + run.MessageHeader.Message["IsManualCase"];
        }

        #endregion

        #region Alerts and packages

        /// <summary>
        /// The alerts of a DDV alert file that the policy file takes: source/event/trap, commodity,
        /// severity, case severity, resolution type.
        /// </summary>
        public string[] FilterDdvAlerts(string policyFile, string alertFile)
        {
            container.Resolve<IAppSettings>().AlertPolicyFile = policyFile;
            return container.Resolve<IAlertPolicyManager>().GetDDVFilteredAlerts(alertFile)
                .Select(a => string.Join("|", a.EventSource, a.EventId, a.TrapId, a.Commodity, a.Severity, a.CaseSeverity, a.ResolutionType, a.ServiceTag)).ToArray();
        }

        /// <summary>
        /// The manual alert of a case the user opens, as the policy file sets it.
        /// </summary>
        public string ManualAlert(string policyFile, string issueType)
        {
            container.Resolve<IAppSettings>().AlertPolicyFile = policyFile;
            Alert alert = container.Resolve<IAlertPolicyManager>().GetManualAlert("ABC1234", issueType);
            return string.Join("|", alert.EventSource, alert.EventId, alert.Commodity, alert.Severity, alert.CaseSeverity, alert.ResolutionType);
        }

        /// <summary>
        /// A DDV package of the alert file (the newest summary of the DDV folder beside it) zipped for the
        /// upload: the batch id's form, the alert file the package gives back, and the zip's entries.
        /// </summary>
        public string[] PackageDdvAlert(string alertFile, string ddvFolder)
        {
            DataAccess.SaveDeviceDetails(new DeviceDetails { ServiceTag = "ABC1234", Model = "Inspiron 5000", Name = "desk" });
            var package = container.Resolve<ISupportAssistPackage>();
            Mock.Get(((ConsumerSupportAssistPackage)package).DDVSettings).SetupGet(s => s.DDVDataDirectory).Returns(ddvFolder);
            string batchId = package.CreateDDVPackage(alertFile, string.Empty);
            string zip = package.GetCompressedZipFile(batchId);
            var read = new List<string>
            {
                "batch=" + (DateTime.TryParseExact(batchId, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? "time" : batchId),
                "alert file=" + Path.GetFileName(package.GetDDVAlertFile(batchId)).Replace(batchId, "<batch>"),
                "alert copied=" + (File.ReadAllText(package.GetDDVAlertFile(batchId)) == File.ReadAllText(alertFile)),
                "zip=" + Path.GetFileName(zip).Replace(batchId, "<batch>"),
            };
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                read.AddRange(archive.Entries.Select(e => e.FullName.Replace('\\', '/').Replace(batchId, "<batch>")).OrderBy(n => n, StringComparer.Ordinal));
            }
            return read.ToArray();
        }

        #endregion

        #region Rule sets

        /// <summary>
        /// Writes a rule-set file where the agent's installation folder is (the agent's assembly folder).
        /// </summary>
        public void DeliverRuleSet(string fileName, string content)
        {
            File.WriteAllText(Path.Combine(InstallFolder, fileName), content);
        }

        public void RemoveRuleSet(string fileName)
        {
            File.Delete(Path.Combine(InstallFolder, fileName));
        }

        public bool IsRuleSetDelivered(string fileName)
        {
            return File.Exists(Path.Combine(InstallFolder, fileName));
        }

        /// <summary>
        /// The four rule-set imports of the processor, then what the data layer answers from them.
        /// </summary>
        public string[] ImportRuleSets()
        {
            var processor = container.Resolve<ConsumerSupportAssistProcessor>();
            // The facts the feature rules compare, as SaveSystemInfo caches them.
            DataAccess.SaveAppSettingValue(EAppSetting.OSLanguage, "1033", false);
            DataAccess.SaveAppSettingValue(EAppSetting.OSCountryCode, "49", false);
            DataAccess.SaveAppSettingValue(EAppSetting.OSArchitecture, "64-bit", false);
            DataAccess.SaveAppSettingValue(EAppSetting.OSVersion, "10.0.19045", false);
            DataAccess.SaveWarranty(new Warranty { Status = EWarrantyStatus.ProSupport, DisplayName = "ProSupport", StartDate = DateTime.Now.AddYears(-1), ExpiryDate = DateTime.Now.AddYears(1), ExclusiveEntitlements = new List<ExclusiveEntitlementDetail>() });
            processor.SaveFeatureMappings();
            processor.SaveWarrantyFeatureMappings();
            processor.SaveBehaviourMapping();
            processor.SaveConstantsMapping();
            return new[]
            {
                "feature DriverManagement=" + DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.DriverManagement),
                "feature SoftwareMaintainanceManual=" + DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.SoftwareMaintainanceManual),
                "entitled DriverManagement=" + DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.DriverManagement),
                "entitled Security=" + DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.Security),
                "admin Security=" + DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.Security, true),
                "user Security=" + DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.Security, false),
                "SupportUrl=" + DataAccess.GetConstantValue("SupportUrl"),
            };
        }

        public static string Xml<T>(T ruleSet)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, ruleSet);
                return writer.ToString();
            }
        }

        private static string InstallFolder => Path.GetDirectoryName(typeof(ConsumerSupportAssistProcessor).Assembly.Location);

        #endregion

        #region Registration

        /// <summary>
        /// The daily anonymous registration through the consumer communication and the phone home clients:
        /// its answer, and the registration id and flag it stores.
        /// </summary>
        public string[] AnonymousRegistration(bool deregistered)
        {
            DataAccess.SaveDeviceDetails(new DeviceDetails { ServiceTag = "REG1234", Model = "Inspiron 5000", Name = "desk", OperatingSystem = "Windows 10" });
            DataAccess.SaveAppSettingValue(EAppSetting.IsDeregistered, deregistered.ToString(), false);
            bool registered = container.Resolve<IAnonymousRegistration>().DoAnonymousRegistration(true, false);
            return new[]
            {
                "registered=" + registered,
                "id=" + DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId),
                "stored encrypted=" + (Stored("SELECT Value FROM AppSettings WHERE Key = @p0", EAppSetting.PhoneHomeRegistrationId.ToString()) != DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId)),
                "IsRegistered=" + DataAccess.GetAppSettingValue(EAppSetting.IsRegistered),
            };
        }

        /// <summary>
        /// The user's connection setting: direct (no proxy).
        /// </summary>
        public void ConnectDirectly()
        {
            DataAccess.SaveProxyDetails(new Proxy { ProxyType = EProxyOption.Direct.ToString(), ProxyOption = EProxyOption.Direct });
        }

        #endregion

        /// <summary>
        /// Registers a Moq stand-in for each [Dependency] interface of the types that nothing registered.
        /// </summary>
        private void MockTheRest(params Type[] types)
        {
            foreach (PropertyInfo property in types.SelectMany(t => t.GetProperties()).Where(p => p.IsDefined(typeof(DependencyAttribute), true)))
            {
                Type dependency = property.PropertyType;
                if (dependency.IsInterface && !container.IsRegistered(dependency))
                {
                    var mock = (Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(dependency));
                    container.RegisterInstance(dependency, mock.Object);
                }
            }
        }

        private string Stored(string sql, params object[] values)
        {
            return Convert.ToString(TestDatabase.Scalar(db, sql, values), CultureInfo.InvariantCulture);
        }

        private void Execute(string sql, params object[] values)
        {
            TestDatabase.Execute(db, sql, values);
        }
    }
}
