/*
 * Lists signed PnP drivers from WMI Win32_PnPSignedDriver, one PnpInfo per returned object. The ID
 * falls back from HardwareID to DeviceID, and the name falls back from Description to a trimmed
 * DeviceName. A ManagementException is wrapped in WMIFailureException; other errors are logged
 * unless isTriggeredBySA is set, and the entries read so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Management;
using eSupport.Common.Client.Core;
using System.Resources;
using Microsoft.Win32;
using eSupport.Common.Client.Drivers.Exceptions;
using eSupport.Common.Client.Drivers.Scan.Exceptions;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    [Serializable]
    public class PnpInfo
    {
        public string ID;
        public string CompatibleID;
        public string Name;
        public string DriverVersion;

        public static List<PnpInfo> Scan(bool isTriggeredBySA)
        {
            List<PnpInfo> oData = new List<PnpInfo>();
            CustomManagementObjectSearcher searcher = null;
            try
            {
                searcher = new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT HardWareID,CompatID,Description,DeviceName,DriverVersion,DeviceID FROM Win32_PnPSignedDriver");
                if (searcher != null)
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        PnpInfo info = new PnpInfo();
                        // WMI property names are not case-sensitive, so HardwareID reads the
                        // HardWareID column selected above.
                        info.ID = mo["HardwareID"] as string;
                        if (string.IsNullOrEmpty(info.ID) && !string.IsNullOrEmpty(mo["DeviceID"] as string))
                            info.ID = mo["DeviceID"] as string;

                        info.CompatibleID = mo["CompatID"] as string;
                        if (!String.IsNullOrEmpty(info.CompatibleID))
                            info.Name = "";
                        info.Name = mo["Description"] as string;
                        if (string.IsNullOrEmpty(info.Name) && !string.IsNullOrEmpty(mo["DeviceName"] as string))
                            info.Name = (mo["DeviceName"] as string).Trim();

                        // DriverVersion may be null here; ProcessScanResult in InternalIC can
                        // later fill it from the registry.
                        info.DriverVersion = mo["DriverVersion"] as string;

                        oData.Add(info);
                    }
                }
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Method Name: ", "PnpInfo.Scan()");
                throw new WMIFailureException(ex);
            }
            catch (Exception ex)
            {
                if (!isTriggeredBySA)
                    ErrorLog.WriteLog(ex, "PnpInfo.Scan()");
            }
            finally { if (searcher != null) { searcher.Dispose(); } }

            return oData;
        }
    }
}
