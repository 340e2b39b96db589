/*
 * Recognizes notification callbacks from the PCDR plug-in and keeps a diagnostics request that was
 * set aside. ResumeSuspendedDiagnosticsRequest later builds fresh scan info from the stored model
 * and hands it to the diagnostics manager to restart the scan.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    public class NotificationHelper : INotificationHelper
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(NotificationHelper), "");

        private object _syncObject = new Object();

        private IRequestedDiagnosticsInfo _iRequestedDiagnosticsInfo;

        /// <summary>
        /// Holds the suspended request, or null when none is waiting; each get and each set locks
        /// _syncObject.
        /// </summary>
        public IRequestedDiagnosticsInfo CurrentRequesteDiagnosticsInfo
        {
            get
            {
                lock (_syncObject)
                {
                    return _iRequestedDiagnosticsInfo;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _iRequestedDiagnosticsInfo = value;
                }
            }
        }

        private string _notificatonJobId = String.Empty;

        /// <summary>
        /// Returns true only for a callback whose target is PCDRPlugIn with MessageID
        /// "Notifications" and Command "Get". A null model, MetaData or MessageHeader gives false
        /// without logging.
        /// </summary>
        public bool VerifyCallbackMethodIsForPcDrNotification(BaseModel callBackModel)
        {
            if (callBackModel == null || callBackModel.MetaData == null || callBackModel.MessageHeader == null)
            {
                return false;
            }
            if (callBackModel.MetaData.Target == ClientSource.PCDRPlugIn && callBackModel.MessageHeader.MessageID == "Notifications" && callBackModel.MessageHeader.Command == "Get")
            {
                Logger.Info("Callback method is for Notification");

                return true;
            }
            Logger.Info("Callback method is not for Notification");
            return false;
        }

        public void ResumeSuspendedDiagnosticsRequest(IDiagnosticsManager diagnosticsManager)
        {
            // reset the suspended diagnostics Properties
            diagnosticsManager.PcDrConnManager.CallBackModel = null;
            diagnosticsManager.ScanningInfo.BaseInfo.CancelTriggerPoint = CancelTriggerPoint.NotSet;

            // The resets above run before this check, so they happen even when no request is
            // waiting.
            if (this.CurrentRequesteDiagnosticsInfo == null)
            {
                return;
            }
            var suspendedDiagnosticRequest = this.CurrentRequesteDiagnosticsInfo;
            // The stored request is cleared before the scan starts, so a second call does not
            // start it again.
            this.CurrentRequesteDiagnosticsInfo = null;

            var diagnosticsInformation = HandlerUtility.TriggerBuildScanInfo(suspendedDiagnosticRequest.RequestedModel, DiagnosticFlowType.Diagnostics, null);
            diagnosticsManager.StartAndRunScanFactory(suspendedDiagnosticRequest.DiagnosticsRequestType, suspendedDiagnosticRequest.launchPoint, diagnosticsInformation);
        }
    }
}
