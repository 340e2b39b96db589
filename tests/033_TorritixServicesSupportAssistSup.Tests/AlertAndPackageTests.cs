/*
 * Tests the alert policy filter over a DDV alert file and the upload package built from an alert,
 * each against the shared AgentCore fixture. Every input file is written to a fresh folder under
 * the fixture's root, and the work runs as probe jobs in the agent's domain, which return plain
 * text rows to compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The alerts the agent acts on (the alert policy over a DDV alert file) and the package of an
    /// alert that goes up to the server.
    /// </summary>
    public class AlertAndPackageTests : IClassFixture<AgentCore>
    {
        /// <summary>
        /// The policy's DDV entry names this rule (without braces) as its trap id; FanRule has no
        /// entry, so its alerts must be dropped.
        /// </summary>
        private const string DiskRule = "{0F8A3C4E-1B2D-4E5F-9A8B-7C6D5E4F3A2B}";
        private const string FanRule = "{11111111-2222-3333-4444-555555555555}";

        private readonly AgentCore agent;

        public AlertAndPackageTests(AgentCore agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// The expected rows show the cable name arriving as the alert's event id and the rule
        /// GUID, braces trimmed, as its trap id.
        /// </summary>
        private static string Alert(string ruleGuid, string cable)
        {
            return $"<Alert><AlertId>1</AlertId><RuleGuid>{ruleGuid}</RuleGuid><RuleType>PeriodicData</RuleType><DateTime>2024-03-01T10:00:00Z</DateTime>" +
                   $"<Message>message of {ruleGuid}</Message><PeriodicDataCableStatus><CableName>{cable}</CableName></PeriodicDataCableStatus></Alert>";
        }

        /// <summary>
        /// A folder of its own per file keeps each DDV folder holding only the summary written into
        /// it, so "newest summary" cannot pick up another test's file.
        /// </summary>
        private string Write(string name, string content)
        {
            string folder = Path.Combine(agent.Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>
        /// Both entries use "*" as a wildcard: the DDV one for any event id of the disk rule, the
        /// manual one for any event and trap.
        /// </summary>
        private string Policy()
        {
            return Write("AlertPolicy.xml", "<Policies>" +
                $"<Policy EventSourceType=\"DDV\" EventId=\"*\" TrapId=\"{DiskRule.Trim('{', '}')}\" CommodityType=\"HardDrive\" Severity=\"Warning\" CaseSeverity=\"HIGH\" ResolutionType=\"Predictive\" AutoCaseType=\"Auto\" />" +
                "<Policy EventSourceType=\"MANUAL\" EventId=\"*\" TrapId=\"*\" CommodityType=\"Software\" Severity=\"Error\" CaseSeverity=\"LOW\" ResolutionType=\"TDP\" />" +
                "</Policies>");
        }

        /// <summary>
        /// HDD0 and HDD1 share a rule but differ in event id, so both survive; only the exact HDD0
        /// repeat goes. Severity comes out renamed: Warning as MAJOR here, Error as CRITICAL for
        /// the manual case.
        /// </summary>
        [Fact]
        public void OnlyTheAlertsAPolicyTakesAreKeptOnceEach()
        {
            string alerts = Write("ABC1234_DCSA_Alerts_1.xml", "<GandalfAlerts><ServiceTag>ABC1234</ServiceTag>" +
                Alert(DiskRule, "HDD0") + Alert(FanRule, "FAN0") + Alert(DiskRule, "HDD0") + Alert(DiskRule, "HDD1") + "</GandalfAlerts>");
            string policy = Policy();

            // The fan alert has no policy; the repeated disk alert is dropped. The policy sets commodity,
            // severity ("Warning"), case severity and resolution type.
            Assert.Equal(new[]
            {
                $"DDV|HDD0|{DiskRule.Trim('{', '}')}|HardDrive|MAJOR|HIGH|Predictive|ABC1234",
                $"DDV|HDD1|{DiskRule.Trim('{', '}')}|HardDrive|MAJOR|HIGH|Predictive|ABC1234",
            }, agent.Run(probe => probe.FilterDdvAlerts(policy, alerts)));
            // A case the user opens by hand takes the manual policy.
            Assert.Equal("MANUAL|NoBoot|Software|CRITICAL|LOW|TDP", agent.Run(probe => probe.ManualAlert(policy, "NoBoot")));
        }

        [Fact]
        public void AnAlertIsPackagedWithItsSummaryAndZipped()
        {
            string alerts = Write("ABC1234_DCSA_Alerts_1.xml", "<GandalfAlerts><ServiceTag>ABC1234</ServiceTag>" + Alert(DiskRule, "HDD0") + "</GandalfAlerts>");
            string ddvFolder = Path.GetDirectoryName(Write("ABC1234_DCSA_20240301.xml", "<DCSA_Summary_Log />"));

            // The probe replaces the batch id with <batch>, so names built from a time still
            // compare.
            string[] package = agent.Run(probe => probe.PackageDdvAlert(alerts, ddvFolder));

            // Only the first four rows are fixed; Subset lets the zip hold entries beyond those
            // listed.
            Assert.Equal(new[]
            {
                "batch=time",
                "alert file=ABC1234_DCSA_Alerts_<batch>.xml",
                "alert copied=True",
                "zip=ABC1234_SupportAssistClient_<batch>.zip",
            }, package.Take(4));
            // The alert, the newest summary of the DDV folder, placeholders for the PC-Doctor reports.
            Assert.Subset(new HashSet<string>(package.Skip(4)), new HashSet<string>
            {
                "DDV/ABC1234_DCSA_20240301.xml",
                "DDV/ABC1234_DCSA_Alerts_<batch>.xml",
                "PcDoctor/ABC1234_PCDR_Diagnostic_<batch>.xml",
                "PcDoctor/ABC1234_PCDR_SysInfo_<batch>.xml",
                "SupportAssistClientInfo.xml",
            });
        }
    }
}
