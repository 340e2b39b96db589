/*
 * Sends a troubleshooting request built from the message ID and command already stored in the
 * shared scan info, then runs it through the workflow engine. One handler pair goes through the
 * security-scan message builder, and every other pair goes through the DIY builder. The step has
 * no cancel or entitlement check and does not call Sucessor.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
 
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class DIYTroubleShootFlow : BaseFlowRunner, IDIYTroubleShootFlow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DIYTroubleShootFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.DIYTroubleShootFlow;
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

        /// <summary>
        /// Function to Launch trouble shooting Guide
        /// </summary>
        public void ExecuteFlowStep()
        {
            LogInfo(string.Format("Running flow started for: {0}", FlowName));

            // This placeholder is replaced in both branches below.
            BaseModel flowModel = new BaseModel();
            
            // Both the message ID and the command must match the DIY6 handler entry for the
            // security-scan builder to be used.
            if((ScanningInfo.BaseInfo.MessageID == CommandTable.DIY6TroubleShootHandler.MessageID)
                    && (ScanningInfo.BaseInfo.Command == CommandTable.DIY6TroubleShootHandler.Command))
            {
                // Passes null as the third argument, whereas SecurityScanFlow passes
                // WorkflowEngineManager there.
                flowModel = SREMessageProducer.GetSecurityScanMessage(ScanningInfo.BaseInfo.MessageID, 
                                                                   ScanningInfo.BaseInfo.Command, null);
            }              
            else
            {
                flowModel = SREMessageProducer.GetDIYTroubleShootMessage(ScanningInfo.BaseInfo.MessageID, ScanningInfo.BaseInfo.Command); 
            }
            WorkflowEngineManager.Execute(flowModel);

            // Completed is set only after Execute returns, so if Execute throws, the status stays
            // New.
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }
    }
}
