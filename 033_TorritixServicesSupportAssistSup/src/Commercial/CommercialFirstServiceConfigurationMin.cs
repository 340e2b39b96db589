using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    /// <summary>
    /// Minimal first-run setup for the commercial client.
    /// </summary>
    public class CommercialFirstServiceConfigurationMin : FirstServiceConfigurationMin
    {
        internal override string GetDataPath()
        {
            // Resolves to CommonApplicationData\SupportAssistBusinessClient\Client, a folder
            // shared by all users of the machine.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "SupportAssistBusinessClient", "Client");
        }

        /// <summary>
        /// This method is intentionally kept empty. As part of SACM-2214 scheduling
        /// of task is not handled through windows scheduler from server release onwards.
        /// </summary>
        public override void CreateAutoUpdateTaskSchedule()
        {
            // Empty method
        }
    }
}
