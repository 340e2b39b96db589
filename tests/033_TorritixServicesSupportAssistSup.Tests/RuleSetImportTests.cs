/*
 * Checks that the processor imports the four rule-set XML files a test drops beside the agent and
 * then removes them, and that a file it can't parse stays where it was. Each document is built
 * from the generated schema classes and serialized by AgentCoreProbe.Xml, handed to the probe
 * inside the agent's domain, and read back by ImportRuleSets as one line per looked-up setting.
 * Both tests share one AgentCore fixture, so anything a test delivers must be gone when it ends.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The rule-set files delivered beside the agent (feature, warranty, behaviour and constants
    /// mappings), imported into the database by the processor and then removed.
    /// </summary>
    public class RuleSetImportTests : IClassFixture<AgentCore>
    {
        private readonly AgentCore agent;

        public RuleSetImportTests(AgentCore agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// One feature rule granted to ProSupport and ProSupportPlus on every project, architecture
        /// and platform; only the excluded country varies between calls.
        /// </summary>
        private static FeatureMappingMappings Feature(ESupportAssistFeatures feature, string excludeCountry = "")
        {
            return new FeatureMappingMappings
            {
                Feature = feature.ToString(), WarrantyType = "ProSupport,ProSupportPlus", ProjectType = "All", ExcludeOS = "",
                ExcludeLanguage = "", ExcludeCountry = excludeCountry, Architecture = "All", Platform = "All",
            };
        }

        /// <summary>
        /// A product entry in the constants mapping, carrying a single SupportUrl key.
        /// </summary>
        private static ConstantsMappingsConstantsProjectType Project(string name, string url)
        {
            return new ConstantsMappingsConstantsProjectType
            {
                ProjectName = name,
                KeyValue = new[] { new ConstantsMappingsConstantsProjectTypeKeyValue { Key = "SupportUrl", Value = url } },
            };
        }

        [Fact]
        public void DeliveredRuleSetsAreImportedOnceAndRemoved()
        {
            // The two rules differ only by the excluded country, and the import is expected to
            // report DriverManagement enabled and SoftwareMaintainanceManual not.
            string features = AgentCoreProbe.Xml(new FeatureMapping
            {
                Mappings = new[] { Feature(ESupportAssistFeatures.DriverManagement), Feature(ESupportAssistFeatures.SoftwareMaintainanceManual, excludeCountry: "49") }
            });
            // Only the ProSupport row maps to DriverManagement, so Security, tied to
            // PremiumSupport alone, is expected back as not entitled.
            string warranty = AgentCoreProbe.Xml(new WarrantyFeatureMappings
            {
                Mappings = new[]
                {
                    new WarrantyFeatureMappingsMappings { WarrantyType = "ProSupport, ProSupportPlus", FeatureType = "DriverManagement" },
                    new WarrantyFeatureMappingsMappings { WarrantyType = "PremiumSupport", FeatureType = "Security" },
                }
            });
            // Security is listed for administrators only, which gives admin Security=True and user
            // Security=False below.
            string behaviour = AgentCoreProbe.Xml(new BehaviourMappings { Admin = new[] { "DriverManagement", "Security" }, NonAdmin = new[] { "DriverManagement" } });
            // The constants of the agent's product (ProSupport when no edition flag is set).
            string constants = AgentCoreProbe.Xml(new ConstantsMappings
            {
                Constants = new ConstantsMappingsConstants { Projects = new[] { Project("Consumer", "https://consumer.invalid"), Project("ProSupport", "https://prosupport.invalid") } }
            });
            string[] files = { "FeatureMapping.xml", "WarrantyFeatureMapping.xml", "BehaviourMapping.xml", "ConstantsMapping.xml" };
            agent.Run(probe =>
            {
                probe.DeliverRuleSet(files[0], features);
                probe.DeliverRuleSet(files[1], warranty);
                probe.DeliverRuleSet(files[2], behaviour);
                probe.DeliverRuleSet(files[3], constants);
                return 0;
            });

            // The probe emits its lines in a fixed order, so the whole array is compared at once.
            Assert.Equal(new[]
            {
                "feature DriverManagement=True",
                "feature SoftwareMaintainanceManual=False",
                "entitled DriverManagement=True",
                "entitled Security=False",
                "admin Security=True",
                "user Security=False",
                "SupportUrl=https://prosupport.invalid",
            }, agent.Run(probe => probe.ImportRuleSets()));
            // A successful import deletes every delivered file.
            foreach (string file in files)
            {
                Assert.False(agent.Run(probe => probe.IsRuleSetDelivered(file)), file);
            }
        }

        [Fact]
        public void AnUnreadableRuleSetIsKept()
        {
            try
            {
                // The document stops after an opening Admin element, so it can't be deserialized.
                agent.Run(probe => { probe.DeliverRuleSet("BehaviourMapping.xml", "<BehaviourMappings><Admin>"); return 0; });
                agent.Run(probe => probe.ImportRuleSets());

                Assert.True(agent.Run(probe => probe.IsRuleSetDelivered("BehaviourMapping.xml")));
            }
            finally
            {
                // Removed in finally, since the shared fixture's folder would otherwise carry the
                // file into the other test's import.
                agent.Run(probe => { probe.RemoveRuleSet("BehaviourMapping.xml"); return 0; });
            }
        }
    }
}
