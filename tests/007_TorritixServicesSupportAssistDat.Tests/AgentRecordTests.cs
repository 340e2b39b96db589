/*
 * Each test runs one DataLayerProbe job through the AgentDatabase class fixture and compares the
 * exact lines the job read back, in order. xUnit builds that fixture once for the class and hands
 * the same instance to every test's constructor.
 */
using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// Device, warranty and account records, the alert-to-case pipeline and scan results over one
    /// agent database.
    /// </summary>
    public class AgentRecordTests : IClassFixture<AgentDatabase<DataLayerProbe>>
    {
        private readonly AgentDatabase<DataLayerProbe> database;

        public AgentRecordTests(AgentDatabase<DataLayerProbe> database)
        {
            this.database = database;
        }

        [Fact]
        public void DeviceWarrantyContactProxyTokensAndAssetAreKeptAndSecretsStoredEncrypted()
        {
            string[] read = database.Run(probe => probe.DeviceWarrantyAndAccount());

            // The device line keeps the first tag and model but takes the second save's name; the
            // last line is four checks that each raw column differs from the plain value.
            Assert.Equal(new[]
            {
                "ABC1234:Inspiron 5000:desk-2",
                "ProSupport:True",
                "DSS_Subscription:Active",
                "Ada:ada@example.org:Austin:CST",
                "Manual:127.0.0.1:3128:user:pass",
                "refresh:access:profile",
                "Inspiron:True",
                "True,True,True,True",
            }, read);
        }

        [Fact]
        public void SyncedAlertsAreGroupedForOneCaseAndLinkedToIt()
        {
            string[] read = database.Run(probe => probe.AlertToCase());

            // The two identical trap-1 alerts give one entry for case creation, one per trap,
            // sorted by trap id.
            Assert.Equal(new[]
            {
                "saved=True",
                "trap-1:batch-1:C-trap-1,trap-2:batch-1:C-trap-2",
                "SR-9:Open",
                // Every stored alert of a grouped trap is linked to the case.
                "trap-1,trap-1,trap-2",
            }, read);
        }

        [Fact]
        public void CleanFilesHistoryShowsTheScanAndFixOnlyWhenEntitled()
        {
            string[] read = database.Run(probe => probe.CleanFilesHistory());

            // Zero results while only Premium is entitled, then one: 5 and 15 sum both scanned
            // categories, 3 and 10 come from the fix.
            Assert.Equal(new[] { "refused=0", "CLEANFILES:MANUAL:COMPLETE:5:3:15:10" }, read);
        }

        [Fact]
        public void DiyNetworkHistoryKeepsARecordWithoutStatus()
        {
            string[] read = database.Run(probe => probe.DiyNetworkHistory());

            // The status-less DIY13 run still appears, with an empty result, in both histories.
            Assert.Equal(new[] { "DIY6:COMPLETE,DIY13:", "DIY6:COMPLETE,DIY13:" }, read);
        }

        [Fact]
        public void DriverScanIsStoredAndAnOlderParseCoreUpgradeHidesIt()
        {
            string[] read = database.Run(probe => probe.DriverScan());

            // After the driver list, each parse core version with its critical count: only 3.3.0
            // counts the one critical driver.
            Assert.Equal(new[] { "D1:Chipset,D2:Audio", "2.5.0:0", "3.2.9:0", "3.3.0:1" }, read);
        }
    }
}
