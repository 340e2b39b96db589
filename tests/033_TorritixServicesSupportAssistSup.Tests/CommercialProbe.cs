using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Moq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The commercial agent: the agent core's fixture with the commercial settings, its jobs run by a
    /// CommercialProbe.
    /// </summary>
    public sealed class CommercialAgent : AgentCore
    {
        public CommercialAgent() : base(true, typeof(CommercialProbe))
        {
        }

        public T Run<T>(Func<CommercialProbe, T> job)
        {
            return Run(() => job((CommercialProbe)Probe));
        }
    }

    /// <summary>
    /// Runs inside the commercial agent's application domain: the commercial classes built by Unity as the
    /// commercial edition registers them (one CommercialSupportAssistProcessor for ISupportAssistProcessor
    /// and ISupportAssistCommercialProcessor, the commercial communication) over the real data layer and
    /// the phone home and TechDirect clients. What a job doesn't exercise is a Moq stand-in.
    /// </summary>
    public sealed class CommercialProbe : MarshalByRefObject
    {
        public const string ServiceTag = "COM1234";

        private readonly IUnityContainer container = new UnityContainer();

        public CommercialProbe(string root, string connectivityUrl)
        {
            container.RegisterInstance(ApplicationConfiguration.AppSettings);
            container.RegisterInstance<IUnitOfWork>(new UnitOfWork());
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterType<IEncryptionDecryption, EncryptionDecryption>();
            container.RegisterSingleton<IDataAccess, DataAccess>();
            container.RegisterType<IPrivacySettingsCheck, PrivacySettingsCheck>();
            container.RegisterType<ISupportAssistProcessorUtility, SupportAssistProcessorUtility>();
            container.RegisterType<ISupportAssistHelper, SupportAssistHelper>();
            container.RegisterType<ICommunication, CommercialCommunication>();
            container.RegisterInstance<INetworkConnectivityProcessor>(new NetworkConnectivityProcessor(connectivityUrl));
            container.RegisterType<IPhoneHomeServer, PhoneHomeServer.PhoneHomeServer>();
            container.RegisterType<ITechDirectServer, TechDirectServer.TechDirectServer>();
            container.RegisterType<IBindingProvider, BindingProvider>();
            container.RegisterType<IWebServiceChannelFactory, WebServiceChannelFactory>();
            // As the commercial edition registers its processor: one instance under both interfaces.
            container.RegisterSingleton<CommercialSupportAssistProcessor>();
            container.RegisterType<ISupportAssistProcessor, CommercialSupportAssistProcessor>();
            container.RegisterType<ISupportAssistCommercialProcessor, CommercialSupportAssistProcessor>();
            MockTheRest(typeof(CommercialDailyWorkflowTask), typeof(CommercialServiceStart), typeof(CommercialSupportAssistProcessor), typeof(CommercialCommunication),
                typeof(SupportAssistProcessorUtility), typeof(SupportAssistHelper), typeof(PhoneHomeServer.PhoneHomeServer), typeof(TechDirectServer.TechDirectServer),
                typeof(BindingProvider), typeof(NetworkConnectivityProcessor), typeof(PrivacySettingsCheck));
            CommandTable.Load();
            DataAccess.SaveAppSettingValue(EAppSetting.CommonApplicationData, root, false);
            DataAccess.SaveAppSettingValue(EAppSetting.WorkingDirectory, System.IO.Path.Combine(root, "work"), false);
        }

        private IDataAccess DataAccess => container.Resolve<IDataAccess>();

        private ISupportAssistCommercialProcessor Processor => container.Resolve<ISupportAssistCommercialProcessor>();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The same processor answers both interfaces.
        /// </summary>
        public bool IsOneProcessor()
        {
            return ReferenceEquals(container.Resolve<ISupportAssistProcessor>(), Processor);
        }

        #region Registration and daily task

        /// <summary>
        /// A deployed device: its details, a direct connection, the site contact and the account's access
        /// token; then the registration with the phone home server. Whether it registered.
        /// </summary>
        public bool RegisterDeployedDevice(string accessToken, string email)
        {
            DataAccess.SaveDeviceDetails(new DeviceDetails { ServiceTag = ServiceTag, Model = "Latitude 5000", Name = "desk", OperatingSystem = "Windows 10" });
            DataAccess.SaveAppSettingValue(EAppSetting.ServiceTag, ServiceTag, false);
            DataAccess.SaveProxyDetails(new Proxy { ProxyType = EProxyOption.Direct.ToString(), ProxyOption = EProxyOption.Direct });
            DataAccess.SaveContactDetails(SiteContact(email), null);
            DataAccess.SaveTokens(new MyAccountToken { AccessToken = accessToken, RefereshToken = "refresh-" + accessToken, ModifiedTime = DateTime.Now }, false);
            return container.Resolve<ISupportAssistProcessor>().RegistrationWithServer();
        }

        public void ChangeSiteEmail(string email)
        {
            DataAccess.SaveContactDetails(SiteContact(email), null);
        }

        /// <summary>
        /// An open case of this device, stored by an earlier case query.
        /// </summary>
        public void StoreOpenCase(string caseId)
        {
            DataAccess.SaveCaseDetails(new List<CaseDetails> { new CaseDetails { CaseId = caseId, ServiceTag = ServiceTag, Status = "Open", Title = "Disk", Severity = "High" } });
        }

        /// <summary>
        /// The commercial daily task once its day is due (the account's token checks out): the status of
        /// the cases still open and the server setting flag after it.
        /// </summary>
        public string DueDailyTask()
        {
            var task = container.Resolve<CommercialDailyWorkflowTask>();
            // The database keeps a month of records (the purge step runs in the daily task).
            task.AppSettings.PurgeDataBaseFrequency = 30;
            Mock.Get(task.ValidationProcess).Setup(v => v.ValidateAndSaveRefreshToken(It.IsAny<DeviceDetails>())).Returns(true);
            DataAccess.SaveAppSettingValue(EAppSetting.DailyHBServiceTrigger, DateTime.Now.AddHours(-25).ToUnixTimeStamp().ToString(), false);
            try
            {
                task.ProcessDailyTask();
            }
            catch (ArgumentException)
            {
                // The free-space check, the last step, reads the Windows system drive (none here).
            }
            return "open cases=" + string.Join(",", DataAccess.GetCaseDetails().Select(c => c.CaseId))
                + "; ServerSettingUpdated=" + DataAccess.GetAppSettingValue(EAppSetting.ServerSettingUpdated);
        }

        private static CustomerContact SiteContact(string email)
        {
            return new CustomerContact
            {
                ContactType = EContactType.Primary, CompanyName = "Contoso", FirstName = "Ada", LastName = "Lovelace", Email = email,
                PrimaryNumber = "5550100", PreferedContactMethod = "Email",
                ShippingAddress = new Address { AddressLine1 = "1 Main St", City = "Austin", StateCode = "TX", ZipOrPostalCode = "78701", Country = "US" }
            };
        }

        #endregion

        #region Remote commands

        /// <summary>
        /// What the processor answers a passive session asking whether it may run: ready/reason.
        /// </summary>
        public string Readiness()
        {
            bool isReady = Processor.IsSytemReadyForTDExecution(RemoteCommandExecutionModeEnum.Passive, out string reason);
            return isReady + "/" + reason;
        }

        public void SetScheduleScanInProgress(bool inProgress)
        {
            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress, inProgress ? "TRUE" : "FALSE", false);
        }

        /// <summary>
        /// An unread hard drive alert (a critical one) from the collector.
        /// </summary>
        public void StoreHardDriveAlert()
        {
            const string batchId = "20240301100000";
            DataAccess.SaveAlertDetails(new[] { new Alert(ServiceTag) { EventSource = "DDV", EventId = "1001", TrapId = "0", Commodity = "HardDrive", Message = "Disk failing", TimeStamp = DateTime.Now } }, false, batchId);
            DataAccess.UpdateAlertStatus(batchId, EAlertStatus.Unread);
        }

        /// <summary>
        /// Runs a command's scan as the session hands it over; the request the workflow engine got:
        /// MessageID/Command, source, then the message's entries.
        /// </summary>
        public string[] RunCommandScan(string optimizationType, string[] driverIds, string[] spywareGroups)
        {
            Mock<IWorkflowEngineManager> engine = Mock.Get(container.Resolve<IWorkflowEngineManager>());
            engine.Invocations.Clear();
            var data = new CommandData
            {
                Drivers = driverIds?.Select(id => new CommandDriverData { Id = id }).ToList(),
                Spyware = spywareGroups?.Select(group => new CommandSpywareGroupData { Group = group }).ToList()
            };
            Processor.RunTechDirectDiagnostics((EOptimizationType)Enum.Parse(typeof(EOptimizationType), optimizationType), RemoteCommandExecutionModeEnum.Active, data);
            return engine.Invocations.Where(i => i.Method.Name == nameof(IWorkflowEngineManager.Execute)).Select(i => (BaseModel)i.Arguments[0])
                .SelectMany(m => new[] { m.MessageHeader.MessageID + "/" + m.MessageHeader.Command, "source=" + m.MetaData.Source }
                    .Concat(m.MessageHeader.Message.Select(e => e.Key + "=" + (e.Value is IEnumerable<string> list ? string.Join(",", list) : e.Value)))).ToArray();
        }

        #endregion

        #region WMI start

        /// <summary>
        /// The commercial service start's WMI subscription (as ServiceStart.Initialization calls it): the
        /// start time the processor read from WMI.
        /// </summary>
        public DateTime SubscribeForWMIStart()
        {
            var start = container.Resolve<CommercialServiceStart>();
            typeof(CommercialServiceStart).GetMethod("SubscribeForWMIStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(start, null);
            return Processor.WMIStartTime();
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
    }
}
