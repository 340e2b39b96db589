/*
 * Holds the room's sign-in flags and app state as four strings bound to the sfbSignedIn,
 * teamsSignedIn, exchangeSignedIn and appState keys; ToJson serializes the instance with Json.NET.
 */
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTRStatus
    {
        [JsonProperty("sfbSignedIn")]
        public string sfbSignedIn { get; set; }

        [JsonProperty("teamsSignedIn")]
        public string teamsSignedIn { get; set; }

        [JsonProperty("exchangeSignedIn")]
        public string exchangeSignedIn { get; set; }

        [JsonProperty("appState")]
        public string appState { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
