using System;
using System.Management;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The agent service's (033) machine checks.
    /// </summary>
    public static partial class CommonUtility
    {
        // Win32_Battery.BatteryStatus: 2 = on AC power, 6-9 = charging.
        private static readonly ushort[] OnPowerStatuses = { 2, 6, 7, 8, 9 };

        /// <summary>
        /// True when the machine runs on AC power: its battery is on power or charging, or it has no
        /// battery (a desktop).
        /// </summary>
        public static bool IsLaptopBatteryCharging()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT BatteryStatus FROM Win32_Battery"))
                {
                    bool hasBattery = false;
                    foreach (ManagementBaseObject battery in searcher.Get())
                    {
                        hasBattery = true;
                        if (Array.IndexOf(OnPowerStatuses, Convert.ToUInt16(battery["BatteryStatus"])) >= 0)
                        {
                            return true;
                        }
                    }
                    return !hasBattery;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the battery status", ex);
                return false;
            }
        }
    }
}
