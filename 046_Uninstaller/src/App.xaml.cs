using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Windows;
using NLog;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        internal static bool PreserveProgramDataFolder { get; private set; } = false;

        internal static bool PreserveLogFolders { get; private set; } = false;

        /// <summary>
        /// Parses the arguments, hands off to a temp-dir copy when needed, then runs the uninstall
        /// either silently or behind the window. Any exception here ends the process with exit code
        /// 1.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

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
                        Shutdown();
                        return;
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
                    Shutdown((int) ret);
                }
                else
                {
                    var mainWindow = new MainWindow(commandLine);
                    mainWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "General failure when uninstalling product");
                TelemetryHelper.PushExceptionRecord(ex, "General failure when uninstalling product");
                Shutdown(1);
            }
        }

        /// <summary>
        /// This runs on every Shutdown, including the one right after relocation, which happens
        /// before telemetry is initialized.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            TelemetryHelper.ShutdownTelemetry();
        }
    }
}
