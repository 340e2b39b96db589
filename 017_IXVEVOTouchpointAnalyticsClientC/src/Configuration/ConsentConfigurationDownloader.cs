/*
 * Keeps a consent configuration JSON object in memory and an encrypted copy in consentconfig.json
 * under the common data folder, shared through one lazily created instance. A timer set up in the
 * constructor calls MonitorFile, which downloads a new config when the file is missing or at least
 * 24 hours old and notifies attached subscribers when that succeeds. DownloadConsentConfig checks
 * the deployer and entitlement first, and saves an empty object if either check fails. Otherwise
 * it fetches the config for the hashed device serial from an endpoint read from the registry. If
 * the download is empty or cannot be parsed, CanUseCachedConfig falls back to the decrypted file
 * and then to defaults from the TA configuration. Every operation locks one static mutex, which is
 * also handed to the timer.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.SmartSupport.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// Publisher side of the subscriber pattern: each attached subscriber gets Notified(this) and
    /// can then read Data or CanExecuteCCConfig.
    /// </summary>
    public sealed class ConsentConfigurationDownloader : IPublisherV2<ConsentConfigurationDownloader>
    {
        /// <summary>
        /// Used here only to write the Windows event entry recorded when default consent from the
        /// TA configuration is saved.
        /// </summary>
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(ConsentConfigurationDownloader));

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ConsentConfigurationDownloader));

        /// <summary>
        /// Attach keeps this collection free of duplicates, and Notify walks it in insertion order.
        /// </summary>
        private readonly ObservableCollection<ISubscriber<ConsentConfigurationDownloader>> _subscriberCollection;

        /// <summary>
        /// Static, so every lock in the class and the timer share it; C# locks are reentrant, so
        /// nested calls such as MonitorFile into DownloadConsentConfig into CanUseCachedConfig do
        /// not deadlock on the same thread.
        /// </summary>
        private static readonly object _opsMutex = new object();

        private static readonly LazyFunc<ConsentConfigurationDownloader> _instance = null;

        private readonly TimerActionUtils _fileDownloaderUtils;

        private readonly FileInfo _ccConfigFileInfo;

        /// <summary>
        /// Null until a download, a cached read or a default save assigns it. Each of these assigns
        /// a new object rather than changing the old one.
        /// </summary>
        private JObject _data;


        static ConsentConfigurationDownloader()
        {
            // The instance is built on the first read of Instance, and its constructor starts the
            // timer, so no background checks run until something asks for Instance.
            _instance = new LazyFunc<ConsentConfigurationDownloader>(() => { return new ConsentConfigurationDownloader(); });
        }

        private ConsentConfigurationDownloader()
        {
            lock (_opsMutex)
            {
                _ccConfigFileInfo = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "consentconfig.json"));
                _subscriberCollection = new ObservableCollection<ISubscriber<ConsentConfigurationDownloader>>();
                // The two spans (30 minutes and 6 hours), the MonitorFile callback and the shared
                // mutex all go to the timer, which is started before the constructor returns.
                _fileDownloaderUtils = new TimerActionUtils(TimeSpan.FromMinutes(30), TimeSpan.FromHours(6), () => MonitorFile(), _opsMutex);
                _fileDownloaderUtils.Start();
            }
        }

        /// <summary>
        /// Set to true only after both the deployer and entitlement checks pass. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool CanExecuteCCConfig { get; private set; }

        public JObject Data
        {
            get
            {
                lock (_opsMutex)
                {
                    // Before any config is loaded, callers get a fresh empty object instead of
                    // null. Once one is loaded, they get the stored reference itself.
                    return _data ?? new JObject();
                }
            }
        }

        public static ConsentConfigurationDownloader Instance
        {
            get
            {
                lock (_opsMutex)
                {
                    return _instance.Value;
                }
            }
        }

        public string Name { get { return "ConcentConfigurationDownloader"; } }

        public ReadOnlyCollection<ISubscriber<ConsentConfigurationDownloader>> SubscriberCollection
        {
            get
            {
                // Returns a copied list, so callers can enumerate it while Attach or Detach change
                // the underlying collection.
                return (_subscriberCollection?.ToList() ?? new List<ISubscriber<ConsentConfigurationDownloader>>()).AsReadOnly();
            }
        }

        /// <summary>
        /// Returns true when a downloaded config is saved, or when one of the fallbacks succeeds. A
        /// non-TPM deployer or a missing entitlement saves an empty object, which refreshes the
        /// file's write time, so MonitorFile waits another 24 hours before trying again.
        /// </summary>
        public bool DownloadConsentConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    if (!CheckDeployerIsTPM())
                    {
                        LOG.Debug("Deployer is not [TPM], saving default consent from config.");
                        return SaveDefaultJObject();
                    }
                    else if (!new EntitlementHelper().CanExecuteCCConfig())
                    {
                        LOG.Debug("[Techpulse] is not entitlement, saving default consent from config.");
                        return SaveDefaultJObject();
                    }

                    CanExecuteCCConfig = true;
                    // GetDeviceSerialNumber throws when no usable serial exists; the catch below
                    // turns that into a false result. Only the MD5 hash of the serial goes into
                    // the URL path.
                    var serialNumber = CryptoUtils.HashWithMD5(GetDeviceSerialNumber());
                    var url = string.Format("{0}/services/ccc-device-config/1.0/job/device/{1}/config", GetTAEndpointURL(), serialNumber);
                    LOG.Debug($"CC-Config url :: [{url}]");

                    var data = HttpHandler.DownloadString(url, TouchpointAnalyticsClientConstants.ConsentConfigurationMRUFile, 2, 60000, 60000);
                    LOG.Debug($"Download data :: [{(string.IsNullOrWhiteSpace(data) ? "No Data Found..!!" : data)}]");
                    // An empty response leaves the existing file untouched and reloads it, or the
                    // TA defaults when it is unusable.
                    if (string.IsNullOrWhiteSpace(data))
                        return CanUseCachedConfig();

                    var jse = new JsonSerializerSettings();
                    jse.Formatting = Formatting.Indented;
                    var jObj = data.ConvertToJObject();
                    // A parsed object with no properties, such as "{}", is handled the same way as
                    // no download at all.
                    if (jObj == null || !jObj.HasValues)
                        return CanUseCachedConfig();

                    // _data is replaced before the write, so if saving fails, memory holds the new
                    // config while the method returns false.
                    _data = jObj;
                    var encryptedData = CryptoUtils.EncryptString(jObj.ToString());
                    _ccConfigFileInfo.Refresh();
                    var saved = FileSystemUtils.WriteLine(_ccConfigFileInfo, encryptedData);
                    LOG.Debug($"Data saved, path :: [{_ccConfigFileInfo.FullName}]..?? :: [{data}]");
                    if (saved)
                    {
                        // For example, a downloaded deviceHealth of "true" logs True, while a
                        // missing key logs cccConfigDefaults.deviceHealth. A value that
                        // Convert.ToBoolean cannot parse throws, so the method returns false even
                        // though the file was saved.
                        var dh = jObj.SelectJToken<string>("deviceHealth") ?? string.Empty;
                        var sw = jObj.SelectJToken<string>("softwareInventory") ?? string.Empty;
                        var myLog = $"Using Downloaded CC-Config \"DeviceHealth : {(string.IsNullOrEmpty(dh) ? TaConfigurationFile.Instance.ReadBool("cccConfigDefaults.deviceHealth") : Convert.ToBoolean(dh))}, SoftwareInventory : {(string.IsNullOrEmpty(sw) ? TaConfigurationFile.Instance.ReadBool("cccConfigDefaults.swInventory") : Convert.ToBoolean(sw))}\"";
                        LOG.Info($"{myLog}, validated and saved with success.");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Unable to process the consent config file. Reason: ", ex);
                }

                // Reached when the write fails or any step above throws.
                return false;
            }
        }

        /// <summary>
        /// Loads the consent config from disk without any network call, falling back to the TA
        /// defaults the same way a failed download does.
        /// </summary>
        public bool ProcessLocalConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    return CanUseCachedConfig();
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error while processing Local consent config :: {ex}");
                }

                return false;
            }
        }

        public void Attach(ISubscriber<ConsentConfigurationDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                // Contains uses the subscriber's equality, so attaching the same subscriber twice
                // leaves a single entry.
                var contains = _subscriberCollection.Contains(subscriber);
                LOG.Info($"[{subscriber}] already attached? :: [{contains}]");
                if (!contains)
                {
                    _subscriberCollection.Add(subscriber);
                    LOG.Info($"[{subscriber}] subscriber added successfully.");
                }
            }
        }

        public void Detach(ISubscriber<ConsentConfigurationDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                try
                {
                    // A null subscriber is only logged; the lookup below still runs and finds
                    // nothing to remove.
                    if (subscriber == null)
                        LOG.Debug($"[{subscriber}] subscriber is not valid.");

                    var contains = _subscriberCollection.Contains(subscriber);
                    LOG.Info($"[{subscriber}] subscriber found? :: [{contains}]");
                    if (contains)
                    {
                        _subscriberCollection.Remove(subscriber);
                        LOG.Info($"[{subscriber}] subscriber removed successfully.");
                    }
                }
                catch (Exception ex)
                {
                    LOG.Info($"Unable to detach [{subscriber?.Name}].Error :: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Subscribers run synchronously while the mutex is held. They must not Attach or Detach
        /// from inside Notified, because that would change the collection during the foreach.
        /// </summary>
        public void Notify()
        {
            lock (_opsMutex)
            {
                if (_subscriberCollection.Count <= 0)
                {
                    LOG.Info("No subscriber found to notify.");
                    return;
                }

                foreach (var subscriber in _subscriberCollection)
                {
                    if (subscriber != null)
                    {
                        LOG.Info($"Notify [{subscriber.Name}] subscriber.");
                        subscriber.Notified(this);
                    }
                }
            }
        }

        /// <summary>
        /// Callbacks for subscribers to report the outcome of a notification. They only log.
        /// </summary>
        public void OnCompleted(ISubscriber<ConsentConfigurationDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                LOG.Info($"[{subscriber.Name}] notified successfully");
            }
        }

        public void OnError(ISubscriber<ConsentConfigurationDownloader> subscriber, Exception exception)
        {
            lock (_opsMutex)
            {
                LOG.Info($"[{subscriber?.Name}] Exception :: {exception?.Message}");
            }
        }

        /// <summary>
        /// Called by the timer. Notify runs only when a download or fallback returned true, and any
        /// exception is swallowed here.
        /// </summary>
        private void MonitorFile()
        {
            lock (_opsMutex)
            {
                try
                {
                    var result = false;
                    _ccConfigFileInfo.Refresh();
                    if (!_ccConfigFileInfo.Exists)
                    {
                        LOG.Debug($"No file found [{_ccConfigFileInfo.FullName}], Start downloading Consent config..!!");
                        result = DownloadConsentConfig();
                    }
                    else if (DateTime.Now >= _ccConfigFileInfo.LastWriteTime.AddHours(24))
                    {
                        LOG.Debug($"24 hr(s) old config found [{_ccConfigFileInfo.FullName}], Start downloading new Consent config..!!");
                        result = DownloadConsentConfig();
                    }

                    if (result)
                    {
                        Notify();
                    }
                }
                catch (Exception) { }
            }
        }

        private static string GetTAEndpointURL()
        {
            var isOs64Bit = Environment.Is64BitOperatingSystem;
            // The registry view matches the OS bitness, so a 32-bit process still reads the 64-bit
            // hive on a 64-bit system.
            var regKey = RegistryUtils.OpenRegistry(RegistryHive.LocalMachine, isOs64Bit ? RegistryView.Registry64 : RegistryView.Registry32, $"{TouchpointAnalyticsClientConstants.DAAS_REGISTRY_PATH}\\IXVEVO Touchpoint Manager\\Agent");
            // The built-in URL is used when either the key or the TAEndpointURL value is missing.
            var taEndpoint = (regKey == null ? null : RegistryUtils.ReadValue(regKey, "TAEndpointURL")) ?? "https://www.device-service.example";
            while (taEndpoint.EndsWith("/"))
                taEndpoint = taEndpoint.Remove(taEndpoint.Length - 1, 1);
            return taEndpoint;
        }

        private string GetDeviceSerialNumber()
        {
            string deviceSerial = default;
            try
            {
                // The cached file is tried first; SystemInfoUtils is queried only when it yields
                // no serial.
                deviceSerial = DeviceSerialHandler.GetDataFromCachedFile()?.SerialNumber;
                if (string.IsNullOrEmpty(deviceSerial))
                {
                    deviceSerial = SystemInfoUtils.DeviceSerialNumber;
                    if (string.IsNullOrEmpty(deviceSerial))
                    {
                        throw new Exception("No Serial Number Found from WMI.");
                    }
                    else
                    {
                        // The comparison ignores case. A real serial is written back to the cache,
                        // while "not available" is never cached and makes the method throw.
                        if (!deviceSerial.ToUpper().Equals("not available".ToUpper()))
                        {
                            DeviceSerialHandler.SetDataInCachedFile(deviceSerial);
                        }
                        else
                        {
                            throw new Exception($"[{"not available"}] Serial Number Found.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return deviceSerial;
        }

        /// <summary>
        /// Builds _data and the encrypted file from the cccConfigDefaults section of the TA
        /// configuration. It returns false when that section is missing or empty, or when the write
        /// fails, and logs the error instead of throwing.
        /// </summary>
        private bool SaveDefaultConsentFromTAConfig()
        {
            var result = false;
            try
            {
                dynamic myCCConfig = TaConfigurationFile.Instance.ReadObject("cccConfigDefaults");
                string myCCConfigStr = Convert.ToString((object)myCCConfig);
                if (!string.IsNullOrEmpty(myCCConfigStr))
                {
                    // swInventory is renamed to softwareInventory, the key the downloaded config
                    // and the consent readers use, before both _data and the encrypted file get it.
                    myCCConfigStr = myCCConfigStr.Replace("deviceHealth", "deviceHealth").Replace("swInventory", "softwareInventory").Replace("webActivity", "webActivity");
                    // _data is assigned before the write, so it keeps the defaults even when
                    // saving fails.
                    _data = myCCConfigStr.ConvertToJObject();
                    myCCConfigStr = CryptoUtils.EncryptString(myCCConfigStr);
                    _ccConfigFileInfo.Refresh();
                    result = FileSystemUtils.WriteLine(_ccConfigFileInfo, myCCConfigStr);
                    if (result)
                    {
                        // Reads the original property names from the dynamic object, including
                        // swInventory and byod, not the renamed string.
                        string myLog = string.Format("Using Default CC-Config \"DeviceHealth : {0}, SoftwareInventory : {1}, BYOD : {2}, WebActivity : {3}\".", myCCConfig.deviceHealth, myCCConfig.swInventory, myCCConfig.byod, myCCConfig.webActivity);
                        _logManager.LogWindowsEventError(myLog, WindowsEventCodes.DefaultConsent);
                    }
                    else
                    {
                        throw new Exception("Failed to save Default CC-Config.");
                    }
                }
                else
                {
                    throw new Exception("No Default CC-Config found.");
                }
            }
            catch (Exception ex)
            {
                LOG.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Saves an empty object as the consent data. Here _data changes only after the write
        /// succeeds.
        /// </summary>
        private bool SaveDefaultJObject()
        {
            var result = false;
            try
            {
                var myCCConfig = new JObject();
                // CanUseCachedConfig treats this empty object as unusable, so a later fallback
                // goes on to the TA defaults.
                var data = CryptoUtils.EncryptString(myCCConfig.ToString());
                _ccConfigFileInfo.Refresh();
                result = FileSystemUtils.WriteLine(_ccConfigFileInfo, data);
                if (result)
                {
                    _data = myCCConfig;
                    LOG.Debug("Save default Jobject vale as default consent data");
                }
                else
                {
                    throw new Exception("Failed to save Default CC-Config.");
                }
            }
            catch (Exception ex)
            {
                LOG.Error(ex);
            }
            return result;
        }

        private bool CheckDeployerIsTPM()
        {
            lock (_opsMutex)
            {
                // The helper returns lower-cased values, which is why each entry is compared with
                // "tpm". A null list counts as no TPM deployer.
                var deployers = TaInstallerUtils.GetDeployersValueInToLower();
                foreach (var deployer in deployers ?? Enumerable.Empty<string>())
                {
                    if (!string.IsNullOrWhiteSpace(deployer) && deployer == "TPM".ToLower())
                    {
                        LOG.Debug($"Deployer is [{deployer.ToUpper()}].");
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the cached file decrypts to a non-empty object, or when the TA
        /// defaults are saved instead. A missing file, a blank file, and a failed decrypt or parse
        /// all take that default path.
        /// </summary>
        private bool CanUseCachedConfig()
        {
            lock (_opsMutex)
            {
                _ccConfigFileInfo.Refresh();
                if (!_ccConfigFileInfo.Exists)
                {
                    LOG.Debug($"Can't use Cached data, as file not found at path [{_ccConfigFileInfo.FullName}]");
                    return SaveDefaultConsentFromTAConfig();
                }

                var data = FileSystemUtils.ReadLineWithPermission(_ccConfigFileInfo);
                if (string.IsNullOrWhiteSpace(data))
                {
                    LOG.Debug($"Can't use Cached data, no data found at path [{_ccConfigFileInfo.FullName}]");
                    return SaveDefaultConsentFromTAConfig();
                    
                }

                // If DecryptString returns null, the null-conditional leaves jObj null, which
                // leads to the default path below.
                var jObj = CryptoUtils.DecryptString(data)?.ConvertToJObject();
                if (jObj == null || !jObj.HasValues)
                {
                    LOG.Debug($"Can't use Cached data, unable to decrypt data at path [{_ccConfigFileInfo.FullName}]");
                    return SaveDefaultConsentFromTAConfig();
                }

                LOG.Debug($"Can use Cached data, from path [{_ccConfigFileInfo.FullName}]");
                _data = jObj;
                return true;

            }
        }
    }
}
