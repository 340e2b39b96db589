/*
 * Runs each probe method inside the shared agent database and compares the lines it returns with
 * the expected gating, entitlement, rule-set and settings results. Every test goes through the
 * same class fixture, so all of them read and write one database.
 */
using System.Linq;
using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// Feature gating, the server rule sets and the settings store over one agent database.
    /// </summary>
    public class FeatureGatingAndSettingsTests : IClassFixture<AgentDatabase<DataLayerProbe>>
    {
        /// <summary>
        /// One instance for the whole class, given by xUnit through IClassFixture, so writes from
        /// one test can be seen by a later one.
        /// </summary>
        private readonly AgentDatabase<DataLayerProbe> database;

        public FeatureGatingAndSettingsTests(AgentDatabase<DataLayerProbe> database)
        {
            this.database = database;
        }

        [Fact]
        public void FeatureIsOfferedOnlyWhenWarrantyProjectOsLanguageCountryAndArchitectureAllAllowIt()
        {
            // Run calls the probe where the database lives and hands back its string lines, one
            // per feature in the order the probe reads them.
            string[] read = database.Run(probe => probe.FeatureGating());

            // Only DriverManagement passes every check. Each other feature is refused by at least
            // one of the conditions in the test name.
            Assert.Equal(new[]
            {
                "DriverManagement=True",
                "Security=False",
                "CleanFiles=False",
                "HardwareDiagnosticManual=False",
                "HardwareDiagnosticScheduled=False",
                "SoftwareMaintainanceManual=False",
                "SoftwareMaintainanceScheduled=False",
                "AntiVirusScanUserContext=False",
            }, read);
        }

        [Fact]
        public void EntitlementFollowsTheWarrantyMappingAndBehaviourTheUsersRole()
        {
            string[] read = database.Run(probe => probe.EntitlementAndBehaviour());

            // Entitlement lines come first, then role lines prefixed by the role. The same feature
            // gives different answers for different roles.
            Assert.Equal(new[]
            {
                "DriverManagement=True",
                "Security=False",
                "elevated DriverManagement=False",
                "admin Security=True",
                "user Security=False",
                "user DriverManagement=True",
            }, read);
        }

        [Fact]
        public void ServerRuleSetsAreStoredAndReadBack()
        {
            string[] read = database.Run(probe => probe.RuleSets());

            Assert.Equal(new[]
            {
                "True,True,True,True",
                "SupportUrl=consumer",
                "Inspiron:30,XPS:7",
                "retry=4",
                "4:de-DE,en-US:Battery:Inspiron",
                "DSS=en-US",
            }, read);
        }

        [Fact]
        public void SettingsAreKeptEncryptedWhereAskedAndReadBackInPlainText()
        {
            string[] read = database.Run(probe => probe.SettingsStore());

            // The first line is the value as read back through the settings store.
            Assert.Equal("s3cret", read[0]);
            // The second line is the stored form of the same value. It must differ from the plain
            // text yet not be empty, so the test checks that the value was transformed without
            // fixing its exact form.
            Assert.NotEqual("s3cret", read[1]);
            Assert.NotEmpty(read[1]);
            // The remaining lines are compared as literal text, the pattern string included, in
            // the probe's order.
            Assert.Equal(new[] { "^[A-Z0-9]{7}$", "hw-1", "2:", "missing=" }, read.Skip(2));
        }
    }
}
