/*
 * Builds one simulated client machine for the whole test run and gives tests helpers to serve
 * files, sign documents and make tokens. Ensure sends the data, program, registry, WMI and SMBIOS
 * locations into a fresh temp folder through environment variables. It writes registry values and
 * a signed installed config, starts a local cloud server on the cloud folder, and loads that
 * config, running only once. Put writes files that the server then serves by relative path. The
 * xUnit collection fixture calls Ensure before the tests and removes everything after the last
 * one, with parallel runs switched off for the whole assembly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TouchpointCloud;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Tests
{
    /// <summary>
    /// One machine for the whole test run, as the client's start sets it up: data and install
    /// folders, registry and WMI repository in a temp folder, a cloud stand-in on 127.0.0.1, the
    /// test's own backing key, and the installed config loaded (TaConfigDownloader.ProcessLocalConfig).
    /// </summary>
    public static class TestCloud
    {
        /// <summary>
        /// _lock and _ready make Ensure run its setup only once, even if several callers reach it.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _ready;

        public static string Root { get; private set; }
        public static TouchpointCloudServer Server { get; private set; }
        /// <summary>
        /// A new key for each run. Its public part becomes SignatureHelper.PublicKeyXml, so
        /// anything signed with it through Sign verifies.
        /// </summary>
        public static RSACryptoServiceProvider BackingKey { get; private set; }
        /// <summary>
        /// Serial is written into the WMI repository, and DeviceId into the registry and the
        /// token's sub claim.
        /// </summary>
        public const string Serial = "SN-TEST-0001";
        public const string DeviceId = "DEV-1234";

        public static string Base => Server.BaseAddress;
        public static string CloudFolder => Path.Combine(Root, "cloud");

        public static void Ensure()
        {
            lock (_lock)
            {
                if (_ready)
                    return;

                // A GUID-named folder keeps each run apart from the files of earlier runs.
                Root = Path.Combine(Path.GetTempPath(), "ta017-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(CloudFolder);
                Directory.CreateDirectory(Path.Combine(Root, "dmi"));
                // Set before any client code in this method runs, pointing program data, program
                // files, the registry, the WMI repository and SMBIOS data into Root.
                Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "data"));
                Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Root, "wmi.xml"));
                Environment.SetEnvironmentVariable("SMBIOS_DMI_DIR", Path.Combine(Root, "dmi"));
                // Ends in a newline, like the kernel's DMI files.
                File.WriteAllText(Path.Combine(Root, "dmi", "sys_vendor"), "Contoso\n");
                File.WriteAllText(Path.Combine(Root, "wmi.xml"), WmiRepository);
                // The installer makes the client's identity folder.
                Directory.CreateDirectory(Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, "ClientIdentity"));

                // TPM is the default deployer; one test switches it and then restores it.
                SetRegistry(@"SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client", "Deployers", "TPM");
                // The server is started before the next line because Base comes from the running
                // server's address.
                Server = new TouchpointCloudServer(CloudFolder).Start();
                SetRegistry(@"SOFTWARE\MellaDor\IXVEVO Touchpoint Manager\Agent", "TAEndpointURL", Base);
                SetRegistry(@"SOFTWARE\Policies\Velvito-Calmelix\IXVEVO Touchpoint Manager", "deviceId", DeviceId);

                BackingKey = new RSACryptoServiceProvider(2048);
                SignatureHelper.PublicKeyXml = BackingKey.ToXmlString(false);

                string installed = Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, "config.json");
                Directory.CreateDirectory(Path.GetDirectoryName(installed));
                // Signed the way a download is, with the marker 'installed' identifying this copy.
                File.WriteAllText(installed, Sign(Config("installed"), BackingKey).ToString());

                // The config file is attached before ProcessLocalConfig so it receives the loaded
                // content. A null Content afterwards means the config did not load, and setup
                // stops.
                TaConfigDownloader.Instance.Attach(TaConfigurationFile.Instance);
                TaConfigDownloader.Instance.ProcessLocalConfig();
                if (TaConfigDownloader.Instance.Content == null)
                    throw new InvalidOperationException("The installed config did not load.");
                // _ready is set only after every step succeeded, so a setup that throws runs again
                // on the next call.
                _ready = true;
            }
        }

        public static void SetRegistry(string path, string name, string value)
        {
            // CreateSubKey opens the key or creates the whole path, so values can be written under
            // paths that do not exist yet. The 64-bit view is fixed.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(path))
                key.SetValue(name, value);
        }

        /// <summary>The client config; marker tells the copies apart.</summary>
        public static JObject Config(string marker)
        {
            // URLs are built from Base so they reach the local server, and {0} and {1} are left as
            // placeholders. Values here set outcomes the tests expect, such as camera being
            // unavailable, battery being in providerAllowed, and the three deployers each
            // disabling a different provider.
            return JObject.Parse(@"{
  'general': { 'configFileLocation': '" + Base + @"/ta-client{0}/{1}/v2/config.json.gz', 'marker': '" + marker + @"' },
  'configUpdateIntervalMs': 3600000,
  'typed': { 'count': 5, 'flag': true, 'ratio': 2.5, 'name': 'analytics', 'list': [ 'a', 'b' ], 'whole': 2 },
  'certificatePinning': { 'rootPinsetUrl': '" + Base + @"/pinset/root.json', 'leafPinsetUrl': '" + Base + @"/pinset/leaf.json' },
  'discoveryServiceInfo': { 'v1': { 'endpoint': '" + Base + @"/v2/services' } },
  'smartSupport': { 'v1': { 'enable': true, 'configPoolingTime': '06:00:00' },
                    'TouchpontAnalytics': { 'ConfigEndpoint': '" + Base + @"/{0}/windows/healthapp/latest/Config.json' } },
  'entitlement': { 'v1': { 'techpulse': 'Techpulse', 'ignoreCCConfig': [ [ 'Premium', 'Techpulse' ] ] } },
  'cccConfigDefaults': { 'deviceHealth': false, 'swInventory': false, 'byod': false, 'webActivity': false },
  'service': { 'providers': { 'battery': { 'available': true }, 'camera': { 'available': false }, 'audio': { 'available': true } } },
  'dataCollector': { 'enable': true, 'elapsedTime': '3650.00:00:00', 'providerAllowed': [ 'battery' ] },
  'blacklistProvider': { 'byod': [ 'camera' ] },
  'nonTechpulseDeployer-v1': { 'oema': { 'disabledProviders': [ 'battery' ] }, 'oemb': { 'disabledProviders': [ 'camera' ] },
                               'oemc': { 'disabledProviders': [ 'audio' ] } }
}");
        }

        /// <summary>A signed document as the backend makes it: RSA SHA-256 over the compact block.</summary>
        public static JObject Sign(JObject block, RSACryptoServiceProvider key)
        {
            // Signs the compact form (Formatting.None), so a verifier must serialise the block the
            // same way to get matching bytes.
            byte[] signature = key.SignData(Encoding.UTF8.GetBytes(block.ToString(Formatting.None)), new SHA256CryptoServiceProvider());
            return new JObject { ["Signature"] = Convert.ToBase64String(signature), ["SignatureBlock"] = block };
        }

        public static string Put(string path, byte[] content)
        {
            string file = Path.Combine(CloudFolder, path);
            // Parent folders are created so nested paths such as pinset/root.json work.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return file;
        }

        public static string Put(string path, string content) => Put(path, Encoding.UTF8.GetBytes(content));

        public static byte[] Gzip(string text)
        {
            using (var output = new MemoryStream())
            {
                // The GZip stream is disposed before ToArray so its final block and trailer are
                // written into output.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>An unsigned device token with the given entitlements.</summary>
        public static string Token(params string[] services)
        {
            // alg none with an empty third part makes an unsigned token.
            string header = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}");
            string payload = Base64Url(new JObject { ["sub"] = DeviceId, ["service_name"] = new JArray(services) }.ToString(Formatting.None));
            return header + "." + payload + ".";
        }

        /// <summary>
        /// Base64url as JWT uses it: padding removed, with + replaced by - and / replaced by _.
        /// </summary>
        private static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// The smart-support manifest stored as the client stores a verified download (encrypted,
        /// hash recorded), loaded and published to the worker, for a device entitled to Techpulse.
        /// </summary>
        public static void LoadSmartSupportManifest()
        {
            // Parses a token entitled only to Techpulse first, which decides the data classes the
            // worker allows.
            JwtSecurityTokenParser.ParseJwtToken(Token("Techpulse"));
            var manifest = JObject.Parse(@"{ 'SmartHealth': { 'Manifest': { 'Entitlements': [
                { 'EntitlementName': 'Techpulse', 'IncludedApps': [
                    { 'Name': 'TouchpointAnalytics', 'WhitelistedDataClasses': [ '7.2', '7.58' ] },
                    { 'Name': 'Other', 'WhitelistedDataClasses': [ '9.9' ] } ] },
                { 'EntitlementName': 'Premium', 'IncludedApps': [
                    { 'Name': 'TouchpointAnalytics', 'WhitelistedDataClasses': [ '8.1' ] } ] } ] } },
              'Hash': '" + Guid.NewGuid() + "', 'Source': 'SmartSupportConfigHelperViaTA' }");

            SmartSupportConfigDownloader downloader = SmartSupportConfigDownloader.Instance;
            FileInfo file = downloader.ConfigFileInfo;
            // Backslashes in the path become slashes before its folder is created.
            Directory.CreateDirectory(Path.GetDirectoryName(file.FullName.Replace('\\', '/')));
            // createParentDirectories is false because the folder was created just above.
            Assert.True(FileSystemUtils.WriteLine(file, manifest.ToString(), createParentDirectories: false, plainText: false));
            HashStore.Instance.UpdateHash(file.FullName);

            // The worker sees the manifest only once Notify publishes what ProcessLocalConfig
            // loaded.
            downloader.Attach(SmartSupportConfigWorker.Instance);
            downloader.ProcessLocalConfig();
            downloader.Notify();
        }

        /// <summary>
        /// The XML repository at WMI_REPOSITORY, holding the BIOS serial and one PnP creation event
        /// for the watcher tests.
        /// </summary>
        private const string WmiRepository = @"<?xml version='1.0' encoding='utf-8'?>
<repository>
  <namespace name='root\CIMV2'>
    <class name='Win32_BIOS'>
      <instance><property name='SerialNumber' type='string'>" + Serial + @"</property></instance>
    </class>
    <class name='Win32_ComputerSystem'>
      <instance><property name='Manufacturer' type='string'>Contoso</property></instance>
    </class>
    <class name='Win32_OperatingSystem'>
      <instance><property name='Locale' type='string'>0409</property></instance>
    </class>
    <class name='__InstanceCreationEvent'>
      <instance>
        <property name='TargetInstance' type='object'>
          <instance class='Win32_PnPEntity'><property name='DeviceID' type='string'>USB\VID_0001</property></instance>
        </property>
      </instance>
    </class>
  </namespace>
</repository>";
    }

    /// <summary>
    /// Every test class shares the machine; it is removed after the last one.
    /// </summary>
    [CollectionDefinition("TestCloud")]
    public sealed class TestCloudCollection : ICollectionFixture<TestCloudFixture>
    {
    }

    /// <summary>
    /// xUnit creates this once for the collection. Dispose stops the server and deletes Root,
    /// ignoring any exception from the delete.
    /// </summary>
    public sealed class TestCloudFixture : IDisposable
    {
        public TestCloudFixture() => TestCloud.Ensure();

        public void Dispose()
        {
            TestCloud.Server.Dispose();
            try { Directory.Delete(TestCloud.Root, true); } catch (Exception) { }
        }
    }

    /// <summary>Records the notifications it gets.</summary>
    public sealed class RecordingSubscriber<T> : ISubscriber<T>
    {
        /// <summary>
        /// Incremented with Interlocked so the count stays exact if notifications come on several
        /// threads.
        /// </summary>
        public int Count;

        public string Name => "RecordingSubscriber";

        public void Notified(IPublisher<T> publisher)
        {
            System.Threading.Interlocked.Increment(ref Count);
            // Reports completion back to the publisher after counting.
            publisher.OnCompleted(this);
        }
    }
}
