using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Defines the contract for Flow runner. It represents the individuals steps in the flow.
    /// </summary>
    public interface IFlowRunner
    {
        /// <summary>
        /// Gets or sets the step's flow name.
        /// </summary>
        /// <value>
        /// Helper class <seealso cref="StepType"/> class.
        /// </value>
        StepType FlowName { get; set; }

        /// <summary>
        /// Gets or sets the status of flow: Could be de defined as new or complete. It's not same as step status.
        /// </summary>
        /// <value>
        /// Helper class <seealso cref="FlowExecutionStatus"/> class.
        /// </value>
        FlowExecutionStatus FlowStatus { get; set; }

        /// <summary>
        /// Gets or sets the successor of present step.
        /// </summary>
        /// <value>
        /// The flow specific step.
        /// </value>
        IFlowRunner Sucessor { get; set; }

        /// <summary>
        /// Defines the execution of current step.
        /// </summary>
        void ExecuteFlowStep();

        /// <summary>
        /// Gets or sets the launch context.
        /// </summary>
        /// <value>
        /// The launch context.
        /// </value>
        LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Gets or sets the scan request.
        /// </summary>
        /// <value>
        /// The scan request.
        /// </value>
        DiagnosticScanInformation TriggerScanInfo { get; set; }
    }
}
