using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This ScanFactoryInfo will help to organize data 
    /// To avoid if loop with more arguments 
    /// </summary>
    public class ScanFactoryInfo : IScanFactoryInfo
    {
        /// <summary>
        /// Managed Flow Factory type
        /// </summary>
        public ScanFactoryType FactyorType { get; set; }
        /// <summary>
        /// IScanFactory interface instance
        /// </summary>
        public IScanFactory ScanFactory { get; set; }
        /// <summary>
        /// Launch Context
        /// </summary>
        public LaunchContext LaunchContext { get; set; }
        /// <summary>
        /// Scan information that triggered this scan. The setter is private, so it is set only
        /// through the public constructor.
        /// </summary>
        public DiagnosticScanInformation TriggerScanInfo { get; private set; }

        /// <summary>
        /// Prevent Empty
        /// </summary>
        private ScanFactoryInfo() { }
        /// <summary>
        /// Constructor for ScanFactoryInfo
        /// </summary>
        /// <param name="scanFactoryType">ScanFactoryType</param>
        /// <param name="scanFactory">IScanFactory</param>
        /// <param name="launchContext">LaunchContext</param>
        /// <param name="scanInformation">DiagnosticScanInformation</param>
        public ScanFactoryInfo(ScanFactoryType scanFactoryType, IScanFactory scanFactory, LaunchContext launchContext, DiagnosticScanInformation scanInformation)
        {
            // All four values are stored as given, with no null checks; the three public setters
            // can replace them later, but TriggerScanInfo cannot.
            this.FactyorType = scanFactoryType;
            this.ScanFactory = scanFactory;
            this.LaunchContext = launchContext;
            this.TriggerScanInfo = scanInformation;
        }
    }
}
