namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Application error codes the handlers raise by name (the product error handlers switch on the
    /// number as text: 10004 is the failed PcDr enumeration).
    /// </summary>
    public enum ApplicationErrors
    {
        OperationFailed = 10004
    }
}
