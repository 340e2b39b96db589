using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.Bootstrapper
{
    /// <summary>
    /// The agent's editions: the settings IsCommercial and IsPromanage choose them, Consumer otherwise.
    /// </summary>
    public enum Edition
    {
        Consumer,
        Commercial,
        ProManage
    }

    /// <summary>
    /// The Unity container of the agent. Each interface of the agent's assemblies is served by the class
    /// that implements it: the edition's own class where the editions have one each (ProManage falls back
    /// on Commercial's), else the one class of no edition (or the one named as the interface). One
    /// instance per class, whether asked for by an interface or by the class (the handlers resolve
    /// MessageTracker, ApplicationErrorHandler and PcDrConnectionManager by class); the scan steps, scan
    /// factories and launch arguments are new at each resolve.
    /// </summary>
    public static class AgentContainer
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AgentContainer), string.Empty);

        private static readonly string[] EditionPrefixes = { "Consumer", "Commercial", "Promanage", "ProManage" };

        /// <summary>
        /// One type of each assembly whose classes the agent builds.
        /// </summary>
        private static readonly Type[] AgentAssemblies =
        {
            typeof(IAppSettings), typeof(IProcessUtil), typeof(IDataAccess), typeof(IDDVFileWatcher), typeof(IDiagnosticExecution),
            typeof(BaseModel), typeof(IDriverManager), typeof(IUnitOfWork), typeof(IPhoneHomeServer), typeof(ITechDirectServer),
            typeof(ServiceStart), typeof(UnityResolver), typeof(CommandTable), typeof(IServiceWindowLauncher), typeof(MyAccount),
            typeof(AgentContainer)
        };

        public static Edition EditionOf(IAppSettings settings)
        {
            return settings.IsPromanage ? Edition.ProManage : settings.IsCommercial ? Edition.Commercial : Edition.Consumer;
        }

        public static IUnityContainer Build(IAppSettings settings)
        {
            Edition edition = EditionOf(settings);
            var container = new UnityContainer();
            var singletons = new SingletonFactory();
            container.RegisterInstance(settings);
            container.RegisterInstance<INetworkConnectivityProcessor>(new NetworkConnectivityProcessor(settings.ConnectivityTestUrl));
            container.RegisterInstance(settings.DDVSettings);
            container.RegisterInstance(settings.AutoUpdateSettings);
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterFactory<IWebApiClient>(c => new WebApiClient(c.Resolve<IKeyProvider>(), settings.HostName, Convert.ToString(settings.KatanaPort)));
            container.RegisterType<ILaunchProcessArguments, LaunchProcessArguments>();

            Type[] types = AgentAssemblies.Select(t => t.Assembly).Distinct().SelectMany(LoadableTypes).ToArray();
            Type[] classes = types.Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition).ToArray();
            foreach (Type contract in types.Where(t => t.IsInterface && t.IsPublic && !t.IsGenericTypeDefinition))
            {
                if (container.IsRegistered(contract))
                {
                    continue;
                }
                Type chosen = Choose(contract, classes.Where(contract.IsAssignableFrom).ToArray(), edition);
                if (chosen == null)
                {
                    continue;
                }
                if (typeof(IFlowRunner).IsAssignableFrom(contract) || contract == typeof(IScanFactory))
                {
                    container.RegisterType(contract, chosen);
                    continue;
                }
                singletons.Register(container, chosen);
                Type instance = chosen;
                container.RegisterFactory(contract, c => c.Resolve(instance));
            }
            // The handlers the workflow engine hands the messages to.
            foreach (Type handler in classes.Where(typeof(IRequestHandler).IsAssignableFrom))
            {
                singletons.Register(container, handler);
            }
            return container;
        }

        /// <summary>
        /// The class that serves the contract in the edition, or null where none or several could.
        /// </summary>
        private static Type Choose(Type contract, Type[] candidates, Edition edition)
        {
            if (candidates.Length <= 1)
            {
                return candidates.FirstOrDefault();
            }
            string[] own = edition == Edition.ProManage ? new[] { "Promanage", "ProManage", "Commercial" } : new[] { edition.ToString() };
            Type chosen = own.Select(prefix => OfEdition(candidates, prefix)).FirstOrDefault(t => t != null);
            if (chosen != null)
            {
                return chosen;
            }
            Type[] common = candidates.Where(t => !EditionPrefixes.Any(p => t.Name.StartsWith(p, StringComparison.Ordinal))).ToArray();
            // A contract of the business editions alone (ISupportAssistCommercialProcessor) that the consumer's
            // classes name too: Commercial's class.
            return common.Length == 1 ? common[0] : common.FirstOrDefault(t => t.Name == contract.Name.Substring(1)) ?? (common.Length == 0 ? OfEdition(candidates, "Commercial") : null);
        }

        /// <summary>
        /// The edition's class (the most derived where several of its classes implement the contract).
        /// </summary>
        private static Type OfEdition(Type[] candidates, string prefix)
        {
            Type[] ofEdition = candidates.Where(t => t.Name.StartsWith(prefix, StringComparison.Ordinal)).ToArray();
            return ofEdition.FirstOrDefault(t => !ofEdition.Any(other => other != t && t.IsAssignableFrom(other)));
        }

        /// <summary>
        /// The types of the assembly that load here.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                Logger.Error("Types left out of the container: " + string.Join(", ", ex.LoaderExceptions.Select(e => e.Message)));
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// One instance per class, kept before its [Dependency] properties are set (here rather than by
        /// Unity, which builds a class anew while one that depends on it is still being built), so that
        /// classes that depend on each other get each other's one instance.
        /// </summary>
        private sealed class SingletonFactory
        {
            private readonly Dictionary<Type, object> made = new Dictionary<Type, object>();

            public void Register(IUnityContainer container, Type type)
            {
                if (container.IsRegistered(type))
                {
                    return;
                }
                container.RegisterFactory(type, c => Make(c, type));
            }

            private object Make(IUnityContainer container, Type type)
            {
                lock (made)
                {
                    if (made.TryGetValue(type, out object instance))
                    {
                        return instance;
                    }
                    // The constructor with the most parameters: the agent's types from the container, texts
                    // and values left empty (the one such constructor, PhoneHomeServerRest's, keeps none).
                    ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                    instance = constructor.Invoke(constructor.GetParameters()
                        .Select(p => p.ParameterType == typeof(string) ? null : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : container.Resolve(p.ParameterType))
                        .ToArray());
                    made[type] = instance;
                    foreach (PropertyInfo property in type.GetProperties().Where(p => p.CanWrite && p.IsDefined(typeof(DependencyAttribute), true)))
                    {
                        try
                        {
                            property.SetValue(instance, container.Resolve(property.PropertyType));
                        }
                        catch (ResolutionFailedException ex)
                        {
                            throw new InvalidOperationException(type.Name + "." + property.Name + ": " + ex.Message, ex);
                        }
                    }
                    return instance;
                }
            }
        }
    }
}
