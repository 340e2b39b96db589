/*
 * Handles a UI request by opening the Windows Internet Properties control panel, then running a
 * helper executable from the installation directory to bring that window to the front.
 * LaunchDialog checks the request and calls RunCommand. RunCommand reuses the one injected
 * LaunchProcessArguments object for both launches, so the second launch overwrites the path and
 * arguments of the first. Failures are logged and rethrown to the caller.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.IO;
using System.Threading;
using CertificateUtility = Torritix.Services.SupportAssist.SecurityUtility.CertificateUtility;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// SetupMyPCHandler
    /// </summary>
    public class SetupMyPCHandler : IRequestHandler
    {
        /// <summary>
        /// LogManager
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SetupMyPCHandler));
        /// <summary>
        ///  Exe required for opening tcp settings window
        /// </summary>
        private const string InstallerExePath = @"C:\Windows\System32\control.exe ";
        /// <summary>
        /// arguments
        /// </summary>
        const string arguments = "inetcpl.cpl,,0";

        /// <summary>
        /// LaunchProcessArguments
        /// </summary>
        [Dependency]
        public ILaunchProcessArguments LaunchProcessArguments { get; set; }

        /// <summary>
        /// ServiceWindowLauncher
        /// </summary>
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        /// <summary>
        /// DataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Method to handle tcp request from UI
        /// </summary>
        /// <param name="request"></param>
        public void LaunchDialog(BaseModel request)
        {
            try
            {
                // A request missing its metadata or its header is ignored without logging. A null
                // request throws NullReferenceException, which the catch below logs and rethrows.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                Logger.Info("Open Dialog method called.");
                RunCommand();
                Logger.Info("Completed the operation");
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing the request", exception);
                // A bare throw keeps the original stack trace, so the caller still sees the
                // failure after it has been logged here.
                throw;
            }
        }

        /// <summary>
        /// Initializer the service for the process response
        /// </summary>
        private void RunCommand()
        {
            LaunchProcessArguments.ExePath = InstallerExePath;
            LaunchProcessArguments.Arguments = $" {arguments}";
            // Since WaitForExit is false, this launch returns without waiting for the control
            // panel window to close.
            LaunchProcessArguments.WaitForExit = false;
            ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
            // The same object is reused, so ExePath and Arguments are replaced and WaitForExit
            // stays false for the helper launch.
            LaunchProcessArguments.ExePath = Path.Combine(DataAccess.GetInstallationDir(),"FileDialogHelper.exe");
            LaunchProcessArguments.Arguments = "\"BringWindowToFront\" \"Internet Properties\" \"rundll32\"";
            // The helper runs only if its signature and subject validate. Otherwise the window
            // stays where it opened and only the logging below runs.
            if (CertificateUtility.ValidateCertificateSignatureAndSubject(LaunchProcessArguments.ExePath,null))
            {
                // The 200 ms pause gives the Internet Properties window time to appear before the
                // helper searches for it by title.
                Thread.Sleep(200);
                ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
            }
            
            // These values come from the last launch that ran. That is the control panel launch
            // when certificate validation fails.
            Logger.Info(LaunchProcessArguments.ExitCode);
            Logger.Info(LaunchProcessArguments.Error);
            Logger.Info(LaunchProcessArguments.ErrorCode);
        }
    }
}
