/*
 * Declares notification result states and a contract that reports a notification's completion or
 * pushes HTML for one element, both tagged by id and version.
 */
using System;

namespace Torritix.Notification
{
    public static class V1
    {
        public enum NotificationCompleteResultEnumV1
        {
            /// <summary>
            /// COMPLETED is zero, so it is the enum's default value.
            /// </summary>
            COMPLETED = 0,
            FAILED,
            SUPPRESSED,
            POSTPONED,
            WAITING_FOR_REBOOT
        }

        public interface IPhobosCommunicatorV1
        {
            void SendNotificationCompleteMessage(string id, int version, NotificationCompleteResultEnumV1 result, DateTime completionTime);
            void SendNotificationHtmlUpdateMessage(string id, int version, string elementId, string elementHtml);
        }
    }
}
