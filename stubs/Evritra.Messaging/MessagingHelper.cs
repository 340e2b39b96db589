// Stand-in for the companion service's messaging SDK (MessagingHelper), through which 024's HPDMessage
// queues a notice for the companion app to show. The companion app is not here: each queued message is
// appended as one line "<message id><TAB><package family name><TAB><payload>" to the file named by
// MESSAGING_QUEUE (default MessageQueue.log in the working folder).
using System;
using System.IO;

namespace Evritra.VantageService.Utilities.Messaging
{
    public static class MessagingHelper
    {
        private static readonly object g_fileLock = new object();

        public static void QueueMessage(string messageId, object payload, string packageFamilyName)
        {
            string path = Environment.GetEnvironmentVariable("MESSAGING_QUEUE");
            lock (g_fileLock)
            {
                File.AppendAllText(string.IsNullOrEmpty(path) ? "MessageQueue.log" : path,
                    messageId + "\t" + packageFamilyName + "\t" + payload + Environment.NewLine);
            }
        }
    }
}
