using System;
using System.IO;
using System.Linq;
using System.Net;
using eSupport.Common.Client.Service;
using Xunit;

// The host, the agent's flags and the registry are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Services.SupportAssist.DetectAdminService.Tests
{
    /// <summary>
    /// The detect service running in this process on the first free port of 10000-10009, with a registry of
    /// its own under a temp folder.
    /// </summary>
    internal static class DetectHost
    {
        private static readonly Lazy<string> BaseUrl = new Lazy<string>(() =>
        {
            Root = Path.Combine(Path.GetTempPath(), "038-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            return DetectServiceHost.Start().Prefixes.First();
        });

        public static string Root { get; private set; }

        /// <summary>GET {job}; a reply that does not come within a minute fails the test.</summary>
        public static string Get(string job)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl.Value + job);
            request.Timeout = 60000;
            request.ReadWriteTimeout = 60000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return reader.ReadToEnd();
            }
        }
    }
}
