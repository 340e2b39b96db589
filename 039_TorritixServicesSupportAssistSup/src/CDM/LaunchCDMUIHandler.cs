/*
 * Starts a migration session. Start clears the shared migration data, records whether this machine
 * is the new PC, sets the component to Migration and saves that CDM is running. It then either
 * sends a precheck message to a CDM process that is already running, or launches one under a
 * CDMInit timeout. StartCDM only acknowledges the UI and updates the new-PC flag. Both methods
 * write into DiagnosticsScanManager.ScanningInfo.MigrationData, which GetEstimatedTime in
 * MigrationInfoUIHandler later reads.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    public class LaunchCDMUIHandler : IRequestHandler
    {
        #region dependency injection

        /// <summary>
        /// Dependency injection for DataAccessLayer.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for DiagnosticsManager.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for WorkflowEngineManager.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for ILaunchCDMApi.
        /// </summary>
        [Dependency]
        public ILaunchCDMApi LaunchCDMApi
        {
            get; set;
        }

        [Dependency]
        public IPreCheckHandlerApi PreCheckApi
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IErrorHandlerApi.
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IMessageTracker.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker
        {
            get; set;
        }
        #endregion dependency injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LaunchCDMUIHandler));

        /// <summary>
        /// Handles the Migration Start commad  from UI :StartMigrationSession
        /// </summary>
        /// <param name="request">The request.</param>
        public void Start(BaseModel request)
        {
            try
            {
                // The reset comes first so no value from an earlier session survives into this
                // one. Every assignment to MigrationData below must stay after it.
                DiagnosticsScanManager.ScanningInfo.MigrationData.Reset();
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // A missing NewPC key throws KeyNotFoundException, and a value Convert.ToBoolean
                // cannot read throws from that call. Both land in the catch and end in
                // HandleCDMException.
                DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration = Convert.ToBoolean(request.MessageHeader.Message[MigrationPcType.NewPC.ToString()]);
                DiagnosticsScanManager.ScanningInfo.MigrationData.Component = ECDMComponent.Migration;
                // The setting is saved before the running check, so it holds "TRUE" on both
                // branches below.
                DataAccess.SaveAppSettingValue(EAppSetting.IsCDMRunning, "TRUE");

                // When the process is already up, no launch and no CDMInit timer are needed; the
                // precheck message is sent to the existing process instead.
                if (LaunchCDMApi.IsCDMEXERunning())
                {
                    Logger.Info("Already CDM is running");
                    PreCheckApi.SendPrechekMigrationMessageToCdm();
                }
                else
                {
                    // The timer is registered before the launch so that a process which starts but
                    // never reports back still triggers the UI timeout (value 120).
                    MessageTracker.Register(MessageTrackerTimeOutKey.CDMInit, this.ErrorHandlerApi.SendTimeoutMessageToUI, 120);

                    if (LaunchCDMApi.LaunchCDMProcess() == false)
                    {
                        // On a failed launch the timer is removed first, so the error page is the
                        // only outcome and no timeout message follows it.
                        MessageTracker.UnRegister(MessageTrackerTimeOutKey.CDMInit);

                        Logger.Error(string.Format("Error: Failed to launch the {0} EXE, redirecting to error page", "TorritixDataManager"));
                        DiagnosticsScanManager.RedirectToErrorPage();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Exception occurred in while processing Start request for CDM {0} ", e.Message));
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the StartCDM command from UI
        /// </summary>
        /// <param name="request">The request.</param>
        public void StartCDM(BaseModel request)
        {
            // There is no try/catch here, so a null header or metadata, or a missing NewPC key,
            // throws to the caller. Unlike Start, nothing is reset or launched. The key is taken
            // from ECDMRequestMessage rather than MigrationPcType.
            Logger.Info("StartCDM command from UI: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
            if (request.MetaData.AckRequired)
            {
                WorkflowEngineManager.SendAcknowledgementAsync(request);
                Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }

            DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()]);
        }
    }
}
