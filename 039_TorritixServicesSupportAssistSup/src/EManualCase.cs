namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Key for mannual case
    /// </summary>
    public enum EManualCase
    {
        /// <summary>
        /// Keys used for a manual case.
        /// </summary>
        Issue,
        Description,
        Category,
        ShowManualCase
    }
}
