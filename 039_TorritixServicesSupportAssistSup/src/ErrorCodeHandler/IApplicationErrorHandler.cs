using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    /// <summary>
    /// This interface defines the contract for Application Error Handler
    /// </summary>
    public interface IApplicationErrorHandler
    {
        /// <summary>
        /// Gets the error details.
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        /// <returns></returns>
        string GetErrorDetails(string errorCode);

        /// <summary>
        /// Sets the error code.
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        /// <param name="ex">Exception</param>
        void LogError(string errorCode, Exception ex = null);

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        /// <param name="isLoggingRequired">True - If Logging required</param>
        /// <param name="ex">Exception</param>
        void HandleError(string errorCode, bool isLoggingRequired = true, Exception ex = null);

        /// <summary>
        /// Gets or sets the diags manager.
        /// </summary>
        /// <value>
        /// The diags manager.
        /// </value>
        IDiagnosticsManager DiagsManager { get; set; }
    }
}
