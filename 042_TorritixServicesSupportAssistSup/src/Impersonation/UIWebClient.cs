namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Impersonation
{
    using Torritix.Services.SupportAssist.CommonUtilities;
    using Unity;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;
    using System.Text;

    /// <summary>
    /// Static helpers that forward calls through the service's IWebApiClient and inspect running
    /// SupportAssistUI processes.
    /// </summary>
    public class UIWebClient
    {
        /// <summary>
        /// Method used to get session information
        /// </summary>
        /// <param name="unityContainer">Unity container</param>
        /// <param name="webApiMethodName">Web Api method name</param>
        /// <returns></returns>
        public static string GetSessionInfo(IUnityContainer unityContainer, string webApiMethodName)
        {
            // Missing inputs return empty text instead of throwing.
            if (unityContainer == null || string.IsNullOrEmpty(webApiMethodName))
            {
                return string.Empty;
            }

            var webClient = unityContainer.Resolve<IWebApiClient>();

            if (webClient == null)
            {
                return string.Empty;
            }

            var apiCommand = new SAWebApiCommand
            {
                ApiName = webApiMethodName
            };

            // The false argument is passed as given; the returned text is the caller's session
            // information.
            return webClient.InvokeWebAPI(apiCommand, false);
        }

        /// <summary>
        /// Method to redirect a command to the core service with a web api command
        /// </summary>
        /// <param name="unityContainer"> Unity Container</param>
        /// <param name="webApiMethodName"> Web api method name</param>
        /// <param name="arguments"> Api arguments</param>
        public static void RedirectCommandToCore(IUnityContainer unityContainer, string webApiMethodName,
            List<string> arguments)
        {
            // Does nothing when the container or method name is missing, or no client resolves.
            if (unityContainer == null || string.IsNullOrEmpty(webApiMethodName))
            {
                return;
            }

            var webClient = unityContainer.Resolve<IWebApiClient>();

            if (webClient == null)
            {
                return;
            }

            var apiCommand = new SAWebApiCommand
            {
                ApiName = webApiMethodName,
                ApiArg = arguments
            };

            // The reply is discarded; this only forwards the command.
            webClient.InvokeWebAPI(apiCommand, false);
        }

        /// <summary>
        /// Method to Get SAUI process count in the given launch mode
        /// </summary>
        /// <param name="applicationRunningMode">Application Mode</param>
        /// <returns>SAUI process count</returns>
        public static int GetSAUIProcessCountInLaunchMode(string applicationRunningMode)
        {
            // Process names omit the ".exe" extension.
            Process[] processArray = Process.GetProcessesByName("SupportAssistUI");
            if (processArray.Length == 0)
            {
                return 0;
            }
            int processCount = 0;
            foreach (Process process in processArray)
            {
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    foreach (var result in searcher.Get())
                    {
                        // Matches are case-insensitive and by substring, so a mode that is part of
                        // a longer argument also counts; a process whose CommandLine is null is
                        // not counted.
                        if (result["CommandLine"] != null && result["CommandLine"].ToString().ToLower().Contains(applicationRunningMode.Trim().ToLower()))
                        {
                            processCount++;
                        }
                    }
                }
            }
            return processCount;
        }

        /// <summary>
        /// To check if ui is launched
        /// </summary>
        /// <returns></returns>
        public static bool CheckIfSAUIIsVisible()
        {
            bool isSAUIVisible = false;

            string commandLine = string.Empty;

            Process[] processes = Process.GetProcessesByName("SupportAssistUI");

            // The calling process is skipped so a UI instance does not count itself.
            Process currentProcess = Process.GetCurrentProcess();

            foreach (Process process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    commandLine = GetCommandLine(process);
                    // Instances started for Notify or ScheduleScanConfirm are not treated as a
                    // visible interface.
                    if (commandLine.Contains("Notify") || commandLine.Contains("ScheduleScanConfirm"))
                    {
                        isSAUIVisible = false;
                        continue;
                    }
                    else
                    {
                        // Process is running as a Foreground
                        return true;
                    }
                }
            }
            return isSAUIVisible;
        }

        /// <summary>
        /// To Get Command Line
        /// </summary>
        /// <param name="process">Process</param>
        /// <returns>String</returns>
        private static string GetCommandLine(Process process)
        {
            var commandLine = new StringBuilder();
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            {
                foreach (var obj in searcher.Get())
                {
                    commandLine.Append(obj["CommandLine"]);
                    // Trailing space separates rows; Contains checks in the caller are unaffected
                    // by it.
                    commandLine.Append(" ");
                }
            }
            return commandLine.ToString();
        }
    }
}
