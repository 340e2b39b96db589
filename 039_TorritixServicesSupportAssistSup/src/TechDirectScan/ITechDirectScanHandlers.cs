namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan
{
    /// <summary>
    /// Reports a finished remote-technician scan back to the remote command processor.
    /// </summary>
    public interface ITechDirectScanSuccessHandler : IScanSuccessHandler
    {
    }

    /// <summary>
    /// Reports a failed remote-technician scan back to the remote command processor.
    /// </summary>
    public interface ITechDirectScanErrorHandler : IScanErrorHandler
    {
    }
}
