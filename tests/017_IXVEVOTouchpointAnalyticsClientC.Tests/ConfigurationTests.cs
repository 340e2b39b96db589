/*
 * Tests the configuration pipeline against the test cloud through the client's singletons. A
 * downloaded config must be gzipped and signed with the backing key; it is then stored encrypted
 * with the hash of the downloaded bytes, and subscribers are notified. A config signed with any
 * other key leaves the current config in place, and a stored file that fails its hash check gives
 * way to the installed config. Typed reads are resolved in this order: testing overrides, then the
 * local override file, then the config itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.LocalConfiguration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Test;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Tests
{
    /// <summary>
    /// Sharing the TestCloud collection keeps these tests from running in parallel with other tests
    /// that use the same test cloud and singletons.
    /// </summary>
    [Collection("TestCloud")]
    public class ConfigurationTests
    {
        private static string ProgramDataConfig => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Configuration", "Application", "v2", "config.json");

        /// <summary>
        /// The cloud path includes the application's major.minor version, so the file is put where
        /// this build looks for it.
        /// </summary>
        private static string CloudConfigPath => $"ta-client/{TouchpointAnalyticsClientConstants.ApplicationMajorMinorVersion}/v2/config.json.gz";


        [Fact]
        public void CloudConfigIsDownloadedVerifiedStoredEncryptedAndPublished()
        {
            // The gzipped bytes are both what the cloud serves and the input for the hash checked
            // below.
            byte[] gz = TestCloud.Gzip(TestCloud.Sign(TestCloud.Config("cloud"), TestCloud.BackingKey).ToString());
            TestCloud.Put(CloudConfigPath, gz);
            var subscriber = new RecordingSubscriber<TaConfigurationFile>();
            // The subscriber is detached in finally so that the singleton does not keep notifying
            // it after this test.
            TaConfigurationFile.Instance.Attach(subscriber);
            try
            {
                TaConfigDownloader.Instance.ProcessCloudConfig();

                Assert.True(subscriber.Count > 0);
                Assert.Equal("cloud", TaConfigurationFile.Instance.ReadString("general.marker"));
                // The stored file is encrypted text that must decrypt to the downloaded JSON.
                string stored = CryptoUtils.DecryptString(File.ReadAllText(ProgramDataConfig));
                JObject storedConfig = JObject.Parse(stored);
                Assert.Equal("cloud", (string)storedConfig.SelectToken("general.marker"));
                using (SHA256 sha = SHA256.Create())
                    Assert.Equal(Convert.ToBase64String(sha.ComputeHash(gz)), (string)storedConfig["Hash"]);
                Assert.Equal(HashStore.HashMatchingResult.Matches, HashStore.Instance.Validate(ProgramDataConfig));
            }
            finally
            {
                TaConfigurationFile.Instance.Detach(subscriber);
            }
        }

        [Fact]
        public void CloudConfigSignedWithAnotherKeyIsRefused()
        {
            // The marker left behind by earlier tests is the expected value after the refused
            // download.
            string before = TaConfigurationFile.Instance.ReadString("general.marker");
            // A freshly generated 2048-bit key cannot produce a signature that verifies against
            // the backing key.
            using (var otherKey = new RSACryptoServiceProvider(2048))
                TestCloud.Put(CloudConfigPath, TestCloud.Gzip(TestCloud.Sign(TestCloud.Config("forged"), otherKey).ToString()));

            TaConfigDownloader.Instance.ProcessCloudConfig();

            Assert.Equal(before, TaConfigurationFile.Instance.ReadString("general.marker"));
        }

        [Fact]
        public void TamperedStoredConfigIsDroppedForTheInstalledOne()
        {
            // Precondition: a stored config must already exist before it can be overwritten.
            Assert.True(File.Exists(ProgramDataConfig));
            // The file is encrypted the same way as a real stored config, but the hash store is
            // not updated for it.
            File.WriteAllText(ProgramDataConfig, CryptoUtils.EncryptString(TestCloud.Config("tampered").ToString()));

            TaConfigDownloader.Instance.ProcessLocalConfig();

            Assert.Equal("installed", TaConfigurationFile.Instance.ReadString("general.marker"));
            // After the reload, the file on disk validates again against the hash store.
            Assert.Equal(HashStore.HashMatchingResult.Matches, HashStore.Instance.Validate(ProgramDataConfig));
        }

        [Fact]
        public void TypedLookupsReadTheConfigWithOverridesFirst()
        {
            TaConfigurationFile config = TaConfigurationFile.Instance;
            Assert.Equal(5, config.ReadInt("typed.count"));
            Assert.Equal(true, config.ReadBool("typed.flag"));
            Assert.Equal(2.5f, config.ReadFloat("typed.ratio"));
            Assert.Equal("analytics", config.ReadString("typed.name"));
            Assert.Equal(new[] { "a", "b" }, config.ReadList<string>("typed.list"));
            // ReadObject<long> reads the same integer value as a long.
            Assert.Equal(5L, config.ReadObject<long>("typed.count"));
            // No conversion between JSON types, and a missing path is null.
            Assert.Null(config.ReadInt("typed.name"));
            Assert.Null(config.ReadFloat("typed.whole"));
            Assert.Null(config.ReadList<string>("typed.name"));
            Assert.Null(config.ReadString("typed.missing"));

            string localFile = TaLocalConfiguration.FilePath;
            var testOverride = new ConfigurationOverride { Configuration = "typed.count", Value = 7 };
            try
            {
                // Json.NET accepts single-quoted strings, so this file parses, and its entries
                // override typed.count to 6 and typed.name to "local".
                File.WriteAllText(localFile, "[ { 'configuration': 'typed.count', 'value': 6 }, { 'configuration': 'typed.name', 'value': 'local' } ]");
                Assert.Equal(6, config.ReadInt("typed.count"));
                Assert.Equal("local", config.ReadString("typed.name"));

                // A testing override wins over the local file, so typed.count reads 7 instead of
                // 6.
                TestingProperties.Instance.ConfigurationOverrides.Add(testOverride);
                Assert.Equal(7, config.ReadInt("typed.count"));
            }
            finally
            {
                // Both overrides are removed in finally, so that the final read, and later tests,
                // see the base value of 5 again.
                TestingProperties.Instance.ConfigurationOverrides.Remove(testOverride);
                File.Delete(localFile);
            }
            Assert.Equal(5, config.ReadInt("typed.count"));
        }
    }
}
