/*
 * Hands out Logger instances, configuring log4net once per process before the first one by loading
 * the XML configuration and setting the global pid and version properties. The double-checked lock
 * keeps concurrent first calls from configuring twice; version defaults to the executing
 * assembly's version when empty, and later calls ignore the version argument.
 */
using System;
using System.Diagnostics;
using System.Reflection;


namespace Torritix.Services.SupportAssist.SupportAssistUI.Logger
{
    public static class LogManager
    {
        private static bool _isInitialized;
        public static ILogger GetLogger(Type type, string version = "")
        {
            if (!_isInitialized)
            {
                lock (Lock)
                {
                    if (!_isInitialized)
                    {
                        log4net.Config.XmlConfigurator.Configure();
                        log4net.GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
                        var versionnumber = string.IsNullOrEmpty(version)
                            ? Assembly.GetExecutingAssembly().GetName().Version.ToString()
                            : version;
                        log4net.GlobalContext.Properties["version"] = versionnumber;
                        _isInitialized = true;
                    }
                }
            }
            return new Logger(type);
        }
        private static readonly object Lock = new object();
    }
}
