/*
 * Forwards each ILogger call, with or without an exception, to the log4net logger of the type it
 * was built for. LogManager.GetLogger creates these only after its one-time log4net setup, so
 * output follows that setup.
 */
using System;

namespace Torritix.Services.SupportAssist.Logger
{
    /// <summary>
    /// log4net-backed ILogger that wraps the log4net logger for the given type.
    /// </summary>
    internal class Logger : ILogger
    {
        private readonly log4net.ILog _log;

        public Logger(Type type)
        {
            // log4net names this logger after the type's full name, which is what the fallback
            // layout's %logger prints.
            _log = log4net.LogManager.GetLogger(type);
        }

        public void Info(object message) { _log.Info(message); }
        public void Info(object message, Exception exception) { _log.Info(message, exception); }
        public void Debug(object message) { _log.Debug(message); }
        public void Debug(object message, Exception exception) { _log.Debug(message, exception); }
        public void Warn(object message) { _log.Warn(message); }
        public void Warn(object message, Exception exception) { _log.Warn(message, exception); }
        public void Error(object message) { _log.Error(message); }
        public void Error(object message, Exception exception) { _log.Error(message, exception); }
        public void Fatal(object message) { _log.Fatal(message); }
        public void Fatal(object message, Exception exception) { _log.Fatal(message, exception); }
    }
}
