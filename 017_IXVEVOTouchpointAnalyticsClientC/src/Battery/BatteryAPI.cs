using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Battery
{
    /// <summary>
    /// Charge state of the system battery, as the power source and the battery report it.
    /// </summary>
    public enum ChargeState
    {
        Unknown,
        ChargingFromAc,
        DischargingFromAc,
        OnAcAndFullyCharged
    }

    /// <summary>
    /// Readings of the first battery of the system from the battery classes of WMI (root\WMI
    /// BatteryStatus, BatteryFullChargedCapacity, BatteryCycleCount, BatteryStaticData,
    /// BatteryTemperature). IsBatteryAvailableAndRefresh takes a new reading; the getters return
    /// its values, null for a value the battery does not report.
    /// </summary>
    public static class BatteryAPI
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(BatteryAPI));

        private static readonly object _lock = new object();
        private static Dictionary<string, object> _reading = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the battery again; false when the system reports no battery status.
        /// </summary>
        public static bool IsBatteryAvailableAndRefresh()
        {
            var reading = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!ReadFirst("BatteryStatus", reading))
                {
                    return false;
                }
                foreach (var wmiClass in new[] { "BatteryFullChargedCapacity", "BatteryCycleCount", "BatteryStaticData", "BatteryTemperature" })
                {
                    try
                    {
                        ReadFirst(wmiClass, reading);
                    }
                    catch (Exception ex)
                    {
                        // A class the battery's firmware does not offer leaves its values unknown.
                        LOG.Debug($"{wmiClass} can't be read :: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Battery can't be read :: {ex.Message}");
                return false;
            }
            lock (_lock)
            {
                _reading = reading;
            }
            return true;
        }

        private static bool ReadFirst(string wmiClass, Dictionary<string, object> reading)
        {
            using (var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM " + wmiClass))
            {
                foreach (ManagementBaseObject instance in searcher.Get())
                {
                    foreach (PropertyData property in instance.Properties)
                    {
                        reading[property.Name] = property.Value;
                    }
                    return true;
                }
            }
            return false;
        }

        private static object Value(string name)
        {
            lock (_lock)
            {
                return _reading.TryGetValue(name, out object value) ? value : null;
            }
        }

        private static int? Int(string name)
        {
            object value = Value(name);
            return value == null ? (int?)null : Convert.ToInt32(value);
        }

        private static bool Bool(string name) => Value(name) is bool b && b;

        public static ChargeState GetChargeState()
        {
            if (Bool("Charging"))
                return ChargeState.ChargingFromAc;
            if (Bool("Discharging"))
                return ChargeState.DischargingFromAc;
            if (Bool("PowerOnline"))
                return ChargeState.OnAcAndFullyCharged;
            return ChargeState.Unknown;
        }

        /// <summary>
        /// The battery's CT label (BatteryStaticData.CTNumber where the firmware has it).
        /// </summary>
        public static string GetCTNumber() => Value("CTNumber")?.ToString();

        public static string GetSerialNumber() => Value("SerialNumber")?.ToString()?.Trim();

        public static int? GetCurrent() => Int("Current");

        public static int? GetFullChargeCapacity() => Int("FullChargedCapacity");

        public static int? GetRemainingChargeCapacity() => Int("RemainingCapacity");

        public static int? GetVoltage() => Int("Voltage");

        /// <summary>
        /// In tenths of a kelvin, as the battery reports it.
        /// </summary>
        public static int? GetTemperature() => Int("Temperature");

        public static int? GetCycleCount() => Int("CycleCount");

        public static int? GetChargeRate() => Int("ChargeRate");

        public static int? GetDischargeRate() => Int("DischargeRate");

        public static int? BatteryMaxError() => Int("MaxError");

        /// <summary>
        /// The cell voltages separated by commas, null when the battery reports none.
        /// </summary>
        public static string BatteryCellVoltages()
        {
            object value = Value("CellVoltages");
            return value is Array cells ? string.Join(",", cells.Cast<object>()) : value?.ToString();
        }

        public static int? BatteryStatusRegister() => Int("StatusRegister");
    }

    public static class PowerEventsHandler
    {
        /// <summary>
        /// The number of an enum member, as the records store it.
        /// </summary>
        public static int? EnumTypeToInt<T>(T value) where T : struct, IConvertible => value.ToInt32(null);
    }
}
