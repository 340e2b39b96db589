using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Defines the contact for Scan Factories
    /// </summary>
    public interface IScanFactory
    {
        /// <summary>
        /// Gets or sets the step's flow name.
        /// </summary>
        /// <value>
        /// The step's flow name..
        /// </value>
        ScanFactoryType FactoryName { get; set; }

        /// <summary>
        /// Used for updating and monitoring the overall progress of the flow
        /// </summary>
        IScanFlowInformation ScanningInfo { get; }

        /// <summary>
        /// Gets or sets the root step of flow. Root / intitial step to be selected.
        /// </summary>
        /// <value>
        /// The root.
        /// </value>
        IFlowRunner Root { get; set; }

        /// <summary>
        /// Gets the next step of the flow, as per request received after current step got executed.
        /// </summary>
        /// <value>
        /// The next flow step.
        /// </value>
        IFlowRunner GetNextFlowStep { get;}
        
        /// <summary>
        /// Gets or sets the scan launch context.
        /// </summary>
        /// <value>
        /// The scan launch context.
        /// </value>
        LaunchContext ScanLaunchContext { get; set; }

        /// <summary>
        /// Gets or sets pc dr trigger scan information.
        /// </summary>
        /// <value>
        /// The trigger scan info.
        /// </value>
        DiagnosticScanInformation TriggerScanInfo { get; set; }
        
        /// <summary>
        /// Initializes the factory.
        /// </summary>
        /// <param name="scanType">Type of the scan.</param>
        /// <param name="launchPoint">The launch point.</param>
        void InitializeFactory(ScanFactoryType scanType, LaunchContext launchPoint);

        /// <summary>
        /// Initializes the factory.
        /// </summary>
        /// <param name="scanType">Type of the scan.</param>
        /// <param name="launchPoint">The launch point.</param>
        /// <param name="scanningInfo">The scanning information.</param>
        /// <param name="triggerScanInformation">Scan trigger information.</param>
        void InitializeFactory(ScanFactoryType scanType, LaunchContext launchPoint, IScanFlowInformation scanningInfo, DiagnosticScanInformation triggerScanInformation);

        /// <summary>
        /// Method to execute the factory identified by enum.
        /// </summary>
        /// <param name="scanFactory">The scan factory.</param>
        void ExecuteFactory(ScanFactoryType scanFactory);

        /// <summary>
        /// Resumes the execution.
        /// </summary>
        void ResumeExecution();
    }
}
