namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Home-page title codes of a scan's outcome that the handlers name (below 1000: not an error).
    /// </summary>
    public enum OptimizationResult
    {
        Cancelled = 8
    }
}
