using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    /// <summary>
    /// Which parent processes may hand the client a token on its command line (config
    /// "jwtArgParser.v1"): the telemetry agent of a TPM deployment, or the whitelisted ones.
    /// Names are lower-cased process names; nothing is allowed when the config has none.
    /// </summary>
    public sealed class JwtArgParserInfo
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(JwtArgParserInfo));

        [JsonProperty("techpulseProcessName")]
        public string TechpulseProcessName { get; set; } = string.Empty;

        [JsonProperty("whitelistedProcessName")]
        public List<string> WhitelistedProcessName { get; set; } = new List<string>();

        public static JwtArgParserInfo CreateInstance()
        {
            JwtArgParserInfo info = null;
            try
            {
                info = TaConfigurationFile.Instance.ReadObject("jwtArgParser.v1").ConvertFromObject<JwtArgParserInfo>(true);
            }
            catch (Exception ex)
            {
                LOG.Debug($"No parent-process settings :: {ex.Message}");
            }

            info = info ?? new JwtArgParserInfo();
            info.TechpulseProcessName = (info.TechpulseProcessName ?? string.Empty).Trim().ToLower();
            info.WhitelistedProcessName = (info.WhitelistedProcessName ?? new List<string>())
                .Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim().ToLower()).ToList();
            return info;
        }
    }
}
