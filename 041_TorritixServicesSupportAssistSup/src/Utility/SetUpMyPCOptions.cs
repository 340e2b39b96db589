namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Enumeration which holds the options for Tiles in SetupMyPC
    /// </summary>
    public enum SetUpMyPCOptions
    {
        /// <summary>
        /// Enum holds value for WindowsUpdate
        /// </summary>
        WindowsUpdate,

        /// <summary>
        /// Enum holds value for SetupEmail
        /// </summary>
        SetupEmail,

        /// <summary>
        /// Enum holds value for SetupPrinter
        /// </summary>
        SetupPrinter,

        /// <summary>
        /// Enum holds value for InternetOptions
        /// </summary>
        InternetOptions,

        /// <summary>
        /// Enum holds value for DesktopBackground
        /// </summary>
        DesktopBackground,

        /// <summary>
        /// Enum holds value for StoreSettings
        /// </summary>
        StoreSettings
    }
}
