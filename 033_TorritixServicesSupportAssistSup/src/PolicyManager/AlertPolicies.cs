// The alert policies: which hardware alerts (from the DDV collector, the PC-Doctor diagnostics or the
// user's manual case) the agent acts on, and with which severity, commodity and resolution type. The
// policies are XML files beside the agent (AppSettings.AlertPolicyFile, AppSettings.DiagnosticPolicyFile).
namespace Torritix.Services.SupportAssist.PolicyManager.Policies
{
    using System.Xml.Serialization;

    [XmlRoot("Policies")]
    public class Policies
    {
        [XmlElement("Policy")]
        public PoliciesPolicy[] Policy { get; set; }
    }

    /// <summary>
    /// One policy: the alerts it takes (event source, event id and trap id; "*" takes any) and what it
    /// sets on them.
    /// </summary>
    public class PoliciesPolicy
    {
        [XmlAttribute]
        public string EventSourceType { get; set; }

        [XmlAttribute]
        public string EventId { get; set; }

        [XmlAttribute]
        public string TrapId { get; set; }

        [XmlAttribute]
        public string CommodityType { get; set; }

        /// <summary>
        /// "Error" or "Warning" (the event-log entry written for a case of this alert).
        /// </summary>
        [XmlAttribute]
        public string Severity { get; set; }

        /// <summary>
        /// An ECaseSeverity name.
        /// </summary>
        [XmlAttribute]
        public string CaseSeverity { get; set; }

        /// <summary>
        /// An EAlertResolutionType name.
        /// </summary>
        [XmlAttribute]
        public string ResolutionType { get; set; }

        [XmlAttribute]
        public string AutoCaseType { get; set; }
    }
}

namespace Torritix.Services.SupportAssist.PolicyManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using Torritix.Services.SupportAssist.ApplicationSettings;
    using Torritix.Services.SupportAssist.DiagnosticDataProvider;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.LormeNo;
    using Torritix.Services.SupportAssist.PolicyManager.Policies;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Unity;

    public interface IAlertPolicyReader
    {
        IEnumerable<PoliciesPolicy> ReadPolicies(string policyFile);
    }

    public interface IAlertPolicyManager
    {
        /// <summary>
        /// The alerts of a DDV alert file that a policy takes, once each.
        /// </summary>
        IEnumerable<Alert> GetDDVFilteredAlerts(string alertFile);

        /// <summary>
        /// The failures of a PC-Doctor diagnostics report that a policy takes, once each.
        /// </summary>
        IEnumerable<Alert> GetDiagnosticFilteredAlerts(string diagsFile, string sysInfoFile);

        /// <summary>
        /// The alert of a case the user opens by hand for an issue type.
        /// </summary>
        Alert GetManualAlert(string serviceTag, string issueType);
    }

    public static class AlertPolicyExtensions
    {
        public const string Any = "*";

        /// <summary>
        /// True when the policy (source, event id, trap id) takes the alert: the source matches in any
        /// case, each id matches exactly or the policy's id is "*".
        /// </summary>
        public static bool IsValidAlert(this string alertEventSource, string alertEventId, string alertTrapId, string policyEventSource, string policyEventId, string policyTrapId)
        {
            return string.Equals(alertEventSource, policyEventSource, StringComparison.OrdinalIgnoreCase)
                && (policyEventId == Any || string.Equals(alertEventId ?? string.Empty, policyEventId ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                && (policyTrapId == Any || string.Equals(alertTrapId ?? string.Empty, policyTrapId ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class AlertPolicyReader : IAlertPolicyReader
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AlertPolicyReader), string.Empty);

        /// <summary>
        /// The policies of the file (a relative path is taken from the agent's folder); none when the file
        /// is missing or unreadable.
        /// </summary>
        public IEnumerable<PoliciesPolicy> ReadPolicies(string policyFile)
        {
            try
            {
                string path = Path.IsPathRooted(policyFile) ? policyFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, policyFile);
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var policies = (Policies.Policies)new XmlSerializer(typeof(Policies.Policies)).Deserialize(reader);
                    return policies.Policy ?? new PoliciesPolicy[0];
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the alert policies of " + policyFile, ex);
                return new PoliciesPolicy[0];
            }
        }
    }

    public class AlertPolicyManager : IAlertPolicyManager
    {
        public const string ManualEventSource = "MANUAL";

        private const string DefaultAlertPolicyFile = "AlertPolicy.xml";

        private const string DefaultDiagnosticPolicyFile = "DiagnosticPolicy.xml";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AlertPolicyManager), string.Empty);

        [Dependency]
        public IAlertPolicyReader AlertPolicyReader { get; set; }

        [Dependency]
        public IDDVDataTransformer DDVDataTransformer { get; set; }

        [Dependency]
        public IDiagnosticDataTransformer DiagnosticDataTransformer { get; set; }

        [Dependency]
        public IAppSettings AppSettings { get; set; }

        public IEnumerable<Alert> GetDDVFilteredAlerts(string alertFile)
        {
            return Filter(DDVDataTransformer.GetAlerts(alertFile), AlertPolicyFile);
        }

        public IEnumerable<Alert> GetDiagnosticFilteredAlerts(string diagsFile, string sysInfoFile)
        {
            return Filter(DiagnosticDataTransformer.GetAlerts(diagsFile, sysInfoFile), DiagnosticPolicyFile);
        }

        public Alert GetManualAlert(string serviceTag, string issueType)
        {
            var alert = new Alert(serviceTag)
            {
                EventSource = ManualEventSource,
                EventId = issueType,
                TrapId = string.Empty,
                Severity = ESeverity.Informational,
                CaseSeverity = ECaseSeverity.SSPRequest,
                TimeStamp = DateTime.UtcNow,
                ModifiedTime = DateTime.Now
            };
            PoliciesPolicy policy = AlertPolicyReader.ReadPolicies(AlertPolicyFile)
                .FirstOrDefault(p => alert.EventSource.IsValidAlert(alert.EventId, alert.TrapId, p.EventSourceType, p.EventId, p.TrapId));
            if (policy != null)
            {
                Apply(policy, alert);
            }
            return alert;
        }

        private string AlertPolicyFile => string.IsNullOrEmpty(AppSettings?.AlertPolicyFile) ? DefaultAlertPolicyFile : AppSettings.AlertPolicyFile;

        private string DiagnosticPolicyFile => string.IsNullOrEmpty(AppSettings?.DiagnosticPolicyFile) ? DefaultDiagnosticPolicyFile : AppSettings.DiagnosticPolicyFile;

        private IEnumerable<Alert> Filter(IEnumerable<Alert> alerts, string policyFile)
        {
            List<PoliciesPolicy> policies = AlertPolicyReader.ReadPolicies(policyFile).ToList();
            var taken = new List<Alert>();
            foreach (Alert alert in alerts ?? Enumerable.Empty<Alert>())
            {
                PoliciesPolicy policy = policies.FirstOrDefault(p => alert.EventSource.IsValidAlert(alert.EventId, alert.TrapId, p.EventSourceType, p.EventId, p.TrapId));
                if (policy == null)
                {
                    Logger.Info($"Alert {alert.EventSource}/{alert.EventId}/{alert.TrapId} dropped: no policy takes it");
                    continue;
                }
                // One alert per source, event id and trap id: a repeat in the same file is dropped.
                if (taken.Any(a => a.EventSource.IsValidAlert(a.EventId, a.TrapId, alert.EventSource, alert.EventId ?? string.Empty, alert.TrapId ?? string.Empty)))
                {
                    continue;
                }
                Apply(policy, alert);
                taken.Add(alert);
            }
            return taken;
        }

        private static void Apply(PoliciesPolicy policy, Alert alert)
        {
            if (!string.IsNullOrEmpty(policy.CommodityType))
            {
                alert.Commodity = policy.CommodityType;
            }
            if (Enum.TryParse(policy.CaseSeverity, out ECaseSeverity caseSeverity))
            {
                alert.CaseSeverity = caseSeverity;
            }
            if (Enum.TryParse(policy.ResolutionType, out EAlertResolutionType resolutionType))
            {
                alert.ResolutionType = resolutionType;
            }
            if (!string.IsNullOrEmpty(policy.AutoCaseType))
            {
                alert.AutoCaseType = policy.AutoCaseType;
            }
            alert.Severity = string.Equals(policy.Severity, "Warning", StringComparison.OrdinalIgnoreCase) ? ESeverity.MAJOR : ESeverity.CRITICAL;
        }
    }
}
