using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    /// <summary>
    /// Interface for Product Error Handler
    /// </summary>
    public interface IProductErrorHandler
    {
        /// <summary>
        /// Handle error with error code as argument
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        void HandleError(string errorCode);

        /// <summary>
        /// Diagnostics manager this handler works against; assign it before HandleError is called,
        /// since the contract gives no other way to reach the running scan.
        /// </summary>
        IDiagnosticsManager DiagnosticsScanManager { set; get; }
    }
}
