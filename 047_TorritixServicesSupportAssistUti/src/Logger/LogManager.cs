using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net.Appender;
using log4net.Layout;

namespace Torritix.Services.SupportAssist.Logger
{
    /// <summary>
    /// Hands out loggers. The first call configures log4net once per process: from the program's
    /// configuration file when it has a log4net section, otherwise with a rolling file under
    /// logs/ApplicationLogs beside the program (the folder the agent packs into its log uploads).
    /// </summary>
    public static class LogManager
    {
        private static bool _isInitialized;
        private static readonly object Lock = new object();

        public static ILogger GetLogger(Type type, string version = "")
        {
            // Double-checked lock: the global pid and version properties are set once per process.
            // Only the first caller's version argument counts.
            if (!_isInitialized)
            {
                lock (Lock)
                {
                    if (!_isInitialized)
                    {
                        log4net.GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
                        // An empty version falls back to this assembly's version.
                        log4net.GlobalContext.Properties["version"] = string.IsNullOrEmpty(version)
                            ? Assembly.GetExecutingAssembly().GetName().Version.ToString()
                            : version;
                        Configure();
                        _isInitialized = true;
                    }
                }
            }
            return new Logger(type);
        }

        private static void Configure()
        {
            try
            {
                if (ConfigurationManager.GetSection("log4net") != null)
                {
                    log4net.Config.XmlConfigurator.Configure();
                }
                if (log4net.LogManager.GetRepository().Configured)
                {
                    return;
                }
                string name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
                var layout = new PatternLayout("%date [%property{pid}] [%thread] %-5level %logger v%property{version} - %message%newline%exception");
                layout.ActivateOptions();
                var appender = new RollingFileAppender
                {
                    File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ApplicationLogs", name + ".log"),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaximumFileSize = "10MB",
                    MaxSizeRollBackups = 5,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout
                };
                appender.ActivateOptions();
                log4net.Config.BasicConfigurator.Configure(appender);
            }
            // A logging setup problem never stops a logger from being handed out.
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
