/*
 * Reads battery data and battery-related BIOS settings through WMI queries wrapped in
 * ProviderDataQuery, and turns the rows into plain data objects or display strings. Each query
 * method catches its own exceptions and logs them to log4net and the Windows event log. It then
 * returns null, an empty value or a fallback string instead of throwing, so callers must check
 * results. The invalid-serial list is read from configuration on the first validity check and then
 * kept on the instance. The two protected query factories are virtual so a subclass can supply
 * other query results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    public class BatteryHelper
    {
        public static readonly string ProviderName = nameof(BatteryHelper);
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BatteryHelper));
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(BatteryHelper));
        /// <summary>
        /// Null means not loaded yet; GetBatteryIsValid fills it once and never reloads it for this
        /// instance, so later configuration changes need a new helper.
        /// </summary>
        private List<string> _invalidBatterySerialNo;

        /// <summary>
        /// Returns whether the battery serial number is valid
        /// </summary>

        public bool GetBatteryIsValid(string serialNumber)
        {
            // Starts as valid; only an empty serial or a match in the invalid list turns it false.
            bool batteryValid = true;

            if (_invalidBatterySerialNo == null)
            {
                // The null-conditional call yields null when no configuration instance exists,
                // which falls through to the built-in default below.
                _invalidBatterySerialNo = TaConfigurationFile.Instance?.
                    ReadList<string>("providers.Battery.invalidBatteryId");
                // When configuration gives nothing, a one-entry default list is used, so the
                // lookup below always has a list.
                if (_invalidBatterySerialNo == null)
                {
                    _invalidBatterySerialNo = new List<string>();
                    _invalidBatterySerialNo.Add("00001 2000/01/31");
                }

            }

            // A null or empty serial is invalid and, unlike a listed serial, is also written to
            // the Windows event log.
            if (string.IsNullOrEmpty(serialNumber))
            {
                batteryValid = false;
                string msg = "No Battery SerialNo Found.";
                LOG.Info(msg);
                _logManager.LogWindowsEventInformation(msg, WindowsEventCodes.BLS_CANNOT_FIND_DATA_CASL);

            }
            else if (!string.IsNullOrEmpty(serialNumber))
            {
                // Configured entries are trimmed but the serial is not, and the comparison is
                // exact and case-sensitive: entry " ABC " matches "ABC" but not "ABC ".
                foreach (string invalidID in _invalidBatterySerialNo ?? Enumerable.Empty<string>())
                {
                    if (!string.IsNullOrEmpty(invalidID) && invalidID.Trim() == serialNumber)
                    {
                        batteryValid = false;
                        LOG.Info("Battery SerialNo : '" + serialNumber + "' found as a invalid. Stop collecting data for SerialNo : '" + serialNumber + "'.");
                        break;
                    }
                }
            }

            return batteryValid;
        }

        #region To get the values of Battery from Win32_Battery
        /// <summary>
        /// Returns the all the variables from Win32_Battery wmi class
        /// </summary>
        public virtual BatteryWin32Data GetBatteryWin32Data()
        {
            BatteryWin32Data win32BatteryData = null;

            ProviderDataQuery results;
            try
            {
                // A query that throws is logged as an event error and the method returns null.
                results = GetWMIQuery_Battery();
            }
            catch (Exception)
            {
                string msg = "Error While Fetching Win32_Battery data.";
                LOG.Info(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_BATTERY_WIN32);
                return win32BatteryData;
            }

            if (results is null)
            {
                return null;
            }

            try
            {
                // Only the first row is used; the break below means any further battery instances
                // are ignored.
                while (results.MoveNext())
                {
                    win32BatteryData = new BatteryWin32Data();
                    win32BatteryData.BatteryInstance = results.ReadString("Name");
                    win32BatteryData.DesignCapacity = results.ReadInt("DesignCapacity");
                    win32BatteryData.DesignVoltage = results.ReadInt("DesignVoltage");
                    // A missing or empty status becomes "Unknown".
                    win32BatteryData.Status = string.IsNullOrEmpty((results.ReadString("Status"))) ? "Unknown" :
                                               results.ReadString("Status");
                    break;
                }

            }
            catch (Exception)
            {
                // Any read failure drops the partly built object, so a read error and an empty
                // result both give null.
                win32BatteryData = null;
            }

            return win32BatteryData;

        }


        #endregion


        #region To get the values of Battery Status from BatteryStatus WMIClass

        /// <summary>
        /// Returns the all the Battery Status
        /// </summary>
        public List<BatteryStatusData> GetBatteryStatus()
        {
            List<BatteryStatusData> batteryStatusdata = new List<BatteryStatusData>();
            ProviderDataQuery results;
            try
            {
                // If building the query throws, an empty list is returned, while a null query
                // gives null below; callers must handle both.
                results = GetWMIQuery_BatteryStatus();
            }
            catch (Exception)
            {
                string msg = "Error While Fetching Battery Status data.";
                LOG.Info(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_BATTERY_CYCLECOUNT);
                return batteryStatusdata;
            }

            if (results is null)
            {
                return null;
            }

            try
            {
                while (results.MoveNext())
                {
                    // One entry is added per returned row, that is, one per battery instance.
                    BatteryStatusData batteryStatus = new BatteryStatusData();
                    batteryStatus.InstanceName = results.ReadString("InstanceName");

                    // RemainingCapacity alone has its own try, so an unreadable value becomes -1
                    // and the row is still kept.
                    try
                    {
                        batteryStatus.RemainingCapacity = results.ReadInt("RemainingCapacity");
                    }
                    catch (Exception)
                    {
                        batteryStatus.RemainingCapacity = -1;
                        LOG.Warn("Invalid value found for Battery Remaining Capacity : " + results.ReadString("RemainingCapacity"));
                    }

                    // A failure in any of these reads reaches the outer catch, which discards the
                    // whole list, not just this row.
                    batteryStatus.Voltage = results.ReadInt("Voltage");
                    batteryStatus.ChargeRate = results.ReadInt("ChargeRate");
                    batteryStatus.DisChargeRate = results.ReadInt("DischargeRate");
                    batteryStatusdata.Add(batteryStatus);
                }

            }
            catch (Exception)
            {
                batteryStatusdata = null;
            }

            return batteryStatusdata;
        }

        #endregion

        /// <summary>
        /// get the value of  battery care from BIOS page for IXVEVO
        /// </summary>
        public virtual string GetWMIQuery_BatteryCareFunction()
        {
            string BatteryCareField = string.Empty;
            try
            {
                string biosWmiNamespace = @"root\IXVEVO\InstrumentedBIOS";
                // Queries the BIOS setting named "Battery Care Function" in the instrumented BIOS
                // namespace.
                ProviderDataQuery searcher = new ProviderDataQuery("SELECT * FROM HP_BIOSSetting where Name ='Battery Care Function'", biosWmiNamespace);

                // If several rows come back, the last value wins.
                while (searcher.MoveNext())
                {
                    BatteryCareField = searcher.ReadString("Value");
                }

                // No row or an empty value gives "Not Supported", whereas an exception gives
                // string.Empty, so callers can tell the two apart.
                if (BatteryCareField == string.Empty || BatteryCareField == null)
                {
                    BatteryCareField = "Not Supported";
                }

                LOG.Info("Battery Care field value is :" + BatteryCareField);
            }

            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                BatteryCareField = string.Empty;
                LOG.Error("Exception querying WMI Namespace: {ROOT\\IXVEVO\\InstrumentedBIOS} for Battery Care");
                LOG.Error(errorMsg);
                _logManager.LogWindowsEventError(errorMsg, WindowsEventCodes.BLS_ERROR_IN_BATTERYCARE);
            }

            return BatteryCareField;
        }

        /// <summary>
        /// Maps the "Adaptive Battery Extender" BIOS value to 1 if it contains "*Enable", 0 if it
        /// contains "*Disable", otherwise -1; it returns true only for the first two. On an
        /// exception the ref value is left unchanged and false is returned.
        /// </summary>
        private bool GetAdaptiveBatteryExtender(ref int AdaptiveBatteryExtender)
        {
            string strAdaptiveExtender = string.Empty;
            try
            {
                string biosWmiNamespace = @"root\IXVEVO\InstrumentedBIOS";
                ProviderDataQuery searcher = new ProviderDataQuery("SELECT * FROM HP_BIOSSetting where Name ='Adaptive Battery Extender'", biosWmiNamespace);

                while (searcher.MoveNext())
                {
                    strAdaptiveExtender = searcher.ReadString("Value");
                }
                LOG.Info("ABO extender field value is :" + strAdaptiveExtender);

                // "*Enable" is checked first, so a value holding both markers maps to 1.
                if (strAdaptiveExtender.Contains("*Enable"))
                {
                    AdaptiveBatteryExtender = 1;
                    return true;
                }
                else if (strAdaptiveExtender.Contains("*Disable"))
                {
                    AdaptiveBatteryExtender = 0;
                    return true;
                }
                else
                {
                    AdaptiveBatteryExtender = -1;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                string errorMessage = ex.Message;
                strAdaptiveExtender = String.Empty;
                LOG.Error("Exception querying WMI Namespace: {ROOT\\IXVEVO\\InstrumentedBIOS} for ABO value");
                LOG.Error(errorMessage);
                _logManager.LogWindowsEventError(errorMessage, WindowsEventCodes.BLS_ERROR_IN_ADAPTIVEBATTERYEXTENDER);
                return false;
            }
        }

        /// <summary>
        /// Based on Int value from ABO query, the ABO string is returned
        /// </summary>
        public void GetWMIQuery_ABOfromWMI(ref string AdaptiveExtenderString)
        {
            // Both start at -1, so a failed lookup leaves a known value.
            int aboValue = -1;
            int aboStatus = -1;
            // Outcome: unreadable or unrecognised setting gives "Not Supported"; disabled gives
            // "Disabled - Not Activated"; enabled queries the status, where only status 1 gives
            // "Enabled - Activated" and status 0 or a failed lookup gives "Enabled - Not
            // Activated".
            if (GetAdaptiveBatteryExtender(ref aboValue))
            {
                if (aboValue == 0)
                {
                    AdaptiveExtenderString = "Disabled - Not Activated";
                }
                else if (GetAdaptiveBatteryExtenderStatus(ref aboStatus))
                {
                    AdaptiveExtenderString = (aboStatus == 1) ? "Enabled - Activated" : "Enabled - Not Activated";
                }
                else
                {
                    AdaptiveExtenderString = "Enabled - Not Activated";
                }
            }
            else
            {
                AdaptiveExtenderString = "Not Supported";
            }
        }

        /// <summary>
        /// Same pattern for the status setting: "*Activated" gives 1, "*Not Activated" gives 0,
        /// anything else -1 with false. Here the catch also resets the ref value to -1.
        /// </summary>
        private bool GetAdaptiveBatteryExtenderStatus(ref int adaptiveBatteryExtenderStatus)
        {
            string strAdaptiveExtenderStatus = string.Empty;
            try
            {
                string biosWmiNamespace = @"root\IXVEVO\InstrumentedBIOS";
                ProviderDataQuery searcher = new ProviderDataQuery("SELECT * FROM HP_BIOSSetting where Name ='Adaptive Battery Extender Status'", biosWmiNamespace);

                while (searcher.MoveNext())
                {
                    strAdaptiveExtenderStatus = searcher.ReadString("Value");
                }
                LOG.Info("ABO extender status field value is :" + strAdaptiveExtenderStatus);

                // "*Not Activated" does not contain "*Activated", because the asterisk comes
                // before "Not", so the two checks cannot both match.
                if (strAdaptiveExtenderStatus.Contains("*Activated"))
                {
                    adaptiveBatteryExtenderStatus = 1;
                    return true;
                }
                else if (strAdaptiveExtenderStatus.Contains("*Not Activated"))
                {
                    adaptiveBatteryExtenderStatus = 0;
                    return true;
                }
                else
                {
                    adaptiveBatteryExtenderStatus = -1;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                string errorMessage = ex.Message;
                adaptiveBatteryExtenderStatus = -1;
                LOG.Error("Exception querying WMI Namespace: {ROOT\\IXVEVO\\InstrumentedBIOS} for ABO status");
                LOG.Error(errorMessage);
                _logManager.LogWindowsEventError(errorMessage, WindowsEventCodes.BLS_ERROR_IN_ADAPTIVEBATTERYEXTENDER);
                return false;
            }
        }

        /// <summary>
        /// To get the values from Win32_Battery wmi class
        /// </summary>
        protected virtual ProviderDataQuery GetWMIQuery_Battery()
        {
            // Unlike the BatteryStatus query, no namespace argument is passed here.
            return new ProviderDataQuery("SELECT * FROM Win32_Battery");

        }

        /// <summary>
        /// To Get the values from BatteryStatus WMI class
        /// </summary>
        protected virtual ProviderDataQuery GetWMIQuery_BatteryStatus()
        {
            // BatteryStatus is queried in ROOT\WMI.
            string batteryStatusNameSpace = "ROOT\\WMI";
            return new ProviderDataQuery("SELECT * FROM BatteryStatus", batteryStatusNameSpace);
        }
    }
}
