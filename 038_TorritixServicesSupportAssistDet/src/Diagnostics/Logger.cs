/*
 * Collects log messages in memory: LogMessage timestamps each message and appends it to a
 * StringBuilder, GetLogMessage returns that text followed by OS, browser and service tag details
 * read from LogHelper at call time, and ResetLogMessage starts an empty buffer. Instances come
 * only from GetLogger.
 */
using eSupport.Common.Client.Core;
using System;
using System.Text;
using System.Threading;

namespace Torritix.Services.SupportAssist.DetectAdminService.Diagnostics
{
    internal class Logger : ILogger
    {
        private StringBuilder _logStream = new StringBuilder();

        private Logger()
        { }

        public static ILogger GetLogger()
        {
            // Each call creates a new instance, so callers do not share a buffer.
            return new Logger();
        }

        /// <summary>
        /// Method to write message to log file
        /// </summary>
        public void LogMessage(string message)
        {
            // For message "Start" this gives the local time in general format followed by ":
            // Start.||", and the trailing || separates entries.
            string logMessage = string.Format("{0:G}: {1}.||", DateTime.Now, message);
            Monitor.Enter(_logStream);
            try
            {
                _logStream.Append(logMessage);
            }
            finally
            {
                Monitor.Exit(_logStream);
            }
        }

        /// <summary>
        /// Method to get the message.
        /// </summary>
        public string GetLogMessage()
        {
            string osDetails = string.Format("Name:{0},Version:{1},Architecture:{2}", LogHelper.OSName, LogHelper.OSVersion, LogHelper.OSbit);
            string browserDetails = string.Format("Name:{0},Version:{1}", LogHelper.BrowserName, LogHelper.BrowserVersion);
            return string.Format("{0} OSDetails-{1} BrowserDetails-{2} ServiceTag-{3}", _logStream.ToString(), osDetails, browserDetails, LogHelper.ServiceTag);
        }

        /// <summary>
        /// Method to reset the message.
        /// </summary>
        public void ResetLogMessage()
        {
            _logStream = new StringBuilder();
        }
    }
}
