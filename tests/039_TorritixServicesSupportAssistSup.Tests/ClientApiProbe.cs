/*
 * Calls ClientRequestHandler.GetApiResponse with four client requests, each serialized to JSON the
 * way the pipe delivers them. Before the calls it stores a minimized preference and sets the
 * passive-maintenance mock to return 2. After each call it drains the recording engine and writes
 * every recorded reply as "target request: reply type key=value,...". Last, it appends the proxy
 * port the data layer stored, read back through the same data layer. Start must already have
 * filled the container and created the mock.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// Local clients' API calls as the pipe hands them in (a ClientRequest as JSON): each call's
        /// answers as "RequestType: key=value,...", then what the agent stored.
        /// </summary>
        public string[] ClientApi()
        {
            // The value is stored under the enum member, and the second request asks for
            // "isminimized" in lower case, so that answer shows whether the lookup ignores letter
            // case.
            dataAccess.SavePreferenceValue(EPreference.IsMinimized, "True");
            // Double throws KeyNotFoundException if RegisterDoubles made no mock for this
            // interface.
            Double<SupportAssistInfrastructure.RemoteCommandExecution.IPassiveMaintenanceScanManager>().Setup(m => m.GetPassiveMaintenanceScanRemainingDeferralCount()).Returns(2);
            ClientRequestHandler handler = container.Resolve<ClientRequestHandler>();
            // Earlier probes in this domain share the engine, so this drain leaves only this
            // probe's replies to read.
            engine.Take();
            var read = new List<string>();
            foreach (var call in new[]
            {
                new ClientRequest { RequestType = "SetProxyServerPort", RequestArguments = new List<Arguments> { new Arguments { Key = "Port", Value = "8080" } } },
                new ClientRequest { RequestType = "GetPreferenceValue", RequestArguments = new List<Arguments> { new Arguments { Key = "Preference", Value = "isminimized" } } },
                // The name the UI sends (PassiveMaintenanceScanConfirmation).
                new ClientRequest { RequestType = "GetPassiveMaintenanceScanRemainingDeferralCount", RequestArguments = new List<Arguments>() },
                new ClientRequest { RequestType = "NoSuchApi", RequestArguments = new List<Arguments>() },
            })
            {
                // The request travels as a JSON string under the "ClientRequest" key, and
                // AckRequired is false.
                handler.GetApiResponse(Request(ClientSource.Pipe, "ClientApi", "GetApiResponse", new Dictionary<string, object> { { "ClientRequest", JsonConvert.SerializeObject(call) } }, false));
                foreach (KeyValuePair<string, BaseModel> answer in engine.Take())
                {
                    // The reply body's "ClientRequest" entry is serialized and read back as a
                    // ClientRequest, so its RequestType and Response can be read as typed fields
                    // whatever object the handler put there.
                    var reply = JsonConvert.DeserializeObject<ClientRequest>(JsonConvert.SerializeObject(answer.Value.MessageHeader.Message["ClientRequest"]));
                    // A null Response counts as empty, so the line ends right after the reply
                    // type, e.g. "Pipe SetProxyServerPort:  ".
                    read.Add($"{answer.Value.MetaData.Target} {call.RequestType}: {reply.RequestType} " + string.Join(",", (reply.Response ?? new List<Arguments>()).Select(a => a.Key + "=" + a.Value)));
                }
            }
            // This reads back what the first call, SetProxyServerPort with 8080, wrote.
            read.Add("stored port=" + dataAccess.GetAppSettingValue(EAppSetting.ProxyServerPort));
            return read.ToArray();
        }
    }
}
