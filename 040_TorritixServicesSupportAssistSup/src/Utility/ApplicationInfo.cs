namespace Torritix.Services.SupportAssist.SupportAssistInstaller.Utility
{
    /// <summary>
    /// Shape of the JSON proxy reply from the agent; property names must match the JSON keys for
    /// JavaScriptSerializer to fill them.
    /// </summary>
    [System.Serializable]
    public class Proxy
    {
        public Torritix.Services.SupportAssist.UtilityFiles.EProxyOption ProxyOption { get; set; }

        public string ProxyAddress { get; set; }

        public string ProxyDomain { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxySecretCode { get; set; }

        public int ProxyPort { get; set; }

        public bool IsAuthenticationRequired { get; set; }

        public string ProxyType { get; set; }

        public System.DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// JSON message for the agent pipe, used for both request and reply.
    /// </summary>
    public sealed class ClientRequest
    {
        public string RequestType { get; set; }

        public System.Collections.Generic.List<Arguments> RequestArguments { get; set; }

        /// <summary>
        /// Key/value pairs that the agent fills in; null in outgoing requests.
        /// </summary>
        public System.Collections.Generic.List<Arguments> Response { get; set; }
    }

    public sealed class Arguments
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
