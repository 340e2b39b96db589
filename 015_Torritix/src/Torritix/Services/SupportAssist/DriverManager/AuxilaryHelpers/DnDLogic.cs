/*
 * Runs a manually supplied driver installer file and reports the outcome as a ServiceResponse.
 * InstallManual goes through InstallManualDriver, which takes a process-wide lock, builds a fresh
 * response, checks the path and hands it to InstallFile. Any exception there becomes error details
 * on the response instead of reaching the caller. InstallFile can also be called directly: it
 * starts the file through ServiceWindowLauncher, returns the launcher's exit code and rethrows
 * launch errors.
 */
using System;
using System.IO;
using System.ServiceModel;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using eSupport.Common.Client.Core;
using Unity;
using eSupport.Common.Client.Drivers.Scan.Exceptions;
using eSupport.Common.Client.DownloadManager.Exceptions;

namespace Torritix.Services.SupportAssist.DriverManager.AuxilaryHelpers
{
    public class DnDLogic
    {
        #region Members
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DnDLogic));

        #endregion Members

        #region Methods
        /// <summary>
        /// Always passes true for isTriggeredBySA; exitCode stays empty when the checks or the
        /// launch fail.
        /// </summary>
        public static ServiceResponse InstallManual(string fileLocation, out string exitCode)
        {
            return InstallManualDriver(fileLocation, true, out exitCode);
        }
        #endregion Methods

        #region Private methods
        /// <summary>
        /// This function is used to trigger manual driver installation.
        /// </summary>
        /// <param name="fileLocation">Path of the file to be installed</param>
        /// <param name="isTriggeredBySA">Is this manual installation is done by SA or SRM</param>
        /// <param name="exitCode">output exit code after installation attempt</param>
        /// <returns>Service Response</returns>
        static object installLock = new Object();
        private static ServiceResponse InstallManualDriver(string fileLocation, bool isTriggeredBySA, out string exitCode)
        {
            // The static lock lets only one manual install run at a time across all threads; a
            // second caller waits until the first call, including InstallFile, returns.
            lock (installLock)
            {
                var response = ResponseMethods.GetServiceResponse();
                // Assigned before the try, so every failure path hands back an empty string rather
                // than a stale value.
                exitCode = string.Empty;
                try
                {
                    // Both checks throw inside the try, so the catch below records them on the
                    // response and the caller gets no exception.
                    if (string.IsNullOrEmpty(fileLocation))
                    {
                        Logger.Error("Argument Exception is thrown - Invalid file location");
                        throw new ArgumentException("Invalid file location");
                    }

                    if (!InstallHelper.CanInstallDownloadedFile(fileLocation))
                    {
                        Logger.Error("Argument Exception is thrown - File check points not met!");
                        throw new ArgumentException("file check points not met!");
                    }

                    exitCode = InstallFile(fileLocation);
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Method:", "InstallManual");
                    ex.Data.Add("Param:", string.Format("fileLocation:{0}", fileLocation));
                    Logger.Error(string.Format("An Internal exception occured while executing DownloadManualInstall with arguments as : {0} is {1}", fileLocation, ex));
                    // Because ex is declared as Exception, this call binds at compile time to the
                    // general overload, so the code is ServiceMethodCallFailed whatever the
                    // runtime type.
                    ResponseMethods.SetResponseException(response, ex, isTriggeredBySA);
                }
                return response;
            }
        }
        public static string InstallFile(string fileLocation)
        {
            var processArguments = new LaunchProcessArguments();
            try
            {
                Logger.Info(string.Format("Installing file : {0}", fileLocation));
                bool retValue;

                // This removes all quotes from the path before launch.
                string filePath = fileLocation.Replace("\"", "");

                var serviceWindowLauncher = new ServiceWindowLauncher();
                // The extension check ignores case, so setup.EXE starts directly; any other
                // extension, or none, goes through cmd.exe.
                if (Path.GetExtension(filePath).Equals(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    processArguments.ExePath = filePath;
                    processArguments.Arguments = string.Empty;
                    retValue = serviceWindowLauncher.LaunchProcessAndReadStdOutputUI(processArguments);
                }
                else
                {
                    processArguments.ExePath = Path.Combine(Environment.SystemDirectory, "cmd.exe");
                    // For C:\drv\fix.bat the arguments become  /c ""C:\drv\fix.bat"": cmd removes
                    // the outer quote pair and still sees a quoted path, so spaces in it survive.
                    processArguments.Arguments = string.Format(" /c \"\"{0}\"\"", filePath);
                    retValue = serviceWindowLauncher.LaunchProcessAndReadStdOutputUI(processArguments);
                }
                Logger.Info(string.Format("Installing file : {0} with result {1} and errorCode: {2}", fileLocation, retValue, processArguments.ErrorCode));
            }
            catch (Exception ex)
            {
                // Launch errors are logged and passed on to the caller.
                Logger.Error("An exception occured while installing file : " + ex.Message);
                throw;
            }
            // The launcher's ExitCode is returned; retValue is only logged and does not change the
            // result.
            return processArguments.ExitCode;
        }
        #endregion Private methods
    }
}
