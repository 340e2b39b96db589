/*
 * Tracks the current and previous UI launch times and, when a new launch follows one whose scan
 * factory ended abruptly, pauses the caller for a fixed time. Setting CurrentUILaunchTime moves
 * the old value into PreviousUILaunchTime, so SyncUiLaunchTimeStampWithPreviousUiInstance compares
 * the two latest launches.
 */
using Torritix.Services.SupportAssist.Logger;
using System;
using System.Threading;
using SADiagnosticManager = Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// To view the Ui lauching time,used to sync to avoid race condition between Uilaunching and command run as 
    ///PcDr race condtion. 
    /// </summary>
    public class UILaunchingTimeViewer
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UILaunchingTimeViewer));
        private const int UiLaunchingTimeGap = 20;
        private const int MaximuWaitTimeToRunScanCommandAfterUiLaunch = 30;


        private DateTime _currentUiLaunchTime = DateTime.MinValue;

        public SADiagnosticManager.ScanFactoryType LastAbruptlyTerminatedScanFactoryType { get; set; }          
        public DateTime CurrentUILaunchTime
        {
            get
            {
                return _currentUiLaunchTime;
            }
            set
            {
                // The old value is saved before it is overwritten. On the first set the previous
                // time stays DateTime.MinValue, which makes the sync return early.
                PreviousUILaunchTime = _currentUiLaunchTime;
                _currentUiLaunchTime = value;
            }
        }
        public DateTime PreviousUILaunchTime { get; private set; } = DateTime.MinValue;
        /// <summary>
        /// Sync Ui launch time internally
        /// </summary>
        public void SyncUiLaunchTimeStampWithPreviousUiInstance()
        {
            if(PreviousUILaunchTime == DateTime.MinValue)
            {
                return;
            }
            if (LastAbruptlyTerminatedScanFactoryType == SADiagnosticManager.ScanFactoryType.NotIntialized)
            {
                return;
            }
            // Example: launches 12 seconds apart give 12 < 20, so the pause below runs; launches
            // 25 seconds apart return at once.
            if(_currentUiLaunchTime.Subtract(PreviousUILaunchTime).TotalSeconds >= UiLaunchingTimeGap)
            {
                return;
            }
            Logger.Info("Flushing state information from previous launch instance");
            // This blocks the calling thread for the full 30 seconds, and nothing in this class
            // can end the wait early.
            Thread.Sleep(new TimeSpan(0, 0, MaximuWaitTimeToRunScanCommandAfterUiLaunch));
        }
    }
}
