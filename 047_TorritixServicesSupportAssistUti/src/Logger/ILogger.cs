using System;

namespace Torritix.Services.SupportAssist.Logger
{
    /// <summary>
    /// Logger used by every SupportAssist part; LogManager hands out the log4net-backed implementation.
    /// </summary>
    public interface ILogger
    {
        void Info(object message);
        void Info(object message, Exception exception);
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }
}
