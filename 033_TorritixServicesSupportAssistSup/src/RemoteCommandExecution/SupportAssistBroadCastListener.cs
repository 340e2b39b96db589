/*
 * Checks whether a received comma-separated list of service tags includes this machine's tag.
 * VerifyServiceTags passes the incoming string through DecryptedMessage, splits it on commas and
 * compares the parts with the value from FetchServiceTags.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    public class SupportAssistBroadCastListener : ISupportAssistBroadCastListener
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistBroadCastListener));
        private const int listenPort = 5700;
        /// <summary>
        /// The comma matches the separator SupportAssistBroadCastPublisher uses when joining tags.
        /// </summary>
        private char[] split = { ',' };

        /// <summary>
        /// To Verify the service tag
        /// </summary>
        public bool VerifyServiceTags(string serviceTagEncryptedString)
        {
            var decryptedToken = DecryptedMessage(serviceTagEncryptedString);
            // Null or empty input, or an empty result, returns false without splitting.
            if (!string.IsNullOrEmpty(decryptedToken))
            {
                var tagList = decryptedToken.Split(split).ToList();
                var serviceTag = FetchServiceTags();
                // The match is exact and case-sensitive on a whole entry, so an entry with a
                // leading space does not match.
                if (tagList.Contains(serviceTag))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Method to fetch service tag
        /// </summary>
        private string FetchServiceTags()
        {
            return "ServiceTag1";
        }

        private string DecryptedMessage(string encryptedMessage)
        {
            return encryptedMessage;
        }

        public void UpdateTimeStamp()
        {
        }

        public void ListenerPort()
        {
        }
    }
}
