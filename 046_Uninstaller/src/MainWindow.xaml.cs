/*
 * Runs the uninstall off the UI thread while the window is shown: the constructor wires a
 * BackgroundWorker whose work calls RunUninstall.DoUninstall with the root argument, and whose
 * completion handler turns the result into an exit code, reports it, starts detached cleanup and
 * shuts the application down with that code.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NLog;
using Uninstaller.Telemetry;
using Uninstaller.Util;
using Application = System.Windows.Application;

namespace Uninstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public MainWindow(CommandLineParser parser)
        {
            Log.Trace("MainWindow.MainWindow");

            InitializeComponent();

            var worker = new BackgroundWorker();
            worker.DoWork += (s1, e1) =>
            {
                // The root argument is passed as given, null when absent; a false result maps to
                // GeneralFailure.
                var result = RunUninstall.DoUninstall(parser[CommandLineParser.Arg.Root]) ? ExitCode.Success : ExitCode.GeneralFailure;
                e1.Result = result;
            };
            worker.RunWorkerCompleted += (s1, e1) =>
            {
                ExitCode result;
                try
                {
                    // Reading Result rethrows any exception raised in DoWork, so a crashed
                    // uninstall lands in the catch below as GeneralFailure.
                    result = (ExitCode) e1.Result;
                    var message = $"Uninstaller completed with exit code: {(int) result}";
                    Log.Info(message);
                    TelemetryHelper.PushUninstallRecord(TelemetryEvent.RunUninstall, message);
                }
                catch (Exception ex)
                {
                    result = ExitCode.GeneralFailure;
                    Log.Error(ex, "An unknown exception occured during shutdown");
                    TelemetryHelper.PushExceptionRecord(ex, "An unknown exception occured during shutdown");
                }

                // Only delete the log folders if the uninstall completed successfully
                FileDeletor.StartDeleteRemainingFilesProcesses("Uninstaller", !parser.HasArgument(CommandLineParser.Arg.KeepLog) && result == ExitCode.Success, true);
                Application.Current.Shutdown((int)result);
            };

            // Started last so both handlers are attached before the work begins.
            worker.RunWorkerAsync();
        }
    }
}
