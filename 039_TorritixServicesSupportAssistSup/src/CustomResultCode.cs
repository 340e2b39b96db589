namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Result codes sent back to eSupport (1: failed, as for any unexpected error).
    /// </summary>
    public enum CustomResultCode
    {
        FAILED = 1
    }
}
