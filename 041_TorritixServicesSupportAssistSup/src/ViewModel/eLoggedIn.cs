namespace Torritix.Services.SupportAssist.SupportAssistUI.ViewModel
{
    /// <summary>
    /// Whether the user has logged in to MyAccount
    /// </summary>
    public enum eLoggedIn
    {
        /// <summary>
        /// Yes is member zero, so a default eLoggedIn reads as logged in; set it explicitly.
        /// </summary>
        Yes,
        No
    }
}
