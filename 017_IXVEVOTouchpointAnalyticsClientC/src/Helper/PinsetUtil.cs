/*
 * Keeps signed certificate pin lists for a leaf collection and a root collection on disk, and
 * checks a host's certificate string against them. The constructor finds the newest versioned file
 * of each collection and loads it, extracting an embedded copy when no file exists. It verifies
 * the file's RSA signature with a key from an embedded resource and copies the leaf list's flags
 * into public fields. DownloadPinsetFile compares the local file's SHA-256 hash with a hash header
 * from the server, and only when they differ does it download, rewrite and reload that collection.
 * The version numbers pinVerL and pinVerR are shared by every method that builds a path, and an
 * IOException on a file bumps them so later reads and writes use a new file name.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    internal class PinsetUtil
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PinsetUtil));
        static readonly IEventLog EventLog = EventLogManager.GetEventLogWrapper(typeof(PinsetUtil));
        /// <summary>
        /// These public flags come from whichever collection was loaded or downloaded last; the
        /// constructor takes them from the leaf list.
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// The true default lasts only until the constructor overwrites it from the leaf list.
        /// </summary>
        public bool IsFeatureSupport = true;
        public bool LogAndPass;

        /// <summary>
        /// Cached XML form of the embedded public key, filled on the first read of PublicKey.
        /// </summary>
        private string pubKey;

        PinSet _leafSet;
        PinSet _rootSet;

        /// <summary>
        /// Version numbers placed in the pinset file names; null means the unversioned name.
        /// UpdateVersion turns null into 0 and otherwise adds 1.
        /// </summary>
        int? pinVerR;
        int? pinVerL;

        /// <summary>
        /// The flags come from the leaf list. When the leaf list file is empty, an empty list is
        /// used, so every flag is off.
        /// </summary>
        public PinsetUtil()
        {
            RefreshPinset();
            _leafSet = _leafSet ?? new PinSet();
            IsFeatureSupport = _leafSet.Feature;
            IsEnabled = _leafSet.Enabled;
            LogAndPass = _leafSet.Logging;
        }

        /// <summary>
        /// Builds the path inside the pinset folder from a collection's file name pattern and
        /// version.
        /// </summary>
        string _fullpath(string filename, int? ver)
        {
            string name = _filenameWithVer(filename, ver);
            return Path.Combine(TouchpointAnalyticsClientConstants.PINSET_FOLDER, name);
        }

        /// <summary>
        /// The file name constants are format strings whose {0} slot receives the version, and a
        /// null version fills it with an empty string. For a hypothetical pattern "leaf{0}.json",
        /// version 2 gives "leaf2.json" and null gives "leaf.json".
        /// </summary>
        static string _filenameWithVer(string filename, int? ver = null)
        {
            string path;
            if (ver.HasValue)
                path = string.Format(filename, ver);
            else
                path = string.Format(filename, "");

            return path;
        }

        /// <summary>
        /// Returns true only when the host is whitelisted, or when its pinned entry's certificate
        /// text equals the given string exactly. An unloaded or empty collection always fails.
        /// </summary>
        public bool IsValidCertificatePinned(string domain, string certificate, CollectionSet set)
        {
            PinSet pinset = set == CollectionSet.LeafPinset ? _leafSet : _rootSet;

            if (pinset == null || pinset.Certificates.Count == 0)
            {
                string message3 = $"No {set} collection to validate";
                PinsetUtil.Log.Info((object)message3);
                return false;
            }
            List<string> list = DomainList(pinset);
            // A host without a pinned entry can pass only through the whitelist.
            if (!list.Contains(domain))
            {
                if (IsWhiteListed(domain, pinset))
                {
                    string message = "White listed " + domain + "; [Valid]";
                    PinsetUtil.Log.Info((object)message);
                    return true;
                }
                else
                {
                    string message2 = "Nothing to verify for " + domain + "; [Invalid]";
                    PinsetUtil.Log.Info((object)message2);
                    return false;

                }
            }
            else
            {
                bool flag = false;
                PinsetUtil.Log.Info((object)("Verifying certificate ... " + domain));
                // Find returns the first entry for the host, so when several entries share a
                // domain only the first one's CertData is compared.
                CertificateDetails certDetails = pinset.Certificates.Find((CertificateDetails cert) => { return cert.Domain == domain; } );

                if (certDetails == null)
                {
                    PinsetUtil.Log.Info((object)"No certificate found to pin");
                }
                else if (string.Equals(certificate, certDetails.CertData))
                {
                    flag = true;
                }
                PinsetUtil.Log.Info((object)(flag ? "Valid" : "Invalid certificate found"));
                return flag;
            }

        }


        private bool IsWhiteListed(string domain, PinSet set)
        {
            // Each whitelist entry is treated as a regex matching the whole host or its ending after
            // a dot. For example, "example\.com" matches "example.com" and "x.example.com", but not
            // "example.com.other.net" or "notexample.com".
            return set.WhitelistedDomains?.Count > 0 && set.WhitelistedDomains.Any((wl) => Regex.IsMatch(domain, $@"(^|\.)(?:{wl})$"));
        }


        /// <summary>
        /// Returns true without downloading when the local and server hashes agree. Otherwise it
        /// replaces the file, reloads the collection and returns whether the collection holds any
        /// certificates. An empty download or any failure is written to the event log and rethrown,
        /// so callers see an exception rather than false.
        /// </summary>
        public bool DownloadPinsetFile(CollectionSet pinsetCollection)
        {
            string url, fileName;
            int? ver;
            bool retVal = false;
            switch (pinsetCollection)
            {
                case CollectionSet.RootPinset:
                    url = TouchpointAnalyticsClientConstants.RootPinsetURL;
                    fileName = TouchpointAnalyticsClientConstants.ROOT_PINSET_FILENAME;
                    ver = pinVerR;
                    break;
                case CollectionSet.LeafPinset:
                default:
                    url = TouchpointAnalyticsClientConstants.LeafPinsetURL;
                    fileName = TouchpointAnalyticsClientConstants.LEAF_PINSET_FILENAME;
                    ver = pinVerL;
                    break;
            }

            if (!IsPinsetChanged(pinsetCollection))
            {
                Log.Info("No change in " + pinsetCollection);
                return true;
            }

            try
            {
                string content = HttpHandler.DownloadString(url, TouchpointAnalyticsClientConstants.CertPinningPinset);
                if (!string.IsNullOrEmpty(content))
                {
                    // The version was read before the delete, so the new content is written under
                    // the name that held the old file.
                    DeletePinsetFile(pinsetCollection);
                    FileSystemUtils.WriteAllText(_fullpath(fileName, ver), content);
                    // Both branches overwrite the shared flags. After a root download, IsEnabled,
                    // IsFeatureSupport and LogAndPass therefore come from the root list, not the
                    // leaf list.
                    switch (pinsetCollection)
                    {
                        case CollectionSet.LeafPinset:
                        default:
                            _leafSet = RefreshPinset(pinsetCollection);
                            IsEnabled = _leafSet.Enabled;
                            IsFeatureSupport = _leafSet.Feature;
                            LogAndPass = _leafSet.Logging;
                            // This is true only when the reloaded list has certificates. A file
                            // that fails verification reloads as an empty set and gives false.
                            retVal = _leafSet.Certificates.Count > 0;

                            break;
                        case CollectionSet.RootPinset:
                            _rootSet = RefreshPinset(pinsetCollection);
                            IsFeatureSupport = _rootSet.Feature;
                            IsEnabled = _rootSet.Enabled;
                            LogAndPass = _rootSet.Logging;

                            retVal = _rootSet.Certificates.Count > 0;
                            break;
                    }

                }
                else
                {
                    string message = "No pinset was downloaded";
                    Log.Debug(message);
                    EventLog.LogWindowsEventInformation(message, WindowsEventCodes.CertPinsetDownloadError);
                    // The throw sends an empty download through the catch below, so it is logged
                    // again there and rethrown like any other failure.
                    throw new Exception(message);
                }
            }
            catch (Exception ex)
            {
                string error = "Error downloading pinset : " + ex.Message;
                Log.Info(error);
                retVal = false;
                EventLog.LogWindowsEventInformation(error, WindowsEventCodes.CertPinsetDownloadError);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Either hash is an empty string when it can't be obtained, and that decides the result. A
        /// missing local file or an unreachable server makes the hashes differ and triggers a
        /// download, while both failing makes them equal and reports no change.
        /// </summary>
        public bool IsPinsetChanged(CollectionSet pinset)
        {
            string local = GetHashForFile(pinset);
            string cloud = GetHashForCloud(pinset);
            bool retVal = !string.Equals(local, cloud);
            Log.Info("Comparing hashes : [" + local + " / " + cloud + "]");
            return retVal;
        }

        /// <summary>
        /// Loads the first embedded resource whose name contains BACKINGKEY as a PEM RSA public key
        /// and converts it to the XML form that RSACryptoServiceProvider imports. The result is
        /// cached in pubKey, so the resource is read only once per instance.
        /// </summary>
        private string PublicKey
        {
            get
            {
                if (string.IsNullOrEmpty(pubKey))
                {
                    Assembly assm = Assembly.GetExecutingAssembly();
                    var rsrcName = assm.GetManifestResourceNames().FirstOrDefault((r) => r.Contains("BACKINGKEY"));

                    using (StreamReader reader = new StreamReader(assm.GetManifestResourceStream(rsrcName)))
                    {
                        //RSA parameters
                        var p = (RsaKeyParameters)new PemReader(reader).ReadObject();
                        var keyParams = DotNetUtilities.ToRSAParameters(p);

                        //CSP
                        var csp = new RSACryptoServiceProvider();
                        csp.ImportParameters(keyParams);
                        // Passing false exports only the modulus and exponent, with no private
                        // part.
                        pubKey = csp.ToXmlString(false);
                    }
                }
                return pubKey;
            }
        }

        /// <summary>
        /// Checks an RSA PKCS#1 v1.5 signature over the SHA-256 hash of the JSON's UTF-8 bytes. A
        /// signature that is not valid Base64 makes Convert.FromBase64String throw FormatException
        /// instead of returning false, and RefreshPinset's catch turns that into an empty set.
        /// </summary>
        private bool IsValidPinsetFile(string json, string signature)
        {
            if (string.IsNullOrEmpty(json) || string.IsNullOrEmpty(signature))
                return false;

            using (var rs = new RSACryptoServiceProvider())
            {
                rs.FromXmlString(PublicKey);

                byte[] signBytes = Convert.FromBase64String(signature);
                byte[] data1 = UTF8Encoding.UTF8.GetBytes(json);

                bool check = rs.VerifyData(data1, new SHA256CryptoServiceProvider(), signBytes);

                return check;
            }
        }


        /// <summary>
        /// Versions must be found before loading, because GetFileContent builds its paths from
        /// pinVerL and pinVerR.
        /// </summary>
        void RefreshPinset()
        {
            pinVerL = GetPinsetVersion(CollectionSet.LeafPinset);
            pinVerR = GetPinsetVersion(CollectionSet.RootPinset);
            _leafSet = RefreshPinset(CollectionSet.LeafPinset);
            _rootSet = RefreshPinset(CollectionSet.RootPinset);
        }

        /// <summary>
        /// Returns null when the file content is empty, a parsed PinSet when the signature holds,
        /// and an empty PinSet when verification fails or anything throws. Only a failed
        /// verification deletes the file.
        /// </summary>
        PinSet RefreshPinset(CollectionSet coll)
        {
            PinSet retSet = null;
            try
            {
                string data = GetFileContent(coll);

                if (!string.IsNullOrEmpty(data))
                {
                    Log.Info((object)string.Format("Load pinset success {0}", coll));

                    JObject allData = JsonConvert.DeserializeObject<JObject>(data);
                    string signature = allData["Signature"]?.ToString();
                    // The signed block is re-serialized compactly, so the signature must cover the
                    // block's JSON without whitespace. Changing the formatting here would make
                    // every signature check fail.
                    string rawJson = allData["SignatureBlock"]?.ToString(
                        Newtonsoft.Json.Formatting.None);

                    if (IsValidPinsetFile(rawJson, signature))
                    {
                        retSet = JsonConvert.DeserializeObject<PinSet>(rawJson);
                    }
                    else
                    {
                        DeletePinsetFile(coll);
                        Log.Info("Cannot verify pinset; using [default(null)] pinset");
                        retSet = new PinSet();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info((object)("occured " + ex.Message + " while getting pinset"));
                Log.Error( $"faulting file path : {coll}");
                retSet = new PinSet();
            }

            return retSet;
        }


        /// <summary>
        /// If the delete throws IOException, the collection's version is bumped so later reads and
        /// writes move to a new file name instead of the one that could not be deleted.
        /// </summary>
        void DeletePinsetFile(CollectionSet coll)
        {
            string fpath = coll == CollectionSet.RootPinset ?
                _fullpath(TouchpointAnalyticsClientConstants.ROOT_PINSET_FILENAME, pinVerR) :
                _fullpath(TouchpointAnalyticsClientConstants.LEAF_PINSET_FILENAME, pinVerL);

            if (!string.IsNullOrEmpty(fpath))
            {
                try
                {
                    Log.Info("Deleting file at " + fpath);
                    FileSystemUtils.DeleteFile(fpath);
                }
                catch (IOException ex)
                {
                    Log.Info(ex.Message ?? "");
                    UpdateVersion(coll);
                }
            }
        }

        void UpdateVersion(CollectionSet pinset)
        {
            switch (pinset)
            {
                case CollectionSet.RootPinset:
                    pinVerR = pinVerR != null ? pinVerR + 1 : 0;
                    break;
                case CollectionSet.LeafPinset:
                default:
                    pinVerL = pinVerL != null ? pinVerL + 1 : 0;
                    break;
            }
        }
        /// <summary>
        /// Takes the newest file of a collection by creation time and returns the version from its
        /// name, or null when the folder or matching files are missing. The name pattern becomes a
        /// wildcard for the directory search and a named regex group for extraction. A name with
        /// nothing in the version slot yields an empty group and null, while non-numeric text makes
        /// Convert.ToInt64 throw FormatException.
        /// </summary>
        int? GetPinsetVersion(CollectionSet forPinset)
        {
            string os = forPinset == CollectionSet.RootPinset ? TouchpointAnalyticsClientConstants.ROOT_PINSET_FILENAME :
                TouchpointAnalyticsClientConstants.LEAF_PINSET_FILENAME;

            string pattern = string.Format(os, "*");
            string regex = string.Format(os, "(?<ver>.*)");


            DirectoryInfo dirInfo = new DirectoryInfo(TouchpointAnalyticsClientConstants.PINSET_FOLDER);
            if (dirInfo.Exists)
            {
                FileInfo[] allFiles = dirInfo.GetFiles(pattern);
                if (allFiles != null && allFiles.Count() > 0)
                {
                    var fname = Regex.Match(allFiles.OrderByDescending((FileInfo f) => f.CreationTime)
                        .FirstOrDefault().Name, regex);
                    if (fname != null)
                    {
                        string ver = fname.Groups["ver"].ToString();
                        if (!string.IsNullOrEmpty(ver))
                            return (int)Convert.ToInt64(ver);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a collection's file at its current version, first extracting the embedded copy
        /// when no file exists there. Extraction errors, and read errors other than IOException,
        /// are logged and rethrown.
        /// </summary>
        string GetFileContent(CollectionSet forPinset)
        {
            string data = string.Empty;
            string os;
            int? ver;

            switch (forPinset)
            {
                case CollectionSet.RootPinset:
                    os = TouchpointAnalyticsClientConstants.ROOT_PINSET_FILENAME;
                    ver = pinVerR;
                    break;
                case CollectionSet.LeafPinset:
                default:
                    os = TouchpointAnalyticsClientConstants.LEAF_PINSET_FILENAME;
                    ver = pinVerL;
                    break;
            }
            string cPath = _fullpath(os, ver);

            if (!FileSystemUtils.FileExist(cPath))
            {
                try
                {
                    ExtractEmbeddedCopy(forPinset, cPath);
                }
                catch (Exception ex)
                {
                    string message64 = $"{ex.Message} while getting embedded pinset [{forPinset}]";
                    Log.Error(message64);
                    EventLog.LogWindowsEventError(message64, WindowsEventCodes.CertificateNoPinset);
                    cPath = string.Empty;
                    throw;
                }

            }

            try
            {
                data = FileSystemUtils.ReadLineWithPermission(cPath);
            }
            catch (IOException ex)
            {
                string m = $"File exception = {ex.Message} while reading disk pinset [{forPinset}]";
                Log.Error(m);
                // After the version is bumped, the method calls itself, so the read moves to a new
                // file name. That name is filled from the embedded copy when no file exists under
                // it.
                UpdateVersion(forPinset);

                return GetFileContent(forPinset);
            }
            catch (Exception ex)
            {
                string message64 = $"{ex.Message} while reading disk pinset [{forPinset}]";
                Log.Error(message64);
                EventLog.LogWindowsEventError(message64, WindowsEventCodes.CertificateNoPinset);

                data = string.Empty;
                throw;
            }
            return data;
        }

        /// <summary>
        /// Copies the environment-specific embedded resource for the collection to fPath, creating
        /// the folder first. The resource name uses the unversioned file name even when fPath
        /// carries a version, and File.Create replaces any existing file.
        /// </summary>
        static void ExtractEmbeddedCopy(CollectionSet pinset, string fPath)
        {
            string env = TouchpointAnalyticsClientConstants.GetPinsetEnvironment();
            //Get the current executing assembly
            Assembly assembly = Assembly.GetExecutingAssembly();
            //Make sure the destination folder exists
            string dirName = Path.GetDirectoryName(fPath);
          
            if (!FileSystemUtils.DirectoryExist(dirName))
            {
                FileSystemUtils.CreateDirectory(dirName);
            }
            //Build the embedded resource name
            string name = _filenameWithVer(pinset == CollectionSet.RootPinset ?
                TouchpointAnalyticsClientConstants.ROOT_PINSET_FILENAME :
                TouchpointAnalyticsClientConstants.LEAF_PINSET_FILENAME);
            string osName = $"TouchpointAnalyticsClientCommons.Resources.{env}.{name}";


            //Copy it to disk
            using (Stream input = assembly.GetManifestResourceStream(osName))
            {
                using (Stream output = File.Create(fPath))
                    input.CopyTo(output);
            }

        }

        /// <summary>
        /// Lists every entry's domain with duplicates kept; it is used only for the membership test
        /// in IsValidCertificatePinned.
        /// </summary>
        List<string> DomainList(PinSet pinset)
        {
            return pinset.Certificates.Select((cert) => cert.Domain).ToList();
        }

        /// <summary>
        /// Returns the Base64 SHA-256 hash of the local file's text encoded as UTF-8, or an empty
        /// string when the file is missing or reading fails.
        /// </summary>
        string GetHashForFile(CollectionSet pinset)
        {
            string value = string.Empty;
            string fPath = pinset == CollectionSet.RootPinset ?
                _fullpath(TouchpointAnalyticsClientConstants.ROOT_PINSET_FILENAME, pinVerR) :
                _fullpath(TouchpointAnalyticsClientConstants.LEAF_PINSET_FILENAME, pinVerL);

            try
            {
                if (FileSystemUtils.FileExist(fPath))
                {
                    string data = FileSystemUtils.ReadLineWithPermission(fPath);
                    using (SHA256Managed sha2 = new SHA256Managed())
                    {
                        value = Convert.ToBase64String(sha2.ComputeHash(Encoding.UTF8.GetBytes(data)));
                    }
                }
            }
            catch (Exception)
            {
                Log.Info("Exception getting hash from file");
            }
            return value;
        }

        /// <summary>
        /// Asks the server for headers only and returns the hash header's value, or an empty string
        /// when there are no headers or the request fails. The comparison in IsPinsetChanged
        /// matches only when this header holds the same Base64 SHA-256 form that GetHashForFile
        /// produces.
        /// </summary>
        string GetHashForCloud(CollectionSet pinset)
        {
            string hash = string.Empty;
            string url = pinset == CollectionSet.RootPinset ? TouchpointAnalyticsClientConstants.RootPinsetURL :
                 TouchpointAnalyticsClientConstants.LeafPinsetURL;
            try
            {
                WebHeaderCollection data = HttpHandler.GetHeaders(url, TouchpointAnalyticsClientConstants.CertPinningPinset);
                if (data.HasKeys())
                {
                    hash = data.Get("x-amz-meta-sha256-hash");
                }
            }
            catch (Exception)
            {
                Log.Info("Exception getting hash from cloud");
            }
            return hash;
        }

    }

}
