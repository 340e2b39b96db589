/*
 * Gives the consumer click-stream log folder, SupportAssist\Client\Agent\logs\ClickStream under
 * the machine-wide common application data folder, used when neither commercial nor ProManage is
 * set.
 */
using System;
using System.IO;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public class ConsumerClickFeedPath : IClickFeedPath
    {
        #region Methods
        public string GetClickFeedPath()
        {
            return
                  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent", "logs", "ClickStream");
        }

        #endregion
    }
}
