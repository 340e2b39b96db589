namespace Torritix.Services.SupportAssist.SupportAssistUI.ViewModel
{
    /// <summary>
    /// Enum for header icon visibility based on notificaiton
    /// </summary>
    public enum eIconVisibility
    {
        /// <summary>
        /// Hidden is the default value, so the icon starts hidden.
        /// </summary>
        Hidden,
        Visible
    }
}
