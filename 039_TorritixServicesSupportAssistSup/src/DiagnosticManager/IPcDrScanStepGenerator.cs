using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Defines contract for generating steps / factories for series of diagnostics to be invokded together into a flow.
    /// </summary>
    public interface IPcDrScanStepGenerator
    {
        /// <summary>
        /// Generates the list of diagnostic steps / factories to be invoked, along with appropriate flow logic.
        /// </summary>
        /// <param name="scanType">Factory type <see cref="ScanFactoryType"/></param>
        /// <param name="launchContext">Launch Context <see cref="LaunchContext"/></param>
        /// <param name="triggerScanInformation">triggerScanInformation -  <seealso cref="DiagnosticScanInformation"/>.</param>
        /// <returns></returns>
        IFlowRunner GetScanFactory(ScanFactoryType scanType, LaunchContext launchContext, DiagnosticScanInformation triggerScanInformation);
    }
}
