/*
 * Entry points for TechDirect scan requests, all working on the shared
 * DiagnosticsScanManager.ScanningInfo.BaseInfo. Start checks the request, acknowledges it if
 * asked, maps the EOptimizationType in the message to a scan factory type, marks a TD scan in
 * progress and hands the factory to the diagnostics manager.
 * CheckIfAntiVirusTDScanPreConditionsMet lets the paused scan resume only after the malformed,
 * country and entitlement checks pass. UpdateCaseDetails stores case details from a request. The
 * two Send methods report the result through the injected success or error handler. Failures are
 * not thrown: each path logs, records scan error details and sets TechDirectScanErrorOccurred.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan
{
    public class TechDirectScanHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TechDirectScanHandler));

        #region Dependency Variables
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }
        
        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }

        [Dependency]
        public ITechDirectScanErrorHandler TechDirectScanErrorHandler { get; set; }

        [Dependency]
        public ITechDirectScanSuccessHandler TechDirectScanSuccessHandler { get; set; }
        #endregion

        /// <summary>
        /// All collaborators are [Dependency] properties that Unity sets after construction, so
        /// none of them may be used inside this constructor.
        /// </summary>
        public TechDirectScanHandler()
        {

        }

        public void Start(BaseModel request)
        {
            try
            {
                Logger.Info($"Tech direct scan handler Start invoked at {DateTime.UtcNow}");
                // Checks every header field and manager object that the rest of Start reads, so
                // later lines can dereference them without further null checks.
                if (request == null || request.MessageHeader == null || request.MessageHeader.Message == null ||
                    request.MessageHeader.MessageID == null || request.MessageHeader.Command == null ||
                    DiagnosticsScanManager == null || DiagnosticsScanManager.ScanningInfo == null || DiagnosticsScanManager.ScanningInfo.BaseInfo == null)
                {
                    Logger.Warn("Cannot process TD scan due to invalid request");
                    
                    HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Invalid or malformed TD request", true);
                    
                    // If DiagnosticsScanManager or its BaseInfo was the null item, there is no
                    // flag to set.
                    if (DiagnosticsScanManager?.ScanningInfo?.BaseInfo != null)
                        DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                    return;
                }

                // The acknowledgement is sent before any scan work begins, so the sender is
                // acknowledged even if the scan fails to start.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(
                            "Acknowledge send for Message: " + request.MessageHeader.MessageID + " and Command: " +
                            request.MessageHeader.Command);
                };

                // Requires the key, a non-null value, and a value that Enum.TryParse accepts as a
                // name or a number. If any of these fails, Start ends without starting a scan and
                // without setting an error flag. A number outside the defined values still parses
                // and then maps to ScanFactoryType.None.
                if (request.MessageHeader.Message.ContainsKey("EOptimizationType") &&
                    request.MessageHeader.Message["EOptimizationType"] != null &&
                    Enum.TryParse(request.MessageHeader.Message["EOptimizationType"].ToString(), out EOptimizationType optimizationType))
                {
                    LaunchContext launchContext = HandlerUtilityWrapper.GetLaunchContextFromModel(request);
                    ScanFactoryType scanFactoryType = GetScanFactoryType(optimizationType);
                    Logger.Info($"{scanFactoryType} started for Message: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command + ", LaunchContext: " + launchContext);
                    // The in-progress flag is set before the trigger info is built and the factory
                    // started. The catch block does not reset it if a later line throws.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.IsTechDirectScanInProgress = true;
                    DiagnosticScanInformation techDirectScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.TechDirectScanFlow, null);
                    // Creating the step chain and running it is left to the diagnostics manager,
                    // using the type, launch context and trigger info built above.
                    DiagnosticsScanManager.StartAndRunScanFactory(scanFactoryType, launchContext, techDirectScanInformation);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Start request for TechDirectScan Handler", ex);
                HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Error occurred while running TD scan", true);
                if (DiagnosticsScanManager?.ScanningInfo?.BaseInfo != null)
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
            }
        }

        public void CheckIfAntiVirusTDScanPreConditionsMet(BaseModel message)
        {
            try
            {
                if (message == null || message.MessageHeader == null)
                {
                    Logger.Warn("Invalid TD request. Hence TD diagnostics will not run");
                    
                    HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Invalid or malformed TD request", true);
                    
                    // This branch and the ones below assume the manager and its BaseInfo exist,
                    // unlike Start, which checks them first.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                    return;
                }
                else if (SupportAssistProcessor.IsChinaCountry())
                {
                    Logger.Warn("China country identified. Hence TD diagnostics will not run");
                    // Marks the incoming message as unsuccessful. The malformed branch above
                    // cannot do this because MessageHeader may be null there.
                    message.MessageHeader.Status = false;
                    
                    HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.CountryNotSupported, "China country identified", true);
                    
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                    return;
                }
                else if (!DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.Feature_VIRUS_SCAN) &&
                           !SupportAssistProcessor.IsElevatedAccountWithValidWarranty())
                {
                    Logger.Warn("User is not entitled for Antivirus scan. Hence TD diagnostics will not run");
                    message.MessageHeader.Status = false;
                    
                    HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.CountryNotSupported, "Requested TD scan is not available for this warranty", true);
                    
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                    return;
                }
                // Only this path resumes the scan; each refusing branch returns without calling
                // ResumeScan.
                DiagnosticsScanManager.ResumeScan();

            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing CheckIfAntiVirusTDScanPreConditionsMet", ex);
                HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Error occurred while running TD scan", true);
                DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
            }
        }

        public void UpdateCaseDetails(BaseModel request)
        {
            try
            {
                // An incomplete request is ignored silently, with no error recorded.
                if (request == null || request.MessageHeader == null || request.MessageHeader.Message == null ||
                    request.MessageHeader.MessageID == null || request.MessageHeader.Command == null)
                {
                    return;
                }
                List<CaseDetails> caseDetailsList = new List<CaseDetails>();
                if (request.MessageHeader.Message.ContainsKey("CaseDetails") && request.MessageHeader.Message["CaseDetails"] != null)
                {
                    // Serializing and then deserializing turns whatever object sits under
                    // "CaseDetails" into a typed List<CaseDetails>, as long as it serializes as a
                    // JSON array of case objects.
                    List<CaseDetails> agentCaseDetailsList = JsonConvert.DeserializeObject<List<CaseDetails>>(JsonConvert.SerializeObject(request.MessageHeader.Message["CaseDetails"]));
                    // A null or empty list leaves any TechDirectCaseDetails already on BaseInfo
                    // unchanged, so an empty array does not clear earlier details.
                    if (agentCaseDetailsList != null && agentCaseDetailsList.Any())
                    {
                        agentCaseDetailsList.ForEach(x => caseDetailsList.Add(x));
                        DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectCaseDetails = caseDetailsList;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing UpdateCaseDetails", ex);
                HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Error occurred while running TD scan", true);
                DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
            }

        }

        public void SendTDSuccessResponse(BaseModel request = null)
        {
            try
            {
                Logger.Debug("Inside SendTDSuccessResponse");
                if (DiagnosticsScanManager == null
                || DiagnosticsScanManager.ScanningInfo == null
                || DiagnosticsScanManager.ScanningInfo.BaseInfo == null)
                {
                    return;
                }
                // The response is built from the last stored database record for the current
                // factory type. The success handler then resumes the scan and reports success.
                ScanSuccessResponse scanSuccessResponse = CreateTechDirectScanSuccessResultResponse();
                TechDirectScanSuccessHandler?.HandleSuccessfulExecution(scanSuccessResponse);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while sending TDSuccessResponse: {0}", ex);
            }
        }

        public void SendTDErrorResponse(BaseModel request = null)
        {
            try
            {
                Logger.Debug("Inside SendTDErrorResponse");
                if (DiagnosticsScanManager == null
                || DiagnosticsScanManager.ScanningInfo == null
                || DiagnosticsScanManager.ScanningInfo.BaseInfo == null)
                {
                    return;
                }
                // When no earlier step recorded an error, a generic system error is filled in
                // first, so the error handler gets details from this run.
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanErrorDetails == null)
                {
                    HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Error occurred while running TD scan", true);
                }
                TechDirectScanErrorHandler?.HandleError(DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanErrorDetails);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while sending TDErrorResponse: {0}", ex);
            }
        }

        private ScanSuccessResponse CreateTechDirectScanSuccessResultResponse()
        {
            ScanSuccessResponse scanSuccessResponse = new ScanSuccessResponse();

            try
            {
                //Based on the scan flow, fetch the result from database for the relevant component scan
                switch (DiagnosticsScanManager.CurrentFactoryType)
                {
                    case ScanFactoryType.TechDirectAntiVirusCommandScanFactory:
                    case ScanFactoryType.TechDirectSpywareCommandScanFactory:
                        scanSuccessResponse.ScanDetails = DataAccess.GetLastTechDirectAntiVirusScanRecord();
                        break;

                    case ScanFactoryType.TechDirectCleanFilesFactory:
                        scanSuccessResponse.ScanDetails = DataAccess.GetTechDirectCleanFilesLastScanRecord();
                        break;

                    case ScanFactoryType.TechDirectHardwareTestFactory:
                        scanSuccessResponse.ScanDetails = DataAccess.GetTechDirectHardwareTestLastScanRecord();
                        break;

                    case ScanFactoryType.TechDirectOptimizeNetworkFactory:
                        scanSuccessResponse.ScanDetails = DataAccess.GetTechDirectOptimizeNetworkLastScanRecord();
                        break;

                    case ScanFactoryType.TechDirectDriverScanFactory:
                    case ScanFactoryType.TechDirectDriverFixFactory:
                        scanSuccessResponse.ScanDetails = DataAccess.GetLastTechDirectDriversAndDownloadsScanRecord();
                        break;
                }

                // The message is the JSON form of the same details object that the success handler
                // passes on.
                if (scanSuccessResponse.ScanDetails != null)
                {
                    scanSuccessResponse.SuccessResponseMessage = JsonConvert.SerializeObject(scanSuccessResponse.ScanDetails);
                }
                Logger.Debug("TD success response message is : " + scanSuccessResponse.SuccessResponseMessage);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while triggering CreateTechDirectScanSuccessResultResponse : {0}", ex);
            }

            // When the lookup throws, the response is still returned, carrying whatever was set
            // before the exception.
            return scanSuccessResponse;
        }

        private ScanFactoryType GetScanFactoryType(EOptimizationType optimizationType)
        {

            // Any optimization type not listed below stays None.
            ScanFactoryType scanFactoryType = ScanFactoryType.None;
            switch (optimizationType)
            {
                case EOptimizationType.Antivirus:
                    scanFactoryType = ScanFactoryType.TechDirectAntiVirusCommandScanFactory;
                    break;
                case EOptimizationType.Antimalware:
                    scanFactoryType = ScanFactoryType.TechDirectSpywareCommandScanFactory;
                    break;
                case EOptimizationType.CleanTemporaryFiles:
                    scanFactoryType = ScanFactoryType.TechDirectCleanFilesFactory;
                    break;
                case EOptimizationType.HardwareTest:
                    scanFactoryType = ScanFactoryType.TechDirectHardwareTestFactory;
                    break;
                case EOptimizationType.ConnectivityTest:
                    scanFactoryType = ScanFactoryType.TechDirectOptimizeNetworkFactory;
                    break;
                case EOptimizationType.OptimizePerformance:
                    scanFactoryType = ScanFactoryType.TechDirectTunePerformanceFactory;
                    break;
                case EOptimizationType.DriversAndDownloadScan:
                    scanFactoryType = ScanFactoryType.TechDirectDriverScanFactory;
                    break;
                case EOptimizationType.DriversAndDownloadFix:
                    scanFactoryType = ScanFactoryType.TechDirectDriverFixFactory;
                    break;
            }
            return scanFactoryType;
        }
    }
}
