namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for UI Instance
    /// </summary>
    public enum EUIInstance
    {
        /// <summary>
        /// Key naming the page to open for a UI instance.
        /// </summary>
        Page,
        UIInstance
    }
}
