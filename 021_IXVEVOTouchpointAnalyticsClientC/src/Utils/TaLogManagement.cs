/*
 * Sets log4net up once per process with a size-rolling file appender in the Logs folder under the
 * common data folder, and picks the service or client file name by isService.
 */
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Sets up log4net for the client or the service: a rolling log file in the Logs folder of the
    /// data folder (TouchpointAnalyticsClient.log, TouchpointAnalyticsClientService.log).
    /// </summary>
    public static class TaLogManagement
    {
        public static string LogFolder => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Logs");

        public static void InitializeLog(bool isService)
        {
            // A repository that is already configured keeps its setup, so repeated calls add no
            // second appender.
            if (LogManager.GetRepository().Configured)
                return;

            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            // The appender keeps the current file plus up to five backups of about 10MB each, and
            // the minimal lock holds the file only while writing.
            var appender = new RollingFileAppender
            {
                File = Path.Combine(LogFolder, isService ? "TouchpointAnalyticsClientService.log" : "TouchpointAnalyticsClient.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "10MB",
                MaxSizeRollBackups = 5,
                Layout = layout,
                LockingModel = new FileAppender.MinimalLock()
            };
            // The appender uses its settings only after ActivateOptions, so this call runs after
            // every property is set and before the appender is attached.
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }
    }
}
