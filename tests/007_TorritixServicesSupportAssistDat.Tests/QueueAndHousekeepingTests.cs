/*
 * Checks the notification queue, old-case purging with date migration, and data-migration history.
 * Each fact runs one probe method against the agent database and compares the lines it returns
 * with fixed expected strings. xUnit creates the AgentDatabase fixture once and shares it between
 * the three facts.
 */
using System;
using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// The notification queue, housekeeping and data-migration records over one agent database.
    /// </summary>
    public class QueueAndHousekeepingTests : IClassFixture<AgentDatabase<DataLayerProbe>>
    {
        private readonly AgentDatabase<DataLayerProbe> database;

        public QueueAndHousekeepingTests(AgentDatabase<DataLayerProbe> database)
        {
            this.database = database;
        }

        [Fact]
        public void NotificationsAreQueuedUpdatedAndTakeoversCopyThePcdrDefinition()
        {
            string[] read = database.Run(probe => probe.Notifications());

            Assert.Equal(new[]
            {
                "False,True,True,True",
                "Welcome:DidNotShow:WelcomeTitle",
                "Displayed:True:True",
                // Display flags from the pcdr definition, title, text and criticality from the takeover.
                "PCDR_1:Battery:Replace:1:True:False:5",
                "unknown=True",
            }, read);
        }

        [Fact]
        public void OldCasesArePurgedAndStoredDatesMigratedToUnixTime()
        {
            string[] read = database.Run(probe => probe.Housekeeping());

            // The expected value is the Unix seconds for 2020-01-02 03:04:05 read as local time,
            // so it depends on the test machine's time zone. It appears twice in the expected
            // lines, once after SR-NEW and once after the unparsed entry.
            long migrated = new DateTimeOffset(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local)).ToUnixTimeSeconds();
            Assert.Equal(new[] { "purged=True", "SR-NEW", migrated.ToString(), "unparsed=", migrated.ToString() }, read);
        }

        [Fact]
        public void DataMigrationRunsAreRecordedAndSummedIntoTheHistory()
        {
            string[] read = database.Run(probe => probe.DataMigration());

            Assert.Equal(new[]
            {
                "M-1:Migration:Completed:OLD-PC,M-2:BackUp:Completed:",
                "M-1:COMPLETE:7:5:2048:01:02:03:1:3",
            }, read);
        }
    }
}
