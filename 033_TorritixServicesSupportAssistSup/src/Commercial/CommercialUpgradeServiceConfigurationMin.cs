using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    /// <summary>
    /// Upgrade-time setup for the commercial client. It uses the same data folder as first-run
    /// setup.
    /// </summary>
    public class CommercialUpgradeServiceConfigurationMin : UpgradeServiceConfigurationMin
    {
        internal override string GetDataPath()
        {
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

        /// <summary>
        /// Call main method to migrate timestamp
        /// </summary>
        internal override void MigrateTimeStampFromPeviousReleases()
        {
            var upgradedFromVersion = DataAccess.GetUpgradedFromVersion();
            // Only the major part is compared. "1.4.2" migrates and "2.0" does not. A null or
            // empty value skips migration, and a non-numeric major part makes Convert.ToInt32
            // throw.
            if ((!(string.IsNullOrEmpty(upgradedFromVersion))) && (Convert.ToInt32(upgradedFromVersion.Split('.')[0]) < 2))
            {
                MigrateTimeStamp();
            }
        }

        /// <summary>
        /// migrate timestamp
        /// </summary>
        private void MigrateTimeStamp()
        {
            Logger.Info("Migrating TimeStamp data");
            DataAccess.MigrateStringDateToUnixTimeStamp();
            DataAccess.MigrateDateTimeToUnixTimeStamp();
        }
    }
}
