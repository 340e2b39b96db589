using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// Faults of issues 48 and 50 in the data layer, over an agent database of their own.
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
            Assert.Equal("critical=1 recommended=1 optional=2", database.Run(probe => probe.DriverCountsByImportance()));
        }

        [Fact]
        public void FailedCaseSyncFeatureSettingsAndAddresslessContactAreHandled()
        {
            string[] read = database.Run(probe => probe.CaseSyncAndFeatureSettingsFailures());

            Assert.Equal(new[] { "SR-OPEN:Open", "featureSettings=False", "contact=Bob" }, read);
        }

        [Fact]
        public void NotificationDefinitionsAddOnlyNewNamesAndRemoveOnlyMissingOnes()
        {
            // A stored name after the first new one is not added again.
            Assert.Equal(new[] { "A,B,pcdr", "A,B,C,pcdr" },
                database.Run(probe => probe.NotificationDefinitionsMerge(new[] { "A", "B", "pcdr" }, new[] { "A", "C", "B", "pcdr" })));
            // A name still sent after a dropped one is kept.
            Assert.Equal(new[] { "A,B,X", "A,B" },
                database.Run(probe => probe.NotificationDefinitionsMerge(new[] { "A", "X", "B" }, new[] { "A", "B" })));
            // A dropped name goes even when a PcDr definition is sent; a stored PcDr definition stays.
            Assert.Equal(new[] { "A,X,pcdr", "A,pcdr", "A,pcdr" },
                database.Run(probe => probe.NotificationDefinitionsMerge(new[] { "A", "X", "pcdr" }, new[] { "A", "pcdr" }, new[] { "A" })));
        }

        [Fact]
        public void UserCountsAsRegisteredByTheAnonymousRegistrationFlag()
        {
            Assert.Equal(new[] { "anonymous=False:True", "anonymous=True:False" }, database.Run(probe => probe.UserRegistration()));
        }
    }
}
