namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// Implementations apply browser feature settings before the embedded view is created.
    /// </summary>
    public interface IBrowserEmulator
    {
        /// <summary>
        /// Set browser feature
        /// </summary>
        void SetBrowserFeature();
    }
}
