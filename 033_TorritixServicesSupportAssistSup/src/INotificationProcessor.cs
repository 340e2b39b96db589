
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// isPupFixValid chooses between upgrade notification handling and other notifications. The
    /// returned string names the page to show.
    /// </summary>
    public interface INotificationProcessor
    {
        /// <summary>
        /// Gets queue items and Processes with QueueId & Returns url
        /// </summary>
        /// <param name="queueID">Notification queue id</param>
        /// <param name="isPupFixValid">true: Upgrade notification processing. Validates and processes other notification.; false:Other notification processing</param>
        /// <param name="isHandleUI"></param>
        /// <returns></returns>
        string ProcessNotificationAndGetPageName(string queueID, bool isPupFixValid, bool isHandleUI);
    }
}
