/*
 * Tests that discovery-service answers are verified and that HTTP downloads behave as expected,
 * all against the test cloud. Each answer is signed in the test itself: a signing key signs the
 * service map, and the root key, directly or through an intermediate, signs each signing key's DER
 * public key. The helper's private embedded-key function is replaced by reflection with one that
 * returns the test root's public key; without that replacement verification fails. The download
 * tests check routing through an http_proxy forward proxy, the record of that proxy in the MRU
 * folder, and a retry after a miss.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using TouchpointCloud;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Tests
{
    [Collection("TestCloud")]
    public class DiscoveryAndHttpTests
    {

        /// <summary>
        /// A discovery answer signed along the chain root key → signing key → service map. The
        /// shipped build embeds no root key, so the test hands the helper its own.
        /// </summary>
        private static RSACryptoServiceProvider PutSignedDiscoveryAnswer()
        {
            // The root key is not disposed here; it is returned, and the caller owns it.
            var root = new RSACryptoServiceProvider(2048);
            using (var signing = new RSACryptoServiceProvider(2048))
            {
                // The signing key's public key is DER-encoded as a SubjectPublicKeyInfo structure,
                // and those bytes are what the root signs.
                byte[] der = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.GetRsaPublicKey(signing)).GetDerEncoded();
                var serviceMap = new List<ServiceMapData>
                {
                    new ServiceMapData { ServiceName = "Techpulse", ServiceJwtToken = TestCloud.Token("Techpulse"), ServerPublicKey = "none" }
                };
                // The map signature covers the compact (Formatting.None) JSON of the list, and the
                // same list goes into the answer as service_map_data.
                byte[] mapBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(serviceMap, Formatting.None));
                var answer = new JObject
                {
                    ["service_map_data"] = JArray.FromObject(serviceMap),
                    ["discovery_signature_chain"] = new JObject
                    {
                        ["service_map_signature"] = Convert.ToBase64String(signing.SignData(mapBytes, new SHA256CryptoServiceProvider())),
                        ["signing_keys"] = new JArray(new JObject
                        {
                            ["public_key"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(der))),
                            ["public_key_signature"] = Convert.ToBase64String(root.SignData(der, new SHA256CryptoServiceProvider())),
                            ["final"] = true
                        })
                    }
                };
                TestCloud.Put("v2/services", answer.ToString());
            }
            return root;
        }

        [Fact]
        public void DiscoveryServiceAnswerIsVerifiedAlongItsKeyChain()
        {
            using (RSACryptoServiceProvider root = PutSignedDiscoveryAnswer())
            {
                // Noting the request count first lets the test look only at the POST that this
                // helper sends.
                int requests = TestCloud.Server.Requests.Count;
                var helper = new DiscoveryServiceV2Helper(DSV2RequestPayloadCreator.RequestPayloadForSnrId("False"));
                // The private field is replaced with a function that returns the root's public key
                // as XML; passing false to ToXmlString leaves out the private parameters.
                typeof(DiscoveryServiceV2Helper).GetField("_embPubKeyLazyFunc", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(helper, new LazyFunc<string>(() => root.ToXmlString(false)));

                helper.ProcessApi();

                Assert.True(helper.IsValidData);
                Assert.Equal(new[] { "Techpulse" }, helper.GetJwtToken.ServiceName);
                // Single throws unless exactly one POST was made after the noted count.
                JObject sent = JObject.Parse(TestCloud.Server.Requests.Skip(requests).Single(r => r.Method == "POST").Body);
                Assert.Equal("dpin", (string)sent["pinType"]);
                Assert.Equal(TestCloud.DeviceId, (string)sent["pin"]);
                Assert.Equal(TestCloud.Serial, (string)sent["serial_number"]);
            }
        }

        /// <summary>
        /// Builds one chain entry for key, signed by signer, in the same double-Base64 form as the
        /// single-link answer.
        /// </summary>
        private static JObject SigningKeyEntry(RSACryptoServiceProvider key, RSACryptoServiceProvider signer)
        {
            byte[] der = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.GetRsaPublicKey(key)).GetDerEncoded();
            return new JObject
            {
                ["public_key"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(der))),
                ["public_key_signature"] = Convert.ToBase64String(signer.SignData(der, new SHA256CryptoServiceProvider())),
                ["final"] = true
            };
        }

        [Fact]
        public void DiscoveryServiceAnswerIsVerifiedAlongATwoLinkChain()
        {
            using (var root = new RSACryptoServiceProvider(2048))
            using (var intermediate = new RSACryptoServiceProvider(2048))
            using (var signing = new RSACryptoServiceProvider(2048))
            {
                var serviceMap = new List<ServiceMapData>
                {
                    new ServiceMapData { ServiceName = "Techpulse", ServiceJwtToken = TestCloud.Token("Techpulse"), ServerPublicKey = "none" }
                };
                byte[] mapBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(serviceMap, Formatting.None));
                TestCloud.Put("v2/services", new JObject
                {
                    ["service_map_data"] = JArray.FromObject(serviceMap),
                    ["discovery_signature_chain"] = new JObject
                    {
                        ["service_map_signature"] = Convert.ToBase64String(signing.SignData(mapBytes, new SHA256CryptoServiceProvider())),
                        ["signing_keys"] = new JArray(SigningKeyEntry(intermediate, root), SigningKeyEntry(signing, intermediate))
                    }
                }.ToString());
                var helper = new DiscoveryServiceV2Helper(DSV2RequestPayloadCreator.RequestPayloadForSnrId("False"));
                typeof(DiscoveryServiceV2Helper).GetField("_embPubKeyLazyFunc", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(helper, new LazyFunc<string>(() => root.ToXmlString(false)));

                helper.ProcessApi();

                Assert.True(helper.IsValidData);
            }
        }

        [Fact]
        public void DiscoveryServiceAnswerIsRefusedWithoutTheRootKey()
        {
            // The answer is published but the root key is thrown away, so the helper keeps its own
            // embedded key and cannot verify the chain.
            PutSignedDiscoveryAnswer().Dispose();
            var helper = new DiscoveryServiceV2Helper(DSV2RequestPayloadCreator.RequestPayloadForSnrId("False"));

            helper.ProcessApi();

            Assert.False(helper.IsValidData);
            Assert.Null(helper.GetJwtToken);
        }

        [Fact]
        public void DownloadGoesThroughTheSystemProxyAndRemembersIt()
        {
            TestCloud.Put("proxied/file.txt", "through the proxy");
            // A unique identity gives this test its own file in the MRU folder.
            string identity = "ProxyTest-" + Guid.NewGuid().ToString("N") + ".xml";
            // The previous value is restored in finally, and a null previous value removes the
            // variable again.
            string previous = Environment.GetEnvironmentVariable("http_proxy");
            using (var proxy = new ForwardProxy("127.0.0.1", TestCloud.Server.Port).Start())
            {
                Environment.SetEnvironmentVariable("http_proxy", proxy.Address);
                try
                {
                    // A host that is never resolved: only the proxy can answer for it.
                    string text = HttpHandler.DownloadString("http://ta-cloud.test/proxied/file.txt", identity, 1, 0, 0);

                    Assert.Equal("through the proxy", text);
                    // The proxy sees the absolute URL in the request line, which is the form an
                    // HTTP client uses when it talks to a proxy.
                    Assert.Contains("GET http://ta-cloud.test/proxied/file.txt HTTP/1.1", proxy.RequestLines);
                    // The MRU file for this identity must name the proxy that was used.
                    Assert.Contains(proxy.Address, File.ReadAllText(Path.Combine(TouchpointAnalyticsClientConstants.MRUFolderPath, identity)));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("http_proxy", previous);
                }
            }
        }

        [Fact]
        public void DownloadRetriesAfterAFailedAttempt()
        {
            string path = "late/" + Guid.NewGuid().ToString("N") + ".bin";
            // The download runs on a pool task so that the test can publish the file while the
            // download is still trying.
            Task<byte[]> download = Task.Run(() => HttpHandler.DownloadData($"{TestCloud.Base}/{path}", "RetryTest.xml", 3, 250, 2000));

            // The first attempt finds nothing; the file is there for the next one (after 1 s).
            SpinWait.SpinUntil(() => TestCloud.Server.Requests.Any(r => r.Path == "/" + path), TimeSpan.FromSeconds(10));
            TestCloud.Put(path, new byte[] { 1, 2, 3 });

            Assert.True(download.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(new byte[] { 1, 2, 3 }, download.Result);
            // At least two requests for the path show that the download tried again after the
            // first miss.
            Assert.True(TestCloud.Server.Requests.Count(r => r.Path == "/" + path) >= 2);
        }
    }
}
