/*
 * Waits up to a fixed budget for every process named SRE to exit. A System.Timers.Timer ticks
 * every 2000 ms on a pool thread, adding to a shared elapsed counter and setting a shared flag
 * once no SRE process is found, while the caller sleeps in step and reads both fields.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    public class SreProcessStatusChecker : ISreProcessStatusChecker
    {
        /// <summary>
        /// Wait budget in milliseconds; with 2000 ms ticks the counter passes it after eight ticks
        /// (16000), about 16 seconds.
        /// </summary>
        private int timerTotalTime = 15000;
        private readonly int timerInterval = 2000;
        private int _totalElapsedTime = 0;
        private bool _isSreProcessShutDown = false;
        private System.Timers.Timer _timer = null;

        /// <summary>
        /// Check sre process watcher.
        /// </summary>
        public bool IsSreProcessShutDown()
        {
            //wait some time for shutdown
            //Set interval and timer period
            _timer = new System.Timers.Timer()
            {
                Interval = timerInterval,
                Enabled = true,
                AutoReset = true
            };
            _timer.Elapsed += new ElapsedEventHandler(OnTimerElapsedEvent);
            // Both shared fields are reset on each call, and each call makes and disposes its own
            // timer.
            _totalElapsedTime = 0;
            _isSreProcessShutDown = false;

            _timer.Start();
            do
            {
                Thread.Sleep(timerInterval);
            }
            while (_totalElapsedTime < timerTotalTime && !_isSreProcessShutDown);
            StopTimer();
            return _isSreProcessShutDown;
        }

        /// <summary>
        /// Checks whether the SRE process is still running
        /// </summary>
        private void OnTimerElapsedEvent(object source, ElapsedEventArgs e)
        {
            // Once the budget is spent a tick only stops the timer, in case the waiting loop has
            // not done so yet.
            if (_totalElapsedTime >= timerTotalTime)
            {
                StopTimer();
            }
            else
            {
                _totalElapsedTime += timerInterval;
                // SRE
                if (Process.GetProcessesByName("SRE").Length == 0)
                {
                    _isSreProcessShutDown = true;
                }
            }
        }

        /// <summary>
        /// Stop timer
        /// </summary>
        private void StopTimer()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
