/*
 * Collects battery health records through the CASL SDK's Diagnostics.GetBatteryTest call instead
 * of an external executable and XML file. GetBatteryData wraps GetBatteryData_FUSION, which asks
 * the SDK for battery index 0 and then for as many further indexes as the SDK's battery count
 * reports. Each reply fills shared result, property and variable objects that are mapped into a
 * BatteryDataClass, with charge rates, Win32 status, the battery optimizer state and the battery
 * care value added from BatteryHelper. Errors are written to log4net and, through EventLogUtils,
 * to the Windows event log.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using Hp.Bridge.Client.SDKs.CaslSDK.Commands;
using Hp.Bridge.Client.SDKs.CaslSDK.Helper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Process = System.Diagnostics.Process;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// Implements IBatteryDataStrategy with data from the SDK call; it needs no executable folder,
    /// unlike the XML-based strategy.
    /// </summary>
    class FusionBatteryDataStrategy : IBatteryDataStrategy
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FusionBatteryDataStrategy));

        public string ProviderName { get; private set; } = "FusionBatteryDataStrategy";
        public FusionBatteryDataStrategy(BatteryHelper batteryHelper)
        {
            BatteryHelper = batteryHelper;
        }

        public BatteryHelper BatteryHelper { get; private set; }

        /// <summary>
        /// Returns null when GetBatteryData_FUSION throws; otherwise its list, which is empty when
        /// every SDK call fails or every serial number is rejected.
        /// </summary>
        public List<BatteryDataClass> GetBatteryData()
        {
            List<BatteryDataClass> batteryData = null;
            try
            {
                batteryData = GetBatteryData_FUSION(BatteryHelper.GetBatteryWin32Data(), BatteryHelper.GetBatteryStatus());
                if (batteryData == null || batteryData.Count == 0)
                {
                    string logInfo = string.Format("Battery data is not found from BatteryTest-UWP.\nGetting Battery data from WMI.");
                    EventLogUtils.WriteEntryInEvents(logInfo, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_INFO, this.ProviderName, System.Diagnostics.EventLogEntryType.Error);
                    LOG.Error(logInfo);
                }
            }
            catch(Exception ex)
            {
                string logInfo = "Exception while getting batttery data using BatteryTest-UWP.\nGetting Battery data from WMI, Exception: " + ex.Message;
                EventLogUtils.WriteEntryInEvents(logInfo, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_INFO, this.ProviderName, System.Diagnostics.EventLogEntryType.Error);
                LOG.Error(logInfo);
            }

            return batteryData;
        }
        /// <summary>
        /// Returns one record per index whose SDK call succeeds and whose serial number passes
        /// BatteryHelper.GetBatteryIsValid; a single bad record is logged and skipped.
        /// </summary>
        List<BatteryDataClass> GetBatteryData_FUSION(BatteryWin32Data batteryWin32Data, List<BatteryStatusData> batteryStatus)
        {
            // These three objects are created once and passed by ref to every GetBatteryTest call,
            // so each iteration reads what the latest call left in them.
            HPBatteryResults batteryResult = new HPBatteryResults();
            HPBatteryProperties batteryProp = new HPBatteryProperties();
            HPBatteryVariables batteryVar = new HPBatteryVariables();
            Diagnostics isBat = new Diagnostics();

            uint batteryCount = 1; //Platform supporting only 1 battery at atime WWAN
            List<BatteryDataClass> ListBatteryData = new List<BatteryDataClass>();
            if (batteryCount > 0)
            {
                // batteryCount starts at 1 so index 0 is always queried, then is replaced at index
                // 0 by the SDK's count. For example, a count of 2 makes the loop also query index
                // 1, and a count of 0 ends it after index 0.
                for (uint i = 0; i < batteryCount; i++)
                {
                    // The index is cast to byte, so indexes above 255 would wrap; a false return
                    // skips that index without any log.
                    bool bCmdSts = isBat.GetBatteryTest((byte)i, ref batteryResult, ref batteryProp, ref batteryVar);
                    if (bCmdSts)
                    {
                        try
                        {
                            #region BatteryJson PopulatingBatteryJsonData

                            BatteryDataClass tempDataStorage = new BatteryDataClass();
                            string serialNumber = batteryProp.SerialNumber;
                            if (!BatteryHelper.GetBatteryIsValid(serialNumber))
                            {
                                // Skipping here happens before batteryCount is updated, so a
                                // rejected serial number at index 0 leaves the loop at one
                                // battery.
                                continue;
                            }
                            if (i == 0) { batteryCount = batteryVar.BatteryCount; }

                            tempDataStorage.SerialNumber = serialNumber;
                            tempDataStorage.DesignCapacity = batteryProp.DesignCapacity;
                            tempDataStorage.FullChargeCapacity = batteryProp.FullChargeCapacity;
                            tempDataStorage.RemainingCapacity = batteryProp.RemainingCapacity;
                            tempDataStorage.MaxError = batteryProp.MaxError;
                            tempDataStorage.CycleCount = batteryProp.CycleCount;
                            tempDataStorage.Temperature = batteryProp.Temperature;
                            tempDataStorage.Voltage = batteryProp.Voltage;
                            tempDataStorage.Current = batteryProp.Current;
                            tempDataStorage.DesignVoltage = batteryProp.DesignVoltage;
                            tempDataStorage.StatusRegister = batteryProp.StatusWord;
                            tempDataStorage.CellVoltage1 = batteryProp.CellVoltage1;
                            tempDataStorage.CellVoltage2 = batteryProp.CellVoltage2;
                            tempDataStorage.CellVoltage3 = batteryProp.CellVoltage3;
                            tempDataStorage.CellVoltage4 = batteryProp.CellVoltage4;
                            tempDataStorage.Manufacturer = batteryProp.Manufacturer;
                            tempDataStorage.CTNumber = batteryProp.CTLabel;
                            // Both fields take the SDK's battery count, so they are always equal
                            // in this strategy.
                            tempDataStorage.SystemSupported = (int)batteryVar.BatteryCount;
                            tempDataStorage.InstalledCount = (int)batteryVar.BatteryCount;
                            // Only a device instance whose text is "0" gives "primary"; every
                            // other value gives "secondary".
                            tempDataStorage.BatteryInstance = batteryResult.deviceInstance.ToString() == "0" ? "primary" : "secondary";
                            tempDataStorage.TestResult = (int)batteryResult.uiOverallTestResult;
                            string warrantyLength = batteryVar.WarrantyLength.ToString();
                            // No executable is run, so the version is recorded as "NA" rather than
                            // read from a file.
                            tempDataStorage.TestVersion = "NA";
                            tempDataStorage.DateTime = DateTime.Now;
                            tempDataStorage.Detected = "detected";


                            CTLabelSingleton.CTLabelInfo ctLabelInfo = CTLabelSingleton.Instance.GetCTLabelInfo(tempDataStorage.CTNumber);
                            tempDataStorage.CTAssembly = ctLabelInfo.AssemblyCode;
                            tempDataStorage.CTRevision = ctLabelInfo.RevisionLevel;
                            tempDataStorage.CTSupplier = ctLabelInfo.SupplierCode;
                            tempDataStorage.CTMfgWeek = ctLabelInfo.ManufactureWeek;
                            // Every battery gets the first status entry's rates, or the default
                            // when the status list is empty.
                            tempDataStorage.ChargeRate = batteryStatus.Select(x => x.ChargeRate).FirstOrDefault();
                            tempDataStorage.DischargeRate = batteryStatus.Select(x => x.DisChargeRate).FirstOrDefault();
                            tempDataStorage.Status = batteryWin32Data.Status;

                            DateTime? warDate = null;
                            tempDataStorage.WarrStatus = BatteryWarrantyStatus.InWarranty(warrantyLength, tempDataStorage.SerialNumber, out warDate);
                            tempDataStorage.WarDate = warDate;

                            // Stays "Not Supported" unless BatteryHelper.GetWMIQuery_ABOfromWMI
                            // overwrites it through the ref argument.
                            string Adap_BattOpti_Stat = "Not Supported";
                            BatteryHelper.GetWMIQuery_ABOfromWMI(ref Adap_BattOpti_Stat);
                            tempDataStorage.AdapBattOptimizer = Adap_BattOpti_Stat;

                            tempDataStorage.BatteryCare = BatteryHelper.GetWMIQuery_BatteryCareFunction();

                            ListBatteryData.Add(tempDataStorage);
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            string logInfo = "Error while parsing Result node.\nEx : " + ex.Message;
                            EventLogUtils.WriteEntryInEvents(logInfo, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_ERROR,this.ProviderName, System.Diagnostics.EventLogEntryType.Error);
                            LOG.Warn(logInfo);
                        }
                    }
                }
            }
            return ListBatteryData;
        }

        
        /// <summary>
        /// Returns the folder of the running executable. When MainModule cannot be read, it queries
        /// Win32_Process for this process ID and uses the last ExecutablePath returned. If neither
        /// gives a path, "Unknown" has no directory part, so an empty string is returned.
        /// </summary>
        static string ProgramFilesFolder
        {
            get
            {
                string processPath = "Unknown";
                try
                {
                    processPath = Process.GetCurrentProcess().MainModule.FileName;
                }
                catch
                {
                    string wmiQuery = @"SELECT ExecutablePath, ProcessID FROM Win32_Process WHERE ProcessID = " +
                    System.Diagnostics.Process.GetCurrentProcess().Id;
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                    foreach (ManagementObject item in searcher.Get())
                    {
                        object id = item["ProcessID"];
                        processPath = item["ExecutablePath"].ToString();
                    }
                }
                return Path.GetDirectoryName(processPath);
            }
        }
    }
}
