/*
 * Configures NLog for the uninstaller. It uses one file target under the common application data
 * folder, and one rule sends messages from every logger at or above the chosen level to it.
 * Assigning LogManager.Configuration applies this to all loggers, including the static ones other
 * classes already hold.
 */
using System;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Uninstaller.Util
{
    internal class Logging
    {
        public const string DefaultLogLevel = "Info";

        public static void ConfigureLogging(string level = DefaultLogLevel)
        {
            LoggingConfiguration config = new LoggingConfiguration();

            // The negative pad values left-align the fields: process id in 6 columns, thread id in
            // 2, logger short name in 20 and level in 5. The full exception text follows on a new
            // line only when an exception is attached.
            FileTarget logFile = new FileTarget("FileTarget")
            {
                FileName = "${specialfolder:folder=CommonApplicationData}/" +
                           "MelvaTo/" +
                           "Uninstaller/" +
                           "Logs/" +
                           "uninstaller.log",
                Layout = "[${pad:padding=-6:inner=${processid}}]" +
                         "[${pad:padding=-2:inner=${threadid}}] | " +
                         "${longdate} | " +
                         "${pad:padding=-20:fixedLength=false:inner=${logger:shortName=true}} | " +
                         "${pad:padding=-5:fixedLength=false:inner=${level}} | " +
                         "${message}" +
                         "${onexception:${newline}${exception:format=tostring}}"
            };

            config.AddTarget(logFile);

            LoggingRule fileRule = new LoggingRule("*", GetLevel(level), logFile);

            config.LoggingRules.Add(fileRule);

            LogManager.Configuration = config;
        }

        /// <summary>
        /// An unknown or null level name falls back to Debug, not to the Info default. For example,
        /// "verbose" makes FromString throw, so Debug is returned.
        /// </summary>
        private static LogLevel GetLevel(string level)
        {
            try
            {
                return LogLevel.FromString(level);
            }
            catch (Exception)
            {
                return LogLevel.Debug;
            }
        }
    }
}
