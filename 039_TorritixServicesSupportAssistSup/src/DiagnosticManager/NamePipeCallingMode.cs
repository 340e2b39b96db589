namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary> Used when the ePSA throws a busy error while SR has started
    ///           In this scenario some wait is required for simulating a BSOD
    /// </summary>
    public enum NamePipeCallingMode
    {
        /// <summary> Normal functionality
        /// </summary>
        Normal = 0,
        /// <summary>The upgrade scenario when ePSA busy error and SR Simulated BSOD
        /// </summary>
        UpgradeScenario,
        /// <summary>The back ground when ePSA busy error while other diag run
        /// </summary>
        BackGround,
        /// <summary>The fore ground when ePSA has busy error
        /// </summary>
        ForeGround
    }
}
