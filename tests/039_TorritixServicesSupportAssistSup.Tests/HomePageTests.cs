/*
 * Runs the home page probe in this class's agent domain and compares every recorded line, shown
 * value and stored setting in order.
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    /// <summary>
    /// Being in the agent collection keeps this class from running alongside other agent test
    /// classes. The AgentHost fixture gives it its own domain and database.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class HomePageTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public HomePageTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void HomePageShowsTheStoredWarrantyAndTakesConsentForAnActiveOne()
        {
            // Run throws TimeoutException if the probe takes more than two minutes.
            string[] read = agent.Run(p => p.HomePage());

            // Assert.Equal on arrays checks both order and count, so any extra message or key
            // fails the test.
            Assert.Equal(new[]
            {
                "Response UIHomePage/InitExtension -> UI",
                // No consent stored yet and an active warranty: consent defaults to given.
                "UserConsent=true",
                "Title=\"Title_0\"",
                "TitleStatus=0",
                // Never cleaned: the default state.
                "LastCleanFilesState=3",
                "Response UIHomePage/GetWarrantyInformation -> InitializationClient",
                "WarrantyList=[{\"DisplayName\":\"Premium Support\",\"StartDate\":\"Mar 05, 2025\",\"ExpiryDate\":\"Mar 05, 2099\",\"ServiceLevelCode\":\"PS\",\"Status\":24}]",
                "stored consent=TRUE",
            }, read);
        }
    }
}
