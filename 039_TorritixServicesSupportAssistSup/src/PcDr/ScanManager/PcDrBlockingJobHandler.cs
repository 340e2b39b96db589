/*
 * Retries a blocked PcDr enumeration on a 30-second timer. Each tick sends a granular GetSysInfo
 * enumeration message through the workflow engine until the fifth tick, which builds a code 106
 * "Enumeration blocked" response and stops the timer. Start and stop share the timer field and the
 * tick counter, so a new run begins only after StopWaitingBlockingCall has cleared both.
 */
using System.Timers;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    /// <summary>
    /// Holds a PcDr error number, its description and a recovery flag.
    /// </summary>
    public class PcDrErrorDetails
    {
        public int ErrorNumber { get; set; }
        public string Description { get; set; }
        public bool Recovery { get; set; }
    }

    public class PcDrBlockingJobHandler : IPcDrBlockingJobHandler
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(PcDrBlockingJobHandler), "");
        private System.Timers.Timer _blockingTimeTracker;
        /// <summary>
        /// Counts timer ticks in the current run. Only StopWaitingBlockingCall resets it to 0, and
        /// it does not pass 5 because the fifth tick stops the run.
        /// </summary>
        byte _noofTryOutForBlockingCall;

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public void SendEnumerationCall()
        {
            Logger.Info("Resuming failed PcDr blocking call");
            BaseModel _enumerationMessage = PcDrMessageProducer.GetPcDrEnumerationMessage("HwDeviceList", "GetSysInfo");
                // Marks the enumeration as Granular by adding a Type entry to the Message
                // dictionary of the message built by PcDrMessageProducer.
                _enumerationMessage.MessageHeader.Message.Add(ESysInfoStatus.Type.ToString(), UtilityFiles.EnumerationType.Granular.ToString());
            WorkflowEngineManager.SendResponse(_enumerationMessage);
        }

        /// <summary>
        /// tracking time for initiating periodic blocking call to PCDr application
        /// </summary>
        public void StartWaitingBlockingCall()
        {
            // A running tracker makes this call a no-op, so repeated calls do not stack timers or
            // reset the count.
            if (_blockingTimeTracker != null)
            {
                return;
            }

            Logger.Info("Resuming PcDr blocking call operation started");
            _blockingTimeTracker = new System.Timers.Timer();
            _blockingTimeTracker.Elapsed += BlockingTimeTracker_Elapsed;
            _blockingTimeTracker.Interval = new System.TimeSpan(0, 0, 30).TotalMilliseconds;
            _blockingTimeTracker.Enabled = true;
            _blockingTimeTracker.Start();
        }

        /// <summary>
        /// stop tracking time for initiating periodic blocking call
        /// </summary>
        public void StopWaitingBlockingCall()
        {
            try
            {
                if (_blockingTimeTracker == null)
                {
                    return;
                }

                Logger.Info("Resuming PcDr blocking call operation stopped");
                _blockingTimeTracker.Stop();
                _noofTryOutForBlockingCall = 0;
                _blockingTimeTracker.Elapsed -= BlockingTimeTracker_Elapsed;
                _blockingTimeTracker.Enabled = false;
                _blockingTimeTracker = null;
            }
            catch (System.Exception ex)
            {
                Logger.Error(string.Format("Error occured while stopping wait-Blocking call. {0}", ex.Message));
            }
        }

        /// <summary>
        /// System.Timers.Timer raises this event on a thread-pool thread every 30 000 ms. Ticks 1
        /// to 4 resend the enumeration, so at most four retries go out, the last at about 120 s,
        /// before the fifth tick at about 150 s gives up.
        /// </summary>
        private void BlockingTimeTracker_Elapsed(object sender, ElapsedEventArgs e)
        {
            _noofTryOutForBlockingCall++;

            if (_noofTryOutForBlockingCall >= 5)
            {
                // Send error
               HandlerUtility.ConstructESupportResponse(string.Empty, 106, "Enumeration blocked");
                StopWaitingBlockingCall();
            }
            else
            {
                SendEnumerationCall();
            }
        }
    }
}
