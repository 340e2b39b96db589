using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners
{
    /// <summary>
    /// The TechDirect antivirus command scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITechDirectAntivirusCommandScanFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The TechDirect spyware command scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITechDirectSpywareCommandScanFlow : IFlowRunner
    {
    }
}
