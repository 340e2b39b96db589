/*
 * Shared base for the diagnostic flow runners. Unity fills the [Dependency] properties when the
 * container builds the object, so the members below depend on that injection. Each runner inherits
 * an entitlement check that maps its flow type and launch context to a feature flag, a logging
 * helper, a request-envelope builder and a bounded wait on the PcDr enumeration signal. A typical
 * runner checks the shared ScanningInfo for cancel, may call IsServiceEntitled with itself, builds
 * a model and passes it to WorkflowEngineManager.Execute.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// FlowName, LaunchContext and the other flow members are declared by each subclass, not here,
    /// so IsServiceEntitled takes the runner as a parameter instead of reading them from this.
    /// </summary>
    public class BaseFlowRunner
    {
        /// <summary>
        /// One static logger for the whole hierarchy, tagged with BaseFlowRunner, so messages that
        /// subclasses write through LogInfo are logged under this type.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BaseFlowRunner));

        /// <summary>
        /// Holds Workflow Engine Manager instance.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { set; get; }

        /// <summary>
        /// Holds DataAccess instance for accessing DataAccess services.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { set; get; }

        /// <summary>
        /// Holds PcDr ConnManager instance.
        /// </summary>
        [Dependency]
        public PcDrConnectionManager PcDrConnManager { set; get; }

        /// <summary>
        /// Holds scanning information instance.
        /// </summary>
        [Dependency]
        public IScanFlowInformation ScanningInfo { set; get; }

        /// <summary>
        /// Holds supportassist processor instance.
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { set; get; }

        /// <summary>
        /// Holds Handler Utility wrapper.
        /// </summary>
        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { set; get; }

        /// <summary>
        /// instance to UI App ErrorHandler
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { set; get; }

        /// <summary>
        /// Holds Workflow Session Manager instance.
        /// </summary>
        [Dependency]
        public IWorkflowSessionManager WorkflowSessionManager { set; get; }

        /// <summary>
        /// Holds Diagnostic Scan information.
        /// </summary>
        public DiagnosticScanInformation TriggerScanInfo { set; get; }


        /// <summary>
        /// Function will check for the Entitlement of the requested flow.
        /// </summary>
        /// <returns>true /false.</returns>
        public bool IsServiceEntitled(IFlowRunner flowRunner)
        {
            // flowRunner is dereferenced here, so a null runner throws before any entitlement
            // lookup.
            Logger.Info(string.Format("Checking entitlement for {0}", flowRunner.FlowName.ToString()));
            // Stays false for any StepType the switch does not list, such as DIYTroubleShootFlow,
            // PcDrEnumerationFlow or NamePipeMessageFlow, so those flows are reported as not
            // entitled.
            bool result = false;
            switch (flowRunner.FlowName)
            {
                // The prep step needs no entitlement and skips the data lookup.
                case StepType.PrepStep:
                    result = true;
                    break;
                case StepType.CleanFilesScanFlow:
                    // Scheduled-scan contexts check the plain feature and every other context
                    // checks the SupportTab variant; for example, a clean-files scan started
                    // outside a scheduled scan is gated by CleanFilesSupportTabScan.
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.CleanFilesScan);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.CleanFilesSupportTabScan);
                    }
                    break;
                case StepType.CleanFilesFixFlow:
                    // Same context split as the scan case, using the fix features.
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.CleanFilesFix);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.CleanFilesSupportTabFix);
                    }
                    break;
                case StepType.TunePerformanceScanFlow:
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformanceScan);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformanceSupportTabScan);
                    }
                    break;
                case StepType.TunePerformanceFixFlow:
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformanceFix);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformanceSupportTabFix);
                    }
                    break;
                case StepType.OptimizeNetworkScanFlow:
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeNetworkScan);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeNetworkSupportTabScan);
                    }
                    break;
                case StepType.OptimizeNetworkFixFlow:
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeNetworkFix);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeNetworkSupportTabFix);
                    }
                    break;
                // SecurityScanFlow reaches this case through its own entitlement check, so a
                // missing feature here becomes its entitlement-failure response.
                case StepType.SecurityScanFlow:
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecurityScan);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecuritySupportTabScan);
                    }
                    break;
                case StepType.SecurityFixFlow:
                    if (HandlerUtility.IsScheduleScanContext(flowRunner.LaunchContext))
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecurityFix);
                    }
                    else
                    {
                        result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecuritySupportTabFix);
                    }
                    break;
                // These four step types share one feature flag, and their launch context is not
                // consulted.
                case StepType.TechDirectAntivirusCommandScanFlow:
                case StepType.TechDirectSpywareCommandScanFlow:
                case StepType.DriversAndDownloadScanFlow:
                case StepType.TechDirectResponseFlow:
                    result = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TechnicalDirectResponseScan);
                    break;
            }

            // A single exit for the not-entitled result keeps the log line consistent for every
            // flow type, including the unlisted ones that kept the false default.
            if (!result)
            {
                Logger.Info(string.Format("This system is not entitled to run {0}", flowRunner.FlowName.ToString()));
                return false;
            }
            Logger.Info(string.Format("This system is entitled to run {0}", flowRunner.FlowName.ToString()));
            return true;
        }

        /// <summary>
        /// To log message
        /// </summary>
        /// <param name="message"></param>
        public void LogInfo(string message)
        {
            // Routes subclass messages through the shared static logger.
            Logger.Info(message);
        }

        /// <summary>
        /// Function to return base model
        /// </summary>
        /// <returns></returns>
        public BaseModel GetBaseModel(string messageID, string command)
        {
            // Builds a new request envelope on each call, with SRE as both source and target, a
            // fixed version string and no acknowledgement. Message starts as an empty dictionary
            // that callers can fill before sending.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.SRE,
                    Target = ClientSource.SRE,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = messageID,
                    Command = command,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// Returns false at once unless enumeration is Running. Otherwise it blocks the calling
        /// thread for up to three minutes on the enumeration handler's event and then re-reads the
        /// status. It returns true only if enumeration is still Running after the wait, whether the
        /// wait ended by signal or by timeout.
        /// </summary>
        public bool IsEnumerationStillRunning()
        {
            // if enumeration state is not running, return false, else wait for event
            if (ScanningInfo.BaseInfo.EnumerationStatus != PcDrEnumerationStatus.Running)
            {
                // Only Running leads to a wait; any other status, including a completed or
                // not-started enumeration, returns false without blocking.
                return false;
            }
            // The event is an AutoResetEvent, so a successful wait consumes the signal. A second
            // caller waiting at the same time will block until the next signal or its own timeout.
            bool isSignaled = ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.WaitOne(
                new TimeSpan(0, 3, 0));

            // The wait result is only logged. The decision depends on the status re-read below, so
            // a timeout after the enumeration has already finished still returns false.
            Logger.Info("Enumeration signal status: " + isSignaled.ToString());
            // check for status once again after event is signaled from enum handler
            return ScanningInfo.BaseInfo.EnumerationStatus == PcDrEnumerationStatus.Running;
        }
    }
}
