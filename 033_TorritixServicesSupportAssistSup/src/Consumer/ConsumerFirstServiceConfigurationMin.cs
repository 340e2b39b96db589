/*
 * Supplies the consumer data folder for the minimal first-start configuration: the machine-wide
 * common application data folder joined with SupportAssist\Client.
 */
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerFirstServiceConfigurationMin : FirstServiceConfigurationMin
    {
        /// <summary>
        /// Gets the application data path
        /// </summary>
        internal override string GetDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client");
        }
    }
}
