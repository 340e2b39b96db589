/*
 * Runs a delegate while holding a Mutex supplied by the caller, waiting at most MUTEX_TIMEOUT (60
 * seconds by default). Wait failures and delegate exceptions become log entries and a default(T)
 * result.
 */
using log4net;
using System;
using System.Threading;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public class GlobalFileMutexHelper
    {
        private readonly Mutex _fmutex;

        public readonly TimeSpan MUTEX_TIMEOUT;

        public GlobalFileMutexHelper(Mutex fmutex) : this(fmutex, TimeSpan.FromSeconds(60))
        {
        }

        public GlobalFileMutexHelper(Mutex fmutex, TimeSpan mutextTimeout)
        {
            // Nothing in this class disposes the mutex; the caller keeps ownership of it.
            _fmutex = fmutex ?? throw new ArgumentNullException("");
            MUTEX_TIMEOUT = mutextTimeout;
        }

        /// <summary>
        /// Waits, runs operation, then releases, all on the calling thread as Mutex ownership
        /// requires. A timeout throws inside the first try and is caught by the general catch, so
        /// the operation is skipped and default(T) is returned. An AbandonedMutexException still
        /// grants ownership, so execution continues. An exception from operation, including a null
        /// operation, is logged, and default(T) is returned after the mutex is released.
        /// </summary>
        public T PerformOperation<T>(Func<T> operation)
        {
            try
            {
                if (!_fmutex.WaitOne(MUTEX_TIMEOUT))
                {
                    throw new TimeoutException($"Took too long to wait for mutex. Waited for {MUTEX_TIMEOUT}");
                }
            }
            catch (AbandonedMutexException abex)
            {
                LOG.Warn("Another process terminated abnormally. Continuing normally: " + abex.Message);
            }
            catch (Exception ex)
            {
                LOG.Error("Synchronization failure in config file: " + ex.Message);
                return default(T);
            }

            T returnValue = default(T);
            try
            {
                returnValue = operation.Invoke();
            }
            catch (Exception ex)
            {
                LOG.Debug($"{ex}");
            }

            try
            {
                _fmutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                LOG.Warn("Unable to release mutex: " + ex.Message);
            }

            return returnValue;
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(GlobalFileMutexHelper));
    }
}
