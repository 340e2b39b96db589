/*
 * Takes the UI's click-feed log text and its application-close flag from an incoming message and
 * passes them to NotificationUtility.WriteCoreClickFeedData. A missing key becomes an empty string
 * or false. Any failure is logged and not rethrown.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using DomainModel;
    using Logger;
    using Notification;
    using System;
    using WorkflowEngine.Handler;

    /// <summary>
    /// Implement UI's ClickFeed actions log feature
    /// </summary>
    /// <seealso cref="IRequestHandler" />
    public class ClickFeedLogHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ClickFeedLogHandler), string.Empty);
        /// <summary>
        /// This method checks command type and calls appropriate method.
        /// </summary>
        /// <param name="request">message instance</param>
        public void WriteLog(BaseModel request)
        {
            try
            {
                // A message with no metadata or header is dropped silently. A null request or a
                // null Message dictionary throws instead, and the catch below logs it.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                object UILog;
                if (!request.MessageHeader.Message.ContainsKey(EClickFeed.Log.ToString()))
                {
                    UILog = string.Empty;
                }
                else
                {
                    UILog = request.MessageHeader.Message[EClickFeed.Log.ToString()].ToString();
                }

                // Convert.ToBoolean accepts a bool or a "true"/"false" string and turns a null
                // value into false. Any other string throws FormatException, so nothing is
                // written.
                bool isAppClose = request.MessageHeader.Message.ContainsKey(EClickFeed.IsApplicationClose.ToString())
                   ? Convert.ToBoolean(request.MessageHeader.Message[EClickFeed.IsApplicationClose.ToString()])
                   : false;

                NotificationUtility.WriteCoreClickFeedData(UILog.ToString(), isAppClose);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while Writing ActionLogs for UI" + ex);
            }
        }
    }
}
