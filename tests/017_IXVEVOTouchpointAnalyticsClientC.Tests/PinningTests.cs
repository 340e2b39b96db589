/*
 * Tests certificate pinning. Pin lists served by the local cloud and signed with the test backing
 * key are loaded by CertificateWebRequestHelper. Enabling validation then installs a
 * ServicePointManager callback, which these tests invoke directly through Validate with
 * certificates created for the test. The callback is process-wide state, so every test that loads
 * pin lists disables validation in finally.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Tests
{
    [Collection("TestCloud")]
    public class PinningTests
    {

        /// <summary>
        /// Each call makes a new key pair, so two certificates with the same subject still have
        /// different hashes.
        /// </summary>
        private static X509Certificate2 SelfSigned(string subject)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certificate.SetIssuerDN(new X509Name("CN=" + subject));
            certificate.SetSubjectDN(new X509Name("CN=" + subject));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(30));
            certificate.SetPublicKey(keys.Public);
            // Signed with its own private key, which makes issuer and subject the same.
            return new X509Certificate2(certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private)).GetEncoded());
        }

        /// <summary>
        /// CertData is the base64 of GetCertHash, the SHA-1 hash of the certificate, and the
        /// thumbprint strategy compares against it. Whitelisted entries are stored exactly as
        /// given.
        /// </summary>
        private static JObject PinList(string domain, X509Certificate2 certificate, bool feature = true, params string[] whitelisted) => new JObject
        {
            ["Certificates"] = new JArray(new JObject { ["Domain"] = domain, ["CertData"] = Convert.ToBase64String(certificate.GetCertHash()) }),
            ["WhitelistedDomains"] = new JArray(whitelisted),
            ["Feature"] = feature,
            ["Enabled"] = true,
            ["Logging"] = false
        };

        private static bool Validate(string url, X509Certificate2 certificate, SslPolicyErrors errors = SslPolicyErrors.None)
        {
            // Revocation checking is off because these self-signed certificates have no revocation
            // source; policy errors are passed in separately.
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(certificate);
            // Calls the installed callback just as the framework would for a request to url, and
            // throws if no callback is installed.
            return ServicePointManager.ServerCertificateValidationCallback(WebRequest.Create(url), certificate, chain, errors);
        }

        private static void LoadPinLists(JObject root, JObject leaf)
        {
            // Both lists are signed with the backing key that Ensure created, in the same form
            // TestCloud.Sign gives the installed config.
            TestCloud.Put("pinset/root.json", TestCloud.Sign(root, TestCloud.BackingKey).ToString());
            TestCloud.Put("pinset/leaf.json", TestCloud.Sign(leaf, TestCloud.BackingKey).ToString());
            // The pin lists are checked with the backing key the build embeds; this build embeds
            // none, so the test's own key is handed to the loaded pin-list holder.
            object pinsetUtil = typeof(CertificateWebRequestHelper).GetField("_certUtil", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The key is given as XML holding only the public part, the same form Ensure hands to
            // SignatureHelper.
            pinsetUtil.GetType().GetField("pubKey", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pinsetUtil, TestCloud.BackingKey.ToXmlString(false));
            // Starts the pin-list handling, which fetches from the certificatePinning URLs in the
            // installed config; those URLs point at the files just served.
            CertificateWebRequestHelper.ManagePinset(true);
        }

        [Fact]
        public void DownloadedPinListsPinTheServerCertificateByThumbprint()
        {
            X509Certificate2 pinned = SelfSigned("pinned.test");
            // Same subject, different key, so only the hash tells the two apart.
            X509Certificate2 other = SelfSigned("pinned.test");
            try
            {
                LoadPinLists(PinList("root.test", pinned), PinList("pinned.test", pinned));
                CertificateWebRequestHelper.EnableValidationRequests(ValidationStrategy.ValidateThumbprint);

                Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);
                // Only the pinned certificate on its pinned domain passes; an unlisted host is
                // refused even with that certificate.
                Assert.True(Validate("https://pinned.test/config", pinned));
                Assert.False(Validate("https://pinned.test/config", other));
                Assert.False(Validate("https://unknown.test/config", pinned));
            }
            finally
            {
                CertificateWebRequestHelper.DisableValidationRequests();
            }
        }

        [Fact]
        public void RefreshedPinListsKeepOneCallbackAndTheChosenStrategy()
        {
            X509Certificate2 pinned = SelfSigned("pinned.test");
            try
            {
                LoadPinLists(PinList("root.test", pinned), PinList("pinned.test", pinned));
                CertificateWebRequestHelper.EnableValidationRequests(ValidationStrategy.ValidateThumbprint);
                // A second load after enabling must neither chain a second callback nor drop the
                // thumbprint strategy.
                CertificateWebRequestHelper.ManagePinset(true);

                // GetInvocationList returns one entry per chained delegate, so a single entry
                // means no duplicate was added.
                Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
                Assert.True(Validate("https://pinned.test/config", pinned));
            }
            finally
            {
                CertificateWebRequestHelper.DisableValidationRequests();
            }
        }

        [Fact]
        public void StoppedOrWaitingPinsetDownloadsLeaveNoDownloadMarkBehind()
        {
            // Name of the system-wide mutex a pin-list download holds while it runs.
            const string mark = "pinsetdownloadingmutex";
            var stopped = new CancellationTokenSource();
            // A token cancelled up front makes every download give up at once.
            stopped.Cancel();
            try
            {
                CertificateWebRequestHelper.SetCancellationTokenSource(stopped);
                Assert.False(CertificateWebRequestHelper.ManagePinset(TouchpointAnalyticsClientConstants.LeafPinsetURL));
                Assert.False(CertificateWebRequestHelper.ManagePinset("https://pinned.test/config"));
                CertificateWebRequestHelper.SetCancellationTokenSource(null);
                // TryOpenExisting fails only when no handle to the named mutex is open, so neither
                // cancelled call left one behind.
                Assert.False(Mutex.TryOpenExisting(mark, out _));

                // A download running elsewhere: this caller waits its minute and leaves the mark alone.
                using (new Mutex(false, mark))
                    Assert.True(CertificateWebRequestHelper.ManagePinset("https://pinned.test/config"));
                // Once the using block disposes the test's own handle, nothing else holds the
                // mutex.
                Assert.False(Mutex.TryOpenExisting(mark, out _));
            }
            finally
            {
                CertificateWebRequestHelper.SetCancellationTokenSource(null);
            }
        }

        [Fact]
        public void WhitelistedDomainMatchesTheHostAndItsSubdomainsOnly()
        {
            X509Certificate2 pinned = SelfSigned("pinned.test");
            X509Certificate2 any = SelfSigned("example.com");
            try
            {
                // Whitelists example.com on the leaf list, written with an escaped dot.
                LoadPinLists(PinList("root.test", pinned), PinList("pinned.test", pinned, true, @"example\.com"));
                CertificateWebRequestHelper.EnableValidationRequests(ValidationStrategy.ValidateThumbprint);

                // The bare domain and a subdomain pass with an unpinned certificate. A host that
                // only starts with the domain, or ends in it without a dot before it, is refused.
                Assert.True(Validate("https://example.com/config", any));
                Assert.True(Validate("https://x.example.com/config", any));
                Assert.False(Validate("https://example.com.other.net/config", any));
                Assert.False(Validate("https://notexample.com/config", any));
            }
            finally
            {
                CertificateWebRequestHelper.DisableValidationRequests();
            }
        }

        [Fact]
        public void CallbackLeftRegisteredAfterPinningIsSwitchedOffStillRejectsAnInvalidCertificate()
        {
            X509Certificate2 pinned = SelfSigned("pinned.test");
            try
            {
                // The root list switches pinning on and registers the callback; the leaf list then
                // switches the feature off while the callback is still registered.
                LoadPinLists(PinList("root.test", pinned), PinList("pinned.test", pinned, false));
                // The callback must still be installed for the check below to exercise it.
                Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);

                // A chain error is passed as if the framework had found one, and the callback must
                // still reject the certificate.
                Assert.False(Validate("https://pinned.test/config", pinned, SslPolicyErrors.RemoteCertificateChainErrors));
            }
            finally
            {
                CertificateWebRequestHelper.DisableValidationRequests();
            }
        }
    }
}
