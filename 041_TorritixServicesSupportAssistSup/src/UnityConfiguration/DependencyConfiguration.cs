/*
 * Builds one process-wide Unity container that maps the UI's interfaces to concrete classes and
 * exposes it through the static UnityContainer property, which stays null until Configure has run.
 * Configure forces TLS 1.2, registers the shared types, adds the click-feed path and label types
 * chosen by the business-line flags in the given settings, and only then publishes the container.
 * A lock and an initialized flag mean the first call does the work and later calls return at once,
 * until UnConfigure clears both the property and the flag.
 */
using System;
using System.Net;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.SupportAssist.WebSocketClient;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUI.Controls;
using Torritix.Services.SupportAssist.SupportAssistUI.Hotkeys;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.CommunicationPipe;

namespace Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration
{
    public class DependencyConfiguration
    {
        #region Fields
        /// <summary>
        /// Lock object to make complete initialization thread safe
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Logger reference
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DependencyConfiguration), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

        /// <summary>
        /// To Initialize only once
        /// </summary>
        private static bool _isInitialized;
        #endregion

        #region Properties

        /// <summary>
        ///   The unity container instance which is having configured types
        /// </summary>
        public static IUnityContainer UnityContainer { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        ///   Use this method to initialize the container
        ///   and configure the types/mappings defined
        /// </summary>
        public static void Configure(IAppSettings appSettings)
        {
            // The null check runs before the initialized test, so a null argument throws even when
            // the container already exists.
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            // Lock-free fast path for the usual case of an already built container.
            if (!_isInitialized)
            {
                lock (Lock)
                {
                    // Checked again under the lock because another thread may have finished setup
                    // while this one waited; without it everything would be registered a second
                    // time.
                    if (!_isInitialized)
                    {
                        Logger.Info("Unity Configuration : Initialization Started & " +
                            "Poodle Solution : Enabling TLS  1.2 protocol");

                        // Assigns the process-wide protocol set rather than adding to it, so later
                        // ServicePointManager-based connections in the process use TLS 1.2 only.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        Unity.UnityContainer container = new Unity.UnityContainer();

                        //Common Types
                        container.RegisterType<IKeyProvider, SupportAssistKeyProvider>("SupportAssist");
                        // ContainerControlledLifetimeManager makes the container hand out one
                        // shared instance; registrations without it, such as the named key
                        // provider and the web socket client, yield a new object on each resolve.
                        container.RegisterType<IEncryptionDecryption, EncryptionDecryption>(new ContainerControlledLifetimeManager());
                        // The client gets the key provider registered under the name SupportAssist
                        // plus host name and port read from the static ApplicationConfiguration
                        // settings, not from the appSettings argument; these values are evaluated
                        // now, so later changes to them do not reach this registration.
                        container.RegisterType<IWebApiClient, WebApiClient>(
                            new ContainerControlledLifetimeManager(),
                            new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist"), ApplicationConfiguration.AppSettings.HostName, ApplicationConfiguration.AppSettings.KatanaPort));
                        container.RegisterType<IWebSocketClient, Torritix.SupportAssist.WebSocketClient.WebSocketClient>();
                        container.RegisterType<IBrowserEmulator, InternetExplorerEmulator>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IMessageCallWrapper, MessageCallWrapper>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IMessageEventArguments, MessageEventArguments>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IHotkeyWrapper, HotKeyWrapper>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IClientRequestUtility, ClientRequestUtility>(new ContainerControlledLifetimeManager());
                        // Registers the existing account settings object, so each resolve of its
                        // type returns that same instance.
                        container.RegisterInstance(appSettings.MyAccountSettings);

                        ConfigureBusinessLineSpecificTypes(appSettings, ref container);

                        // The property is assigned only once every registration is done, and the
                        // flag after it, so a later caller inside the lock finds both already in
                        // place.
                        UnityContainer = container;
                        _isInitialized = true;
                        Logger.Info("Unity Configuration : Initialization Completed");
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the concrete types behind IClickFeedPath and IUILabel; IsCommercial is tested
        /// first, so it wins when both flags are true, and with neither set the consumer types are
        /// used.
        /// </summary>
        private static void ConfigureBusinessLineSpecificTypes(IAppSettings appSettings, ref Unity.UnityContainer container)
        {
            if (appSettings.IsCommercial)
            {
                RegisterCommercialTypes(ref container);
            }
            else if (appSettings.IsPromanage)
            {
                RegisterProManageTypes(ref container);
            }
            else
            {
                RegisterConsumerTypes(ref container);
            }
        }

        /// <summary>
        /// Registers the consumer types.
        /// </summary>
        /// <param name="container">The container.</param>
        private static void RegisterConsumerTypes(ref Unity.UnityContainer container)
        {
            Logger.Debug("Registering consumer dependency types");
            container.RegisterType<IClickFeedPath, ConsumerClickFeedPath>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUILabel, UILabelConsumer>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Registers the commercial types.
        /// </summary>
        /// <param name="container">The container.</param>
        private static void RegisterCommercialTypes(ref Unity.UnityContainer container)
        {
            Logger.Debug("Registering commercial dependency types");
            container.RegisterType<IClickFeedPath, CommercialClickFeedPath>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUILabel, UILabelCommercial>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Registers the ProManage types.
        /// </summary>
        /// <param name="container">The container.</param>
        private static void RegisterProManageTypes(ref Unity.UnityContainer container)
        {
            Logger.Debug("Registering Promanage dependency types");
            // ProManage reuses the commercial concrete types, so it gets the same click-feed
            // folder and labels as the commercial line.
            container.RegisterType<IClickFeedPath, CommercialClickFeedPath>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUILabel, UILabelCommercial>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Un inialize container
        /// </summary>
        public static void UnConfigure()
        {
            // Only drops the reference and resets the flag; the next Configure call then builds
            // and registers a fresh container from the settings it is given.
            if (_isInitialized)
            {
                lock (Lock)
                {
                    if (_isInitialized)
                    {
                        UnityContainer = null;
                        _isInitialized = false;
                    }
                }
            }
        }
        #endregion
    }
}
