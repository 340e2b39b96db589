/*
 * Stores an active warranty, both as the current warranty and as a one-item list. Then it sends
 * the home page handler its InitExtension and GetWarrantyInformation requests from the UI. Each
 * recorded message is described, then followed by whichever of five body keys it carries, each
 * value JSON-serialized. The stored user-consent setting is read last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// The home page as the UI opens it on a machine whose active warranty the agent stored: its
        /// init message (consent, title, last scans) and the warranty it shows.
        /// </summary>
        public string[] HomePage()
        {
            var warranty = new Warranty { Status = EWarrantyStatus.Active, DisplayName = "Premium Support", StartDate = new DateTime(2025, 3, 5), ExpiryDate = new DateTime(2099, 3, 5), ServiceLevelCode = "PS", ExclusiveEntitlements = new List<ExclusiveEntitlementDetail>() };
            dataAccess.SaveWarranty(warranty);
            dataAccess.SaveWarrantyList(new List<Warranty> { warranty });
            UIHomePageHandler handler = container.Resolve<UIHomePageHandler>();
            // The drain comes before the two calls, so only their replies are read.
            engine.Take();

            handler.InitExtension(Request(ClientSource.UI, "UIHomePage", "InitExtension"));
            handler.GetWarrantyInformation(Request(ClientSource.UI, "UIHomePage", "GetWarrantyInformation"));
            var read = new List<string>();
            foreach (KeyValuePair<string, BaseModel> message in engine.Take())
            {
                read.Add(RecordingEngine.Describe(message));
                IDictionary<string, object> body = message.Value.MessageHeader.Message;
                // Filtering a fixed array keeps the key order stable and lists only the keys each
                // message actually has.
                foreach (string key in new[] { "UserConsent", "Title", "TitleStatus", "LastCleanFilesState", "WarrantyList" }.Where(body.ContainsKey))
                {
                    // The values are JSON-serialized, so strings show with quotes, e.g.
                    // Title="Title_0".
                    read.Add(key + "=" + JsonConvert.SerializeObject(body[key]));
                }
            }
            // This is read after the calls, to see what InitExtension saved.
            read.Add("stored consent=" + dataAccess.GetAppSettingValue(EAppSetting.UserConsent));
            return read.ToArray();
        }
    }
}
