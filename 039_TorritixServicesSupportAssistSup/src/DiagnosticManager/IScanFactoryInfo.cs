using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This interface defines the contract for collection of all scan factories 
    /// </summary>
    public interface IScanFactoryInfo
    {
        /// <summary>
        /// This object defines the type of scan factory
        /// </summary>
        ScanFactoryType FactyorType { get; set; }

        /// <summary>
        /// This object holds the instance of scan factory
        /// </summary>
        IScanFactory ScanFactory { get; set; }

        /// <summary>
        /// Gets or sets the launch context.
        /// </summary>
        /// <value>
        /// The launch context.
        /// </value>
        LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Gets the scan request.
        /// </summary>
        /// <value>
        /// The scan request.
        /// </value>
        DiagnosticScanInformation TriggerScanInfo { get; }
    }
}
