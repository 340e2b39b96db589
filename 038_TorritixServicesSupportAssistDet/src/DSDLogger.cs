using Torritix.Services.SupportAssist.Logger;
using System.Collections;
using System.Threading;

namespace Torritix.Services.SupportAssist.DetectAdminService
{
    /// <summary>
    /// Logger properties
    /// </summary>
    public class LoggerProp
    {
        /// <summary>
        /// This is message
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// This is logger
        /// </summary>
        public ILogger Logger { get; set; }
        /// <summary>
        /// This is LoggerType
        /// </summary>
        public LoggerType LoggerType { get; set; }
    }

    /// <summary>
    /// Singleton Class
    /// </summary>
    public sealed class DSDLogger
    {
        /// <summary>
        /// This is logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DSDLogger));
        /// <summary>
        /// Queue to store log requests
        /// </summary>
        private static Queue _workQueue = new Queue();
        /// <summary>
        /// Event signalled when log requests are queued.
        /// </summary>
        private static AutoResetEvent _eventHandle = new AutoResetEvent(false);
        /// <summary>
        /// Lock object for creating the singleton instance
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Constructor
        /// </summary>
        private DSDLogger()
        {

        }
        /// <summary>
        /// Variable is used for singleton implementation.
        /// The volatile keyword ensures that the value is not cached, 
        /// but retrieved from main memory every time it is accessed.
        /// </summary>
        private static volatile DSDLogger _instance;

        /// <summary>
        /// This is Logger Instance
        /// </summary>
        public static DSDLogger Instance
        {
            get
            {
                // The first check skips the lock once the instance exists; the second, inside the
                // lock, stops two threads racing in from each creating one.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new DSDLogger();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// This method is used to send the messages to the logger
        /// </summary>
        public void LoggerMonitor()
        {
            while (true)
            {
                // WaitOne with no timeout blocks until one of Info, Error or Debug signals, so
                // this loop never ends and must run on its own thread.
                if (_eventHandle.WaitOne())
                {
                    // The whole queue drains while holding its lock, so callers adding entries
                    // wait until every queued message has been written.
                    lock (_workQueue)
                    {
                        while (_workQueue.Count > 0)
                        {
                            LoggerProp prop = (LoggerProp)_workQueue.Dequeue();
                            // Only Info, Error and Debug are written; an entry with any other
                            // LoggerType is dequeued and dropped.
                            switch (prop.LoggerType)
                            {
                                case LoggerType.Info:
                                    prop.Logger.Info(prop.Message);
                                    break;

                                case LoggerType.Error:
                                    prop.Logger.Error(prop.Message);
                                    break;

                                case LoggerType.Debug:
                                    prop.Logger.Debug(prop.Message);
                                    break;
                            }
                        }
                    }
                    // An entry enqueued after the drain but before this Reset loses its signal and
                    // waits in the queue until the next Set.
                    _eventHandle.Reset();
                }
            }
        }

        /// <summary>
        /// This method is used to handle the Info message
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        public void Info(ILogger logger, string message)
        {
            lock (_workQueue)
            {
                _workQueue.Enqueue(new LoggerProp { Logger = logger, Message = message, LoggerType = LoggerType.Info });
                // Set happens inside the same lock as Enqueue, so the monitor cannot drain between
                // the two steps.
                _eventHandle.Set();
            }
        }

        /// <summary>
        /// This method is used to handle the Error message
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        public void Error(ILogger logger, string message)
        {
            lock (_workQueue)
            {
                _workQueue.Enqueue(new LoggerProp { Logger = logger, Message = message, LoggerType = LoggerType.Error });
                _eventHandle.Set();
            }
        }

        /// <summary>
        /// This method is used to handle the Debug message
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        public void Debug(ILogger logger, string message)
        {
            lock (_workQueue)
            {
                _workQueue.Enqueue(new LoggerProp { Logger = logger, Message = message, LoggerType = LoggerType.Debug });
                _eventHandle.Set();
            }
        }
    }
}
