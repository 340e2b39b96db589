using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using NLog;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller
{
    /// <summary>
    /// Start of Uninstaller.exe. The silent path (-silent) shows no window, so it runs here without
    /// WPF; any other start runs the WPF App, whose OnStartup does the same work (Run).
    /// </summary>
    internal static class Program
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        internal static bool PreserveProgramDataFolder { get; private set; } = false;

        internal static bool PreserveLogFolders { get; private set; } = false;

        [STAThread]
        public static int Main(string[] args)
        {
            var commandLine = new CommandLineParser();
            try
            {
                commandLine.Parse(args);
            }
            catch (ArgumentException)
            {
                // A repeated name: the parse in Run reports it and ends with exit code 1.
            }

            if (!commandLine.HasArgument(CommandLineParser.Arg.Silent))
            {
                return RunApp();
            }

            try
            {
                return Run(null) ?? (int) ExitCode.GeneralFailure;
            }
            finally
            {
                // What App_Exit does when the App shuts down.
                TelemetryHelper.ShutdownTelemetry();
            }
        }

        /// <summary>
        /// The generated App.Main, returning the exit code. Kept out of Main so that the silent path
        /// never loads WPF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunApp()
        {
            var app = new App();
            app.InitializeComponent();
            return app.Run();
        }

        /// <summary>
        /// Parses the arguments, hands off to a temp-dir copy when needed, then runs the uninstall
        /// either silently or behind the window (showWindow, which returns once the window has
        /// ended the application). Returns the exit code, or null after the window; any exception
        /// here gives exit code 1.
        /// </summary>
        internal static int? Run(Action<CommandLineParser> showWindow)
        {
            try
            {
                // First configure logging just so we can use it below. Will reconfigure after we've parsed the cmd line args.
                Logging.ConfigureLogging("Info"); // Info because we haven't parsed the command line args yet.

                // This is a process-wide setting. It is made before telemetry is initialized so
                // that telemetry's connections use TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                Log.Debug("SecurityProtocol was set to Tls 1.2");

                var args = Environment.GetCommandLineArgs();
                Log.Info("Uninstaller launched with args {0}", String.Join(" ", args));
                Log.Info("Uninstaller has current working directory {0}", Directory.GetCurrentDirectory());

                var commandLine = new CommandLineParser();
                commandLine.Parse(args);

                if (commandLine.HasArgument(CommandLineParser.Arg.LogLevel))
                {
                    var logLevel = commandLine[CommandLineParser.Arg.LogLevel];
                    if (!"Info".Equals(logLevel, StringComparison.OrdinalIgnoreCase)) // No need to redo work already done..
                    {
                        Logging.ConfigureLogging(logLevel);
                    }
                }

                if (commandLine.HasArgument(CommandLineParser.Arg.KeepProgramData))
                {
                    Log.Debug("Preserving the programdata directory during uninstall.");
                    PreserveProgramDataFolder = true;
                }

                if (commandLine.HasArgument(CommandLineParser.Arg.KeepLog))
                {
                    Log.Debug("Preserving the installer and uninstaller log folders during uninstall.");
                    PreserveLogFolders = true;
                }

                Log.Debug("Parsed arguments:\r\n{0}", commandLine);

                // Without a root argument, an instance that is not already running from the temp
                // files directory copies itself there, relaunches with the same args and exits.
                // That way the running executable is not inside a folder being deleted.
                if (!commandLine.HasArgument(CommandLineParser.Arg.Root))
                {
                    var executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? String.Empty;
                    var tempDir = PathHelper.GetMelvatoTempFilesDir();

                    if (!PathHelper.IsSubDirectoryOf(executingDir, tempDir))
                    {
                        Relocator.CopySelfToTempAndRunFromThere(executingDir, tempDir, args);
                        return (int) ExitCode.Success;
                    }

                }

                // Factory mode is on only when the value is exactly "1". An absent argument yields
                // null and turns it off.
                TelemetryHelper.InitializeTelemetry(commandLine[CommandLineParser.Arg.Factory] == "1");
                TelemetryHelper.PushUninstallRecord(TelemetryEvent.LaunchedWithArgs, String.Join(" ", args.Skip(1)));

                if (commandLine.HasArgument(CommandLineParser.Arg.Silent))
                {
                    // Root may be null here. It is passed to UninstallerInfo unchanged.
                    var ret = RunUninstall.DoUninstall(commandLine[CommandLineParser.Arg.Root]) ? ExitCode.Success : ExitCode.GeneralFailure;
                    var message = $"Uninstaller completed with exit code: {(int) ret}";
                    Log.Info(message);
                    TelemetryHelper.PushUninstallRecord(TelemetryEvent.RunUninstall, message);
                    // Only delete the log folders if the uninstall completed successfully
                    FileDeletor.StartDeleteRemainingFilesProcesses("Uninstaller", !commandLine.HasArgument(CommandLineParser.Arg.KeepLog) && ret == ExitCode.Success, true);
                    return (int) ret;
                }
                else
                {
                    showWindow(commandLine);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "General failure when uninstalling product");
                TelemetryHelper.PushExceptionRecord(ex, "General failure when uninstalling product");
                return 1;
            }
        }
    }
}
