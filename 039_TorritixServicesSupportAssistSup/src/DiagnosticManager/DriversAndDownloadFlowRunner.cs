/*
 * Runs the drivers-and-downloads scan as one step in a chain of flow runners. ExecuteFlowStep
 * first reads the shared cancel flag on ScanningInfo.BaseInfo. If the flag is set, it marks the
 * step Completed and passes control straight to Sucessor. Otherwise it moves FlowStatus to Running
 * and then Completed around a single WorkflowEngineManager.Execute call, which carries the request
 * built by GetDriversAndDownloadScanMessage. That request takes its source from LaunchContext, so
 * LaunchContext should be assigned before the step runs.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class DriversAndDownloadFlowRunner : BaseFlowRunner, IDriversAndDownloadFlowRunner
    {
        public DriversAndDownloadFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            this.FlowName = StepType.DriversAndDownloadScanFlow;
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
        /// LaunchContext
        /// </summary>
        public LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Executes the Flow Step.
        /// </summary>
        public void ExecuteFlowStep()
        {
            // Only this cancel path calls Sucessor; the normal path below returns without calling
            // it.
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                this.LogInfo("Drivers and downlad scan started.");
                this.FlowStatus = FlowExecutionStatus.Completed;
                if (this.Sucessor != null)
                {
                    this.Sucessor.ExecuteFlowStep();
                }

                return;
            }
            this.LogInfo(string.Format("Running flow started for: {0}", this.FlowName));

            this.FlowStatus = FlowExecutionStatus.Running;

            // Execute runs inline and nothing here catches it, so if it throws, FlowStatus stays
            // at Running and the finish log is skipped.
            WorkflowEngineManager.Execute(this.GetDriversAndDownloadScanMessage());

            this.FlowStatus = FlowExecutionStatus.Completed;

            this.LogInfo(string.Format("Running flow finished for: {0}", this.FlowName));
        }


        /// <summary>
        /// Builds DriversAndDownloContext message.
        /// </summary>
        /// <returns>Drivers and Download Contect message.</returns>
        private BaseModel GetDriversAndDownloadScanMessage()
        {
            // The request goes to the agent as a Request with no acknowledgement asked. Its
            // message ID and command come from the drivers-and-downloads entry of CommandTable,
            // and it carries an empty payload dictionary.
            BaseModel message = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = HandlerUtility.GetClientSourceFromLaunchContext(LaunchContext),
                    Target = ClientSource.SupportAssistAgent,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.DriversAndDownloadScanCommand.MessageID,
                    Command = CommandTable.DriversAndDownloadScanCommand.Command,
                    Status = true,
                    Message = new System.Collections.Generic.Dictionary<string, object>()
                }
            };
            return message;
        }
    }
}
