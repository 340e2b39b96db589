/*
 * Locates the data manager executable in a CDM folder beside the installation directory and checks
 * its signature and subject. It then starts the executable through the injected window launcher,
 * passing locale, certificate, local WebSocket endpoint, session signature and debug flag as
 * arguments. A second method reports whether a process of the same name is running from that exact
 * path. Both methods rebuild the path from DataAccess, which Unity fills through the [Dependency]
 * properties, so those must be injected before either method is called.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    #region Doxygen comments
    /// @file "LaunchCDMApi.cs"
    #endregion "Doxygen comments"
    /// <summary>
    /// Start Torritix Data Manager process.
    /// </summary>
    public class LaunchCDMApi : BaseHandlerApi, ILaunchCDMApi
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LaunchCDMApi));
        /// <summary>
        /// Process name without extension: GetProcessesByName needs the bare name, while the launch
        /// path appends .exe to it.
        /// </summary>
        const string exeName = @"TorritixDataManager";
        const string cdmDirName = @"CDM";
        #region Properties
        /// <summary>
        /// Gets or sets the Data Access.
        /// </summary>
        /// <value>The Data Access</value>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Starts the process; its boolean return becomes the result of LaunchCDMProcess.
        /// </summary>
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the LaunchProcessArguments.
        /// </summary>
        /// <value>LaunchProcessArguments</value>
        [Dependency]
        public ILaunchProcessArguments LaunchProcessArguments { get; set; }

        /// <summary>
        /// Gets or sets the ErrorHandlerApi.
        /// </summary>
        /// <value>ErrorHandlerApi</value>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// Gets or sets the Message Tracker
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Launches CDM Process
        /// </summary>
        /// <return>bool</return>
        public bool LaunchCDMProcess()
        {
            // Stays false on every early exit: a missing file, a failed certificate check or an
            // exception.
            bool isLaunched = false;
            try
            {
                Logger.Info("Launching CDM process started");
                StringBuilder argsBuilder = new StringBuilder();
                // Example: an installation directory of C:\A\B gives C:\A\CDM\ followed by exeName
                // and .exe, which is a sibling of the install folder rather than a child of it.
                string cdmExePath = Path.Combine(Path.Combine(Directory.GetParent(DataAccess.GetInstallationDir()).FullName, cdmDirName), exeName + @".exe");
                Logger.Debug(string.Format("CDM Process Path: {0}", cdmExePath));

                // A missing executable returns false without the error-page redirect that
                // exceptions trigger.
                if (!File.Exists(cdmExePath))
                {
                    Logger.Debug(string.Format("File not found : {0}", cdmExePath));
                    return false;
                }

                // The executable is started only if its certificate passes validation against the
                // listed subject; otherwise the failure is logged and false is returned.
                if (CertificateUtility.ValidateCertificateSignatureAndSubject(cdmExePath, new System.Collections.Generic.List<string> { @"BRAMETO LLC" }))
                {
                    // Loopback address plus the service's WebSocket port, so the launched process
                    // connects back on this machine.
                    string webSocketURLForExe = @"127.0.0.1" + @":" + ApplicationConstant.WebSocketPort;
                    string osCultures = SupportAssistCommonUtility.GetOSLocale();
                    bool enableDebugging = false;
                    // TryParse yields false for a missing or non-boolean setting, so debugging
                    // stays off unless the value parses as true.
                    bool.TryParse(DataAccess.GetAppSettingValue(EAppSetting.enableDebugging), out enableDebugging);
                    // Five space-separated arguments in fixed order: locale, certificate,
                    // endpoint, session signature, then True or False. Each is preceded by a
                    // space.
                    argsBuilder.Append(" " + osCultures + " " + CertificateUtility.GetCertificate() + " " + webSocketURLForExe + " " + WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.DELLDATAMANAGER) + " " + enableDebugging.ToString());
                    Logger.Debug(string.Format("Arguments: {0} {1} {2}", osCultures, webSocketURLForExe, enableDebugging));
                    Logger.Debug("Launch CDM Started from Path: " + cdmExePath);
                    LaunchProcessArguments.ExePath = cdmExePath;
                    LaunchProcessArguments.Arguments = argsBuilder.ToString();
                    // The shared arguments object is overwritten field by field before each
                    // launch. WaitForExit false lets the call return without waiting for the
                    // process to end.
                    LaunchProcessArguments.WaitForExit = false;
                    isLaunched = ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
                }
                else
                {
                    Logger.Error("Validate Certificate for CDM exe is Failure");
                }
            }
            catch (Exception ex)
            {
                // Only exceptions lead to the error-page redirect; the caller still receives
                // false.
                Logger.Error("Error : Failed to launch the CDM process, " + ex.Message);
                DiagnosticsScanManager.RedirectToErrorPage();
            }
            return isLaunched;
        }

        /// <summary>
        /// Checks whether the CDM process is running from the installation path
        /// </summary>
        /// <returns>true if the CDM process is running</returns>
        public bool IsCDMEXERunning()
        {
            // Every process with this name is a candidate, wherever it was started from.
            Process[] processes = Process.GetProcessesByName(exeName);
            if (processes.Length == 0)
            {
                return false;
            }
            // Builds the same path as LaunchCDMProcess, with the Combine calls nested differently
            // but giving the same result.
            string CdmExeFullPath = Path.Combine(Directory.GetParent(DataAccess.GetInstallationDir()).FullName, Path.Combine(cdmDirName, exeName + @".exe"));
            if (!string.IsNullOrEmpty(CdmExeFullPath))
            {
                //Multiple process for exe will be fired. Hence Checking the exe full path for currect process.
                foreach (Process process in processes)
                {
                    // Compares lowercased paths so case differences do not matter; the first match
                    // returns true.
                    if (process.MainModule.FileName.ToLower() == CdmExeFullPath.ToLower())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
