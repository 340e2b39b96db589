/*
 * Wraps a System.Threading.Timer. The owner can start, stop and dispose the schedule, and every
 * tick runs the action under a lock the owner may share. Start, Stop and Dispose guard the timer
 * field with a lock on the instance, which is separate from the lock the action runs under.
 */
using System;
using System.Threading;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Runs an action on a timer, first after dueTime and then every period, under the given lock
    /// so that it never overlaps the owner's other operations. Exceptions of the action are logged.
    /// </summary>
    public sealed class TimerActionUtils : IDisposable
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(TimerActionUtils));
        private readonly TimeSpan _dueTime;
        private readonly TimeSpan _period;
        private readonly Action _action;
        private readonly object _lock;
        private Timer _timer;

        /// <summary>
        /// With this constructor the first tick comes one period after Start. The lock is private,
        /// so the action only excludes its own other ticks.
        /// </summary>
        public TimerActionUtils(TimeSpan period, Action action) : this(period, period, action, null)
        {
        }

        public TimerActionUtils(TimeSpan dueTime, TimeSpan period, Action action, object lockObject)
        {
            _dueTime = dueTime;
            _period = period;
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _lock = lockObject ?? new object();
        }

        public void Start()
        {
            lock (this)
            {
                // After Dispose the field is null, so Start builds a new timer. After Stop, Start
                // only reschedules the existing timer.
                if (_timer == null)
                    _timer = new Timer(OnTick, null, _dueTime, _period);
                else
                    _timer.Change(_dueTime, _period);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                // An infinite due time and period stop all callbacks but keep the timer for a
                // later Start.
                _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void OnTick(object state)
        {
            // Timer callbacks run on pool threads and can overlap when the action takes longer
            // than the period. This lock makes them wait for each other.
            lock (_lock)
            {
                try
                {
                    _action();
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Timer action failed :: {ex}");
                }
            }
        }
    }
}
