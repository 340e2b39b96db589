/*
 * Handles two error requests that arrive through the workflow engine. HandleError reads the error
 * fields from the message header, marks the shared scan state as cancelled and sends an
 * unexpected-scan-error message with a redirect. Details clears tracked messages, acknowledges the
 * request if asked, moves the migration state on from a finished download, and then passes the
 * request to the CDM error API. Both methods catch every exception: HandleError logs it, and
 * Details logs it and calls the API's exception handler.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Its dependencies are properties that Unity fills through the Dependency attribute, so they
    /// must be set before either method is called.
    /// </summary>
    public class ErrorHandler : IRequestHandler
    {
        /// <summary>
        /// One logger is shared by every instance of the class.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ErrorHandler), "");

        /// <summary>
        /// WorkflowEngine Manager Instance
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the value of IDiagnosticsManager.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets the value of IBaseHandlerApi.
        /// </summary>
        [Dependency]
        public IBaseHandlerApi BaseApi { get; set; }

        /// <summary>
        /// Gets or sets the CDM Error Handler API
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// Gets or sets the instance of MessageTracker.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Handles the Error - Error messages from SRE
        /// </summary>
        /// <param name="request">The request.</param>
        public void HandleError(BaseModel request)
        {
            try
            {
                // A request without its metadata or header is dropped without any response or log
                // entry.
                if (request == null || request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // If the header message dictionary is null or has no "ErrorNo" key, the value
                // stays empty.
                string errorNo = string.Empty;
                if (request.MessageHeader.Message != null && (request.MessageHeader.Message).ContainsKey("ErrorNo"))
                {
                    errorNo = (request.MessageHeader.Message)["ErrorNo"].ToString();
                }

                string errorMessageContents = string.Empty;
                if (request.MessageHeader.Message != null && (request.MessageHeader.Message).ContainsKey("ErrorMessage"))
                {
                    errorMessageContents = (request.MessageHeader.Message)["ErrorMessage"].ToString();
                }

                // The cancel flag goes on the ScanningInfo that the diagnostics manager holds, so
                // the change reaches past this call.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                // The reply is sent even when neither error key was present.
                WorkflowEngineManager.SendResponse(SREMessageProducer.GetUnexpectedScanErrorMessage("UIInstance", "Redirect", ""));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Exception occurred in while processing HandleError request: {0} ", e));
            }
        }

        /// <summary>
        /// Trigger the Details.
        /// </summary>
        /// <param name="request">Error request</param>
        public void Details(BaseModel request)
        {
            try
            {
                // Every registration in the message tracker is removed before any reply is sent.
                MessageTracker.UnregisterAll();
                // An acknowledgement is sent only when the sender set AckRequired, and it carries
                // the ErrorDetails command.
                if (request.MetaData.AckRequired)
                {
                    BaseModel ackMessage = BaseApi.GetAckMessage(Utilities.CommandTable.ErrorDetails);
                    WorkflowEngineManager.SendResponse(ackMessage);
                    Logger.Info("Acknowledge send for Message: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command);
                }

                // Only DownloadItems_Completed is moved on to ProcessItems_Started, and every
                // other migration state is left as it is.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState == ECDMMigrationStatus.DownloadItems_Completed)
                {
                    DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState = ECDMMigrationStatus.ProcessItems_Started;
                }

                ErrorHandlerApi.ProcessErrorDetails(request, true);
            }
            catch (Exception ex)
            {
                // If the acknowledgement or processing throws, the error is logged and the CDM
                // API's own exception handling runs in its place.
                Logger.Error("Exception in Error -> Details : ", ex);
                ErrorHandlerApi.HandleCDMException();
            }
        }
    }
}
