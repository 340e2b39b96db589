namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    /// <summary>
    /// Error numbers sent to eSupport when its diagnostics flow fails, beside the ones the handlers
    /// give as numbers (106 blocked, 107 no progress in time, 111 device not found).
    /// </summary>
    public enum ErrorCode
    {
        PipeConnectionFailed = 101,
        EnumerationFailure = 102,
        TimeOutInDiagnosticScan = 103,
        UnexpectedErrorWithException = 104
    }
}
