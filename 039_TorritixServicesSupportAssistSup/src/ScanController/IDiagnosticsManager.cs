using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// This interface defines the contract for diagnostics manager
    /// </summary>
    public interface IDiagnosticsManager
    {
        /// <summary>
        /// Starts the and run scan factory.
        /// </summary>
        /// <param name="scanFactory">The scan factory.</param>
        /// <param name="launchPoint">The launch point.</param>
        /// <param name="scanInformation">The scan information.</param>
         void StartAndRunScanFactory(ScanFactoryType scanFactory , LaunchContext launchPoint, DiagnosticScanInformation scanInformation);

        /// <summary>
        /// Resumes the scan.
        /// </summary>
        void ResumeScan();

        /// <summary>
        /// Gets or sets the scan factory list.
        /// </summary>
        /// <value>
        /// The scan factory list.
        /// </value>
        IScanFactoryInfoList ScanFactoryList { get; set; }

        /// <summary>
        ///  Used for updating and monitoring the overall progress of the flow
        /// </summary>
        IScanFlowInformation ScanningInfo { get; set; }
        
        /// <summary>
        /// Skips the next step from factory.
        /// </summary>
        void SkipNextStepFromFactory();

        /// <summary>
        /// Gets or sets the pc dr connection manager.
        /// </summary>
        /// <value>
        /// The pc dr connection manager.
        /// </value>
        IPcDrConnectionManager PcDrConnManager { get; set; }

        /// <summary>
        /// Redirect To error UI Page.
        /// </summary>
        void RedirectToErrorPage();

        /// <summary>
        /// Gets or sets the notification helper.
        /// </summary>
        /// <value>
        /// The notification helper.
        /// </value>
        INotificationHelper PcDrNotificationHelper { get; set; }

        /// <summary>
        /// Flush Scan Data on FactoryExecution Completed
        /// </summary>
        void FlushScanDataOnCloseUI();

        /// <summary>
        /// Method to terminate session for pc-dr lifetime expiry
        /// </summary>
        void TerminatePcDrSessionOnError();

        /// <summary>
        /// Gets or sets the feature mappings helper.
        /// </summary>
        /// <value>
        /// The feature mappings helper.
        /// </value>
        IFeatureMappingHelper FeatureMappingsHelper { get; set; }

        /// <summary>
        /// Gets the initialize extension message.
        /// </summary>
        /// <param name="alertFlowStatus">The alert flow status.</param>
        /// <param name="isRunAll"></param>
        /// <returns></returns>
        BaseModel GetInitExtensionMessage(AlertFlowStatus alertFlowStatus , bool isRunAll);

        /// <summary>
        /// Sets the ESupport factory completed as per current factory type.
        /// </summary>
        void SetCurrentFactoryCompleted();
        
        /// <summary>
        /// Used to update the point where UI starts processing the PID message received from TechAgent
        /// </summary>
        void UpdateUiLaunchingTime();

        IApplicationErrorHandler AppErrorHandler { set; get; }
        
        /// <summary>
        /// Gets the flow status from optimization result.
        /// </summary>
        /// <returns></returns>
        AlertFlowStatus GetFlowStatusFromOptimizationResult();

        /// <summary>
        /// Gets the launch context.
        /// </summary>
        /// <value>
        /// The launch context information. <seealso cref="LaunchContext"/>
        /// </value>
        LaunchContext LaunchContext { get;}

        /// <summary>
        /// Gets the type of the current factory.
        /// </summary>
        /// <value>
        /// The type of the current factory.
        /// </value>
        ScanFactoryType CurrentFactoryType { get; }

        /// <summary>
        /// Gets the running scan factory.
        /// </summary>
        /// <value>
        /// The running scan factory.
        /// </value>
        IScanFactory RunningScanFactory { get; }

        /// <summary>
        /// Gets the requested model from handler.
        /// </summary>
        /// <value>
        /// The requested model from handler.
        /// </value>
        BaseModel RequestedModelFromHandler { get; }

        /// <summary>
        /// Gets the UI launch time stamp viewer.
        /// </summary>
        /// <value>
        /// The UI launch time stamp viewer.
        /// </value>
        UILaunchingTimeViewer UiLaunchTimeStampViewer { get; }

        /// <summary>
        /// Reset Abruptly Terminated Scan CurrentFactoryType.
        /// </summary>
        void ResetAbruptlyTerminatedScanFactoryType();

        /// <summary>
        /// Dianostic flow Type either New Flow / Old Flow
        /// </summary>
        DiagnosticFlowType CurrentScanFlowType { get; }

        /// <summary>
        /// Diagnostic Scan Information
        /// </summary>
        DiagnosticScanInformation TriggerScanInfo { get; }
    }
}
