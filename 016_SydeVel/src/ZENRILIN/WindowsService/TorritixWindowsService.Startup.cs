/*
 * Hosts the client either as a Windows service or in a console. Startup builds the telemetry agent
 * first, then the shared agent state that takes it, then the daily sync that takes that state. It
 * then runs the client until the client returns a code. That code is stored in exitCode and sets
 * the stopped event, which the console run waits on before stopping. If the telemetry engine
 * cannot be built, an agent is still started, with no engine. The installer registers the service
 * under the same name, running as LocalSystem and started automatically.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using SydeVel;
using TorritixChannel;

namespace ZENRILIN.WindowsService
{
    public partial class TorritixWindowsService
    {
        /// <summary>The service's name with Windows.</summary>
        public const string serviceName = "Torritix Hardware Support";

        public TorritixWindowsService()
        {
            // This name must match the one ProjectInstaller registers, so both read serviceName.
            ServiceName = serviceName;
            CanStop = true;
            CanShutdown = true;
            // These ServiceBase flags let the service control manager deliver stop, shutdown and
            // power events to the service; with a flag off, that kind of request is not delivered.
            CanHandlePowerEvent = true;
        }

        /// <summary>
        /// The telemetry agent over the native telemetry engine: its database, out-of-band request
        /// and uploads in the service's data folder; None of the engine when it cannot be created.
        /// </summary>
        internal static TelemetryHelper.TelemetryAutoCancelAgent createTelemetry()
        {
            try
            {
                // All engine parts keep their files in this one folder; CreateDirectory does
                // nothing when the folder already exists.
                string folder = Path.Combine(Common.Utilities.FSharp.AppPath.appDataDirectory, "datastore");
                Directory.CreateDirectory(folder);
                global::Telemetry.TelemetryDotNetShared.enableLogging(folder);
                var database = global::Telemetry.SQLiteDatabaseAndRecordBufferProvider.create(Path.Combine(folder, "telemetry.db"), Common.optionalString.none());
                var globalData = global::Telemetry.DefaultGlobalDataProvider.create(database);
                var outOfBand = global::Telemetry.OutOfBandProvider.create(global::Telemetry.TelemetryHelper.outOfBandParameters, database, globalData);
                var upload = new global::Telemetry.FirehoseUploadProvider();
                // The same database object is passed as both of the last two providers the engine
                // takes.
                var telemetry = global::Telemetry.TelemetryDotNetShared.createTelemetry(new global::Telemetry.IConfiguration(), outOfBand, globalData, upload, database, database);
                return TelemetryHelper.startTelemetryAgent(FSharpOption<global::Telemetry.ITelemetry>.Some(telemetry), FSharpOption<global::Telemetry.SQLiteDatabaseAndRecordBufferProvider>.Some(database),
                    FSharpOption<global::Telemetry.IUploadProvider>.Some(upload), FSharpOption<global::Telemetry.OutOfBandProvider>.Some(outOfBand));
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, "Telemetry could not be started; telemetry is off");
                // Any failure above, including creating the folder, lands here, and the agent
                // still starts with all four parts None. Callers therefore always get an agent to
                // post to.
                return TelemetryHelper.startTelemetryAgent(null, null, null, null);
            }
        }

        /// <summary>The agents the message handlers share.</summary>
        internal static MessageHandler.MainState createMainState(TelemetryHelper.TelemetryAutoCancelAgent telemetry)
        {
            var sender = TorritixChannelAgents.torritixSenderMBP();
            // The sending function wraps this one sender, and both the notification web server and
            // MainState get it, so their outgoing messages share the sender.
            var sendingFunc = TorritixChannelAgents.sendingFunc(sender);
            // One TTL agent is shared by MainState and by the termination built from it.
            var enumTTL = LifetimeState.createTTLAgent();
            return new MessageHandler.MainState(MessageHandler.PhobosMBP(), sender, TorritixChannelAgents.torritixReceiverMBP(), MessageInitSettings.createInitSettingsMBP(),
                Phobos.Reaver.JobProcessing.JobProcessing.createJobProcessor(), enumTTL, Termination.createTTLTermination(enumTTL),
                NotificationWebserver.NotificationWebserver.phobosNotificationMessageMBP(sendingFunc), sendingFunc, telemetry);
        }

        /// <summary>
        /// Creates the telemetry, the agents and the daily sync, then runs the client (Phobos, the
        /// settings, the notification web server, the first full sync and the named pipe server).
        /// </summary>
        internal FSharpAsync<Unit> startupWorkflow(Unit unitVar)
        {
            // Order matters: the state takes the telemetry agent and the daily sync takes the
            // state, so each must exist before the next is built.
            telemetry = createTelemetry();
            state = createMainState(telemetry);
            dailySyncMBP = DailySync.createDailySyncMBP(state);
            // No start_service event is posted while Helper.Win32.isInOobe returns true.
            if (!Helper.Win32.isInOobe())
            {
                telemetry.agent.Post(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create("start_service", (FSharpOption<string>)null, (FSharpOption<string>)null)));
            }
            // The continuation runs once runClient yields its code. It stores the code before
            // setting stopped, so a thread woken by stopped reads the client's code.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(RunZENRILIN.runClient(telemetry, dailySyncMBP, state), FSharpFunc<Helper.returnCode, FSharpAsync<Unit>>.FromConverter(code =>
            {
                Logger.Log.Info("ZENRILIN client ended: {0}", code);
                exitCode = code;
                stopped.Set();
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
        }

        /// <summary>
        /// Holds Success until the client run stores its code; a console run ended by its input
        /// before that returns Success.
        /// </summary>
        internal Helper.returnCode exitCode = Helper.returnCode.Success;
        /// <summary>
        /// A manual-reset event stays set once set, so every later WaitOne returns at once.
        /// </summary>
        internal readonly ManualResetEvent stopped = new ManualResetEvent(false);

        /// <summary>
        /// Runs the service in this console: started as Windows starts it, stopped when the input
        /// ends (or the client run ends).
        /// </summary>
        internal Helper.returnCode runInConsole()
        {
            Logger.Log.Info("Running in the console");
            OnStart(new string[0]);
            var input = new Thread(() =>
            {
                // ReadLine returns null only at the end of input, such as Ctrl+Z or a closed pipe;
                // typed lines are read and dropped.
                while (Console.In.ReadLine() != null) { }
                stopped.Set();
            }) { IsBackground = true };
            input.Start();
            // Blocks until the input ends or the client run sets stopped, whichever comes first.
            stopped.WaitOne();
            OnStop();
            return exitCode;
        }
    }

    public partial class ProjectInstaller
    {
        public ProjectInstaller()
        {
            processInstaller = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
            // The service name and display name both come from serviceName, the same value the
            // service sets in its constructor.
            serviceInstaller = new ServiceInstaller
            {
                ServiceName = TorritixWindowsService.serviceName,
                DisplayName = TorritixWindowsService.serviceName,
                StartType = ServiceStartMode.Automatic
            };
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
