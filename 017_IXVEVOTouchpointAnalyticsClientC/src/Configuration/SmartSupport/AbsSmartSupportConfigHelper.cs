/*
 * Chooses which smart-support config source to use and supplies the shared plumbing for the three
 * subclasses. CreateInstanceOfSSConfigHelper runs an ordered set of checks and returns one
 * concrete helper, whose DownloadOrCopyConfig the caller then runs. The checks cover the deployer
 * value, the device manufacturer against a configured name list, the service install state and a
 * retry counter. Subclasses write their TypeName under the "Source" key of any config they produce
 * and call UpdatePrevInstanceTypeName. The next selection can then keep using the health-app
 * source for a bounded number of rounds after its service disappears. All static state sits behind
 * one static lock.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Config;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Service;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    internal abstract class AbsSmartSupportConfigHelper
    {
        #region Constants

        /// <summary>
        /// Key under which subclasses write their TypeName into a produced config;
        /// UpdatePrevInstanceTypeName(JObject) reads it back to restore the previous source.
        /// </summary>
        protected const string SourceTypeNameKey = "Source";
        protected const string ConfigHelperViaTATypeName = "SmartSupportConfigHelperViaTA";
        protected const string ConfigHelperViaHealthAppTypeName = "SmartSupportConfigHelperViaHealthApp";

        #endregion

        #region Fields

        protected static readonly ILog LOG = LogManager.GetLogger("AbsSmartSupportConfigHelper");
        /// <summary>
        /// One lock shared by this class and every subclass through the static field. C# monitor
        /// locks are reentrant, so nested calls on the same thread do not deadlock, for example
        /// CreateInstanceOfSSConfigHelper calling GetTpmIsDeployer or a subclass constructor.
        /// </summary>
        protected static readonly object _opsMutex;
        private static string _serviceName = string.Empty;
        /// <summary>
        /// Counts consecutive selections that fell back to the health-app helper while its service
        /// was not installed; every other branch of CreateInstanceOfSSConfigHelper resets it to
        /// zero.
        /// </summary>
        private static int _counter = 0;
        /// <summary>
        /// Upper bound for _counter, reloaded from SmartHealthAppInfo.MaxRetry on each selection;
        /// with 0 the fallback branch is never taken.
        /// </summary>
        private static int _maxCounterValue = 0;
        protected static readonly TaConfigurationFile _taConfig;
        /// <summary>
        /// Source type name of the most recently produced config, compared with
        /// ConfigHelperViaHealthAppTypeName to decide the fallback branch; empty until
        /// UpdatePrevInstanceTypeName is called.
        /// </summary>
        protected static string PrevPrevInstanceTypeName { get; set; } = string.Empty;

        #endregion

        #region Constructors

        static AbsSmartSupportConfigHelper()
        {
            _opsMutex = new object();
            _taConfig = TaConfigurationFile.Instance;
        }

        protected AbsSmartSupportConfigHelper()
        {
            lock (_opsMutex)
            {
            }
        }

        #endregion

        #region Methods

        #region Internal Methods

        /// <summary>
        /// The first matching rule wins. A deployer value without "tpm" gives the non-TPM helper,
        /// and a manufacturer that was read but matches no configured name gives the TA helper. An
        /// installed service gives the health-app helper. If the last config came from the health
        /// app and _counter is below the max, the health-app helper is reused; otherwise the TA
        /// helper is returned. Example with MaxRetry 3, last source health app and the service
        /// gone: three calls return the health-app helper with _counter 1, 2, 3, and the fourth
        /// returns the TA helper and resets _counter to 0.
        /// </summary>
        internal static AbsSmartSupportConfigHelper CreateInstanceOfSSConfigHelper()
        {
            lock (_opsMutex)
            {
                var healthAppInfo = SmartHealthAppInfo.GetInstance();
                _serviceName = healthAppInfo.ServiceName;
                _maxCounterValue = healthAppInfo.MaxRetry;
                AbsSmartSupportConfigHelper helper;
                if (!GetTpmIsDeployer())
                {
                    _counter = 0;
                    LOG.Debug("Deployer is not [TPM].");
                    helper = new SmartSupportConfigHelperIfDeployerIsNonTpm();
                }
                else if (!DeviceIsHpManufactured(out var isHp, out var brandName) && isHp.HasValue && !isHp.Value)
                {
                    // Reached only when a manufacturer name was read, the list had entries and
                    // none matched. When the name or the list is missing, isHp stays null, so that
                    // case falls through to the service check.
                    _counter = 0;
                    helper = new SmartSupportConfigHelperViaTA();
                    LOG.Debug("Trying to download smart-support config from cloud, as device is not IXVEVO Manufactured...!!");
                }
                else if (SmartHealthAppInstalled())
                {
                    LOG.Debug($"[{_serviceName}] is installed..?? :: [TRUE]");
                    _counter = 0;
                    helper = new SmartSupportConfigHelperViaHealthApp(healthAppInfo);
                }
                else if (PrevPrevInstanceTypeName == ConfigHelperViaHealthAppTypeName && _counter < _maxCounterValue)
                {
                    _counter++;
                    LOG.Debug($"Smart-Health app is not found in system, Using Smart-Health stored config, until [{_counter}/{_maxCounterValue}]");
                    helper = new SmartSupportConfigHelperViaHealthApp(healthAppInfo);
                }
                else
                {
                    _counter = 0;
                    helper = new SmartSupportConfigHelperViaTA();
                    LOG.Debug($"[{_serviceName}] is installed..?? :: [False]");
                    LOG.Debug("Trying to download smart-support config from cloud...!!");
                }

                LOG.Debug($"[{helper?.TypeName}] instance created.");
                return helper;
            }
        }

        /// <summary>
        /// Returns true only when the file exists, its stored hash validates as Matches and
        /// decryption yields non-blank text; data is then the parsed JObject. A file whose hash
        /// check gives any other result is deleted. Exceptions are logged and give false.
        /// </summary>
        internal virtual bool ReadLocalConfig(FileInfo fileInfo, GlobalFileMutexHelper fileMutex, out JObject data)
        {
            lock (_opsMutex)
            {
                data = null;
                try
                {
                    if (!Convert.ToBoolean(fileInfo?.Exists))
                    {
                        LOG.Debug($"[{fileInfo}] is not found.");
                        return false;
                    }

                    var hashMatchResult = Security.HashStore.Instance.Validate(fileInfo.FullName);
                    LOG.Info($"HashMatching result of '{fileInfo.FullName}' :: [{hashMatchResult}]");
                    if (hashMatchResult == HashStore.HashMatchingResult.Matches)
                    {
                        var encryptionHandler = new EncryptionHelper(fileInfo.FullName);
                        // With no mutex helper, or when the guarded read returns null, Read runs
                        // directly.
                        var data1 = fileMutex?.PerformOperation(() => encryptionHandler.Read()) ?? encryptionHandler.Read();
                        if (!string.IsNullOrWhiteSpace(data1))
                        {
                            LOG.Debug($"Able to read data from [{fileInfo.FullName}] :: [TRUE]");
                            data = LinqFuncUtils.ConvertToJObject(data1);
                            return true;
                        }

                        LOG.Debug($"Able to read data from [{fileInfo.FullName}] :: [FALSE]");
                    }
                    else
                    {
                        if (!fileInfo.DeleteFile())
                        {
                            LOG.Debug($"Warning :: Unable to delete file '{fileInfo.FullName}'");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Info("Unable to read " + fileInfo?.FullName + ".Error :: " + ex.Message);
                }
                finally
                {
                    // Runs after the return statements too, so on every return data is at least an
                    // empty JObject, never null.
                    data = data ?? new JObject();
                }

                return false;
            }
        }

        /// <summary>
        /// Null is stored as an empty string, which matches no type name and so disables the
        /// health-app fallback.
        /// </summary>
        protected static void UpdatePrevInstanceTypeName(string sourceName)
        {
            lock (_opsMutex)
            {
                try
                {
                    PrevPrevInstanceTypeName = sourceName ?? string.Empty;
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error :: {ex}");
                }
            }
        }

        /// <summary>
        /// A null object leaves the previous value untouched. An object without a "Source" key
        /// resets it to empty, because Convert.ToString of a null token gives an empty string.
        /// </summary>
        internal static void UpdatePrevInstanceTypeName(JObject jObject)
        {
            lock (_opsMutex)
            {
                try
                {
                    if (jObject == null)
                    {
                        return;
                    }

                    UpdatePrevInstanceTypeName(Convert.ToString(jObject[SourceTypeNameKey]) ?? string.Empty);
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error :: {ex}");
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only an Installed status counts. A blank service name is treated as NotInstalled without
        /// any query, and any exception yields false.
        /// </summary>
        private static bool SmartHealthAppInstalled()
        {
            lock (_opsMutex)
            {
                var installed = false;
                try
                {
                    var output = ServiceInstallStatus.Unknown;
                    LOG.Debug($"Service to search :: [{_serviceName}]");
                    if (!string.IsNullOrWhiteSpace(value: _serviceName))
                    {
                        output = WindowsServiceManager.ServiceInstalled(serviceName: _serviceName);
                    }
                    else
                    {
                        output = ServiceInstallStatus.NotInstalled;
                    }

                    LOG.Debug($"ServieInstallStatus from controller :: [{output}]");
                    var isInstalled = output == ServiceInstallStatus.Installed;
                    installed = isInstalled;
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error :: {ex}");
                }
                finally
                {

                    LOG.Debug($"[{_serviceName}] is installed..? :: [{installed}] ");
                }

                return installed;
            }
        }

        /// <summary>
        /// Returns true only on a match. isHpManufactured is true on a match and false when the
        /// configured list has entries and none match. It stays null when no name was read, the
        /// list is empty or an exception occurred. Matching ignores case and trims configured names
        /// but not the device name: a configured " Xyz " matches "XYZ", while a device name "XYZ "
        /// does not.
        /// </summary>
        private static bool DeviceIsHpManufactured(out bool? isHpManufactured, out string name)
        {
            lock (_opsMutex)
            {
                isHpManufactured = default;
                name = string.Empty;
                try
                {
                    name = GetDeviceManufactureName(DataSourceMethod.SmBios, DataSourceMethod.Wmi);
                    if (string.IsNullOrWhiteSpace(value: name))
                    {
                        LOG.Debug($"Unable to get Manufacturer name.");
                        return false;
                    }

                    // Names come from the "hpManufacture.v1" entry of the TA configuration file; a
                    // null conversion result falls back to an empty HpManufacturerInfo.
                    var hpManufacturer = LinqFuncUtils.ConvertFromObject<HpManufacturerInfo>(_taConfig.ReadObject("hpManufacture.v1"), true) ?? new HpManufacturerInfo();
                    LOG.Debug($"Hp manufacturer expected whitelisted names :: [{((hpManufacturer.Name?.Count() > 0) ? string.Join(", ", hpManufacturer.Name) : "No data forund from config.")}]");
                    if (hpManufacturer.Name?.Count() == 0)
                    {
                        return false;
                    }
                    foreach (var manufacturerName in hpManufacturer.Name)
                    {
                        if (!string.IsNullOrWhiteSpace(manufacturerName) && name.ToLower() == manufacturerName.Trim().ToLower())
                        {
                            isHpManufactured = true;
                            return true;
                        }
                    }

                    isHpManufactured = false;
                    return false;
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error while getting DeviceIsHpManufactured, Exception :: {ex}");
                }
                finally
                {
                    LOG.Debug($"Able to fetch device manufacturer :: [{(isHpManufactured.HasValue ? isHpManufactured.Value.ToString() : "Unable to fetch manufaturer.")}]");
                    LOG.Debug($"Device manufacturer :: [{name}]");
                }

                return false;
            }
        }

        /// <summary>
        /// Looks for "tpm" in the lowercased deployers value; nothing here catches exceptions, so
        /// any failure propagates to CreateInstanceOfSSConfigHelper.
        /// </summary>
        private static bool GetTpmIsDeployer()
        {
            lock (_opsMutex)
            {
                var isTpm = TaInstallerUtils.GetDeployersValueInToLower().Contains("TPM".ToLower());
                LOG.Debug($"Is Deployer TPM :: [{isTpm}]");
                return isTpm;
            }
        }

        /// <summary>
        /// Only the first source in the array is tried. If it yields a blank name, the method
        /// recurses on the array returned by Remove for that source, so a call with (SmBios, Wmi)
        /// tries SmBios before Wmi. A null or empty array ends the recursion with an empty string.
        /// Exceptions from a source are swallowed and treated as a blank result.
        /// </summary>
        private static string GetDeviceManufactureName(params DataSourceMethod[] dataSource)
        {
            if (dataSource == null || dataSource.Count() == 0)
            {
                return string.Empty;
            }
            var name = string.Empty;
            var _dataSource = dataSource.FirstOrDefault();
            try
            {
                switch (_dataSource)
                {
                    case DataSourceMethod.SmBios:
                        {
                            var smBios = new SMBIOSdata();
                            name = smBios.GetSMBIOSPropertyInfo((int)SMBIOSRawTable.SystemInformation, (int)SystemInformation.Manufacturer);

                            break;
                        }
                    case DataSourceMethod.Wmi:
                        {
                            WmiUtils.GetWmiValue(@"root\cimv2:Win32_ComputerSystem", out var wmiValue, "Manufacturer");
                            if (wmiValue != null && wmiValue.Count > 0)
                            {
                                if (wmiValue.TryGetValue("Manufacturer", out var value))
                                {
                                    name = value?.ToString();
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrWhiteSpace(value: name?.ToString()))
            {
                var data = dataSource.Remove(_dataSource);
                return GetDeviceManufactureName(dataSource: data?.ToArray());
            }

            return name?.ToString();
        }

        #endregion

        /// <summary>
        /// The return value reports whether the attempt succeeded. Implementations that produce new
        /// config set jObject with "Hash" and "Source" keys, and message collects text for the
        /// caller.
        /// </summary>
        internal abstract bool DownloadOrCopyConfig(Dictionary<string, object> inputs, out bool dataChanged,
            out JObject jObject, out StringBuilder message);

        #endregion

        #region Properties

        internal abstract string TypeName { get; }
        public abstract SmartHealthAppInstalledStatus IsSmartHealthAppInstalled { get; }

        #endregion
    }
}
