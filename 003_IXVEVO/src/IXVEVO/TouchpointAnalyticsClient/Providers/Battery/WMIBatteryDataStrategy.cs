/*
 * Gathers battery details from WMI and merges them into one BatteryDataClass record per accepted
 * battery. GetBatteryData takes Win32 battery data and status rows from BatteryHelper.
 * GetBatteryData_WMI then runs the ROOT\WMI queries for full-charge capacity, cycle count and
 * static data, and joins their rows to each static-data row by InstanceName. The query builders
 * and readers are protected virtual, so a subclass can replace any WMI source. Most failures are
 * logged to log4net and the Windows event log, and every caught failure becomes a null or empty
 * result instead of an exception.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    public class WMIBatteryDataStrategy : IBatteryDataStrategy
    {
        /// <summary>
        /// The helper supplies the Win32 data, the status rows and the serial-number check used
        /// while merging.
        /// </summary>
        public WMIBatteryDataStrategy(BatteryHelper batteryHelper) => BatteryHelper = batteryHelper;

        public BatteryHelper BatteryHelper { get; set; }

        #region Private Members

        private static readonly ILog LOG = LogManager.GetLogger(typeof(WMIBatteryDataStrategy));
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(WMIBatteryDataStrategy));
        #endregion

        #region Public Members

        public static readonly string ProviderName = "WMIBatteryDataStrategy";

        #endregion

        #region Public Methods

        /// <summary>
        /// Any exception, including one from the two BatteryHelper calls, gives null here, whereas
        /// a failure inside the merge itself gives a partial or empty list.
        /// </summary>
        public List<BatteryDataClass> GetBatteryData()
        {
            try
            {
                return GetBatteryData_WMI(BatteryHelper.GetBatteryWin32Data(), BatteryHelper.GetBatteryStatus());
            }
            catch (Exception)
            {
            }

            return null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Has three outcomes: an empty list when building the query throws, null when the query is
        /// null or reading a row fails, and otherwise one row per WMI instance. The merge treats
        /// null as empty.
        /// </summary>
        protected virtual List<BatteryCycleCountData> GetBatteryCycleCount()
        {
            var results = new List<BatteryCycleCountData>();
            ProviderDataQuery query = null;
            try
            {
                query = GetWMIQuery_BatteryCycleCount();
            }
            catch (Exception e)
            {
                var err = "Error While Fetching Battery-Cycle Count.";
                LOG.Info(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BAT_WMI_CYCLE_ERROR);

                return results;
            }

            // The base builders always create a query, so null comes only from an override.
            if (query == null) return null;

            try
            {
                // Each MoveNext advances to the next instance; a read error partway through
                // discards the rows already read.
                while (query.MoveNext())
                {
                    var data = new BatteryCycleCountData();

                    data.InstanceName = query.ReadString("InstanceName");
                    data.CycleCount = query.ReadInt("CycleCount");

                    results.Add(data);
                }
            }
            catch (Exception e)
            {
                var err = string.Format("Error While Reading Battery-Cycle Count. {0}", e.Message);
                LOG.Error(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BAT_WMI_CYCLE_ERROR);
                results = null;
            }

            return results;
        }


        /// <summary>
        /// Only the first Win32_Battery row is read, because of the break. No rows, a null query or
        /// a read error give null.
        /// </summary>
        protected virtual BatteryWin32Data GetBatteryWin32Data()
        {
            BatteryWin32Data data = null;
            ProviderDataQuery query = null;

            try
            {
                query = GetWMIQuery_Battery();
            }
            catch (Exception e)
            {
                var err = "Error While Fetching Win32_Battery data.";
                LOG.Info(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BATTERY_WMI_WIN32_ERROR);

                return data;
            }

            if (query == null) return null;

            try
            {
                while (query.MoveNext())
                {
                    data = new BatteryWin32Data();

                    data.BatteryInstance = query.ReadString("Name");
                    data.DesignCapacity = query.ReadInt("DesignCapacity");
                    data.DesignVoltage = query.ReadInt("DesignVoltage");
                    // A null or empty Status becomes "Unknown".
                    data.Status = string.IsNullOrEmpty(query.ReadString("Status")) ? "Unknown" : query.ReadString("Status");

                    break;
                }
            }
            catch (Exception e)
            {
                data = null;
            }

            return data;
        }

        /// <summary>
        /// Follows the same pattern as the cycle-count reader: empty on a query-building error,
        /// null on a null query or a read error.
        /// </summary>
        protected virtual List<BatteryFullChargedCapacityData> GetBatteryFullChargeCapacity()
        {
            var results = new List<BatteryFullChargedCapacityData>();
            ProviderDataQuery query = null;

            try
            {
                query = GetWMIQuery_BatteryFullCharge();
            }
            catch (Exception e)
            {
                var err = "Error While Fetching Battery Full Charge Capacity data.";
                LOG.Info(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BAT_WMI_FULL_CHARGE_ERROR);

                return results;
            }

            if (query == null) return null;

            try
            {
                while (query.MoveNext())
                {
                    var data = new BatteryFullChargedCapacityData();

                    data.InstanceName = query.ReadString("InstanceName");
                    data.FullChargedCapacity = query.ReadInt("FullChargedCapacity");

                    results.Add(data);
                }
            }
            catch (Exception e)
            {
                var err = string.Format("Error While Reading Battery Full Charge Capacity data. {0}", e.Message);
                LOG.Error(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BAT_WMI_FULL_CHARGE_ERROR);
                results = null;
            }

            return results;
        }

        /// <summary>
        /// Same pattern, except that a read error returns null without logging; the merge then sees
        /// no batteries and returns an empty list.
        /// </summary>
        protected virtual List<BatteryStaticData> GetBatteryStaticData()
        {
            var results = new List<BatteryStaticData>();
            ProviderDataQuery query = null;

            try
            {
                query = GetWMIQuery_BatteryStaticData();
            }
            catch (Exception e)
            {
                var err = "Error While Fetching Battery Static data.";
                LOG.Info(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BAT_WMI_STATIC_ERROR);

                return results;
            }

            if (query == null) return null;

            try
            {
                while (query.MoveNext())
                {
                    var data = new BatteryStaticData();

                    data.InstanceName = query.ReadString("InstanceName");
                    data.SerialNumber = query.ReadString("SerialNumber");
                    data.DesignedCapacity = query.ReadInt("DesignedCapacity");
                    data.ManufactureName = query.ReadString("ManufactureName");

                    results.Add(data);
                }
            }
            catch (Exception e)
            {
                results = null;
            }

            return results;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Index 0 maps to "primary", and every other index, including 2 and above, maps to
        /// "secondary".
        /// </summary>
        private string GetInstanceNameFromIndex(int index)
        {
            string results = String.Empty;
            try
            {
                if (index == 0) results = "primary";
                else results = "secondary";
            }
            catch (Exception e)
            {
                var msg = string.Format("Error While Getting Instance-Name From Index : [{0}]. {1}", index, e.Message);
                LOG.Warn(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.PROVIDER_BATTERY_EXCEPTION_1);
            }
            return results;
        }

        /// <summary>
        /// Static-data rows drive the loop, and every other source is matched to a row by
        /// InstanceName with FirstOrDefault. A missing match leaves the field at its type default,
        /// which is null for strings such as Manufacturer.
        /// </summary>
        private List<BatteryDataClass> GetBatteryData_WMI(BatteryWin32Data batteryWin32Data, List<BatteryStatusData> batteryStatus)
        {
            var bDataList = new List<BatteryDataClass>();
            BatteryDataClass bData = null;

            try
            {
                // Null results from the full-charge and cycle-count readers become empty lists, so
                // the lookups below still run. Null static data just means the loop runs zero
                // times.
                var bFullChargeCapcity = GetBatteryFullChargeCapacity() ?? new List<BatteryFullChargedCapacityData>();
                var bCycleCount = GetBatteryCycleCount() ?? new List<BatteryCycleCountData>();
                var bStaticData = GetBatteryStaticData();

                foreach (var item in bStaticData ?? Enumerable.Empty<BatteryStaticData>())
                {
                    bData = new BatteryDataClass();
                    // DateTime.Now is taken per record, so records from one call can carry
                    // slightly different times.
                    bData.DateTime = DateTime.Now;
                    // Looking up by InstanceName returns the first static row with that name,
                    // which is item itself unless names repeat.
                    var serialNumber = bStaticData.Where(x => x.InstanceName.Equals(item.InstanceName))
                        .Select(x => x.SerialNumber)
                        .FirstOrDefault();

                    // Rows whose serial number BatteryHelper rejects produce no record, so the
                    // list can be shorter than the static-data count.
                    if (BatteryHelper.GetBatteryIsValid(serialNumber))
                    {
                        bData.Detected = "detected";
                        bData.SystemSupported = 0;
                        // InstalledCount counts all static rows, rejected ones included.
                        bData.InstalledCount = bStaticData.Count;
                        // The row's position in the static list picks the instance label; for
                        // example, the first row becomes "primary".
                        bData.BatteryInstance = GetInstanceNameFromIndex(bStaticData.IndexOf(item));
                        bData.TestResult = 0;
                        bData.TestVersion = "NA";

                        // Calculate the available data.
                        bData.DesignCapacity = batteryWin32Data.DesignCapacity == 0
                            ? bStaticData.Where(x => x.InstanceName.Equals(item.InstanceName))
                                    .Select(x => x.DesignedCapacity)
                                    .FirstOrDefault()
                            : batteryWin32Data.DesignCapacity;
                        // A missing match gives 0.
                        bData.FullChargeCapacity = bFullChargeCapcity.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.FullChargedCapacity)
                            .FirstOrDefault();
                        // batteryStatus, like batteryWin32Data above, is used without a null
                        // check. A null one throws, the outer catch logs it, and the records added
                        // before it are returned.
                        bData.RemainingCapacity = batteryStatus.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.RemainingCapacity)
                            .FirstOrDefault();
                        bData.MaxError = 0;
                        bData.CycleCount = bCycleCount.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.CycleCount)
                            .FirstOrDefault();
                        bData.Temperature = 0;
                        bData.Voltage = batteryStatus.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.Voltage)
                            .FirstOrDefault();

                        bData.Current = 0;

                        // DesignVoltage, and Status further down, come from the single Win32 row,
                        // so every battery in the list gets the same values.
                        bData.DesignVoltage = batteryWin32Data.DesignVoltage;
                        bData.StatusRegister = 0;
                        bData.CellVoltage1 = 0;
                        bData.CellVoltage2 = 0;
                        bData.CellVoltage3 = 0;
                        bData.CellVoltage4 = 0;

                        bData.SerialNumber = serialNumber;

                        bData.Manufacturer = bStaticData.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.ManufactureName)
                            .FirstOrDefault();

                        // The CT fields get fixed empty strings and DateTime.MinValue, because
                        // none of the queries here supplies them.
                        bData.CTNumber = "";
                        bData.CTAssembly = "";
                        bData.CTRevision = "";
                        bData.CTSupplier = "";
                        bData.CTMfgWeek = DateTime.MinValue;

                        bData.ChargeRate = batteryStatus.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.ChargeRate)
                            .FirstOrDefault();
                        bData.DischargeRate = batteryStatus.Where(x => x.InstanceName.Equals(item.InstanceName))
                            .Select(x => x.DisChargeRate)
                            .FirstOrDefault();
                        bData.Status = batteryWin32Data.Status;

                        
                        // This message is logged once for each accepted battery.
                        LOG.Info("Battery warranty information is not applicable as getting data from WMI.");
                        bData.WarrStatus = "NA";
                        bData.AdapBattOptimizer = "";
                        bData.BatteryCare = "";

                        bDataList.Add(bData);
                    }
                }
            }
            catch (Exception)
            {
                // Records added before the exception remain in the returned list.
                var err = "Error While Fetching Battery Information for WMI.";
                LOG.Error(err);
                _logManager.LogWindowsEventError(err, WindowsEventCodes.PROVIDER_BATTERY_EXCEPTION_3);
            }

            return bDataList;
        }

        /// <summary>
        /// Win32_Battery is queried without a namespace argument, unlike the ROOT\WMI queries
        /// below.
        /// </summary>
        protected virtual ProviderDataQuery GetWMIQuery_Battery()
        {
            var qBat = new ProviderDataQuery("SELECT * FROM Win32_Battery");

            return qBat;
        }

        /// <summary>
        /// Each ROOT\WMI builder passes its query text and namespace to ProviderDataQuery. The
        /// readers above catch an exception thrown while building and log it as a fetch error.
        /// </summary>
        protected virtual ProviderDataQuery GetWMIQuery_BatteryStaticData()
        {
            string QUERY_BATTERY_STATICDATA = "SELECT * FROM BatteryStaticData";
            var nameSpace = "ROOT\\WMI";
            var qBat = new ProviderDataQuery(QUERY_BATTERY_STATICDATA, nameSpace);

            return qBat;
        }

        protected virtual ProviderDataQuery GetWMIQuery_BatteryFullCharge()
        {
            string QUERY_BATTERY_FULLCHARGE = "SELECT * FROM BatteryFullChargedCapacity";
            var nameSpace = "ROOT\\WMI";
            var qBat = new ProviderDataQuery(QUERY_BATTERY_FULLCHARGE, nameSpace);

            return qBat;
        }

        protected virtual ProviderDataQuery GetWMIQuery_BatteryStatus()
        {
            string QUERY_BATTERY_STATUS = "SELECT * FROM BatteryStatus";
            var nameSpace = "ROOT\\WMI";
            var qBat = new ProviderDataQuery(QUERY_BATTERY_STATUS, nameSpace);

            return qBat;
        }

        protected virtual ProviderDataQuery GetWMIQuery_BatteryCycleCount()
        {
            string QUERY_BATTERY_CYCLECOUNT = "SELECT * FROM BatteryCycleCount";
            var nameSpace = "ROOT\\WMI";
            var qBat = new ProviderDataQuery(QUERY_BATTERY_CYCLECOUNT, nameSpace);

            return qBat;
        }

        #endregion
    }
}
