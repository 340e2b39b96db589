/*
 * Gives the commercial click-stream log folder,
 * SupportAssistBusinessClient\Client\Agent\logs\ClickStream under the machine-wide common
 * application data folder; ProManage uses it too.
 */
using System;
using System.IO;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public class CommercialClickFeedPath : IClickFeedPath
    {
        #region Methods
        public string GetClickFeedPath()
        {
            return
                  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssistBusinessClient", "Client", "Agent", "logs", "ClickStream");
        }

        #endregion
    }
}
