/*
 * Builds WQL query strings for the WMI classes that describe PnP devices, the operating system,
 * the computer and the BIOS. Methods that take a caller value pass it through EscapeWqlValue
 * before splicing it into a string literal; the rest return fixed queries.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils;
using System;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.WMI
{
    internal class WMIQueries
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(WMIQueries));

        //escape backslashes and single quotes so a value cannot break out of a WQL string literal
        private static string EscapeWqlValue(string value)
        {
            // Backslash-escapes backslashes and quotes, e.g. USB\VID becomes USB\\VID and O'Neil
            // becomes O\'Neil. Null stays null and concatenates as an empty string, which for the
            // LIKE query matches every device.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public static string GetPeripheralsDataWMI(string peripheralName)
        {
            string _query = null;

            // Matches devices whose Name or PNPClass contains the value, so Camera matches a Name
            // of USB Camera. The characters %, _ and [ are not escaped, so inside the value they
            // keep their LIKE wildcard meaning.
            _query = "SELECT DeviceID,Name,ClassGuid,ConfigManagerErrorCode,PNPClass,Status,ErrorDescription FROM Win32_PnPEntity WHERE Name like '%" + EscapeWqlValue(peripheralName) + "%' OR PNPClass like '%" + EscapeWqlValue(peripheralName) + "%'";
            return _query;
        }
        

        public static string GetParantIDUsingDeviceIDWMI(string DeviceID)
        {
            string _query = null;
            // Exact DeviceID match that returns only the DeviceID and Parent columns.
            _query = "SELECT DeviceID,Parent FROM Win32_PnPEntity WHERE DeviceID ='" + EscapeWqlValue(DeviceID) + "'";
            return _query;
        }

        public static ProviderDataQuery GetWmiQueryResult(string DeviceID)
        {
            // Same exact-match filter but selecting every column, wrapped in a ProviderDataQuery
            // rather than returned as a string.
            return new ProviderDataQuery("SELECT * FROM Win32_PnPEntity WHERE DeviceID ='"+EscapeWqlValue(DeviceID)+"'");
        }
        
        public static string GetPeripheralsInfoUsingDeviceIDWMI(string DeviceID)
        {
           string _query=null;
          _query = "SELECT ConfigManagerErrorCode,Status,Manufacturer,DeviceID ,ErrorDescription FROM Win32_PnPEntity WHERE DeviceID ='" + EscapeWqlValue(DeviceID) + "'" ;
           return _query;
        }
        
        /// <summary>
        /// This and the USB hub, pointing device, camera and HDMI methods return the same
        /// unfiltered Win32_PnPEntity query, so the query itself does not narrow the rows to that
        /// kind of device.
        /// </summary>
        public static string GetKeyboardWMI()
        {
            return "SELECT * FROM Win32_PnPEntity";
        }

        public static string GetSoundDeviceWMI()
        {
            return "Select * from Win32_SoundDevice";
        }

        public static string GetUSBHubWMI()
        {
            return "SELECT * FROM Win32_PnPEntity";
        }

        public static string GetPointingDeviceWMI()
        {
            return "SELECT * FROM Win32_PnPEntity";
        }

        public static string GetPnPCameraWMI()
        {
            return "SELECT * FROM Win32_PnPEntity";
        }

        public static string GetHDMIWMI()
        {
            return "SELECT * FROM Win32_PnPEntity";
        }
        
        public static string GetOSInfoWMI()
        {
            return "SELECT * FROM Win32_OperatingSystem";
        }

        public static string GetHoursPoweredCount()
        {
            // Returns only LastBootUpTime; the query itself computes no count of hours.
            return "SELECT LastBootUpTime From Win32_OperatingSystem";
        }

        public static string GetComputerSystemWMI()
        {
            return "SELECT Manufacturer,Model FROM Win32_ComputerSystem";
        }

        public static string GetComputerSystemProductWMI()
        {
            return "SELECT UUID From Win32_ComputerSystemProduct";
        }

        //collect the device primary serial number
        public static string GetBIOSWMI()
        {
            // WMI class names are case-insensitive, so win32_BIOS resolves to Win32_BIOS.
            return "SELECT SerialNumber FROM win32_BIOS";
        }
    }
}
