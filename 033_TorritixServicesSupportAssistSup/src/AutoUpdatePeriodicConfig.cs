/*
 * Fetches the periodic agent configuration by running four installer-package steps in order:
 * create a temporary directory, download the files, validate their certificate and decompress
 * them. Each step runs only if the previous one returned true.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class AutoUpdatePeriodicConfig : IAutoUpdatePeriodicConfig
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AutoUpdatePeriodicConfig));

        [Dependency]
        public ISupportAssistInstallerPackage SupportAssitInstallerPackage { get; set; }

        /// <summary>
        /// Download and Decompress periodic configuration file
        /// </summary>
        /// <returns></returns>
        public SupportAssistAgentConfiguration TriggerAutoUpdatePeriodicConfig()
        {
            // This default empty configuration is returned unchanged when any step returns false
            // or throws, so callers receive a non-null object rather than null.
            SupportAssistAgentConfiguration periodicConfiguration = new SupportAssistAgentConfiguration();

            try
            {
                // Step 1:  Create Temporary Directory for downloaing configuration file
                if (SupportAssitInstallerPackage.CreateTemporaryDownloadDirectory())
                {
                    // Step 2 : Download File
                    if (SupportAssitInstallerPackage.DownloadPeriodicUpdateFiles())
                    {
                        // Step 3 : Verify Certificate
                        if (SupportAssitInstallerPackage.ValidatePeriodicUpdateFileCertificate())
                        {
                            // Step 4 : DecompressFile
                            periodicConfiguration = SupportAssitInstallerPackage.DeCompressPeriodicUpdateFile();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The exception is swallowed and the default
                // configuration is returned.
                Logger.Error(string.Format("Error occurred while downloading, verifying and decompressing the configuration file: {0}", ex.Message));
            }

            return periodicConfiguration;
        }

    }
}
