// Stand-in for Windows.Devices.Custom: a CustomDevice is an open handle on a DeviceStandIn that DeviceRegistry holds;
// SendIOControlAsync hands the call to that device.
using System;
using Windows.Foundation;
using Windows.Storage.Streams;
using WinRT.Devices;

namespace Windows.Devices.Custom
{
    public enum IOControlAccessMode
    {
        Any = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }

    public enum IOControlBufferingMethod
    {
        Buffered = 0,
        DirectInput = 1,
        DirectOutput = 2,
        Neither = 3
    }

    public enum DeviceAccessMode
    {
        Read = 0,
        Write = 1,
        ReadWrite = 2
    }

    public enum DeviceSharingMode
    {
        Shared = 0,
        Exclusive = 1
    }

    public sealed class IOControlCode
    {
        public IOControlCode(ushort deviceType, ushort function, IOControlAccessMode accessMode, IOControlBufferingMethod bufferingMethod)
        {
            // The CTL_CODE layout: device type, access, function, buffering method.
            ControlCode = ((uint)deviceType << 16) | ((uint)accessMode << 14) | ((uint)function << 2) | (uint)bufferingMethod;
        }

        public uint ControlCode { get; }
    }

    public sealed class CustomDevice
    {
        private readonly DeviceStandIn m_device;

        private CustomDevice(DeviceStandIn device)
        {
            m_device = device;
        }

        public static string GetDeviceSelector(Guid classGuid) => "System.Devices.InterfaceClassGuid:=\"" + classGuid.ToString("B") + "\"";

        /// <summary>
        /// Completes with null when no plugged device has this id.
        /// </summary>
        public static IAsyncOperation<CustomDevice> FromIdAsync(string deviceId, DeviceAccessMode desiredAccess, DeviceSharingMode sharingMode)
        {
            var operation = new AsyncOperation<CustomDevice>();
            // This stub ignores desiredAccess and sharingMode; Windows opens the device with that
            // access and sharing.
            DeviceStandIn device = DeviceRegistry.Find(deviceId);
            operation.Source.SetResult(device == null ? null : new CustomDevice(device));
            return operation;
        }

        public IAsyncOperation<uint> SendIOControlAsync(IOControlCode ioControlCode, IBuffer inputBuffer, IBuffer outputBuffer)
        {
            var operation = new AsyncOperation<uint>();
            byte[] input = null;
            if (inputBuffer != null)
            {
                input = new byte[inputBuffer.Length];
                DataReader.FromBuffer(inputBuffer).ReadBytes(input);
            }
            // Any output buffer that is not this stub's Buffer fails the cast here, whereas
            // Windows accepts any IBuffer.
            m_device.Call(ioControlCode.ControlCode, input, (Windows.Storage.Streams.Buffer)outputBuffer, operation.Source);
            return operation;
        }
    }
}
