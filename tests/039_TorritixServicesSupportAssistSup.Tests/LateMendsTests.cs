/*
 * Checks the three late probes, each in its own agent domain: only failing devices give hardware
 * codes, a failing lookup still leaves exactly one History reply with a Details key, and the My
 * Account reply carries both PrimaryEmail2 and PrimaryPhone1.
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    /// <summary>
    /// This class shares the agent collection with the other agent tests, so they never run at the
    /// same time.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class LateMendsTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public LateMendsTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void HardwareErrorCodesComeFromTheFailedDevicesOnly()
        {
            string[] codes = agent.Run(p => p.HardwareFailureErrorCodes());

            // The passing device's entry gives no code, leaving only the failing disk.
            Assert.Equal(new[] { "disk-0:SmartTest=2000-0142" }, codes);
        }

        [Fact]
        public void HistoryPageGetsAnEmptyReplyWhenALookupFails()
        {
            string[] read = agent.Run(p => p.HistoryWhenALookupFails());

            Assert.Equal(new[] { "Response History/GetDetails -> SUPPORT_ASSIST_UI Details" }, read);
        }

        [Fact]
        public void MyAccountSendsTheStoredPrimaryPhoneBesideTheAlternateEmail()
        {
            string[] read = agent.Run(p => p.MyAccountStoredContact());

            // Only one reply is allowed. Beyond that, only its prefix and two keys are checked, so
            // other keys in it do not affect the test.
            Assert.Single(read);
            Assert.StartsWith("Response MyAccount/Validate -> UI True ", read[0]);
            Assert.Contains("PrimaryEmail2", read[0]);
            Assert.Contains("PrimaryPhone1", read[0]);
        }
    }
}
