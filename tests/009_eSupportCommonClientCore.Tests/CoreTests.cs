/*
 * Runs the eSupport client core against one prepared machine. CoreMachine writes a WMI repository
 * file and starts the catalog server. It also points the static DorreRaConfig at the server and a
 * data folder before any test runs. Because that configuration is static and shared, every test
 * sees the same URLs and resource path. The tests cover catalog download and caching, decryption
 * of server data, remote error posts and WMI identity. They also cover install-list handling, the
 * inventory-collector MD5 check, host checks and signature verification.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using eSupport.Common.Client.Core;
using Xunit;

namespace eSupport.Common.Client.Core.Tests
{
    /// <summary>
    /// One machine for the whole class: a WMI repository, the catalog stand-in on a free port,
    /// and the eSupport settings pointed at both (the settings are static, read by every job).
    /// </summary>
    public sealed class CoreMachine : IDisposable
    {
        public CoreMachine()
        {
            // A unique root per run keeps downloads and cached catalogs from earlier runs out of
            // the way.
            Root = Path.Combine(Path.GetTempPath(), "esupport-core-" + Guid.NewGuid().ToString("N"));
            Www = Path.Combine(Root, "www");
            Directory.CreateDirectory(Www);
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            string wmi = Path.Combine(Root, "wmi.xml");
            // The BIOS serial, model, vendor and host name written here are what the identity and
            // error-log tests expect back.
            File.WriteAllText(wmi,
                "<repository><namespace name=\"root\\CIMV2\">" +
                "<class name=\"Win32_BIOS\"><instance><property name=\"SerialNumber\" type=\"string\">TAG0009</property>" +
                "<property name=\"SMBIOSMajorVersion\" type=\"uint16\">3</property><property name=\"SMBIOSMinorVersion\" type=\"uint16\">1</property>" +
                "<property name=\"SMBIOSBIOSVersion\" type=\"string\">2.4.1</property><property name=\"SMBIOSPresent\" type=\"boolean\">true</property>" +
                "<property name=\"ReleaseDate\" type=\"datetime\">20220301000000.000000+000</property></instance></class>" +
                "<class name=\"Win32_ComputerSystem\"><instance><property name=\"Manufacturer\" type=\"string\">Maker</property>" +
                "<property name=\"Model\" type=\"string\">Model X</property><property name=\"Name\" type=\"string\">HOST9</property></instance></class>" +
                "<class name=\"Win32_TimeZone\"><instance><property name=\"Caption\" type=\"string\">(UTC) Coordinated Universal Time</property></instance></class>" +
                "<class name=\"Win32_OperatingSystem\"><instance><property name=\"Caption\" type=\"string\">Windows 7 Pro</property></instance></class>" +
                "</namespace></repository>");
            // Set for the whole process, so every WMI read in these tests is expected to see this
            // repository.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
            Server = new CatalogServer.CatalogServer(Www);
            // Cached resources such as Resources/Products.xml are written under this folder.
            DorreRaConfig.ResourcePath = Path.Combine(Root, "data");
            // Url and Post both point at the local server, so downloads and log posts go to the
            // server whose requests the tests inspect.
            DorreRaConfig.Url = Server.BaseUrl;
            DorreRaConfig.Post = Server.BaseUrl;
            // CanLog is ON so that ErrorLog posts reach the server in the error-log test.
            DorreRaConfig.CanLog = "ON";
            DorreRaConfig.DsdLogLimit = "1000";
        }

        public string Root { get; }
        public string Www { get; }
        public CatalogServer.CatalogServer Server { get; }

        /// <summary>
        /// Writes content under the served folder, creating subfolders, and returns the file path
        /// so a test can change its write time.
        /// </summary>
        public string Serve(string relativePath, byte[] content)
        {
            string path = Path.Combine(Www, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        public void Dispose()
        {
            Server.Dispose();
            // An IOException on cleanup is ignored so that disposing the fixture does not fail the
            // run.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public class CoreTests : IClassFixture<CoreMachine>
    {
        /// <summary>
        /// Posts arrive asynchronously, so the waits poll for up to 20 seconds.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly CoreMachine machine;

        public CoreTests(CoreMachine machine)
        {
            this.machine = machine;
        }

        private static byte[] Gzip(string text)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // The gzip stream must be closed before ToArray so its footer is written. Without
                // that, the archive is cut short.
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        private static string ProductId(XmlDocument catalog)
        {
            // Reads the ID attribute of the first Product. SelectSingleNode returns null when
            // there is none, so the test then fails with an exception rather than a mismatch.
            return catalog.SelectSingleNode("/Catalog/Product/@ID").Value;
        }

        [Fact]
        public void CatalogIsDownloadedCachedAndRefreshedWhenTheServerCopyChanges()
        {
            DateTime first = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            string served = machine.Serve("published/data/Products.gz", Gzip("<Catalog><Product ID=\"first\"/></Catalog>"));
            // Fixes the server file's write time to a known UTC value, which the cache compares on
            // later calls.
            File.SetLastWriteTimeUtc(served, first);
            DownloadXMLParam products = new DownloadXMLParam(DorreRaConfig.Products);

            Assert.Equal("first", ProductId(DownloadHelper.GetXmlDocument(products)));
            // After the first download the catalog is kept unpacked as Products.xml under the
            // resource path.
            Assert.True(File.Exists(Path.Combine(DorreRaConfig.ResourcePath, "Resources", "Products.xml")));
            Assert.Equal("first", ProductId(DownloadHelper.GetXmlDocument(products)));

            // Same date on the server: the cached copy is used, not the new content.
            File.WriteAllBytes(served, Gzip("<Catalog><Product ID=\"second\"/></Catalog>"));
            // Writing the file changed its write time, so it is set back. An unchanged time must
            // keep the cached "first" even though the content is now "second".
            File.SetLastWriteTimeUtc(served, first);
            Assert.Equal("first", ProductId(DownloadHelper.GetXmlDocument(products)));

            // One day later on the server counts as changed, so the new content is downloaded.
            File.SetLastWriteTimeUtc(served, first.AddDays(1));
            Assert.Equal("second", ProductId(DownloadHelper.GetXmlDocument(products)));
        }

        [Fact]
        public void ServerSettingsAreDecrypted()
        {
            string settings = "<Config><CanLog>ON</CanLog></Config>";
            // The server sends the encrypted text URL-escaped, so GetServerData has to unescape it
            // and decrypt it to return the original XML.
            machine.Serve("client/GetData", Encoding.UTF8.GetBytes(Uri.EscapeDataString(new CastingHelper().EncryptString(settings))));

            Assert.Equal(settings, DownloadHelper.GetServerData());
        }

        [Fact]
        public void ErrorsArePostedToTheRemoteLogWithTheMachineIdentity()
        {
            ErrorLog.WriteLog("disk failure 42");

            // Posts are URL-escaped, so Data is unescaped before matching. The same predicate is
            // used again below to pick out the matching post.
            Assert.True(machine.Server.WaitForPost(p => p["Type"] == "Exception" && Uri.UnescapeDataString(p["Data"]).Contains("disk failure 42"), Wait));
            var post = machine.Server.Posts.Find(p => p["Type"] == "Exception" && Uri.UnescapeDataString(p["Data"]).Contains("disk failure 42"));
            // The tag is the BIOS serial from the WMI file, and the data carries the model as
            // PName.
            Assert.Equal("TAG0009", post["Tag"]);
            Assert.False(string.IsNullOrEmpty(post["Signature"]));
            Assert.Contains("PName=\"Model X\"", Uri.UnescapeDataString(post["Data"]));
        }

        [Fact]
        public void MachineIdentityComesFromWmi()
        {
            Assert.Equal("TAG0009", ServiceTagInformation.GetServiceTag());
            // The argument comes back as DSDVersion. The other attributes come from WMI in a fixed
            // order.
            string info = ServiceTagInformation.GetSystemInformation("5.1");
            Assert.StartsWith("<SysInfo STag=\"TAG0009\" SMBIOSMajVer=\"3\" SMBIOSMinVer=\"1\" SMBIOSBIOSVer=\"2.4.1\"", info);
            Assert.Contains("DSDVersion=\"5.1\" Vendor=\"Maker\" PName=\"Model X\" Ident_Num=\"HOST9\"", info);
            Assert.EndsWith("OSName=\"Windows 7 Pro\"/>", info);
        }

        [Fact]
        public void DownloadedFilesWithoutATrustedSignatureAreNotInstalled()
        {
            string file = Path.Combine(machine.Root, "setup.exe");
            File.WriteAllText(file, "unsigned");

            // A plain text file fails the signature check both before and after it is added to the
            // install list, so adding it does not allow installing.
            Assert.False(InstallHelper.CanInstallDownloadedFile(file));
            InstallHelper.AddFile(file);
            Assert.False(InstallHelper.WintrustCheck(file));
            Assert.False(InstallHelper.CanInstallDownloadedFile(file));
        }

        [Fact]
        public void ADownloadDeletedBeforeItsRemovalIsStillDroppedFromTheInstallList()
        {
            string file = Path.Combine(machine.Root, "rejected.exe");
            File.WriteAllText(file, "unsigned");
            // Builds the list key from the path: backslashes become slashes and every slash
            // becomes '$', so "/tmp/r/rejected.exe" gives "$tmp$r$rejected.exe".
            string key = file.Replace('\\', '/').Replace('/', '$');
            InstallHelper.AddFile(file);
            Assert.True(InstallHelper.ValidDrivers.ContainsKey(key));

            File.Delete(file);
            // The file is already gone, yet RemoveFile must still drop its key.
            InstallHelper.RemoveFile(file);

            Assert.False(InstallHelper.ValidDrivers.ContainsKey(key));
        }

        [Fact]
        public void InventoryCollectorDoesNotRunWhenTheServerMd5DiffersAndTheMismatchIsLogged()
        {
            string marker = Path.Combine(machine.Root, "ic-ran");
            string collector = Path.Combine(machine.Root, "ic.sh");
            // The script only creates the marker file, so the marker existing later would show
            // that the collector ran.
            File.WriteAllText(collector, "#!/bin/sh\ntouch '" + marker + "'\n");
            CastingHelper casting = new CastingHelper();
            // The served setting carries an MD5 that differs from the script's own, passed through
            // CastString and then encrypted and URL-escaped.
            machine.Serve("client/GetICSetting", Encoding.UTF8.GetBytes(Uri.EscapeDataString(casting.EncryptString(casting.CastString("00000000000000000000000000000000")))));

            new ScanHelper(collector).Scan();

            string fileMd5 = InstallHelper.GetFileMd5(collector);
            // The log names both values: the script's digest as AppValue and the served one as
            // ICValue.
            Assert.True(machine.Server.WaitForPost(p => Uri.UnescapeDataString(p["Data"]).Contains("AppValue:" + fileMd5 + ", ICValue:00000000000000000000000000000000"), Wait));
            // No marker means Scan did not run the script after the mismatch.
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void OnlyListedHostsOrThisMachineAreAccepted()
        {
            // The listed host over https passes, and so does the local server's base URL. The http
            // scheme, another host and a file URL fail.
            Assert.True(SecurityHelper.CheckDomain("https://downloads.torritix.com/published/data/Products.gz"));
            Assert.True(SecurityHelper.CheckDomain(machine.Server.BaseUrl + "published/data/Products.gz"));
            Assert.False(SecurityHelper.CheckDomain("http://downloads.torritix.com/published/data/Products.gz"));
            Assert.False(SecurityHelper.CheckDomain("https://downloads.example.org/Products.gz"));
            Assert.False(SecurityHelper.CheckDomain("file:///etc/passwd"));
            // ValidateDomain takes a Uri and accepts a host under the listed domain only.
            Assert.True(SecurityHelper.ValidateDomain(new Uri("https://www.torritix.com/client")));
            Assert.False(SecurityHelper.ValidateDomain(new Uri("https://www.example.org/client")));
        }

        [Fact]
        public void DataSignedWithAnotherKeyIsRejected()
        {
            using (RSACryptoServiceProvider other = new RSACryptoServiceProvider(1024))
            {
                // Signs with a newly generated 1024-bit key using SHA512. VerifyData must return
                // false because the signature does not come from the key it checks against.
                byte[] signature = other.SignData(Encoding.UTF8.GetBytes("payload"), CryptoConfig.MapNameToOID("SHA512"));
                Assert.False(new CryptographicSigning().VerifyData("payload", Convert.ToBase64String(signature)));
            }
        }
    }
}
