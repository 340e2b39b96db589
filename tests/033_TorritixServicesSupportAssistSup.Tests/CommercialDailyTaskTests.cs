using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PhoneHomeServer;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The commercial daily task's own steps over the commercial processor and the phone home and
    /// TechDirect stand-in: the case query (at most once a day) and the site configuration sync.
    /// </summary>
    public class CommercialDailyTaskTests : IClassFixture<CommercialAgent>
    {
        private const string AccessToken = "site-token";

        private readonly CommercialAgent agent;

        public CommercialDailyTaskTests(CommercialAgent agent)
        {
            this.agent = agent;
        }

        private static string Operation(RecordedRequest request)
        {
            return XDocument.Parse(request.Body).Root.Elements().Last().Elements().First().Name.LocalName;
        }

        private List<string> OperationsSince(int count)
        {
            return agent.Server.Requests.Skip(count).Where(r => r.Path == "/soap" || r.Path == "/techdirect").Select(Operation).ToList();
        }

        [Fact]
        public void TheCaseQueryRunsOnceADayAndTheSiteContactsFollowTheDeployment()
        {
            Assert.True(agent.Run(probe => probe.IsOneProcessor()));
            Assert.True(agent.Run(probe => probe.RegisterDeployedDevice(AccessToken, "ada@contoso.com")));
            Assert.Contains("ada@contoso.com", agent.Server.Requests.Single(r => r.Path == "/soap").Body);
            agent.Run(probe => { probe.StoreOpenCase("SR-1"); return 0; });

            // The day's run: the server knows no case of the device, so the stored one is closed; the
            // server holds the site contact the device registered with, so nothing is sent back.
            int before = agent.Server.Requests.Count;
            Assert.Equal("open cases=; ServerSettingUpdated=", agent.Run(probe => probe.DueDailyTask()));
            List<string> first = OperationsSince(before);
            Assert.Contains("QueryCaseOperationRequest", first);
            Assert.Contains("GetCases", first);
            Assert.Contains("GetRegistrationInfoOperationRequest", first);
            Assert.DoesNotContain("AlertOperationRequest", first);

            // A new open case, and the deployment changed the site's e-mail. The next day's run (its case
            // query attempt was less than a day ago) queries no case and sends the new contact.
            agent.Run(probe => { probe.StoreOpenCase("SR-2"); probe.ChangeSiteEmail("grace@contoso.com"); return 0; });
            before = agent.Server.Requests.Count;
            Assert.Equal("open cases=SR-2; ServerSettingUpdated=Yes", agent.Run(probe => probe.DueDailyTask()));
            List<RecordedRequest> second = agent.Server.Requests.Skip(before).ToList();
            Assert.DoesNotContain("QueryCaseOperationRequest", OperationsSince(before));
            Assert.Contains(second, r => r.Path == "/soap" && Operation(r) == "AlertOperationRequest" && r.Body.Contains("grace@contoso.com"));
        }
    }
}
