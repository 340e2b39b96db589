/*
 * Handles a successful TechDirect scan step. It resumes the diagnostics scan, then reports
 * SUCCESSFUL together with the scan details to the remote command processor. It does nothing when
 * the shared BaseInfo is missing, and it logs exceptions instead of throwing them.
 */
using System;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan
{
    public class TechDirectScanSuccessHandler : ITechDirectScanSuccessHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TechDirectScanSuccessHandler));
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public ISupportAssistRemoteCommandProcessor SupportAssistRemoteCommandProcessor { get; set; }

        public void HandleSuccessfulExecution(ScanSuccessResponse scanSuccessResponse)
        {
            try
            {

                Logger.Debug("Inside HandleSuccessfulExecution");
                if (DiagnosticsScanManager?.ScanningInfo?.BaseInfo == null)
                {
                    return;
                }

                // The scan is resumed before the notification. If ResumeScan throws, the success
                // status is never reported.
                DiagnosticsScanManager.ResumeScan();

                Logger.Info($"Sending success response during TechDirect scan with successResponseMessage : {scanSuccessResponse?.SuccessResponseMessage}");
                // A null response is passed on as null details instead of raising an exception,
                // because of the null-conditional access.
                SupportAssistRemoteCommandProcessor.NotifyCurrentRemoteCommandExecutionStatus(RemoteCommandWorkflowExecutionStatusEnum.SUCCESSFUL, scanSuccessResponse?.ScanDetails);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while sending TDSuccessResponse: {0}", ex);
            }
        }
    }
}
