/*
 * Holds a diagnostics request set aside for later: the scan factory type, launch context and
 * request model that NotificationHelper uses to rebuild scan info and restart the scan.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    public class RequestedDiagnosticsInfo : IRequestedDiagnosticsInfo
    {
        public ScanFactoryType DiagnosticsRequestType { get; set; }
        public LaunchContext launchPoint { get; set; }
        public BaseModel RequestedModel { get; set; }
    }
}
