/*
 * Checks how a device token's entitlements reach the helpers that read them, the encrypted token
 * cache, and the consent and smart-support downloads, all on the shared TestCloud machine. Most
 * tests first set up the state they need, such as parsing a token from TestCloud.Token or loading
 * the smart-support manifest, because the parser, downloaders and worker are singletons whose
 * state carries from one test to the next. Tests that change the shared registry or attach a
 * subscriber undo it in a finally block, so later tests start from the setup that Ensure made.
 */
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.SmartSupport.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Tests
{
    [Collection("TestCloud")]
    public class EntitlementTests
    {

        [Fact]
        public void DeviceTokenGivesTheEntitlementsAndIsCachedEncrypted()
        {
            // TestCloud.Token builds an unsigned token whose service_name claim holds these two
            // entitlements in this order, and the assertions below read them back through other
            // helpers.
            JwtTokenPayload payload = JwtSecurityTokenParser.ParseJwtToken(TestCloud.Token("Techpulse", "Premium"));

            Assert.True(payload.HasVaildPayload);
            // Assert.Equal compares the sequences element by element, so the helper must give the
            // entitlements back in claim order.
            Assert.Equal(new[] { "Techpulse", "Premium" }, new JwtTokenInformationHelper().GetEntitlements());
            // The installed config maps entitlement.v1.techpulse to 'Techpulse', which this token
            // carries.
            Assert.True(new EntitlementHelper().HaveTechpulseEntitlement());
            // The config's ignoreCCConfig holds exactly this pair of entitlements.
            Assert.False(new EntitlementHelper().CanExecuteCCConfig());
            // Reading the cache file back works only through CryptoUtils.DecryptString, which
            // shows the token is stored encrypted yet keeps the same claim.
            string cached = CryptoUtils.DecryptString(File.ReadAllText(JwtSecurityTokenParser.Instance.TokenFileInfo.FullName));
            Assert.Equal(new[] { "Techpulse", "Premium" }, JObject.Parse(cached)["service_name"].ToObject<string[]>());
        }

        [Fact]
        public void ConsentConfigIsDownloadedForTheHashedSerialAndPublished()
        {
            JwtSecurityTokenParser.ParseJwtToken(TestCloud.Token("Techpulse"));
            // The device folder is the MD5 hash of the serial that the WMI repository gives for
            // Win32_BIOS, so the downloader must read that serial and hash it to reach this path.
            string path = $"services/ccc-device-config/1.0/job/device/{CryptoUtils.HashWithMD5(TestCloud.Serial)}/config";
            // Each served value is the opposite of the fallback passed to GetConsent below, so a
            // passing check proves the downloaded value was used.
            TestCloud.Put(path, "{ 'deviceHealth': true, 'softwareInventory': false, 'byod': true, 'webActivity': false }");
            var consentFile = new ConsentConfigurationFile();
            ConsentConfigurationDownloader downloader = ConsentConfigurationDownloader.Instance;
            // The consent file gets the downloaded data when Notify runs, and it is detached in
            // finally because the downloader is a shared singleton.
            downloader.Attach(consentFile);
            try
            {
                Assert.True(downloader.DownloadConsentConfig());
                // The static GetConsent reads below depend on Notify having published the
                // download.
                downloader.Notify();

                // The request log proves the config came from this exact path, which gets a
                // leading slash on the server.
                Assert.Contains(TestCloud.Server.Requests, r => r.Method == "GET" && r.Path == "/" + path);
                Assert.True(ConsentConfigurationFile.GetConsent("deviceHealth", false));
                Assert.False(ConsentConfigurationFile.GetConsent("softwareInventory", true));
                // The copy saved under the common data folder decrypts too, so the consent is also
                // kept on disk in encrypted form.
                string stored = CryptoUtils.DecryptString(File.ReadAllText(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "consentconfig.json")));
                Assert.True((bool)JObject.Parse(stored)["byod"]);
            }
            finally
            {
                downloader.Detach(consentFile);
            }
        }

        [Fact]
        public void DefaultConsentFromTheConfigIsKeptUnderTheDownloadedKeyNames()
        {
            // With the stored consent gone, ProcessLocalConfig has only the cccConfigDefaults of
            // the installed config to go on.
            File.Delete(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "consentconfig.json"));

            Assert.True(ConsentConfigurationDownloader.Instance.ProcessLocalConfig());

            // The config default is keyed swInventory, while the value is read under the
            // SOFTWARE_INVENTORY constant. Casting to bool? turns a missing key into null, so the
            // check fails instead of throwing.
            Assert.Equal(false, (bool?)ConsentConfigurationDownloader.Instance.Data[ConsentConfigurationFile.SOFTWARE_INVENTORY]);
        }

        [Fact]
        public void DeviceNotDeployedByTpmGetsTheDefaultConsentWithoutAsking()
        {
            // Replaces the TPM value that Ensure writes. It is restored in finally because every
            // later test reads the same registry.
            TestCloud.SetRegistry(@"SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client", "Deployers", "OEM");
            try
            {
                // The count is taken before the call, so the equality below shows that the call
                // made no request.
                int requests = TestCloud.Server.Requests.Count;

                Assert.True(ConsentConfigurationDownloader.Instance.DownloadConsentConfig());

                // The call reports success, yet Data holds no values.
                Assert.False(ConsentConfigurationDownloader.Instance.Data.HasValues);
                Assert.Equal(requests, TestCloud.Server.Requests.Count);
            }
            finally
            {
                TestCloud.SetRegistry(@"SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client", "Deployers", "TPM");
            }
        }

        [Fact]
        public void SmartSupportManifestGivesTheDataClassesOfTheTokensEntitlements()
        {
            // The manifest lists 7.2 and 7.58 for TouchpointAnalytics and 9.9 for another app
            // under Techpulse, and 8.1 under Premium. The token it parses carries only Techpulse.
            TestCloud.LoadSmartSupportManifest();

            // Only Techpulse's TouchpointAnalytics classes remain, because 9.9 belongs to another
            // app and 8.1 to Premium, which the token lacks. Ordering keeps the check independent
            // of how the worker stores them.
            Assert.Equal(new[] { "7.2", "7.58" }, SmartSupportConfigWorker.Instance.AllowedProviders.OrderBy(p => p));
        }

        [Fact]
        public void SmartSupportConfigNotSignedWithTheServiceKeyIsRefused()
        {
            TestCloud.LoadSmartSupportManifest();
            // A document with a made-up signature and a Payload key, unlike the Signature and
            // SignatureBlock pair that TestCloud.Sign produces.
            var forged = new JObject { ["Signature"] = "AAAA", ["Payload"] = new JObject { ["SmartHealth"] = new JObject() } };
            TestCloud.Put("production/windows/healthapp/latest/Config.json", forged.ToString());
            int requests = TestCloud.Server.Requests.Count;

            // The request check below shows the forged file really was fetched, so the unchanged
            // providers come from refusing it and not from skipping it.
            SmartSupportConfigDownloader.Instance.DownloadOrCopyConfig();
            SmartSupportConfigDownloader.Instance.Notify();

            Assert.Contains(TestCloud.Server.Requests.Skip(requests), r => r.Method == "GET" && r.Path == "/production/windows/healthapp/latest/Config.json");
            Assert.Equal(new[] { "7.2", "7.58" }, SmartSupportConfigWorker.Instance.AllowedProviders.OrderBy(p => p));
        }
    }
}
