namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Message enum, use the below enums to send a string message between SARA and SACUI.
    /// Please handle the corresponding enum message in the respective application.
    /// </summary>
    public enum UICommandMessage
    {
        /// <summary>
        /// None is the default value, so an unset command does nothing.
        /// </summary>
        None,

        // SARA UI -> SACUI
        OpenGetSupportPage,

        /// <summary>
        /// The remaining members also travel as strings, so the sending and receiving applications
        /// must agree on each name.
        /// </summary>
        HideGetSupportPage,

        MaximizeUI,

        MinimizeUI,

        RestoreUI,

        CloseUI,

        RestartUI,

        OpenScheduleScanConfirmDialog,

        OpenUrlInBrowser,

        LogFileUploadDialog,

        LoggerUI,

        DisableCloseButton,

        OpenPCSetup,

        OpenPassiveMaintenanceScanConfirmationDialog
    }
}
