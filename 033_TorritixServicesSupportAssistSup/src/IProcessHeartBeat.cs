namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The caller supplies the upload setting to ProcessHB.
    /// </summary>
    public interface IProcessHeartBeat
    {
        /// <summary>
        /// Process all the task required for heartbeat.
        /// </summary>
        /// <param name="uploadSetting"></param>
        void ProcessHB(bool uploadSetting);

        /// <summary>
        /// Get Warranty Information during Upgrade
        /// </summary>
        void CheckandUpdateWarrantyDuringUpgrade();
    }
}
