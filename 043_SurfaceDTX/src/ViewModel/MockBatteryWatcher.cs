/*
 * Simulates battery and base state by reading values under the current user's
 * Software\Microsoft\SurfaceDTX\MockBattery key and exposing them as properties. The constructor
 * reads the key once. It then builds a WMI RegistryKeyChangeEvent watcher for the same key,
 * addressed as HKEY_USERS plus the current user's SID. Start and Stop control that watcher, and
 * every change re-reads the key. UpdateProperties derives base availability, AC state, charge, a 0
 * to 1 battery fraction, and CurrentThreshold. CurrentThreshold is the count of configured
 * thresholds that the charge is at or below.
 */
using Microsoft.Win32;
using SurfaceDTX.Utility;
using System;
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Interop;

namespace SurfaceDTX.ViewModel
{
    public class MockBatteryWatcher : BindableBase, IBatteryWatcher
    {
        private ManagementEventWatcher m_changeWatcher;
        private uint[] m_thresholds;

        #region Battery WMI queries and event strings
        /// <summary>
        /// {0} is filled with the user's SID. The doubled backslashes stay doubled in the verbatim
        /// string because WQL string literals need them escaped.
        /// </summary>
        private const string WMI_BATTERY_EVENT_QUERY = @"SELECT * FROM RegistryKeyChangeEvent " +
                                                       @"WHERE Hive='HKEY_USERS' AND KeyPath='{0}\\Software\\Microsoft\\SurfaceDTX\\MockBattery'";
        #endregion

        public MockBatteryWatcher(uint[] thresholds)
        {
            m_thresholds = thresholds;

            // Reads the registry once up front, so the properties are set before any change event.
            // The handler ignores both of its arguments.
            BatteryWatcherEventHandler(null, null);

            m_changeWatcher = new ManagementEventWatcher(new WqlEventQuery(
                string.Format(CultureInfo.InvariantCulture, WMI_BATTERY_EVENT_QUERY, WindowsIdentity.GetCurrent().User.Value)));
            m_changeWatcher.EventArrived += BatteryWatcherEventHandler;

            return;
        }

        private bool isOnAcPower = true;
        public bool IsOnAcPower
        {
            get
            {
                return isOnAcPower;
            }
            private set
            {
                SetProperty(ref isOnAcPower, value);
            }
        }

        private ushort? chargeRemaining = null;
        public ushort? ChargeRemaining
        {
            get
            {
                return chargeRemaining;
            }
            set
            {
                SetProperty(ref chargeRemaining, value);
            }
        }

        private uint currentThreshold = 0;
        public uint CurrentThreshold
        {
            get
            {
                return currentThreshold;
            }
            set
            {
                SetProperty(ref currentThreshold, value);
            }
        }

        private bool isBaseAvailable = false;
        public bool IsBaseAvailable
        {
            get
            {
                return isBaseAvailable;
            }
            set
            {
                SetProperty(ref isBaseAvailable, value);
            }
        }

        private double batteryPercent = 1.0;
        public double BatteryPercent
        {
            get
            {
                return batteryPercent;
            }
            set
            {
                SetProperty(ref batteryPercent, value);
            }
        }

        #region Event Handlers
        private void BatteryWatcherEventHandler(object sender, EventArrivedEventArgs e)
        {
            // In our mock driver, the only indication of
            // device removal/connection is the presence/
            // absence of this registry key.
            using (RegistryKey mockBatteryKey =
                RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(@"Software\Microsoft\SurfaceDTX\MockBattery"))
            {
                UpdateProperties(mockBatteryKey);
            }
        }

        public void Start(HwndSource source)
        {
            // Does nothing once Dispose has cleared the watcher.
            if (m_changeWatcher == null)
            {
                return;
            }
            m_changeWatcher.Start();
        }

        public void Stop()
        {
            if (m_changeWatcher == null)
            {
                return;
            }
            m_changeWatcher.Stop();
        }

        /// <summary>
        /// Re-derives every property from the key on each call, so a removed value falls back to
        /// its default rather than keeping its old value.
        /// </summary>
        private void UpdateProperties(RegistryKey key)
        {
            // Without the key the base is absent; without its values, the defaults are base present,
            // on AC power and zero charge.
            bool isBaseAvailable = true;
            bool isOnAcPower = true;
            ushort chargeRemaining = (ushort)0;

            if (key != null)
            {
                // Get values from registry
                var regValue = key.GetValue("IsBaseAvailable");
                // Only DWORD values, which come back as boxed int, are used. A value of any other
                // type leaves its default.
                if (regValue != null && regValue is int)
                {
                    isBaseAvailable = ((int)regValue != 0);
                }

                regValue = key.GetValue("IsOnAcPower");
                if (regValue != null && regValue is int)
                {
                    isOnAcPower = ((int)regValue != 0);
                }

                regValue = key.GetValue("ChargeRemaining");
                if (regValue != null && regValue is int)
                {
                    // The cast keeps the low 16 bits. For example, 70000 becomes 4464 and -1
                    // becomes 65535.
                    chargeRemaining = (ushort)(int)regValue;
                }
            }

            IsBaseAvailable = key != null;

            // The base counts as available only when the key exists and its IsBaseAvailable value
            // is nonzero or missing.
            IsBaseAvailable = key != null && isBaseAvailable;

            IsOnAcPower = isOnAcPower;
            ChargeRemaining = chargeRemaining;
            // Charge is treated as a percentage. For example, 85 gives 0.85.
            BatteryPercent = (double)chargeRemaining / 100;

            uint threshold = 0;
            // Counts the thresholds the charge is at or below. With thresholds {10, 5}, a charge
            // of 7 gives 1 and a charge of 5 gives 2.
            foreach (uint mockThreshold in m_thresholds)
            {
                uint? charge = ChargeRemaining;
                uint mockThresholdFinal = mockThreshold;
                if (charge <= mockThresholdFinal && charge.HasValue)
                {
                    ++threshold;
                }
            }
            CurrentThreshold = threshold;
        }
        #endregion Event Handlers

        #region IDisposable Support

        ~MockBatteryWatcher()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        private void ReleaseManagedResources()
        {
            if (m_changeWatcher != null)
            {
                // Stops event delivery before unhooking and disposing the watcher.
                m_changeWatcher.Stop();
                m_changeWatcher.EventArrived -= BatteryWatcherEventHandler;
                m_changeWatcher.Dispose();
                m_changeWatcher = null;
            }
        }

        #endregion IDisposable Support
    }
}
