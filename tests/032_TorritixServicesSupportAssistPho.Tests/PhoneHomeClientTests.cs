/*
 * Tests the agent's phone home clients against a server that records each request, through the
 * REST and SOAP paths. Each test opens its own AgentClients, seeds the server (entitlements,
 * assets) before any client call, runs client calls through Run, and then reads Server.Requests
 * for method, headers, query and body. The clients return pipe-separated fields, so assertions
 * split on '|' and compare by position. REST bodies are checked as JSON text fragments. SOAP
 * bodies are parsed: Body takes the envelope's payload and Property finds a named header property.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using PhoneHomeServer;
using Xunit;

namespace Torritix.Services.SupportAssist.PhoneHomeServer.Tests
{
    /// <summary>
    /// The agent's phone home clients against the stand-in server over HTTP on loopback.
    /// </summary>
    public class PhoneHomeClientTests
    {
        /// <summary>
        /// Every SOAP element lookup in Body, Property and the tests is qualified with this
        /// namespace; a different one would make Element return null and the chained lookups throw.
        /// </summary>
        private static readonly XNamespace Ph = "http://ph.services.torritix.com/Server/";

        [Fact]
        public void RestCaseIsOpenedOnlyForAnEntitledServiceTag()
        {
            // After the environment name the arguments come in name and value pairs; these values
            // are the ones later expected in the apikey and SupportAssist-API-Key headers.
            using (var clients = new AgentClients("UAT", "UATProManageCaseServicesEApiKey", "uat-case-eapi", "UATProManageCaseServicesSACKey", "uat-case-sac"))
            {
                // Only ENT0001 is entitled, so NOENT01 goes the diagnostics-only way and its case
                // number and title fields come back empty.
                clients.Server.Entitle("ENT0001", "ProSupport");

                string[] cases = clients.Run(probe => probe.CreateCasesRest("ENT0001", "NOENT01"));

                Assert.Equal(2, cases.Length);
                // Fields are tag, status, warranty, case number and title; the case number is
                // generated, so only its presence is checked.
                string[] created = cases[0].Split('|');
                Assert.Equal(new[] { "ENT0001", "CaseCreated", "ProSupport" }, created.Take(3));
                Assert.NotEmpty(created[3]);
                Assert.Equal("EPSA 2000-0120: Fan failure", created[4]);
                Assert.Equal("NOENT01|NoCaseDiagnosticsOnly|NoWarranty||", cases[1]);
                // First rather than Single, because the two tags in this run may lead to more than
                // one recorded call; the case request is picked by its path.
                RecordedRequest request = clients.Server.Requests.First(r => r.Path == "/rest/case");
                Assert.Equal("uat-case-eapi", request.Headers["apikey"]);
                Assert.Equal("uat-case-sac", request.Headers["SupportAssist-API-Key"]);
                Assert.Contains("\"recommendationId\":\"REC-1\"", request.Body);
            }
        }

        [Fact]
        public void RestCaseIsOpenedInACommercialBuildForAContactWithoutCountry()
        {
            // Only the commercial setting is given here, with no key pairs.
            using (var clients = new AgentClients("UAT", "IsCommercial", "true"))
            {
                clients.Server.Entitle("ENT0001", "ProSupport");

                string[] cases = clients.Run(probe => probe.CreateCaseRestWithoutCountry("ENT0001"));

                // Assert.Single also fails the test if more than one case comes back.
                Assert.Equal(new[] { "ENT0001", "CaseCreated", "ProSupport" }, Assert.Single(cases).Split('|').Take(3));
            }
        }

        [Fact]
        public void RestRegistrationIsReadBackUpdatedAndDeRegistered()
        {
            using (var clients = new AgentClients("UAT", "UATProManageClientServicesEApiKey", "uat-client-eapi", "UATProManageClientServicesSACKey", "uat-client-sac"))
            {
                string id = clients.Run(probe => probe.RegisterRest());

                Assert.StartsWith("PH-", id);
                // Single proves that registering made exactly one request.
                RecordedRequest register = clients.Server.Requests.Single();
                Assert.Equal("POST", register.Method);
                Assert.Equal("uat-client-eapi", register.Headers["apikey"]);
                Assert.Equal("uat-client-sac", register.Headers["SupportAssist-API-Key"]);
                // Brazil as its numeric ISO code; the secondary contact takes the primary's language.
                Assert.Contains("\"countryCodeISO\":\"76\"", register.Body);
                // The [^}]* runs keep the match inside the secondaryContact object, so the name
                // and the language must belong to that same contact.
                Assert.Matches("\"secondaryContact\":{[^}]*\"firstName\":\"Rui\"[^}]*\"preferredLanguage\":\"pt-BR\"", register.Body);
                // The primary contact carries the country and the registration id as its last two
                // fields, while the secondary has both empty.
                Assert.Equal(new[] { "PRIMARY|Ana|5551234|76|" + id, "SECONDARY|Rui|5559876||" }, clients.Run(probe => probe.GetContactsRest()));

                Assert.True(clients.Run(probe => probe.UpdateContactsRest(id, "5550000")));
                Assert.Equal("PRIMARY|Ana|5550000|76|" + id, clients.Run(probe => probe.GetContactsRest())[0]);

                Assert.True(clients.Run(probe => probe.DeRegisterRest(id)));
                // After deregistration the server reports the id's status, the contacts read comes
                // back empty, and deregistering an id the server never issued answers false.
                Assert.Equal("DEREGISTERED", clients.Server.RegistrationStatus(id));
                Assert.Empty(clients.Run(probe => probe.GetContactsRest()));
                Assert.False(clients.Run(probe => probe.DeRegisterRest("PH-404")));
            }
        }

        [Fact]
        public void RestRecommendationsAreWrittenOntoTheAlerts()
        {
            using (var clients = new AgentClients())
            {
                string[] alerts = clients.Run(probe => probe.GetRecommendationRest());

                // Three entries are two alerts plus a trailing result-code line.
                Assert.Equal(3, alerts.Length);
                // StartsWith because the recommendation id after REC- is generated.
                Assert.StartsWith("EPSA|2000-0123|AVAILABLE|Recommendation for EPSA 2000-0123|||REC-", alerts[0]);
                Assert.StartsWith("PCDR|MEM-7|AVAILABLE|Recommendation for PCDR MEM-7|||REC-", alerts[1]);
                Assert.Equal("code=0", alerts[2]);
                // Every recorded request, not just one, must carry the file token.
                Assert.All(clients.Server.Requests, request => Assert.Contains("\"fileToken\":\"fus-1\"", request.Body));
            }
        }

        [Fact]
        public void RestRecommendationsSkipAnAlertWithoutAnswer()
        {
            using (var clients = new AgentClients())
            {
                string[] alerts = clients.Run(probe => probe.GetRecommendationRestWithoutAnswerFor("2000-0123"));

                // The alert with no answer keeps only its source and code, with all later fields
                // empty, while the other alert still gets its recommendation.
                Assert.Equal("EPSA|2000-0123|||||", alerts[0]);
                Assert.StartsWith("PCDR|MEM-7|AVAILABLE|Recommendation for PCDR MEM-7|||REC-", alerts[1]);
                Assert.Equal("code=0", alerts[2]);
            }
        }

        [Fact]
        public void AssetDetailsComeWithTheAssetKeys()
        {
            using (var clients = new AgentClients("UAT", "AssetETorritixApiKey", "asset-eapi", "AssetGeneratedKey", "asset-sac"))
            {
                clients.Server.AddAsset("ENT0001", "Inspiron", "2021-03-04", true);

                // The third field is the boolean passed to AddAsset, written as True.
                Assert.Equal(new[] { "Inspiron|2021-03-04|True" }, clients.Run(probe => probe.GetAssetDetailsRest("ENT0001")));
                RecordedRequest request = clients.Server.Requests.Single();
                // Query is compared with its leading question mark.
                Assert.Equal("?serviceTag=ENT0001&retailInfo=true", request.Query);
                Assert.Equal("asset-eapi", request.Headers["apikey"]);
                Assert.Equal("asset-sac", request.Headers["SupportAssist-API-Key"]);
                // An unknown tag yields an empty array rather than null.
                Assert.Empty(clients.Run(probe => probe.GetAssetDetailsRest("UNKNOWN")));
            }
        }

        [Fact]
        public void SoapRegistrationIsReadBackUpdatedAndDeRegistered()
        {
            using (var clients = new AgentClients())
            {
                string id = clients.Run(probe => probe.RegisterSoap());

                Assert.StartsWith("PH-", id);
                XElement register = Body(clients.Server.Requests.Single());
                // The registration request sends ClientId 0, while the later case request sends a
                // registered id (PH-7 below).
                Assert.Equal("0", (string)register.Element(Ph + "SourceHeader").Element(Ph + "ClientId"));
                Assert.Equal("REGISTER_CLIENT", (string)register.Element(Ph + "WebCaseOperation").Element(Ph + "Operation"));
                Assert.Equal("76", (string)register.Element(Ph + "CustomerHeader").Element(Ph + "CountryCodeISO"));
                Assert.Equal("AuthService", Property(register, "PROVIDER_TYPE"));
                Assert.Equal(ClientProbe.Token, Property(register, "MYACCNT_ACCSSTOKEN"));
                // Unlike the REST read, both contacts come back typed Primary and the country
                // field holds BR rather than the numeric code.
                Assert.Equal(new[] { "Primary|Ana|5551234|BR|" + id, "Primary|Rui|5559876||" }, clients.Run(probe => probe.GetContactsSoap()));

                Assert.Equal(id, clients.Run(probe => probe.UpdateContactsSoap(id, "5550000")));
                Assert.Equal("Primary|Ana|5550000|BR|" + id, clients.Run(probe => probe.GetContactsSoap())[0]);

                Assert.True(clients.Run(probe => probe.DeRegisterSoap(id)));
                Assert.Equal("DEREGISTERED", clients.Server.RegistrationStatus(id));
                // After deregistration the SOAP read gives null, where the REST read gave an empty
                // array.
                Assert.Null(clients.Run(probe => probe.GetContactsSoap()));
                Assert.False(clients.Run(probe => probe.DeRegisterSoap("PH-404")));
            }
        }

        [Fact]
        public void SoapRequestsCarryTheAlertsAndAnswersAreMappedBack()
        {
            using (var clients = new AgentClients())
            {
                clients.Server.Entitle("ENT0002", "ProSupport");

                // The four arrays are read as recommendations, created cases, queried cases and a
                // result code.
                string[][] answers = clients.Run(probe => probe.RecommendationCaseAndQuerySoap("ENT0002"));

                string[] recommended = answers[0];
                Assert.StartsWith("DDV|DDV-3|AVAILABLE|Recommendation for DDV DDV-3|CRU|PartsOnly|REC-", recommended[0]);
                Assert.StartsWith("PCDR|MEM-7|AVAILABLE|Recommendation for PCDR MEM-7|CRU|PartsOnly|REC-", recommended[1]);
                Assert.Equal("0", answers[3][0]);
                string[][] created = answers[1].Select(c => c.Split('|')).ToArray();
                Assert.Equal(new[] { "DDV DDV-3: Fan failure", "PCDR MEM-7: Fan failure" }, created.Select(c => c[4]));
                Assert.All(created, c => Assert.Equal(new[] { "ENT0002", "CaseCreated", "CaseWarranty" }, c.Take(3)));
                // The query must return the same case numbers (field 3) as the creation, in the
                // same order.
                Assert.Equal(created.Select(c => c[3]), answers[2].Select(c => c.Split('|')[3]));
                Assert.All(answers[2], c => Assert.StartsWith("ENT0002|CaseExists|CaseWarranty|", c));

                // The case creation is the one request whose body names AlertOperationRequest;
                // Single fails if there are none or several.
                XElement createCase = Body(clients.Server.Requests.Single(r => r.Body.Contains("AlertOperationRequest")));
                Assert.Equal("createcase", (string)createCase.Element(Ph + "SourceHeader").Element(Ph + "RequestId"));
                Assert.Equal("PH-7", (string)createCase.Element(Ph + "SourceHeader").Element(Ph + "ClientId"));
                // An anonymous upload sends no upload token.
                Assert.Equal("null", Property(createCase, "UPLOAD_TOKEN"));
                Assert.Equal("fus-1", Property(createCase, "FUS_ID"));
                XElement[] alerts = createCase.Element(Ph + "AlertData").Elements().ToArray();
                // DDV alerts count as scheduled scans, an on-demand PCDR alert as a monitor alert.
                Assert.Equal(new[] { "SCHEDULEDSCAN", "MONITOR" }, alerts.Select(a => (string)a.Element(Ph + "AlertType")));
                // Each alert's RecommendationId must match field 6 of the recommendation at the
                // same position.
                Assert.Equal(recommended.Select(r => r.Split('|')[6]), alerts.Select(a => (string)a.Element(Ph + "RecommendationId")));
                Assert.All(alerts, a => Assert.Equal("CONSUMER", (string)a.Element(Ph + "AgentSource")));
            }
        }

        [Fact]
        public void ProductionKeysAreDrawnFromTheirListAndDevelopmentSendsNone()
        {
            // The two clients get the same keys and differ only in environment, so any difference
            // in what they send comes from the environment.
            using (var production = new AgentClients("PROD", "PRODProManagePHServicesEApiKey", "p1,p2,p3", "PRODProManageCaseServicesSACKey", "prod-sac"))
            using (var development = new AgentClients("DEV", "PRODProManagePHServicesEApiKey", "p1,p2,p3", "PRODProManageCaseServicesSACKey", "prod-sac"))
            {
                // Sixty draws over the three comma-separated keys; each result pairs the drawn key
                // with the fixed second key.
                string[] drawn = production.Run(probe => probe.DrawKeys(60));

                Assert.All(drawn, key => Assert.Contains(key, new[] { "p1|prod-sac", "p2|prod-sac", "p3|prod-sac" }));
                // More than one distinct value shows the key is not fixed across calls.
                Assert.True(drawn.Distinct().Count() > 1);
                // In DEV every draw is a lone separator, meaning both keys are empty.
                Assert.All(development.Run(probe => probe.DrawKeys(3)), key => Assert.Equal("|", key));
            }
        }

        /// <summary>
        /// Parses the whole envelope, takes the SOAP 1.1 Body element and returns its only child;
        /// Single throws if the body holds no child or several.
        /// </summary>
        private static XElement Body(RecordedRequest request)
        {
            return XDocument.Parse(request.Body).Root.Element(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/")).Elements().Single();
        }

        /// <summary>
        /// Looks under SourceHeader/Properties for the entry whose Name matches and returns its
        /// Value; SingleOrDefault gives null when the name is absent and throws when it appears
        /// twice.
        /// </summary>
        private static string Property(XElement request, string name)
        {
            return request.Element(Ph + "SourceHeader").Element(Ph + "Properties").Elements()
                .Where(p => (string)p.Element(Ph + "Name") == name).Select(p => (string)p.Element(Ph + "Value")).SingleOrDefault();
        }
    }
}
