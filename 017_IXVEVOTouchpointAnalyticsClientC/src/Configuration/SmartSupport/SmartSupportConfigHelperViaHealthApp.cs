/*
 * Produces smart-support config from a signed JSON file left on disk by the health app. The
 * constructor resolves the file path once. DownloadOrCopyConfig reads the file, checks its
 * signature and compares that signature with the hash the caller passes in. Only when they differ
 * does it parse the signed content, add the signature and this helper's type name, and record this
 * helper as the previous source. CreateInstanceOfSSConfigHelper picks this helper when the service
 * is installed, and for a bounded number of rounds after it disappears.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    internal sealed class SmartSupportConfigHelperViaHealthApp : AbsSmartSupportConfigHelper
    {
        /// <summary>
        /// Default path pattern used when healthAppInfo gives no ConfigPath; {0} is filled with the
        /// common application data folder.
        /// </summary>
        private readonly string _shAppConifgPath= @"{0}\IXVEVO\IXVEVO TechPulse SmartHealth\HpSmarthHealth.json";
        #region Fields

        private static readonly ILog LOG;
        private readonly Lazy<FileInfo> _shAppConifgFileInfo;

        #endregion

        #region Constructors

        static SmartSupportConfigHelperViaHealthApp()
        {
            LOG = LogManager.GetLogger(ConfigHelperViaHealthAppTypeName);
        }

        /// <summary>
        /// The full path is fixed here; Lazy defers only the creation of the FileInfo object.
        /// </summary>
        public SmartSupportConfigHelperViaHealthApp(SmartHealthAppInfo healthAppInfo) : base()
        {
            lock (_opsMutex)
            {
                var configPath = healthAppInfo?.ConfigPath ?? _shAppConifgPath;
                LOG.Debug($"SmartHealth config file path :: [{configPath}]");
                var filePath = string.Format(configPath, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                LOG.Debug($"Smart-Health app config file path :: [{filePath}]");
                _shAppConifgFileInfo = new Lazy<FileInfo>(() => new FileInfo(filePath));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Refreshes the cached FileInfo on every access, so Exists reflects the disk at call time
        /// rather than at construction.
        /// </summary>
        public FileInfo SmartHealthConfig
        {
            get
            {
                lock (_opsMutex)
                {
                    _shAppConifgFileInfo.Value?.Refresh();
                    return _shAppConifgFileInfo.Value;
                }
            }
        }

        public override SmartHealthAppInstalledStatus IsSmartHealthAppInstalled => SmartHealthAppInstalledStatus.True;
        internal override string TypeName => ConfigHelperViaHealthAppTypeName;

        #endregion

        #region Methods

        #region Internal Methods

        /// <summary>
        /// Returns true whenever the file's signature is valid, including when it equals
        /// inputs["Hash"] and jObject stays null. Returns false when the file is missing or blank,
        /// the signature is invalid or an exception occurs. dataChanged is set before any check and
        /// is true on every return path.
        /// </summary>
        internal override bool DownloadOrCopyConfig(Dictionary<string, object> inputs, out bool dataChanged, out JObject jObject,
            out StringBuilder message)
        {
            lock (_opsMutex)
            {
                dataChanged = true;
                jObject = null;
                message = new StringBuilder();

                try
                {
                    inputs = inputs ?? new Dictionary<string, object>();
                    var exists = SmartHealthConfig.Exists;
                    LOG.Debug($"[{SmartHealthConfig}] exists? :: [{exists}]");
                    if (SmartHealthConfig.Exists)
                    {
                        var cachedData = string.Empty;

                        if (inputs.ContainsKey("Hash"))
                        {
                            cachedData = Convert.ToString(inputs["Hash"]) ?? string.Empty;
                        }
                        var data = FileSystemUtils.ReadLineWithPermission(SmartHealthConfig);
                        LOG.Debug($"Has Value in file [{SmartHealthConfig}]..?? :: [{!string.IsNullOrWhiteSpace(value: data)}]");
                        if (!string.IsNullOrWhiteSpace(value: data))
                        {
                            var signHandle = new SignatureHelperV2(data);
                            var validSignature = signHandle.ValidSignature;
                            LOG.Debug($"[{SmartHealthConfig}] has valid signature..?? :: [{validSignature}]");
                            if (validSignature)
                            {
                                var signature = signHandle.GetSignature();
                                LOG.Debug($"[{SmartHealthConfig}] has signature value..?? :: [{!string.IsNullOrWhiteSpace(signature)}]");
                                if (!string.IsNullOrWhiteSpace(signature))
                                {
                                    // Example: inputs["Hash"] "abc" and a file signature "abc"
                                    // mean nothing is parsed, jObject stays null and true is
                                    // returned.
                                    var sameSingature = signature == cachedData;
                                    LOG.Debug($"Store hash and Smart-Health file hash is same? :: [{sameSingature}]");
                                    LOG.Debug($"Cached Hash :: [{cachedData}]");
                                    LOG.Debug($"Smart-Health config hash :: [{signature}]");
                                    if (!sameSingature)
                                    {
                                        jObject = signHandle.GetContent() is string signedContent ? LinqFuncUtils.ConvertToJObject(signedContent) : null;
                                        if (jObject != null)
                                        {
                                            // The stored Hash is the file's own signature, the
                                            // same value the comparison above checks
                                            // inputs["Hash"] against.
                                            jObject["Hash"] = signHandle.GetSignature();
                                            jObject[SourceTypeNameKey] = TypeName;
                                            // Recording this type lets
                                            // CreateInstanceOfSSConfigHelper keep choosing the
                                            // health-app helper for up to MaxRetry rounds if the
                                            // service later goes missing.
                                            UpdatePrevInstanceTypeName(TypeName);
                                            dataChanged = true;
                                        }
                                    }
                                }
                                return true;
                            }
                            else
                            {
                                message.AppendLine(SmartHealthConfig?.FullName + " file hash is not valid, hash [" + signHandle?.GetSignature() + "]");
                            }

                            // Reached only for an invalid signature; the raw file text is logged.
                            LOG.Debug($"Logging Smart-Health [{SmartHealthConfig}] data for debugging purpose.");
                            LOG.Debug(data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    message.AppendLine($"{ex}");
                    LOG.Info($"Error :: {ex}");
                }
                return false;
            }
        }
        #endregion

        #endregion
    }
}
