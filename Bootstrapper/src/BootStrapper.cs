using System;
using eSupport.Common.Client.Service.Core;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.ProManage;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;

namespace Torritix.Services.SupportAssist.Bootstrapper
{
    /// <summary>
    /// The agent service's start, loaded by the service program and by the detect service (038, which
    /// finds this type by name): builds the container once per process and hands it to the resolvers
    /// the parts read, loads the command table, runs the first-run (or upgrade) set-up when the installer
    /// marked this start as the first, then starts the service (servers, DDV watcher, workflow timer).
    /// </summary>
    public class BootStrapper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BootStrapper), string.Empty);

        private static readonly object StartLock = new object();

        private static ServiceStart _serviceStart;

        /// <summary>
        /// The agent's container once started.
        /// </summary>
        public static IUnityContainer Container { get; private set; }

        public void SupportAssistAgentServiceStart()
        {
            lock (StartLock)
            {
                if (Container != null)
                {
                    return;
                }
                IAppSettings settings = ApplicationConfiguration.AppSettings;
                Edition edition = AgentContainer.EditionOf(settings);
                Logger.Info("Starting the agent, edition " + edition);
                IUnityContainer container = AgentContainer.Build(settings);
                UnityResolver.Container = container;
                DriverManagerUnityResolver.UnityContainer = container;
                DependencyResolver.Container = container;
                CommandTable.Load();
                Container = container;
                ApplicationConstant.isBootstrapperLoaded = true;

                if ("TRUE".Equals(BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "FirstServiceStart"), StringComparison.OrdinalIgnoreCase))
                {
                    ConfigureFirstStart(container, edition);
                }
                _serviceStart = (ServiceStart)container.Resolve<IServiceStart>();
                try
                {
                    _serviceStart.SaveMappings();
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to save the feature, behaviour and constants mappings", ex);
                }
                _serviceStart.Initialization();
                Logger.Info("Agent started");
            }
        }

        /// <summary>
        /// Hands a message to the workflow engine (the detect service's requests).
        /// </summary>
        public void WorkFlowEngineManagerExecute(BaseModel request)
        {
            IUnityContainer container = Container ?? throw new InvalidOperationException("The agent is not started");
            container.Resolve<IWorkflowEngineManager>().Execute(request);
        }

        /// <summary>
        /// Stops the servers, the DDV watcher and the workflow timer.
        /// </summary>
        public void SupportAssistAgentServiceStop()
        {
            lock (StartLock)
            {
                _serviceStart?.Dispose();
                _serviceStart = null;
                Logger.Info("Agent stopped");
            }
        }

        /// <summary>
        /// The minimal package's set-up, then the full package's, each the upgrade's when the installer
        /// marked an upgrade.
        /// </summary>
        private static void ConfigureFirstStart(IUnityContainer container, Edition edition)
        {
            bool fullPackage = BootstrapperUtility.IsFullPackageInstalled();
            if ("TRUE".Equals(BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "IsUpgrade"), StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info("First start after an upgrade");
                UpgradeServiceConfigurationMin upgradeMin = edition == Edition.Consumer ? container.Resolve<ConsumerUpgradeServiceConfigurationMin>()
                    : edition == Edition.Commercial ? container.Resolve<CommercialUpgradeServiceConfigurationMin>()
                    : (UpgradeServiceConfigurationMin)container.Resolve<PromanageUpgradeServiceConfigurationMin>();
                upgradeMin.Initialization();
                if (fullPackage)
                {
                    (edition == Edition.Consumer ? container.Resolve<ConsumerUpgradeServiceConfiguration>() : container.Resolve<UpgradeServiceConfiguration>()).Initialization();
                }
                return;
            }
            Logger.Info("First start after the installation");
            container.Resolve<IFirstServiceConfigurationMin>().Initialization();
            if (fullPackage)
            {
                container.Resolve<IFirstServiceConfiguration>().Initialization();
            }
        }
    }
}
