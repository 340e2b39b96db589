namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Type holds available theme types
    /// </summary>
    public enum ThemeType
    {
        /// <summary>
        /// Generic is the default value, which applies when no theme is specified.
        /// </summary>
        Generic,
        MoxieChat
    }
}
