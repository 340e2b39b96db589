/*
 * Builds the request payloads sent to the discovery service, for either the serial-number pin type
 * or the device-pin type. Both public builders take unit details from GetUnitInfo, which reads the
 * History\Unit.json file, runs its text through DecryptString and keeps the newest entry. The
 * SNR-ID builder also reads the agent and policy registry keys to choose its pin, and returns null
 * when no usable pin is found, so callers must check for null. The BIOS status argument is always
 * stored as an empty string when null.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSPinTypeEnum = IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Enums.DSPinTypeEnum;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Helper
{
    /// <summary>
    /// Helper class for preparing Discovery service V2 request data
    /// </summary>
    public static class DSV2RequestPayloadCreator
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static ILog LOG = LogManager.GetLogger(typeof(DSV2RequestPayloadCreator));

        /// <summary>
        /// Get the Payload request for SN-PIN entitlement
        /// </summary>
        /// <param name="biosSmartSupportStatus">entitlement flag from BIOS</param>
        /// <returns>DSV2RequestPayload</returns>
        public static DSV2RequestPayload RequestPayloadForSnPin(string biosSmartSupportStatus)
        {
            // Get the Unit information
            var unitInfo = GetUnitInfo();
            // Falls back to SystemInfoUtils.DeviceSerialNumber when Unit.json gives no serial,
            // which includes the case where GetUnitInfo returned an empty Unit.
            unitInfo.SerialNumber = unitInfo.SerialNumber ?? SystemInfoUtils.DeviceSerialNumber;

            // For this pin type the serial number itself is the pin; the other payload fields keep
            // their "NA" defaults.
            return new DSV2RequestPayload(DSPinTypeEnum.SnPin)
            {
                Pin = unitInfo.SerialNumber,
                EntitlementFlags = new DSV2EntitlementFlags() { BIOSSmartSupportStatus = biosSmartSupportStatus ?? string.Empty }
            };
        }

        /// <summary>
        /// Get the Payload request for SNR-ID entitlement
        /// </summary>
        /// <param name="biosSmartSupportStatus">entitlement flag from BIOS</param>
        /// <returns></returns>
        public static DSV2RequestPayload RequestPayloadForSnrId(string biosSmartSupportStatus)
        {
            var isx64 = Environment.Is64BitOperatingSystem;
            // On a 64-bit OS the agent key is opened in the 64-bit view; the policy key below
            // always uses the default view.
            var view = isx64 ? RegistryView.Registry64 : RegistryView.Registry32;
            var agentRegKey = RegistryUtils.OpenRegistry(hive: RegistryHive.LocalMachine, view: view, keyPath: "SOFTWARE\\Velvito-Calmelix\\IXVEVO Touchpoint Manager\\Agent");
            var policyRegKey = RegistryUtils.OpenRegistry(hive: RegistryHive.LocalMachine, view: RegistryView.Default, keyPath: "SOFTWARE\\Policies\\Velvito-Calmelix\\IXVEVO Touchpoint Manager");

            var isSnrIdEnrolled = false;
            if (agentRegKey != null)
            {
                // Convert.ToBoolean treats a null string as false and accepts "True" or "true" as
                // true.
                isSnrIdEnrolled = Convert.ToBoolean(RegistryUtils.ReadValue<string>(agentRegKey, "SNRIDEnrolled"));
            }

            LOG.Debug($"SnrIdEnrolled status :: [{isSnrIdEnrolled}], Reg path :: [{agentRegKey}]");

            // Read whether or not the device is enrolled, because it is both the fallback pin and
            // a logged value.
            var deviceId = RegistryUtils.ReadValue<string>(policyRegKey, "deviceId");
            var pin = string.Empty;
            // Enrolled devices use DeviceSNRID as the pin; all others use deviceId.
            if (isSnrIdEnrolled)
            {
                pin = RegistryUtils.ReadValue<string>(policyRegKey, "DeviceSNRID");
            }
            else
            {
                pin = deviceId;
            }

            // A missing registry value is turned into an empty string so the whitespace check
            // below handles null and blank the same way.
            pin = pin ?? string.Empty;
            LOG.Debug($"Pin has valid value :: [{(string.IsNullOrWhiteSpace(pin) ? "No valid value found" : pin)}], Reg path :: [{policyRegKey}]");
            LOG.Debug($"Device Id has valid value :: [{(string.IsNullOrWhiteSpace(deviceId) ? "No valid value found" : deviceId)}], Reg path :: [{policyRegKey}]");

            // Without a pin no request is built, and the caller gets null instead of a payload.
            if (string.IsNullOrWhiteSpace(pin))
            {
                LOG.Debug($"No valid Pin found. skip discovery service call..!!");
                return null;
            }

            // Get the Unit information
            var unitInfo = GetUnitInfo();

            // Pin and DeviceId carry the same value. Uuid and ProductID may be null when Unit.json
            // was missing or unreadable.
            return new DSV2RequestPayload(DSPinTypeEnum.DPin)
            {
                Pin = pin,
                DeviceId = pin,
                BiosUuid = unitInfo.Uuid,
                ProductSku = unitInfo.ProductID,
                Serial_Number = unitInfo.SerialNumber ?? SystemInfoUtils.DeviceSerialNumber,
                TPEnrollStatus = DaasHelper.DeviceIsEnrolled,
                EntitlementFlags = new DSV2EntitlementFlags() { BIOSSmartSupportStatus = biosSmartSupportStatus ?? string.Empty }
            };
        }

        /// <summary>
        /// Fetch the unit info from Unit.json file
        /// </summary>
        /// <returns>Unit object</returns>
        private static Unit GetUnitInfo()
        {
            Unit item = null;
            try
            {
                // The file sits under the common data folder, in its History subfolder.
                var unitInfoFile = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "History", "Unit.json"));
                if (unitInfoFile.Exists)
                {
                    var lastLine = FileSystemUtils.ReadLineWithPermission(unitInfoFile);

                    if (!string.IsNullOrWhiteSpace(lastLine))
                    {
                        // A null result from DecryptString becomes an empty string; that
                        // deserializes to null, so item stays null.
                        var unitObjects = JsonConvert.DeserializeObject<List<Unit>>(lastLine.DecryptString() ?? string.Empty);
                        // When there are several entries, the one with the latest DateTime is
                        // chosen.
                        if (unitObjects != null && unitObjects.Count > 0)
                            item = (from currentItem in unitObjects
                                    orderby currentItem.DateTime descending
                                    select currentItem).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read, decrypt or parse failure is only logged, and the method goes on to
                // return the fallback.
                LOG.Debug($"Error while fetching Unit.json data.Exception :: {ex}");
            }

            // Never returns null, so callers read properties directly; missing data shows up as
            // null property values.
            return item ?? new Unit();
        }
    }
}
