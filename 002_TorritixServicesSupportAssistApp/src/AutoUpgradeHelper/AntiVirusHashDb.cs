using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    /// <summary>
    /// One antivirus hash database the auto update keeps (base or update file): its version, where
    /// it lies and when it was last updated. The data layer stores it; the update checks compare
    /// versions.
    /// </summary>
    public class AntiVirusHashDb
    {
        public EHashEbType DbType { get; set; }

        public string Version { get; set; }

        public string Path { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// Whether the file was already handed to the SRE engine.
        /// </summary>
        public bool IsSREShared { get; set; }
    }
}
