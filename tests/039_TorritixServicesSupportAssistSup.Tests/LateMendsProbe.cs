/*
 * Three separate probes. One calls a private method of the hardware test handler through
 * reflection, on a progress message built by hand. One asks for the history page while a helper
 * mock throws. One validates a stored contact with My Account while the server mock returns no
 * contacts. Each returns strings the tests compare. The helper mock is reset afterwards, so later
 * probes in this domain see its default behaviour again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Moq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// The error codes the hardware test's last progress message carries for one passing and one
        /// failing device, as "device:test=code".
        /// </summary>
        public string[] HardwareFailureErrorCodes()
        {
            HardwareTestHandler handler = container.Resolve<HardwareTestHandler>();
            // One passing device with an empty code and one failing device with a code, so the
            // result shows which devices give codes.
            var progress = new DiagsRunningInformation
            {
                TestsCompleted = new List<TestsCompleted>
                {
                    new TestsCompleted { DeviceID = "memory-0", ResultKey = "PASS", Tests = new List<Test> { new Test { Key = "MemoryTest", CustomerErrorCode = "" } } },
                    new TestsCompleted { DeviceID = "disk-0", ResultKey = "FAIL", Tests = new List<Test> { new Test { Key = "SmartTest", CustomerErrorCode = "2000-0142" } } },
                }
            };
            // GetFailureErrorCodes is a non-public instance method, so it is found and called by
            // reflection. If its name or parameters change, GetMethod returns null and this line
            // throws.
            var codes = (List<HardwareErrorCodeDetails>)typeof(HardwareTestHandler)
                .GetMethod("GetFailureErrorCodes", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(handler, new object[] { progress });
            // Each device's test codes are flattened to one string per test, e.g.
            // "disk-0:SmartTest=2000-0142".
            return codes.SelectMany(c => c.TestErrorCodes.Select(t => c.DevideID + ":" + t.Key + "=" + t.Value)).ToArray();
        }

        /// <summary>
        /// The history page asked for while a lookup behind it fails: what reaches the UI.
        /// </summary>
        public string[] HistoryWhenALookupFails()
        {
            Mock<ISupportAssistHelper> helper = Double<ISupportAssistHelper>();
            // The helper mock throws for any feature collection type.
            helper.Setup(h => h.CheckRegionModelVersionDetails(It.IsAny<EFeatureCollectionType>())).Throws(new InvalidOperationException("region lookup failed"));
            try
            {
                var handler = container.Resolve<HistoryHandler.HistoryHandler>();
                engine.Take();
                handler.GetDetails(Request(ClientSource.UI, "History", "GetDetails"));
                // Each message is described together with its body keys, in the dictionary's own
                // order.
                return engine.Take().Select(m => RecordingEngine.Describe(m) + " " + string.Join(",", m.Value.MessageHeader.Message.Keys)).ToArray();
            }
            finally
            {
                // The reset runs in finally, even when the call throws, because the same mock
                // serves every later probe in this domain.
                helper.Reset();
            }
        }

        /// <summary>
        /// My Account validation of a stored contact with an alternate email and a phone, the
        /// server having no contact: the reply's keys.
        /// </summary>
        public string[] MyAccountStoredContact()
        {
            // Tokens and a primary contact that has an alternate email and a phone number are
            // stored before the handler is resolved and called.
            dataAccess.SaveTokens(new MyAccountToken { AccessToken = "access-1", RefereshToken = "refresh-1" }, false);
            dataAccess.SaveContactDetails(new CustomerContact { ContactType = EContactType.Primary, FirstName = "Ada", LastName = "Lovelace", Email = "ada@example.org", AltrenateEmail = "ada@home.example.org", PrimaryNumber = "5550100" }, null);
            // The server mock returns a null list, not an empty one.
            Double<IPhoneHomeServer>().Setup(p => p.GetContacts(It.IsAny<string>(), It.IsAny<DeviceDetails>())).Returns((List<CustomerContact>)null);
            var handler = container.Resolve<MyAccountHandler>();
            engine.Take();

            // The request is sent without asking for an ack.
            handler.Validate(Request(ClientSource.UI, "MyAccount", "Validate", null, false));
            return engine.Take().Select(Keys).ToArray();
        }

        /// <summary>
        /// The keys are sorted ordinally so the line reads the same from run to run. The header
        /// Status sits between the description and the keys.
        /// </summary>
        private static string Keys(KeyValuePair<string, BaseModel> message) =>
            RecordingEngine.Describe(message) + " " + message.Value.MessageHeader.Status + " " + string.Join(",", message.Value.MessageHeader.Message.Keys.OrderBy(k => k, StringComparer.Ordinal));
    }
}
