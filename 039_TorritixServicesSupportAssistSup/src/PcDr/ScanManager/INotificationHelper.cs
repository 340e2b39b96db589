using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    /// <summary>
    /// This interface defines the contract for manage Notification data
    /// </summary>
    public interface INotificationHelper
    {
        /// <summary>
        /// Gets or sets the current requested diagnostics information.
        /// </summary>
        /// <value>
        /// The current requested diagnostics information.
        /// </value>
        IRequestedDiagnosticsInfo CurrentRequesteDiagnosticsInfo { get; set; }

        /// <summary>
        /// Verifies the callback method is for pc dr notification.
        /// </summary>
        /// <param name="callBackModel">The call back model.</param>
        /// <returns></returns>
        bool VerifyCallbackMethodIsForPcDrNotification(BaseModel callBackModel);

        /// <summary>
        /// Resumes the suspended diagnostics request.
        /// </summary>
        /// <param name="diagnosticsManager">The diagnostics manager.</param>
        void ResumeSuspendedDiagnosticsRequest(IDiagnosticsManager diagnosticsManager);
    }
}
