namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The consumer edition's data-collection consent choice shown by the UI (0: no consent feature).
    /// </summary>
    public enum UserConsent
    {
        NA = 1,
        OptIn = 2,
        OptOut = 3
    }
}
