/*
 * ProManage upgrade counterpart of the commercial minimal configuration, using the same
 * SupportAssist ProManage\Client folder as first start.
 */
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial;
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.ProManage
{
    public class PromanageUpgradeServiceConfigurationMin : CommercialUpgradeServiceConfigurationMin
    {
        /// <summary>
        /// Gets the application data path
        /// </summary>
        internal override string GetDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist ProManage", "Client");
        }

        /// <summary>
        /// The body is empty and does not call base, so no auto-update task is scheduled here.
        /// </summary>
        public override void CreateAutoUpdateTaskSchedule()
        {
            // Blocking 
        }
    }
}
