/*
 * Makes sure PcDr has a named-pipe session before the following steps run. A cancel, or a PcDr
 * client that is already connected, forwards straight to the successor. When the scan info says a
 * new connection is required, the step waits up to two minutes for the connection signal, then
 * either continues the chain or reports error 10005. Otherwise it queues a background task that
 * asks the connection manager to set up the connection and a full enumeration, and marks itself
 * Completed without calling the successor.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class NamePipeClientFlowRunner : BaseFlowRunner, INamePipeClientFlowRunner
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NamePipeClientFlowRunner()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.NamePipeMessageFlow;
        }

        /// <summary>
        /// FlowName
        /// </summary>
        public StepType FlowName { set; get; }

        /// <summary>
        /// FlowStatus
        /// </summary>
        public FlowExecutionStatus FlowStatus { set; get; }

        /// <summary>
        /// Successor
        /// </summary>
        public IFlowRunner Sucessor { set; get; }

        /// <summary>
        /// LaunchContext
        /// </summary>
        public LaunchContext LaunchContext { set; get; }


        [Dependency]
        public IPcDrNamePipeClient pcDrNamePipeClient { set; get; }

        /// <summary>
        /// Function will send initialization message if pcdr is in connected state
        /// else initialize pcdr client to connect to pcdr namepipe server.
        /// </summary>
        public void ExecuteFlowStep()
        {
            // A cancel still completes this step and runs the successor, so the chain continues.
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                LogInfo("Exiting PcDr namepipe connection due to cancel action trigger by user");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }
            // Reads the live session state rather than the stored PcDrConnState, so an existing
            // connection always skips the connect logic.
            if (WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.PCDR))
            {
                LogInfo("PcDr is already in connected state, continuing enumeration flow");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }
            LogInfo(string.Format("Running flow started for: {0}", FlowName));
            FlowStatus = FlowExecutionStatus.Running;
            // Only this state makes the step wait in-line for a connection. Any other state falls
            // through to the asynchronous initialisation below.
            if (ScanningInfo.BaseInfo.PcDrConnState == PcDrConnectionState.NewConnectionRequired)
            {                
                // Can block this thread for up to two minutes.
                if (IsPcDrConnected())
                {
                    LogInfo(string.Format("Running flow finished sucessfully for: {0}", FlowName));
                    FlowStatus = FlowExecutionStatus.Completed;
                    if (Sucessor != null)
                    {
                        Sucessor.ExecuteFlowStep();
                    }
                    return;
                }
                else
                {
                    FlowStatus = FlowExecutionStatus.Completed;
                    // Reports the failure with the flag set to true, where the enumeration runner
                    // passes false, and stops the chain without calling the successor.
                    AppErrorHandler.HandleError("10005", true, null);
                    LogInfo(string.Format("Running flow finished with failure for : {0}", FlowName));
                    return;
                }
            }
            // Fire-and-forget. The step is marked Completed before the connection or enumeration
            // has happened.
            Task.Factory.StartNew(SendNamePipeMessageToPcDr);
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished sucessfully for : {0}", FlowName));
        }

        /// <summary>
        /// Function to check for pcdr is connected, 
        /// otherwise wait for 2 minutes to get signal from agent core.
        /// </summary>
        /// <returns></returns>
        private bool IsPcDrConnected()
        {
            // Returns without waiting if the session already shows PcDr connected.
            if (WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.PCDR))
            {
                return true;
            }

            // Auto-reset event: a successful wait consumes the signal, so only one waiter is
            // released for each signal.
            bool isSignaled = ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.WaitOne(
                                                        new TimeSpan(0, 2, 0));
            LogInfo("PcDr namepipe connection signal status: " + isSignaled.ToString());
            // The result comes from the session state after the wait, so a timeout still returns
            // true if PcDr connected just after the signal window, and a signal returns false if
            // the session is not marked connected.
            return WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.PCDR);
        }

        private void SendNamePipeMessageToPcDr()
        {
            var pcDrMessage = PcDrMessageProducer.GetDefaultModel(ClientSource.SRE, ClientSource.SRE, MessageType.Request,
            false, "Init", "ResumeFactory");
            // Always requests Full enumeration through the connection manager, unlike the
            // enumeration runner, which keeps a stored HardwareList type.
            PcDrConnManager.InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint.FromScanFactory, pcDrMessage, false, EnumerationType.Full);
        }
    }
}
