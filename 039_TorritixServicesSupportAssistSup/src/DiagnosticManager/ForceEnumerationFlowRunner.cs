/*
 * Sends the force-enumeration message as one step in a chain of flow runners. ExecuteFlowStep
 * checks the shared cancel flag on ScanningInfo.BaseInfo first; if it is set, the step is marked
 * Completed, Sucessor runs if there is one, and nothing is sent. Otherwise FlowStatus is Running
 * only while SendForceEnumerationMessageToUI builds the message through PcDrMessageProducer and
 * passes it to WorkflowEngineManager.Execute.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class ForceEnumerationFlowRunner : BaseFlowRunner, IForceEnumerationFlowRunner
    {
        public ForceEnumerationFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            this.FlowName = StepType.ForceEnumerationFlow;
        }

        /// <summary>
        /// Flow Name
        /// </summary>
        public StepType FlowName { get; set; }

        /// <summary>
        /// FLow Execution status
        /// </summary>
        public FlowExecutionStatus FlowStatus { get; set; }

        /// <summary>
        /// Successor flow
        /// </summary>
        public IFlowRunner Sucessor { get; set; }

        /// <summary>
        /// Launch Context
        /// </summary>
        public LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Executes the Flow Step.
        /// </summary>
        public void ExecuteFlowStep()
        {
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                this.LogInfo("Exiting " + this.FlowName.ToString() + ", after triggering cancel action");
                this.FlowStatus = FlowExecutionStatus.Completed;
                if (this.Sucessor != null)
                {
                    this.Sucessor.ExecuteFlowStep();
                }
                // Returning here keeps a cancelled scan from sending the message, and only this
                // path hands control to Sucessor.
                return;
            }
            this.LogInfo(string.Format("Running flow started for: {0}", this.FlowName));

            this.FlowStatus = FlowExecutionStatus.Running;
            this.SendForceEnumerationMessageToUI();
            // There is no try/catch here, so an exception from building or sending the message
            // leaves FlowStatus at Running and skips the finish log.
            this.FlowStatus = FlowExecutionStatus.Completed;

            this.LogInfo(string.Format("Running flow finished for: {0}", this.FlowName));
        }

        /// <summary>
        /// Sends Force Enumeration message to UI to clear loader for the fresh scan.
        /// </summary>
        private void SendForceEnumerationMessageToUI()
        {
            //To clear loader, send Message for "PCDr.ForceEnumeration"
            BaseModel forceEnumerationMessage = PcDrMessageProducer.GetHardwareTestRunDiagsMessage(Utilities.CommandTable.PcDrForceEnumeration.MessageID, Utilities.CommandTable.PcDrForceEnumeration.Command);
            // The message comes from the hardware-test run-diags builder, with the
            // PcDrForceEnumeration message ID and command swapped in.
            this.WorkflowEngineManager.Execute(forceEnumerationMessage);
        }
    }
}
