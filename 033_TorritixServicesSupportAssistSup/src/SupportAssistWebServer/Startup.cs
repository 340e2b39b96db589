// The agent's local web API (the Katana server ServiceStart starts on AppSettings.KatanaPort), as 005's
// WebApiClient calls it: POST /api/{ApiName} with a JSON array of strings as body and the headers SA-Time
// (the sender's time) and SA-Token (Base64 HMAC-SHA256 of SA-Time under the SupportAssistKey). The API
// name is a ClientApi request type (CheckIfTDScanIsInProgress, HandleUIInstance, GetSessionInfo, ...): the
// call runs as a ClientRequest through the workflow engine and answers with the reply's first value as a
// JSON string.
namespace SupportAssistWebServer
{
    using Microsoft.Owin;
    using Owin;
    using Torritix.Services.SupportAssist.SupportAssistWebServer;

    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.Run(context => SupportAssistWebApi.Instance.Handle(context));
        }
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistWebServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Owin;
    using Newtonsoft.Json;
    using Torritix.Services.SupportAssist.CommonUtilities;
    using Torritix.Services.SupportAssist.CommunicationPipe;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WebServiceInfrastructure;

    public sealed class SupportAssistWebApi
    {
        private const string ApiPrefix = "/api/";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistWebApi), string.Empty);

        private SupportAssistWebApi()
        {
        }

        public static SupportAssistWebApi Instance { get; } = new SupportAssistWebApi();

        /// <summary>
        /// Runs the API calls (set by the service start before the server starts).
        /// </summary>
        public IApiMessageCommunicator ApiMessageCommunicator { get; set; }

        /// <summary>
        /// The key the callers sign SA-Time with (the agent's SupportAssistKey unless a test sets another).
        /// </summary>
        public IKeyProvider KeyProvider { get; set; } = new SupportAssistKeyProvider();

        public async Task Handle(IOwinContext context)
        {
            string path = context.Request.Path.Value ?? string.Empty;
            if (!string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase) || !path.StartsWith(ApiPrefix, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (!IsAuthorized(context.Request.Headers["SA-Time"], context.Request.Headers["SA-Token"]))
            {
                context.Response.StatusCode = 401;
                return;
            }
            string apiName = Uri.UnescapeDataString(path.Substring(ApiPrefix.Length).Trim('/'));
            List<string> arguments;
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                arguments = JsonConvert.DeserializeObject<List<string>>(await reader.ReadToEndAsync().ConfigureAwait(false)) ?? new List<string>();
            }
            var request = new ClientRequest
            {
                RequestType = apiName,
                RequestArguments = arguments.Select(value => new Arguments { Key = apiName, Value = value }).ToList()
            };
            ClientRequest reply = ApiMessageCommunicator?.SendRequest(request, ClientSource.WebUI);
            if (reply == null)
            {
                Logger.Error("No reply to the web API call " + apiName);
                context.Response.StatusCode = 504;
                return;
            }
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(reply.Response?.FirstOrDefault()?.Value ?? string.Empty)).ConfigureAwait(false);
        }

        /// <summary>
        /// True when the token is the HMAC-SHA256 of the time under the key; a call without a configured
        /// key is refused.
        /// </summary>
        public bool IsAuthorized(string time, string token)
        {
            byte[] key = KeyProvider?.Key;
            if (key == null || string.IsNullOrEmpty(time) || string.IsNullOrEmpty(token))
            {
                return false;
            }
            byte[] expected;
            using (var hmac = new HMACSHA256(key))
            {
                expected = hmac.ComputeHash(Encoding.UTF8.GetBytes(time));
            }
            byte[] given;
            try
            {
                given = Convert.FromBase64String(token);
            }
            catch (FormatException)
            {
                return false;
            }
            int difference = expected.Length ^ given.Length;
            for (int i = 0; i < Math.Min(expected.Length, given.Length); i++)
            {
                difference |= expected[i] ^ given[i];
            }
            return difference == 0;
        }
    }
}
