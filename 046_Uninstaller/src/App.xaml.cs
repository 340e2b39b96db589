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

        /// <summary>
        /// The work itself is Program.Run, shared with the silent start that runs without WPF. It
        /// returns no exit code when the window was shown: the window ends the application itself.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var exitCode = Program.Run(commandLine => new MainWindow(commandLine).ShowDialog());
            if (exitCode.HasValue)
            {
                Shutdown(exitCode.Value);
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
