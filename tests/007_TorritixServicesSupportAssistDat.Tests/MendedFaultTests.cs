using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// Faults of issue 48 in the data layer, over an agent database of their own.
    /// </summary>
    public class MendedFaultTests : IClassFixture<AgentDatabase<DataLayerProbe>>
    {
        private readonly AgentDatabase<DataLayerProbe> database;

        public MendedFaultTests(AgentDatabase<DataLayerProbe> database)
        {
            this.database = database;
        }

        [Fact]
        public void LastDriverScanCountsEachImportanceLevelUnderItsOwnName()
        {
            // With two optional drivers among four, a level counted under another level's name
            // would change at least two of the three counts.
            Assert.Equal("critical=1 recommended=1 optional=2", database.Run(probe => probe.DriverCountsByImportance()));
        }

        [Fact]
        public void FailedCaseSyncFeatureSettingsAndAddresslessContactAreHandled()
        {
            // A failed case sync keeps the stored status, failed feature settings read as False,
            // and a contact without an address still keeps its name.
            string[] read = database.Run(probe => probe.CaseSyncAndFeatureSettingsFailures());

            Assert.Equal(new[] { "SR-OPEN:Open", "featureSettings=False", "contact=Bob" }, read);
        }
    }
}
