/*
 * ProManage variant of the commercial minimal first-start configuration: it keeps data under a
 * separate SupportAssist ProManage\Client folder in common application data, ties the DSD port to
 * the manufacturer check and creates no auto-update task.
 */
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.ProManage
{
    public class PromanageFirstServiceConfigurationMin : CommercialFirstServiceConfigurationMin
    {
        /// <summary>
        /// Gets the application data path
        /// </summary>
        internal override string GetDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist ProManage", "Client");
        }
        /// <summary>
        /// /check Hardware
        /// </summary>
        public override bool CanEnableDsdPort()
        {
            // Allowed only when the SystemUtility manufacturer check returns true.
            return SystemUtility.IsTorritixManufacturer();
        }

        public override void CreateAutoUpdateTaskSchedule()
        {
            // Blocking 
        }
    }
}
