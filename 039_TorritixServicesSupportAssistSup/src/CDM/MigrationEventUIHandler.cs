using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    /// <summary>
    /// Replays the cached compatibility result to the UI on request, for example when the UI comes
    /// back to the migration flow.
    /// </summary>
    public class MigrationEventUIHandler : IRequestHandler
    {
        /// <summary>
        /// Holds the instance of ILogger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationEventUIHandler));

        #region Properties

        /// <summary>
        /// Gets or sets the WorkflowEngineManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticsManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets the PreCheckApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IPreCheckHandlerApi PreCheckApi { get; set; }
        /// <summary>
        /// Gets or sets the MigrationHandlerApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IMigrationHandlerApi MigrationApi { get; set; }

        /// <summary>
        /// Gets or sets the CompatibilityApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public ICompatibilityHandlerApi CompatibilityApi { get; set; }

        #endregion All Properties

        #region All Methods
        /// <summary>
        /// Handles Events.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void ContinueEventStatus(BaseModel request)
        {
            // Unlike the other handlers, this one has no try/catch, so exceptions reach the
            // caller.
            if (request.MetaData.AckRequired == true)
            {
                this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }

            // The result is replayed only while the stage is InProgress or Compatible; in any
            // other state nothing is sent.
            if (this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted == ECDMCompatibilityStatus.InProgress ||
                   this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted == ECDMCompatibilityStatus.Compatible)
            {
                // The cache stays null between MigrationResponse clearing it and storing the new
                // reply, and in that window nothing is sent.
                if (this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse != null)
                {
                    // The same cached message object is sent again each time, without a new
                    // sequence number.
                    this.WorkflowEngineManager.SendResponse(this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse);
                    Logger.Debug("Sending the Compatibility Status Details to UI");
                }
            }
        }
        #endregion
    }
}
