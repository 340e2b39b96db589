/*
 * Wraps a log4net logger for one type and, on construction, points the root's file appenders at a
 * fixed UI log file. Each level has a message-only overload that passes a null exception to the
 * two-argument form, which calls log4net directly.
 */
using System;
using log4net.Appender;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Logger
{
    public class Logger : ILogger, IDisposable
    {
        #region Constructor

        public Logger(Type type)
        {
            _log = log4net.LogManager.GetLogger(type);

            SetLogPath();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs for every Logger created, so each one reloads the XML configuration and points
        /// every root FileAppender back at the same path, appending rather than overwriting.
        /// </summary>
        private void SetLogPath()
        {
            // Any failure, for example a repository that isn't a log4net Hierarchy, is swallowed
            // and the appenders keep whatever configuration they had.
            try
            {
                string logName = @"C:\Windows\Temp\SupportAssistAgent\UILogs\SupportAssistUI.log";
                
                log4net.Config.XmlConfigurator.Configure();
                foreach (var item in ((log4net.Repository.Hierarchy.Hierarchy)(log4net.LogManager.GetRepository())).Root.Appenders)
                {
                    if (item is FileAppender)
                    {
                        FileAppender fa = (FileAppender)item;

                        string newFileName = logName;

                        fa.File = newFileName;

                        // Set to True if logs should be appended to the current file and False if the file should be overwritten
                        fa.AppendToFile = true;

                        // ActivateOptions applies the changed File and AppendToFile settings;
                        // without it the appender keeps its previous file.
                        fa.ActivateOptions();
                    }
                }
            }
            // Ignore all log exception silently
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion

        #region ILogger Implementation

        public void Info(object message)
        {
            Info(message, null);
        }

        public void Info(object message, Exception exception)
        {
            _log.Info(message, exception);
        }

        public void Debug(object message)
        {
            Debug(message, null);
        }

        public void Debug(object message, Exception exception)
        {
            _log.Debug(message, exception);
        }

        public void Warn(object message)
        {
            Warn(message, null);
        }

        public void Warn(object message, Exception exception)
        {
            _log.Warn(message, exception);
        }

        public void Error(object message)
        {
            Error(message, null);
        }

        public void Error(object message, Exception exception)
        {
            _log.Error(message, exception);
        }


        public void Fatal(object message)
        {
            Fatal(message, null);
        }

        public void Fatal(object message, Exception exception)
        {
            _log.Fatal(message, exception);
        }

        /// <summary>
        /// Releases nothing; it only suppresses finalization when a log4net logger is held.
        /// </summary>
        public void Dispose()
        {
            if (_log == null) return;
            GC.SuppressFinalize(this);
        }

        #endregion

        private readonly log4net.ILog _log;

    }

}
