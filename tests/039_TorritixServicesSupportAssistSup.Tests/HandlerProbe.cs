/*
 * Builds a Unity container inside the agent's application domain and fills it the way the service
 * does. The partial probes use it, with a few helpers, to send requests and to read what was
 * recorded or stored. Start must run once before any probe: it loads the command table, points
 * UnityResolver at the container, registers the infrastructure, then the handler assembly's own
 * classes, then Moq mocks for the dependency interfaces that are still unregistered. A probe
 * resolves a handler, calls it with a message built by Request, drains the RecordingEngine and
 * queries the database through Stored. Every probe run in the same domain shares the engine, the
 * container, the mocks and the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Moq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;
using Unity.Lifetime;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    /// <summary>
    /// Runs inside the agent's domain: the handlers' container as the service would fill it. The
    /// handlers' own classes are registered under the interfaces they implement (the consumer
    /// edition where there are several, one instance each, a new one per resolve for the scan steps
    /// and factories), the data layer over the domain's database, the recording engine, and doubles
    /// for the agent core, driver manager and servers.
    /// </summary>
    public sealed partial class HandlerProbe : MarshalByRefObject
    {
        /// <summary>
        /// It is registered both as the workflow engine and as the session manager, and probes call
        /// Take on it to drain the messages it recorded.
        /// </summary>
        private readonly RecordingEngine engine = new RecordingEngine();
        private readonly UnityContainer container = new UnityContainer();
        /// <summary>
        /// RegisterDoubles fills this table, keyed by interface, and Double&lt;T&gt; reads from it.
        /// </summary>
        private readonly Dictionary<Type, Mock> doubles = new Dictionary<Type, Mock>();
        /// <summary>
        /// This stays null until the end of Start resolves it.
        /// </summary>
        private IDataAccess dataAccess;

        /// <summary>
        /// Returning null gives this remoting object no lease, so the host domain's proxy to it
        /// does not expire while tests sit idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start()
        {
            // The command table is read from the domain's base directory, which is the test output
            // folder set in AgentHost.
            CommandTable.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CommandTable.FileName));
            // Handler code that resolves through UnityResolver gets this same container.
            UnityResolver.Container = container;

            container.RegisterInstance<IUnitOfWork>(new UnitOfWork());
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterType<IEncryptionDecryption, EncryptionDecryption>();
            // A singleton, so the handlers and the probe's own dataAccess use one data layer.
            container.RegisterSingleton<IDataAccess, DataAccess>();
            container.RegisterInstance<IWorkflowEngineManager>(engine);
            container.RegisterInstance<IWorkflowSessionManager>(engine);
            container.RegisterInstance<IAppSettings>(ApplicationConfiguration.AppSettings);
            container.RegisterType<ILaunchProcessArguments, LaunchProcessArguments>();
            // The order matters: RegisterDoubles skips any interface that is already registered,
            // so a mock only fills an interface that no handler class provides.
            RegisterOwnClasses();
            RegisterDoubles();
            dataAccess = container.Resolve<IDataAccess>();
        }

        private void RegisterOwnClasses()
        {
            // Both interfaces and classes come from the assembly that defines UnityResolver.
            Assembly handlers = typeof(UnityResolver).Assembly;
            Type[] classes = handlers.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsPublic).ToArray();
            foreach (Type contract in handlers.GetTypes().Where(t => t.IsInterface && t.IsPublic))
            {
                Type[] candidates = classes.Where(contract.IsAssignableFrom).ToArray();
                // A single implementing class is used as is. With several, the first whose name
                // starts with "Consumer" wins. With none, the interface stays unregistered and
                // RegisterDoubles may mock it.
                Type chosen = candidates.Length == 1 ? candidates[0] : candidates.FirstOrDefault(t => t.Name.StartsWith("Consumer", StringComparison.Ordinal));
                if (chosen == null)
                {
                    continue;
                }
                // Flow runners and scan factories get a plain registration, so each resolve builds
                // a new instance.
                if (typeof(IFlowRunner).IsAssignableFrom(contract) || contract == typeof(IScanFactory))
                {
                    container.RegisterType(contract, chosen);
                    continue;
                }
                // One instance per class, whether asked for by an interface or by the class.
                if (!container.IsRegistered(chosen))
                {
                    // A container-controlled lifetime keeps one instance per class.
                    container.RegisterType(chosen, new ContainerControlledLifetimeManager());
                }
                Type instance = chosen;
                // The interface resolves through the class registration, so asking by interface or
                // by class returns the same instance.
                container.RegisterFactory(contract, c => c.Resolve(instance));
            }
        }

        private void RegisterDoubles()
        {
            // The wanted interfaces are the types of all properties in the handler assembly marked
            // with Unity's Dependency attribute, plus two core interfaces named outright.
            IEnumerable<Type> wanted = typeof(UnityResolver).Assembly.GetTypes()
                .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                .Where(p => p.GetCustomAttributes(typeof(DependencyAttribute), true).Any())
                .Select(p => p.PropertyType)
                .Concat(new[] { typeof(SupportAssistAgentCore.ISupportAssistProcessor), typeof(SupportAssistInfrastructure.ISupportAssistHelper) });
            // Distinct makes sure each interface is mocked once, even when many properties ask for
            // it.
            foreach (Type contract in wanted.Where(t => t.IsInterface).Distinct())
            {
                if (container.IsRegistered(contract))
                {
                    continue;
                }
                // The interface is known only at run time, so Mock<T> is built by reflection, and
                // its Object is what the container hands out.
                var mock = (Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(contract));
                doubles[contract] = mock;
                container.RegisterInstance(contract, mock.Object);
            }
        }

        /// <summary>
        /// This throws KeyNotFoundException for an interface that got no mock, for example one a
        /// handler class implements.
        /// </summary>
        private Mock<T> Double<T>() where T : class => (Mock<T>)doubles[typeof(T)];

        /// <summary>
        /// A message as a client sends it to the agent.
        /// </summary>
        private static BaseModel Request(ClientSource source, string messageId, string command, Dictionary<string, object> body = null, bool ackRequired = true)
        {
            // Target is always the agent and Status is true. A null body becomes an empty
            // dictionary.
            return new BaseModel
            {
                MetaData = new MetaData { Source = source, Target = ClientSource.SupportAssistAgent, Version = "1.0.0", MessageType = MessageType.Request, AckRequired = ackRequired },
                MessageHeader = new MessageHeader { MessageID = messageId, Command = command, Status = true, Message = body ?? new Dictionary<string, object>() }
            };
        }

        /// <summary>
        /// The rows of a query as the data layer stored them, columns joined by ':'.
        /// </summary>
        private string[] Stored(string sql, params object[] values)
        {
            // The database file is the one named by the DatabasePath setting in this domain's
            // configuration.
            return TestDatabase.Rows(ApplicationConfiguration.AppSettings.DatabasePath, sql, values);
        }

        private static List<string> Describe(IEnumerable<KeyValuePair<string, BaseModel>> messages) => messages.Select(RecordingEngine.Describe).ToList();
    }
}
