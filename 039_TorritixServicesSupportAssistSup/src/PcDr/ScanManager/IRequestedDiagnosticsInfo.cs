using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    /// <summary>
    /// This interface defines the contract for requested diagnostics info
    /// </summary>
    public interface IRequestedDiagnosticsInfo
    {
        /// <summary>
        /// Gets or sets the type of the diagnostics request.
        /// </summary>
        /// <value>
        /// The type of the diagnostics request.
        /// </value>
        ScanFactoryType DiagnosticsRequestType { get; set; }

        /// <summary>
        /// Gets or sets the launch point.
        /// </summary>
        /// <value>
        /// The launch point.
        /// </value>
        LaunchContext launchPoint { get; set; }

        /// <summary>
        /// Gets or sets the requested model.
        /// </summary>
        /// <value>
        /// The requested model.
        /// </value>
        BaseModel RequestedModel { get; set; }
    }
}
