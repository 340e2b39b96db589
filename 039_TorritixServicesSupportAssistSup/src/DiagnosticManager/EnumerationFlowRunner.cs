/*
 * Starts PcDr hardware enumeration on a background task unless the scan was cancelled or a full
 * enumeration has already completed. If an enumeration is already running, it waits up to three
 * minutes through IsEnumerationStillRunning. If enumeration is still running after that wait, it
 * reports error 10004 and stops the chain. If the enumeration finished as Full during the wait, it
 * hands control to the successor. On the normal path the status becomes Completed once the task is
 * queued, and the successor is not called from here.
 */
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Enumeration flow runner.
    /// </summary>
    public class EnumerationFlowRunner : BaseFlowRunner, IEnumerationFlowRunner
    {
        /// <summary>
        /// EnumerationFlowRunner constructor.
        /// </summary>
        public EnumerationFlowRunner()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.PcDrEnumerationFlow;
        }

        /// <summary>
        /// Flow Name
        /// </summary>
        public StepType FlowName { set; get; }

        /// <summary>
        /// Flow status
        /// </summary>
        public FlowExecutionStatus FlowStatus { set; get; }

        /// <summary>
        /// Sucessor flow
        /// </summary>
        public IFlowRunner Sucessor { set; get; }

        /// <summary>
        /// Launch context
        /// </summary>
        public LaunchContext LaunchContext { set; get; }

        [Dependency]
        public IPcDrNamePipeClient pcDrNamePipeClient { set; get; }

        /// <summary>
        /// Function to initiate asynchronous enumeration, to detect hardware
        /// </summary>
        public void ExecuteFlowStep()
        {
            // A cancel still marks the step Completed and hands control to the successor instead
            // of ending the chain here.
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                LogInfo("Scan cancelled exiting PcDr Enumeration message.");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }

            // The step is skipped only when the completed enumeration was Full. A completed
            // HardwareList enumeration does not count and leads to a new request.
            if ((ScanningInfo.BaseInfo.EnumerationStatus == PcDrEnumerationStatus.Completed)
                && (ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.Full))
            {
                LogInfo("Enemuration already completed for this session.");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }

            // This call can block for up to three minutes. A true result means another enumeration
            // is still in progress, so this step reports the error and does not call the
            // successor.
            if (IsEnumerationStillRunning())
            {
                FlowStatus = FlowExecutionStatus.Completed;
                AppErrorHandler.HandleError("10004", false, null);
                LogInfo(string.Format("Running flow finished with failure for : {0}", FlowName));
                return;
            }

            // Repeats the first check because the enumeration that was running before the wait may
            // have completed as Full during it.
            if ((ScanningInfo.BaseInfo.EnumerationStatus == PcDrEnumerationStatus.Completed)
                && (ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.Full))
            {
                LogInfo("Enemuration already completed for this session.");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }
            LogInfo(string.Format("Running flow started for: {0}", FlowName));

            // Running lasts only until the task is queued, because Completed is set two lines
            // later.
            FlowStatus = FlowExecutionStatus.Running;
                       
            // Fire-and-forget. The step returns without waiting for the enumeration request to be
            // sent or answered.
            Task.Factory.StartNew(SendEnumerationInitializationMessage);

            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }

        /// <summary>
        /// Keeps the enumeration type stored for the session. HardwareList is requested as
        /// HardwareList, and any other stored type is requested as Full.
        /// </summary>
        private void SendEnumerationInitializationMessage()
        {
            var pcDrMessage = PcDrMessageProducer.GetDefaultModel(ClientSource.SRE, ClientSource.ServiceAgent, MessageType.Request,
                                                          false, "HwDiagList", "ResumeFactory");
            if(ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.HardwareList)
            {
                PcDrConnManager.DoEnumeration(EnumerationRequestingPoint.FromScanFactory, pcDrMessage, EnumerationType.HardwareList);                
            }
            else
            {
                PcDrConnManager.DoEnumeration(EnumerationRequestingPoint.FromScanFactory, pcDrMessage, EnumerationType.Full);
            }
        }
    }
}
