/*
 * Tracks whether the machine is on AC power and the charge of the battery whose device UI number
 * is 2, and publishes both as bindable properties. Start registers the given window for
 * battery-percentage power-setting notifications and hooks its message loop. Each
 * WM_POWERBROADCAST that reaches WndProc is routed through DeviceNotifyCallback to
 * UpdatePowerStatus and UpdateBatteryInfo. UpdateBatteryInfo walks the present battery device
 * interfaces with SetupAPI and opens the matching device. It reads that device's capacities
 * through GetBatteryInformation, then derives the percentage, the whole-number charge and the
 * threshold count. Nothing is read at Start, so the properties keep their initial values until the
 * first notification, and Stop or Dispose removes the registration and the hook.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using SurfaceDTX.Native;
using SurfaceDTX.Utility;

namespace SurfaceDTX.ViewModel
{
    public class BatteryWatcher : BindableBase, IBatteryWatcher
    {
        /// <summary>
        /// The array is stored by reference, not copied, so later changes by the caller affect
        /// threshold counting; a null array makes every battery update throw when the foreach
        /// enumerates it.
        /// </summary>
        public BatteryWatcher(uint[] clientThresholds)
        {
            thresholds = clientThresholds;
        }

        /// <summary>
        /// Runs only when Dispose was not called; it passes false, so it neither unregisters the
        /// notification nor removes the hook and only marks the object disposed.
        /// </summary>
        ~BatteryWatcher()
        {
            Dispose(false);
        }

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

        /// <summary>
        /// Null while no base battery with a positive full capacity is found; otherwise the whole
        /// percentage from 0 to 100.
        /// </summary>
        public ushort? ChargeRemaining
        {
            get
            {
                return chargeRemaining;
            }
            private set
            {
                SetProperty(ref chargeRemaining, value);
            }
        }

        /// <summary>
        /// Number of client thresholds that the current charge is at or below; see the counting
        /// loop in UpdateBatteryInfo.
        /// </summary>
        public uint CurrentThreshold
        {
            get
            {
                return currentThreshold;
            }
            private set
            {
                SetProperty(ref currentThreshold, value);
            }
        }

        public bool IsBaseAvailable
        {
            get
            {
                return isBaseAvailable;
            }
            private set
            {
                SetProperty(ref isBaseAvailable, value);
            }
        }

        /// <summary>
        /// A fraction from 0 to 1 when the base battery is available and NaN otherwise; it reads 1
        /// before the first update.
        /// </summary>
        public double BatteryPercent
        {
            get
            {                
                return batteryPercent;
            }
            private set
            {                
                SetProperty(ref batteryPercent, value);
            }
        }

        /// <summary>
        /// Call Stop before calling Start again, because a second call replaces the stored
        /// registration handle and source.
        /// </summary>
        public void Start(HwndSource source)
        {
            hwndSource = source;

            // Register a notification for battery percentage changes
            Guid devGuid = NativeMethods.GUID_BATTERY_PERCENTAGE_REMAINING;
            // Flag 0 asks for delivery as window messages to source.Handle, which is why the hook
            // below is needed to see them.
            batteryPercentageRegistration = NativeMethods.RegisterPowerSettingNotification(
                source.Handle,
                ref devGuid,
                0);

            source.AddHook(WndProc);
        }

        /// <summary>
        /// Each resource is released only if it is still held and is then cleared, so repeated
        /// calls do nothing.
        /// </summary>
        public void Stop()
        {
            if (batteryPercentageRegistration != IntPtr.Zero)
            {
                NativeMethods.UnregisterPowerSettingNotification(ref batteryPercentageRegistration);
                batteryPercentageRegistration = IntPtr.Zero;
            }

            if (hwndSource != null)
            {
                hwndSource.RemoveHook(WndProc);
                hwndSource = null;
            }
        }

        /// <summary>
        /// Every WM_POWERBROADCAST is marked handled, even subtypes that DeviceNotifyCallback
        /// ignores, and other messages pass through untouched; wParam carries the subtype and
        /// lParam the setting data.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr subType, IntPtr data, ref bool handled) {
            if (msg == NativeMethods.WM_POWERBROADCAST)
            {
                DeviceNotifyCallback(subType.ToInt32(), data);
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// UI number that marks a battery device as the base battery; only devices reporting this
        /// value are opened.
        /// </summary>
        private static readonly uint BaseBatteryUiNumber = 2;

        private uint[] thresholds;

        private HwndSource hwndSource;
        /// <summary>
        /// Handle returned by RegisterPowerSettingNotification; IntPtr.Zero means not registered.
        /// </summary>
        private IntPtr batteryPercentageRegistration;

        private bool isDisposed;

        /// <summary>
        /// These starting values report AC power and a full, available battery until the first
        /// notification arrives.
        /// </summary>
        private bool isOnAcPower = true;
        private bool isBaseAvailable = true;
        private double batteryPercent = 1;
        private ushort? chargeRemaining = null;
        private uint currentThreshold = 0;

        /// <summary>
        /// isDisposed keeps Stop from running a second time through this path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();
            }

            isDisposed = true;
        }

        /// <summary>
        /// PBT_POWERSETTINGCHANGE refreshes only the battery figures, and PBT_APMPOWERSTATUSCHANGE
        /// refreshes the AC state first and then the battery; the setting pointer is not read.
        /// </summary>
        private void DeviceNotifyCallback(int type, IntPtr setting)
        {
            switch (type)
            {
                case NativeMethods.PBT_POWERSETTINGCHANGE:
                    // Only type we have registered for
                    UpdateBatteryInfo();
                    break;

                case NativeMethods.PBT_APMPOWERSTATUSCHANGE:
                    UpdatePowerStatus();
                    UpdateBatteryInfo();
                    break;
            }
        }
        
        private void UpdateBatteryInfo()
        {
            double fullCharge = double.NaN;
            double remainingCharge = double.NaN;
            bool foundBaseBattery = false;

            Guid batteryClass = NativeMethods.GUID_DEVCLASS_BATTERY;
            // Requests present devices that expose the battery device-interface class; the finally
            // block destroys the list even if the loop throws.
            IntPtr hdev = NativeMethods.SetupDiGetClassDevs(
                ref batteryClass,
                null,
                IntPtr.Zero,
                NativeMethods.DIGCF_PRESENT | NativeMethods.DIGCF_DEVICEINTERFACE);
            try
            {
                // A failed list lookup throws Win32Exception carrying the last Win32 error, and
                // the finally still runs on the returned value.
                if (hdev == IntPtr.Zero || hdev == NativeMethods.INVALID_HANDLE_VALUE)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "SetupDiGetClassDevs");
                }

                var interfaceData = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
                interfaceData.cbSize = Marshal.SizeOf(typeof(NativeMethods.SP_DEVICE_INTERFACE_DATA));
                uint interfaceIndex = 0;
                // The index is post-incremented, so 0, 1, 2 and so on are passed; the loop ends
                // when enumeration returns false.
                while (NativeMethods.SetupDiEnumDeviceInterfaces(
                    hdev,
                    IntPtr.Zero,
                    ref batteryClass,
                    interfaceIndex++,
                    ref interfaceData))
                {
                    var devInfo = new NativeMethods.SP_DEVINFO_DATA();
                    devInfo.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVINFO_DATA));

                    var detailData = new NativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA();
                    // The conditional binds looser than +, so cbSize is 8 in a 64-bit process and
                    // 4 plus the character size in a 32-bit one, for example 6 with 2-byte
                    // characters.
                    detailData.cbSize = (uint)(IntPtr.Size == 8 ? 8 : 4 /*4+sizeof TCHAR*/ + Marshal.SystemDefaultCharSize);

                    uint detailSize = (uint)Marshal.SizeOf(detailData);
                    // Fills devInfo, which the property read needs, and DevicePath, which
                    // CreateFile needs.
                    if (NativeMethods.SetupDiGetDeviceInterfaceDetail(
                            hdev, ref interfaceData, ref detailData, detailSize, IntPtr.Zero, ref devInfo))
                    {
                        uint propertyType, requiredSize, uiNumber = 0;
                        uint uiNumberSize = sizeof(uint);
                        // Reads the device's UI number into a uint; only a successful read equal
                        // to BaseBatteryUiNumber goes on to open the device.
                        if (NativeMethods.SetupDiGetDeviceProperty(
                                hdev,
                                devInfo,
                                NativeMethods.DEVPKEY_Device_UINumber,
                                out propertyType,
                                out uiNumber,
                                uiNumberSize,
                                out requiredSize,
                                0) &&
                            uiNumber == BaseBatteryUiNumber)
                        {
                            // Opens the device for read and write so that GetBatteryInformation
                            // can send its battery IOCTLs through the handle.
                            IntPtr hBattery = NativeMethods.CreateFile(
                                detailData.DevicePath,
                                NativeMethods.FileAccess.GenericRead | NativeMethods.FileAccess.GenericWrite,
                                NativeMethods.FileShare.Read | NativeMethods.FileShare.Write,
                                IntPtr.Zero,
                                System.IO.FileMode.Open,
                                NativeMethods.FileAttributes.Normal,
                                IntPtr.Zero);
                            if (hBattery != IntPtr.Zero && hBattery != NativeMethods.INVALID_HANDLE_VALUE)
                            {
                                try
                                {
                                    uint tag, batteryFullCharge, batteryRemainingCharge;
                                    if (!GetBatteryInformation(hBattery, out tag, out batteryFullCharge, out batteryRemainingCharge))
                                    {
                                        // continue still runs the finally, so the handle is closed
                                        // before the next interface is tried.
                                        continue;
                                    }
                                    // With several matching devices, the last one read
                                    // successfully supplies the figures.
                                    if (uiNumber == BaseBatteryUiNumber)
                                    {
                                        remainingCharge = batteryRemainingCharge;
                                        fullCharge = batteryFullCharge;
                                        foundBaseBattery = true;
                                    }
                                }
                                finally
                                {
                                    NativeMethods.CloseHandle(hBattery);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                NativeMethods.SetupDiDestroyDeviceInfoList(hdev);
            }

            // Availability needs both a match and a positive full capacity, which also rules out
            // dividing by zero below; GetBatteryInformation leaves fullCharge at 0 when it skips
            // the status query.
            IsBaseAvailable = foundBaseBattery && fullCharge > 0;
            // Example: remaining 45000 and full 50000 give 0.9; a remaining value above full is
            // clamped to 1.
            BatteryPercent = IsBaseAvailable
                ? Math.Max(0, Math.Min(1, remainingCharge / fullCharge))
                : double.NaN;
            // The cast truncates, so a fraction of 0.899 gives 89.
            ChargeRemaining = IsBaseAvailable
                ? (ushort?)(BatteryPercent * 100)
                : null;

            // Counts thresholds at or above the charge regardless of their order: with thresholds
            // {20, 10, 5} and a charge of 8, 8 <= 20 and 8 <= 10 give 2. A null ChargeRemaining
            // makes every lifted comparison false, which gives 0.
            uint currentThreshold = 0;
            foreach (uint clientThreshold in thresholds)
            {
                if (ChargeRemaining <= clientThreshold)
                {
                    currentThreshold++;
                }
            }

            CurrentThreshold = currentThreshold;
        }

        /// <summary>
        /// If the call fails, the previous IsOnAcPower value is kept.
        /// </summary>
        private void UpdatePowerStatus()
        {
            NativeMethods.SYSTEM_POWER_STATUS status;
            if (!NativeMethods.GetSystemPowerStatus(out status))
            {
                int error = Marshal.GetLastWin32Error();
                return;
            }

            // Only the Online line status counts as AC; any other status reports false.
            IsOnAcPower = status.AcLineStatus == NativeMethods.ACLineStatus.Online;
        }

        /// <summary>
        /// Sends three DeviceIoControl queries to the opened device: its battery tag, then its
        /// static information, then its status. Returns false if any of them fails; all outputs
        /// start at 0 and are set together only after the status query.
        /// </summary>
        private bool GetBatteryInformation(IntPtr devHandle, out uint tag, out uint fullCharge, out uint remainingCharge)
        {
            tag = remainingCharge = fullCharge = 0;

            var queryInformation = new NativeMethods.BATTERY_QUERY_INFORMATION();
            uint bytesWritten = 0;
            // The zero held in bytesWritten serves as the four-byte input of the tag query; the
            // tag is written straight into queryInformation.BatteryTag, and both later queries
            // reuse it.
            if (!NativeMethods.DeviceIoControl(
                devHandle,
                NativeMethods.IOCTL_BATTERY_QUERY_TAG,
                ref bytesWritten,
                sizeof(uint),
                ref queryInformation.BatteryTag,
                sizeof(uint),
                out bytesWritten,
                IntPtr.Zero))
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // The unmanaged input and output buffers are freed in the finally block, including on
            // the early false returns.
            IntPtr pQueryInformation = Marshal.AllocHGlobal(Marshal.SizeOf<NativeMethods.BATTERY_QUERY_INFORMATION>());
            IntPtr pInformation = Marshal.AllocHGlobal(Marshal.SizeOf<NativeMethods.BATTERY_INFORMATION>());
            try
            {
                Marshal.StructureToPtr(queryInformation, pQueryInformation, false);
                if (!NativeMethods.DeviceIoControl(
                    devHandle,
                    NativeMethods.IOCTL_BATTERY_QUERY_INFORMATION,
                    pQueryInformation,
                    (uint)Marshal.SizeOf<NativeMethods.BATTERY_QUERY_INFORMATION>(),
                    pInformation,
                    (uint)Marshal.SizeOf<NativeMethods.BATTERY_INFORMATION>(),
                    out bytesWritten,
                    IntPtr.Zero))
                {
                    return false;
                }
                var information = Marshal.PtrToStructure<NativeMethods.BATTERY_INFORMATION>(pInformation);
                // The status is queried only when the top capability bit is set; otherwise the
                // method returns true with every output still 0, which UpdateBatteryInfo then
                // treats as unavailable.
                if ((information.capabilities & 0x80000000u) == 0x80000000u)
                {
                    IntPtr pWaitStatus = Marshal.AllocHGlobal(Marshal.SizeOf<NativeMethods.BATTERY_WAIT_STATUS>());
                    IntPtr pBatteryStatus = Marshal.AllocHGlobal(Marshal.SizeOf<NativeMethods.BATTERY_STATUS>());
                    try
                    {
                        var waitStatus = new NativeMethods.BATTERY_WAIT_STATUS();
                        // The status query identifies the battery by the tag obtained from the
                        // first query.
                        waitStatus.BatteryTag = queryInformation.BatteryTag;

                        Marshal.StructureToPtr(waitStatus, pWaitStatus, false);
                        if (!NativeMethods.DeviceIoControl(
                            devHandle,
                            NativeMethods.IOCTL_BATTERY_QUERY_STATUS,
                            pWaitStatus,
                            (uint)Marshal.SizeOf<NativeMethods.BATTERY_WAIT_STATUS>(),
                            pBatteryStatus,
                            (uint)Marshal.SizeOf<NativeMethods.BATTERY_STATUS>(),
                            out bytesWritten,
                            IntPtr.Zero))
                        {
                            return false;
                        }
                        var batteryStatus = Marshal.PtrToStructure<NativeMethods.BATTERY_STATUS>(pBatteryStatus);

                        tag = queryInformation.BatteryTag;
                        // Full capacity comes from the static information and remaining capacity
                        // from the status, and UpdateBatteryInfo divides the second by the first.
                        fullCharge = information.fullChargedCapacity;
                        remainingCharge = batteryStatus.capacity;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pWaitStatus);
                        Marshal.FreeHGlobal(pBatteryStatus);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pQueryInformation);
                Marshal.FreeHGlobal(pInformation);
            }
            return true;
        }
    }
}
