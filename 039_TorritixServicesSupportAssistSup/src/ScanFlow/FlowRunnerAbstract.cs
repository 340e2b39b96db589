/*
 * Base class for scan flow steps. It wraps a subclass's ExecuteFlowStepAction in Running and
 * Completed status changes with log lines, and these statuses are what ScanFactory reads to choose
 * the next step. When the shared cancel flag is set, the step skips its action, marks itself
 * Completed and calls its successor directly.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    public abstract class FlowRunnerAbstract : BaseFlowRunner, IFlowRunner
    {
        public abstract void ExecuteFlowStepAction();
        #region Public Fileds and Properties

        public virtual StepType FlowName { get; set; }
        public virtual FlowExecutionStatus FlowStatus { get; set; }
        public virtual IFlowRunner Sucessor { get; set; }
        
        public virtual LaunchContext LaunchContext { get; set; }
        #endregion Public Fileds and Properties

        #region Public Methods
        public virtual void HandleCancelAction()
        {
            LogInfo($"Scan cancelled and exiting {FlowName}");
            //Mark the execution status as the Execution status can be null/New
            FlowStatus = FlowExecutionStatus.Completed;
            // A successor derived from this class sees the same cancel flag, so one cancel walks
            // the rest of the chain and marks every step Completed in a single call.
            Sucessor?.ExecuteFlowStep();
        }

        public virtual void ExecuteFlowStep()
        {
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                HandleCancelAction();
                return;
            }
            LogInfo($"Running flow started for: {FlowName}");
            // Completed is assigned only after the action returns. If ExecuteFlowStepAction
            // throws, the status stays Running, and GetNextFlowStep will no longer choose this
            // step.
            FlowStatus = FlowExecutionStatus.Running;
            ExecuteFlowStepAction();
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo($"Running flow finished for: {FlowName}");
        }
        #endregion Public Methods
    }
}
