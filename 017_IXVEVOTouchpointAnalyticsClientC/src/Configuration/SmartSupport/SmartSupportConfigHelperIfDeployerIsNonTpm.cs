/*
 * Config helper selected when the deployer value lacks "tpm"; both operations skip all file and
 * network work and only log.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    internal sealed class SmartSupportConfigHelperIfDeployerIsNonTpm : AbsSmartSupportConfigHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SmartSupportConfigHelperIfDeployerIsNonTpm));

        #region Constructors

        public SmartSupportConfigHelperIfDeployerIsNonTpm() : base()
        {
        }

        #endregion

        #region Properties

        public override SmartHealthAppInstalledStatus IsSmartHealthAppInstalled => SmartHealthAppInstalledStatus.Unknown;
        internal override string TypeName => "SmartSupportConfigHelperIfDeployerIsNonTpm";

        #endregion

        #region Methods

        #region Internal Methods

        /// <summary>
        /// Returns true with dataChanged false and jObject null, so the caller sees success but
        /// gets nothing to apply; the message repeats the log text.
        /// </summary>
        internal override bool DownloadOrCopyConfig(Dictionary<string, object> inputs, out bool dataChanged, out JObject jObject,
            out StringBuilder message)
        {
            dataChanged = false;
            jObject = null;
            message = new StringBuilder();
            LOG.Debug("Deployer is not TPM, Skip Download or copy Smart-Support config.json.");
            message.AppendLine("Deployer is not TPM, Skip Download or copy Smart-Support config.json.");
            return true;
        }

        /// <summary>
        /// Unlike the base version, data is left null rather than an empty JObject, and no local
        /// file is read or deleted.
        /// </summary>
        internal override bool ReadLocalConfig(FileInfo fileInfo, GlobalFileMutexHelper fileMutex, out JObject data)
        {
            data = null;
            LOG.Debug("Deployer is not TPM so skiped process local smart support config file if present.");

            return false;
        }
        #endregion

        #endregion
    }
}
