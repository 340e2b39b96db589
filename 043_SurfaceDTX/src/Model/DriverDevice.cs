using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Custom;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using System.Runtime.InteropServices;
using Windows.Storage.Streams;


namespace SurfaceDTX.Model
{
    /// <summary>
    /// This class represents a proxy for physical device(s) with a given interface GUID. 
    /// This class should not be directly exposed as public from the assembly.
    /// </summary> 
    internal partial class DriverDevice : IDisposable
    {
        /// <summary>
        /// Not referenced by any shown code.
        /// </summary>
        private const int g_deviceWaitTime = 2000;
        private string m_deviceId;  /// The physical device id
        private DeviceWatcher m_deviceWatcher;  /// Used to detect physical device add/remove events
        private List<DeviceInformation> m_currentDeviceList;    /// Used to keep track of the current physical device ID and the physical devices connected to the computer

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="interfaceId">The interface ID for which physical devices should be attached to the computer.</param>
        public DriverDevice(Guid interfaceId)
        {
            // Holds every matching interface the watcher has reported, including ones not opened,
            // so a replacement can be picked when the one in use is removed.
            m_currentDeviceList = new List<DeviceInformation>();
            string deviceSelector = CustomDevice.GetDeviceSelector(interfaceId);    /// Get the custom device selector from the reporting interface GUID.
            // The instance id property is requested so each reported DeviceInformation carries it;
            // the add and remove handlers match entries by Id.
            m_deviceWatcher = DeviceInformation.CreateWatcher(deviceSelector, new string[] { "System.Devices.DeviceInstanceId" });    /// Create a device watcher instance that reports the device instance ID property.
            // Handlers are attached here so they are in place before Start is called; Updated
            // notifications are not handled.
            m_deviceWatcher.Added += DeviceWatcherAdded;
            m_deviceWatcher.Removed += DeviceWatcherRemoved;
            m_deviceWatcher.Stopped += DeviceWatcherStopped;
            // Note: The watcher cannot be started here because it produces an unrecoverable exception with our driver if the device watcher is started without the device present.
        }

        /// <summary>
        /// Start the device watcher to discover when devices connect and disconnect from the computer.
        /// This function needs to be separate from the constructor to be able to handle exceptions if the device watcher is started without the device present.
        /// </summary>
        public void Start()
        {
            // Until this runs, no device is opened and every call that needs the device throws
            // InvalidOperationException.
            m_deviceWatcher.Start();
        }

        /// <summary>
        /// Perform a synchronous IO control code call with a given output structure.
        /// Throws an exception if the call fails or if the device is disconnected.
        /// </summary>
        /// <typeparam name="O">The Output Structure type.</typeparam>
        /// <param name="ioctl">The IO control code ID.</param>
        /// <returns>Output structure from call</returns>
        public O OutputFunctionCall<O>(IOControlCode ioctl) where O : struct
        {
            // The capacity is the marshalled size of O; the driver's reply is then read back as
            // outputBuf.Length bytes.
            IBuffer outputBuf = new Windows.Storage.Streams.Buffer((uint)Marshal.SizeOf<O>());   /// Create an empty buffer with the output structure size.
            // Wait blocks the calling thread until the driver completes the request, and failures
            // arrive wrapped in an AggregateException. Callers therefore look at InnerException.
            FunctionCall(ioctl, null, outputBuf).AsTask().Wait();   /// Perform a function call with no input, and wait for it
            byte[] output = new byte[outputBuf.Length];   /// Go back to getting device data as bytes.
            var reader = DataReader.FromBuffer(outputBuf);
            reader.ReadBytes(output);
            // Pinned so the address stays fixed while PtrToStructure copies out of the array.
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            try
            {
                return (O)Marshal.PtrToStructure(outputHandle.AddrOfPinnedObject(), typeof(O)); /// Copy the bytes to memory in a blittable structure and return the structure.
            }
            finally
            {
                // Freed in finally so the pin is released even if marshalling throws.
                outputHandle.Free();
            }
        }

        /// <summary>
        /// Perform a synchronous IO control code call with a given input structure.
        /// Throws an exception if the call fails or if the device is disconnected.
        /// </summary>
        /// <typeparam name="I">Input structure type</typeparam>
        /// <param name="ioctl">The IO control code ID</param>
        /// <param name="inputs">The input structure</param>
        public void InputFunctionCall<I>(IOControlCode ioctl, I inputs) where I : struct
        {
            // This is the marshalled size, not the managed size: a Pack = 1 struct of a 4-byte
            // enum and a UInt32 gives 8 bytes.
            int inputSize = Marshal.SizeOf(typeof(I));   /// Get the size of the input structure and allocate a block that large in memory.
            var inputMemory = Marshal.AllocHGlobal(inputSize);
            // false because the block was just allocated and holds no previous structure to
            // release.
            Marshal.StructureToPtr(inputs, inputMemory, false);/// Copy the structure to unmanaged memory and get a byte array of it so it can be sent over to the driver.
            byte[] inputBytes = new byte[inputSize];
            Marshal.Copy(inputMemory, inputBytes, 0, inputSize);
            // The unmanaged block can be freed here because its bytes are already copied into
            // inputBytes.
            Marshal.FreeHGlobal(inputMemory);
            var data = new DataWriter();
            data.WriteBytes(inputBytes);
            // DetachBuffer hands the written bytes out as an IBuffer and leaves the writer empty.
            var inputBuffer = data.DetachBuffer();
            FunctionCall(ioctl, inputBuffer, null).AsTask().Wait(); /// Perform a function call with no output, and wait for it
        }

        /// <summary>
        /// Perform a synchronous IO control code call with a given input structure and a given output structure.
        /// Throws an exception if the call fails or if the device is disconnected.
        /// </summary>
        /// <typeparam name="O">The Output Structure type.</typeparam>
        /// <param name="ioctl">The IO control code ID.</param>
        /// <param name="inputs">Input structure</param>
        /// <returns>Output structure from call</returns>
        public O FunctionCall<O, I>(IOControlCode ioctl, I inputs) where I : struct where O : struct
        {
            int inputSize = Marshal.SizeOf(typeof(I));   /// Get the size of the input structure and allocate a block that large in memory.
            var inputMemory = Marshal.AllocHGlobal(inputSize);
            Marshal.StructureToPtr(inputs, inputMemory, false);/// Copy the structure to unmanaged memory and get a byte array of it so it can be sent over to the driver.
            byte[] inputBytes = new byte[inputSize];
            Marshal.Copy(inputMemory, inputBytes, 0, inputSize);
            Marshal.FreeHGlobal(inputMemory);
            var data = new DataWriter();
            data.WriteBytes(inputBytes);
            var inputBuffer = data.DetachBuffer();
            IBuffer outputBuf = new Windows.Storage.Streams.Buffer((uint)Marshal.SizeOf<O>());   /// Create an empty buffer with the output structure size.
            FunctionCall(ioctl, inputBuffer, outputBuf).AsTask().Wait();   /// Perform a function call with input and output, and wait for it
            byte[] output = new byte[outputBuf.Length];   /// Go back to getting device data as bytes.
            var reader = DataReader.FromBuffer(outputBuf);
            reader.ReadBytes(output);
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            try
            {
                return (O)Marshal.PtrToStructure(outputHandle.AddrOfPinnedObject(), typeof(O));  /// Copy the bytes to memory in a blittable structure and return the structure.
            }
            finally
            {
                outputHandle.Free();
            }
        }

        /// <summary>
        /// Perform a synchronous IO control code call, and wait for it to complete. Throws an exception if the call fails or if the device is disconnected.
        /// </summary>
        /// <param name="ioctl">The IO control code ID</param>
        public void VoidFunctionCall(IOControlCode ioctl)
        {
            // No buffers go either way, so only success or failure reaches the caller.
            FunctionCall(ioctl, null, null).AsTask().Wait();
        }

        /// <summary>
        ///  Perform a complex function call.  Throws an exception if the call fails or if the device is disconnected. Returns an IAsyncOperation to allow passthrough of asynchronicity.
        /// </summary>
        /// <param name="ioctl">IO control code</param>
        /// <param name="inputBuffer">Input buffer, or null if none is needed.</param>
        /// <param name="outputBuffer">Output buffer, or null if none is needed.</param>
        /// <returns>Async operation</returns>
        private IAsyncOperation<UInt32> FunctionCall(IOControlCode ioctl, IBuffer inputBuffer, IBuffer outputBuffer)
        {
            // Device is null before the first device opens, and again after the device in use is
            // removed with no other candidate left.
            if (Device == null)
            {
                throw new InvalidOperationException("Before making this call, the caller needs to wait for IsDevicePresentChanged event.");
            }

            // The operation is returned unawaited; it completes only when the driver completes the
            // request.
            return Device.SendIOControlAsync(ioctl, inputBuffer, outputBuffer);
        }

        /// <summary>
        /// Wait for driver event.  Throws an exception if the call fails or if the device is disconnected.  Returns an IAsyncOperation to allow passthrough of asynchronicity.
        /// </summary>
        /// <param name="ioctl">IO control code</param>
        /// <returns>Async operation</returns>
        public IAsyncOperation<UInt32> EventWait(IOControlCode ioctl)
        {
            return EventWait(ioctl, null);
        }

        /// <summary>
        /// Wait for driver event.  Throws an exception if the call fails or if the device is disconnected.  Returns an IAsyncOperation to allow passthrough of asynchronicity.
        /// </summary>
        /// <param name="ioctl">IO control code</param>
        /// <param name="outputBuffer">Output buffer, or null if none is needed.</param>
        /// <returns>Async operation</returns>
        public IAsyncOperation<UInt32> EventWait(IOControlCode ioctl, IBuffer outputBuffer)
        {
            if (Device == null)
            {
                throw new InvalidOperationException("Before making this call, the caller needs to wait for IsDevicePresentChanged event.");
            }

            // Output only; for event codes this completes when the driver signals. Cancelling the
            // returned operation is how DriverEvent ends a pending wait.
            return Device.SendIOControlAsync(ioctl, null, outputBuffer);
        }


        /// <summary>
        /// Handle driver device arrival
        /// </summary>
        /// <param name="sender">The device watcher object sending the event.</param>
        /// <param name="args">Information about the device that was found.</param>
        /// Note: This must be async void to be an event handler.
        private async void DeviceWatcherAdded(DeviceWatcher sender, DeviceInformation args)
        {
            // Only one device is opened at a time; later arrivals are kept as fallback candidates.
            if (Device != null)     /// If we already have a device selected, update the current device list and exit
            {
                m_currentDeviceList.Add(args);
                return;
            }
            // Shared mode lets other handles to the same interface stay open alongside this one.
            CustomDevice device;
            try
            {
                device = await CustomDevice.FromIdAsync(args.Id, DeviceAccessMode.ReadWrite, DeviceSharingMode.Shared);  /// Choose the first device as a candidate
            }
            catch (Exception)
            {
                return;
            }
            if (Device != null)
            {
                m_currentDeviceList.Add(args);
                return;
            }
            // Recorded together with Device so the removal handler can tell whether the removed
            // interface is the one in use.
            m_deviceId = args.Id;   /// Save this deviceId so we know which one we have picked to use.
            Device = device;    /// Set the device property so it fires the property update event.
            // The entry is added only after Device is assigned.
            m_currentDeviceList.Add(args);  /// Add the device to the current device count
        }

        /// <summary>
        /// Handle driver device removal.
        /// </summary>
        /// <param name="sender">The device watcher object sending the event.</param>
        /// <param name="args">Information about the device that was removed.</param>
        /// Note: This must be async void to be an event handler.
        private async void DeviceWatcherRemoved(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // The break right after Remove stops the foreach from continuing over the modified
            // list.
            foreach (var device in m_currentDeviceList)
            {
                if (device.Id == args.Id)
                {
                    m_currentDeviceList.Remove(device);
                    break;
                }
            }

            if (Device != null && m_deviceId == args.Id)   // Only do work if we removed the device that's currently in use.
            {
                // Present false is published before any replacement opens, so subscribers see a
                // disconnect and then a separate connect.
                Device = null;
                m_deviceId = null;

                if (m_currentDeviceList.Count != 0)    // Only attempt to open a new candidate if there is one.
                {
                    // The earliest-added entry that is still present becomes the replacement.
                    string candidateId = m_currentDeviceList[0].Id;
                    CustomDevice device;
                    try
                    {
                        device = await CustomDevice.FromIdAsync(candidateId, DeviceAccessMode.ReadWrite, DeviceSharingMode.Shared);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    if (Device == null)
                    {
                        m_deviceId = candidateId;
                        Device = device;
                    }
                }
            }
        }

        /// <summary>
        /// The current device handle if the device is plugged in, or null if nothing is plugged in.
        /// </summary>
        private CustomDevice Device
        {
            get => m_device;
            set
            {
                // References are compared, so assigning the same device again raises nothing.
                if (m_device != value)
                {
                    m_device = value;
                    // IsDevicePresent is read after the assignment, so it reports the new value.
                    IsDevicePresentChanged?.Invoke(this, new DevicePresentChangedEventArgs { Present = IsDevicePresent });
                }
            }
        }
        private CustomDevice m_device;

        /// <summary>
        /// Returns true if the device is present, or false if the device has disconnected
        /// </summary>
        public bool IsDevicePresent => Device != null;

        /// <summary>
        /// Event that publishes when the device connects or disconnects.
        /// </summary>
        public event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        //
        // IDisposable implementation
        //
        ~DriverDevice()
        {
            // The finalizer path only stops the watcher.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Stop runs on both the Dispose and the finalizer path, only while the watcher runs.
            if (m_deviceWatcher != null &&
                (m_deviceWatcher.Status == DeviceWatcherStatus.Started || m_deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted))
            {
               m_deviceWatcher.Stop();
            }

            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        private void ReleaseManagedResources()
        {
        }
    }
}
