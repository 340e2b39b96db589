using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Core
{
    /// <summary>
    /// Ends the client program with one of its exit codes.
    /// </summary>
    public static class TouchpointAnalyticsClientApplication
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TouchpointAnalyticsClientApplication));

        /// <summary>
        /// The process exit codes (SUCCESS is 0).
        /// </summary>
        public enum ExitCode
        {
            SUCCESS = 0,
            ALREADY_RUNNING,
            SET_ACCOUNT_INCORRECT_ARGUMENT,
            UNRESOLVED_RESOURCE,
            UNHANDLED_EXCEPTION,
            INVALID_ASSEMBLY
        }

        /// <summary>
        /// Ends the process; never returns. With refreshConfigUrl the configuration is first fetched
        /// again from its location (which the loaded configuration and the version name), so the
        /// stored copy is current for the next start and the service.
        /// </summary>
        public static void Exit(ExitCode exitCode, bool refreshConfigUrl = true)
        {
            LOG.Info($"Exiting with [{exitCode}]");
            if (refreshConfigUrl)
            {
                try
                {
                    TaConfigDownloader.Instance.ProcessCloudConfig();
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Unable to refresh the configuration :: {ex.Message}");
                }
            }
            LogManager.Shutdown();
            Environment.Exit((int)exitCode);
        }
    }
}
