/*
 * Runs the full internal inventory scan. Scan reads the BIOS first and uses its system ID to look
 * up the product through ValidateScanEnabled. A product with scanning disabled stops everything
 * with a ScanningException before the PnP, MSI and system scans run. ProcessScanResult then maps
 * the collected InventoryData into an InventoryResult of devices, packages and a BIOS entry, and
 * Utility.ScanProgress rises after each stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Exceptions;
using System.Resources;
using System.Reflection;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    public class InternalIC : BaseIC
    {
        /// <summary>
        /// Turns the raw scan lists into the result. For each PnP device, any ScanRegistry resource
        /// entry with the same name (trimmed, case-insensitive) supplies a registry-read version.
        /// That version replaces the device's driver version when the device's version is empty or
        /// lower. MSI entries become packages of type MSI, and the BIOS version and release date
        /// fill BiosDevice.
        /// </summary>
        public static InventoryResult ProcessScanResult(InternalIC.InventoryData oData, InventoryResult oResult)
        {
            //======================================================================
            // Build the array of Devices
            //======================================================================
            oResult.OS = oData.oSystemInfo.OS;
            oResult.Tag = oData.oSystemInfo.ServiceTag;
            oResult.Devices = new List<InventoryDevice>();

            //======================================================================
            // Build the array of Drivers (match PNP devices to PNP drivers)
            //======================================================================
            List<DriverScanRegistry> resourceScanRegistry = null;
            resourceScanRegistry = DriverVersionHelper.GetScanRegistryFromResource();
            foreach (PnpInfo pnp in oData.oPnpInfo)
            {
                // Check for Drivers in registry - Get information from ScanRegistry.xml from Resource Assembly
                if (resourceScanRegistry != null && resourceScanRegistry.Count > 0)
                {
                    foreach (var item in resourceScanRegistry)
                    {
                        if (pnp != null && !string.IsNullOrEmpty(pnp.Name))
                        {
                            if (pnp.Name.Trim().ToLower().Equals(item.DeviceName.Trim().ToLower()))
                            {
                                String version = new DriverVersionHelper().GetIntelManagementComponentVersion(item.RegistryValue, Environment.Is64BitProcess);
                                if (!string.IsNullOrEmpty(version))
                                {
                                    if (string.IsNullOrEmpty(pnp.DriverVersion))
                                    {
                                        pnp.DriverVersion = version;
                                    }
                                    else if (new System.Version(pnp.DriverVersion) < new System.Version(version))
                                    {
                                        pnp.DriverVersion = version;
                                    }
                                }
                            }
                        }
                    }
                }

                // Devices keep Type NONE; their Existing holds an InventoryDriver with the
                // possibly updated version.
                InventoryDevice oDevice = new InventoryDevice();
                oDevice.Name = pnp.Name;
                oDevice.ID = pnp.ID;
                oDevice.CompatibleID = pnp.CompatibleID;

                InventoryDriver oDriver = new InventoryDriver();
                oDriver.Version = pnp.DriverVersion;
                oDevice.Existing = oDriver;

                oResult.Devices.Add(oDevice);
            }

            foreach (MsiInfo msi in oData.oMsiInfo)
            {
                InventoryPackage oPackage = new InventoryPackage();
                oPackage.ID = msi.ID;
                oPackage.UpgradeID = msi.UpgradeCode;

                InventoryDriver oDriver = new InventoryDriver();
                oPackage.Existing = oDriver;
                oDriver.Version = msi.Version;

                oPackage.Name = msi.Name;
                oPackage.Type = InventoryObject.TYPE.MSI;

                oResult.Packages.Add(oPackage);
            }

            BiosInfo oBios = oData.oBiosInfo;
            oResult.BiosDevice.Name = "BIOS";

            InventoryDriver biosDriver = new InventoryDriver();
            biosDriver.Version = oBios.Version;
            biosDriver.TorritixOriginalVersion = oBios.Version;
            //BIOS Driver Date Last Updated used to check for bios update
            biosDriver.Released = oBios.Released;

            oResult.BiosDevice.Existing = biosDriver;

            return oResult;
        }

        /// <summary>
        /// The order is fixed: the catalog check needs the SystemID from BiosInfo, and ScanEnabled
        /// must be known before the other scans start. ScanningException, BiosIdMappingException
        /// and WMIFailureException from BiosInfo or PnpInfo all pass through uncaught.
        /// </summary>
        public static InventoryResult Scan(bool isTriggeredBySA)
        {
            InventoryResult oResult = new InventoryResult();
           
            InternalIC.InventoryData dataBank = new InternalIC.InventoryData();

            dataBank.oBiosInfo = BiosInfo.Scan(isTriggeredBySA);
            if (!ValidateScanEnabled(dataBank, oResult, isTriggeredBySA))
            {
                // ProductID and SystemID may still be null here, in which case they format as
                // empty text.
                string message = string.Format("scan is disabled:pCode:{0},Bios:{1}", oResult.ProductID, oResult.SystemID);
                ErrorLog.WriteLog(message, false);
                throw new ScanningException(message);
            }
            Utility.ScanProgress = 15;

            dataBank.oPnpInfo = PnpInfo.Scan(isTriggeredBySA);
            Utility.ScanProgress = 40;

            dataBank.oMsiInfo = MsiInfo.Scan(isTriggeredBySA);
            Utility.ScanProgress = 55;

            dataBank.oSystemInfo = SystemInfo.Scan(isTriggeredBySA);
            Utility.ScanProgress = 70;

            oResult = ProcessScanResult(dataBank, oResult);
            Utility.ScanProgress = 80;

            return oResult;
        }

        /// <summary>
        /// Copies the BIOS version, copies the system ID only when it is not blank, then asks
        /// GetProduct for catalog data keyed on that ID.
        /// </summary>
        private static bool ValidateScanEnabled(InventoryData oData, InventoryResult oResult, bool isTriggeredBySA)
        {
            oResult.BiosVersion = oData.oBiosInfo.Version;
            if (!string.IsNullOrWhiteSpace(oData.oBiosInfo.SystemID))
                oResult.SystemID = oData.oBiosInfo.SystemID;

            Dictionary<string, string> productInfo = GetProduct(oData.oBiosInfo.SystemID, isTriggeredBySA);

            return AssignProductData(oResult, productInfo);
        }

        /// <summary>
        /// Applies the catalog dictionary and returns ScanEnabled. A null dictionary leaves
        /// ScanEnabled false on a fresh result, so Scan treats an unknown product as disabled.
        /// </summary>
        private static bool AssignProductData(InventoryResult oResult, Dictionary<string, string> dictionary)
        {
            if (dictionary != null && dictionary.ContainsKey("BiosID"))
            {
                if (!string.IsNullOrEmpty(dictionary["BiosID"]))
                {
                    oResult.ProductID = dictionary["BiosID"].ToLower();
                }
                else
                {
                    // A node whose ID attribute is empty raises an exception rather than being
                    // treated as no match.
                    throw new BiosIdMappingException(oResult.SystemID);
                }
            }
            if (dictionary != null && dictionary.ContainsKey("ScanEnabled"))
            {
                // Only the exact string "Y" enables scanning; "y" or "Yes" count as disabled.
                oResult.ScanEnabled = (dictionary["ScanEnabled"] == "Y") ? true : false;
            }
            if (dictionary != null && dictionary.ContainsKey("SystemID"))
            {
                // Present only when the lookup ran without a system ID, so this fills in the
                // catalog's value.
                oResult.SystemID = dictionary["SystemID"].ToString();
            }

            if (dictionary != null && dictionary.ContainsKey("DriverLogicVersion"))
            {
                try
                {
                    int version;
                    // A non-numeric value is skipped, and the property setter ignores zero or
                    // negative numbers, so DriverLogicVersion stays at 1 in both cases.
                    if(int.TryParse(dictionary["DriverLogicVersion"],out version))
                        oResult.DriverLogicVersion = version;
                }
                catch { } // do nothing assume default version 1
            }
            
            return oResult.ScanEnabled;
        }

        /// <summary>
        /// Carries the four scan results from Scan to ProcessScanResult.
        /// </summary>
        [Serializable]
        public class InventoryData
        {
            public BiosInfo oBiosInfo;
            public List<PnpInfo> oPnpInfo;
            public List<MsiInfo> oMsiInfo;
            public SystemInfo oSystemInfo;
        }

    }
}
