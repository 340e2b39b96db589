using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The support dashboard's requests of the detect service (HardwareDiags/GetDriverInfo and
    /// HardwareDiags/GetAlertInfo): the pending drivers and the hardware alerts in the agent's database,
    /// answered to the detect service through HandlerUtility's eSupport replies. And the support page's
    /// diagnostics (HardwareDiags/GetSystemInfo and RunDiagnostics), run through the PcDr engine as the
    /// eSupport flow and answered through HandlerUtility.ConstructESupportResponse.
    /// </summary>
    public class HardwareDiagsHandler : BaseHandler, IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsHandler), "");

        public void GetDriverInfo(BaseModel request)
        {
            try
            {
                HandlerUtility.ConstructESupportGetDriverResponse(request.MessageHeader.MessageID, request.MessageHeader.Command, DataAccess.GetDriverDetailsInfoList(), null);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while sending the driver details to eSupport", ex);
            }
        }

        public void GetAlertInfo(BaseModel request)
        {
            try
            {
                HandlerUtility.ConstructESupportGetAlertResponse(request.MessageHeader.MessageID, request.MessageHeader.Command, DataAccess.GetAlertsForSupportDashboard(), null);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while sending the alert details to eSupport", ex);
            }
        }

        /// <summary>
        /// The page's system information: the PcDr engine enumerates the devices (connected first when it
        /// is not), then SendSystemInfo answers.
        /// </summary>
        public void GetSystemInfo(BaseModel request)
        {
            ApplicationConstant.IsESupportFlow = true;
            BaseModel callBack = PcDrMessageProducer.GetHardwareGetSysInfoMessage(request.MessageHeader.MessageID, nameof(SendSystemInfo));
            callBack.MetaData.Target = ClientSource.ServiceAgent;
            DiagnosticsScanManager.PcDrConnManager.InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint.ESupportDiagnostics, callBack, true);
        }

        /// <summary>
        /// The enumeration's callback: the system information file the engine wrote; then the PcDr
        /// session ends (Terminate/Session), so that the page's next request starts a session of its own.
        /// </summary>
        public void SendSystemInfo(BaseModel request)
        {
            HandlerUtility.ConstructESupportResponse(DataAccess.GetAppSettingValue(EAppSetting.LatestSysInfoFilePath), 0);
            PushTerminateSessionMessage();
        }

        /// <summary>
        /// The page's diagnosis: the hardware and software categories, or the issues to fix (BSOD), run
        /// as the eSupport flow's scripts; the hardware test's handlers answer once the last has run.
        /// </summary>
        public void RunDiagnostics(BaseModel request)
        {
            try
            {
                ApplicationConstant.IsESupportFlow = true;
                List<string> scripts = new[] { ESupportDiagnostics.FixBSODIssues, ESupportDiagnostics.HardwareCategory, ESupportDiagnostics.SoftwareCategory }
                    .Where(key => request.MessageHeader.Message.ContainsKey(key.ToString()))
                    .SelectMany(key => Convert.ToString(request.MessageHeader.Message[key.ToString()]).ToLowerInvariant().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    .ToList();
                if (!scripts.Any())
                {
                    throw new ArgumentException("No category or issue to diagnose");
                }
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.HardwareTestFactory, LaunchContext.Esupport, HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Esupport, scripts));
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleError("10011", true, ex);
            }
        }
    }
}
