using System;
using System.Linq;
using Windows.Devices.Custom;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SurfaceDTX.Model
{
    /// <summary>
    /// Private implementation of the ILatch interface, basically the call point to the driver.
    /// </summary>
    internal class DriverLatch : ILatch, IDisposable
    {
        /// <summary>
        /// The five codes use function numbers base + 0 to base + 4: status, command, latch
        /// changed, detach changed and detach state.
        /// </summary>
        private const ushort g_functionBase = 0x810;      // 2064 - Base function code of the latch IO control codes.
        private const ushort g_deviceType = 32768;       // 0x8000 - Used for CTL_CODE macro in driver - Defines the device type, must match driver code.
        private const int E_NODEVICE = unchecked((int)0x80070001);   // Result reported when the device has just disconnected.

        // Latch IO Controls
        private static readonly Guid g_latchInterfaceId = new Guid("f49e75f6-f869-4346-9eb8-ded248275916"); // Taken from DeviceControl.cpp in the driver.
        /// <summary>
        /// Each code must equal the driver's CTL_CODE for the same device type, function, access
        /// and buffering. Only the command code is write access.
        /// </summary>
        private static readonly IOControlCode g_latchCommandIoctl = new IOControlCode(g_deviceType, (ushort)(g_functionBase + 1), IOControlAccessMode.Write, IOControlBufferingMethod.Buffered);
        private static readonly IOControlCode g_latchChangedIoctl = new IOControlCode(g_deviceType, (ushort)(g_functionBase + 2), IOControlAccessMode.Read, IOControlBufferingMethod.Buffered);
        private static readonly IOControlCode g_latchStatusIoctl = new IOControlCode(g_deviceType, g_functionBase + 0, IOControlAccessMode.Read, IOControlBufferingMethod.Buffered);
        private static readonly IOControlCode g_detachChangedIoctl = new IOControlCode(g_deviceType, (ushort)(g_functionBase + 3), IOControlAccessMode.Read, IOControlBufferingMethod.Buffered);
        private static readonly IOControlCode g_detachStateIoctl = new IOControlCode(g_deviceType, (ushort)(g_functionBase + 4), IOControlAccessMode.Read, IOControlBufferingMethod.Buffered);

        //
        // Member data
        //
        private DriverDevice m_sidUmDevice;
        /// <summary>
        /// The event loops here start only when LatchChanged or DetachStateChanged gets its first
        /// subscriber.
        /// </summary>
        private DriverEvent<LatchStatusOutArgs> m_latchChangedEvent;
        private EventHandler<LatchChangedEventArgs> m_latchChanged;
        private DriverEvent<DetachStateChangedOutArgs> m_detachStateChangedEvent;
        private EventHandler<DetachStateChangedEventArgs> m_detachStateChanged;

        //
        // Struct Definitions  - These must match the struct definitions in the driver, and keep the converter methods below up to date.
        // If these two are out of sync, it is expected that the driver will crash, so great care must be taken.
        //

        /// Represents possible commands that could be sent to a device driver over the IO control code when manipulating the latch status.
        private enum LatchCommandType : int
        {
            /// <summary>
            /// The numeric values must match the driver: Invalid 0, Open 1, Close_DEPRECATED 2,
            /// ButtonPress 3, Cancel 4. Close_DEPRECATED keeps the later values from shifting.
            /// </summary>
            Invalid = 0,
            Open,
            Close_DEPRECATED,
            ButtonPress,
            Cancel,
            MaximumValue
        }

        /// <summary>
        /// The structure sent with an input buffer when sending a latch command to an IO control code.  This structure should not be public from the overlying assembly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LatchCommandInArgs
        {
            /// <summary>
            /// With Pack = 1, a 4-byte int enum followed by a UInt32 gives an 8-byte input buffer
            /// with no padding.
            /// </summary>
            public LatchCommandType LatchCommand;   /// Which outward facing latch function is being called.
            /// <summary>
            /// Left at 0 by the button-press and cancel commands, which do not set it.
            /// </summary>
            public UInt32 TimeoutMs;     /// The custom timeout for latch operations
        }

        /// <summary>
        /// The structure sent when requesting latch status from an IO control code.  This structure should not be public from the overlying assembly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LatchStatusOutArgs
        {
            public LatchStatusType LatchStatus;  /// The general latch status, what @ref LatchStatus will return.
            public LatchStatusType LeftStatus; /// The left latch status.  NOTE: IS ONLY SET ON RELATED EVENTS, not on IOCTL_LATCH_STATUS.
            public LatchStatusType RightStatus; /// The right latch status.  NOTE: IS ONLY SET ON RELATED EVENTS, not on IOCTL_LATCH_STATUS.
        }

        /// <summary>
        /// The structure sent when requesting detach state from an IO control code.  This structure should not be public from the overlying assembly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DetachStateChangedOutArgs
        {
            public DetachStateType NewState { get; set; }    /// The state. We want to know in the event if the underlying driver lost the state.
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DriverLatch()
        {
            // The watcher is created but not started; Start must be called before any device
            // opens.
            m_sidUmDevice = new DriverDevice(g_latchInterfaceId);
            m_sidUmDevice.IsDevicePresentChanged += DriverDevicePresentChanged;
            // Creating these does not contact the driver; collection begins only on the first
            // subscription.
            m_latchChangedEvent = new DriverEvent<LatchStatusOutArgs>(m_sidUmDevice, g_latchChangedIoctl);
            m_detachStateChangedEvent = new DriverEvent<DetachStateChangedOutArgs>(m_sidUmDevice, g_detachChangedIoctl);
            // Each pass of the detach-state loop raises CanSubscribeToLatchChanged once its
            // request is pending with the driver.
            m_detachStateChangedEvent.EventSent += DetachStateChangedEventSent;
        }

        private void DetachStateChangedEventSent(object sender, EventArgs e)
        {
            // Raised on the DriverEvent loop thread, not on the caller's thread.
            CanSubscribeToLatchChanged?.Invoke(this, null);
        }
        
        public void Start()
        {
            m_sidUmDevice.Start();
        }

        private void DriverDevicePresentChanged(object sender, DevicePresentChangedEventArgs e)
        {
            // The same event args are passed on, with this latch as the sender.
            IsDevicePresentChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Event that publishes when the latch device connects or disconnects.
        /// </summary>
        public event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        /// <summary>
        /// Returns true if the latch device is present, or false if the device has disconnected
        /// </summary>
        public bool IsDevicePresent
        {
            get
            {
                return m_sidUmDevice.IsDevicePresent;
            }
        }

        /// <summary>
        /// A user-requested command to open the Latch
        /// </summary>
        /// <param name="cancelAfterMs">If Non-Zero, attempt the operation for cancelAfterMs and then cease operation.  
        /// If the operation completes, issue a standard Open Event, else send the specific Unlocked event.</param>
        public void OpenLatch(uint cancelAfterMs)
        {
            // A cancelAfterMs of 0 is passed through unchanged as TimeoutMs.
            LatchCommandInArgs input = new LatchCommandInArgs { LatchCommand = LatchCommandType.Open, TimeoutMs = cancelAfterMs };
            try
            {
                // Blocks until the driver completes the command. Only the device-gone result is
                // swallowed; any other failure propagates.
                m_sidUmDevice.InputFunctionCall(g_latchCommandIoctl, input);
            }
            catch (AggregateException e) when (e.InnerException?.HResult == E_NODEVICE)
            // The device just disconnected, so just keep going.
            {
            }
            catch (Exception e) when (e.HResult == E_NODEVICE)
            // The device just disconnected, so just keep going.
            {
            }
        }

      /// <summary>
        /// Detach Button is Pressed
        /// If the latch is closed and locked, will cause:
        ///      - If the device is armed to detach upon button-press, it will proceed with detach (and the latch dismount state change)
        ///      - Otherwise, the latch state will change without an actual dismount.
        /// </summary>
        public void RequestDetachButtonPress()
        {
            LatchCommandInArgs input = new LatchCommandInArgs { LatchCommand = LatchCommandType.ButtonPress };
            // Unlike OpenLatch, a disconnect here is not swallowed and reaches the caller.
            m_sidUmDevice.InputFunctionCall(g_latchCommandIoctl, input);       //Convert this call to IOCTL_LATCH_COMMAND with the button press input, wait for completion
        }


      /// <summary>
      /// Cancel any pending operations and immediately end any current commands
      /// Ignored if no operation is currently in progress
      /// </summary>
        public void CancelDetachButtonPress()
        {
            LatchCommandInArgs input = new LatchCommandInArgs { LatchCommand = LatchCommandType.Cancel };
            m_sidUmDevice.InputFunctionCall(g_latchCommandIoctl, input);       //Convert this call to IOCTL_LATCH_COMMAND with the cancel input, wait for completion
        }

        /// <summary>
        /// Priority list to go from singular latch status to total latch status.
        /// </summary>
        private static readonly List<LatchStatusType> g_latchStatusPriorityList = new List<LatchStatusType>() {
                LatchStatusType.Reserved,
                LatchStatusType.LatchStatusReserved,
                LatchStatusType.LatchStatusInvalid,
                LatchStatusType.LatchStatusMismatched,
                LatchStatusType.MaximumValue,
                LatchStatusType.LatchStatusNotPresent,
                LatchStatusType.LatchStatusOpened,
                LatchStatusType.LatchStatusClosed,
                LatchStatusType.LatchStatusFailedToRemainUnlocked,
                LatchStatusType.LatchStatusFailedToLock,
                LatchStatusType.LatchStatusFailedToUnlock
                };

        /// <summary>
        /// Return a latch-status priority.  Higher numbers represent lower priorities in the system.
        /// </summary>
        /// <param name="status">The latch status to return priority for.</param>
        /// <returns>Priority of the input status from 0 (top priority) to the size of the priority list (lowest priority), or -1 if the status is not listed.</returns>
        private static int PriorityOf(LatchStatusType status)
        {
            // A larger index means lower priority, and a status not in the list gives -1.
            return g_latchStatusPriorityList.IndexOf(status);
        }

        private static LatchStatusType LatchStatusOutArgsToLatchStatusType(LatchStatusOutArgs latchStatusOutArgs)
        {
            // The side with the larger index wins, and the right side wins a tie. Left Opened (6)
            // and right Closed (7) yields Closed. A status not in the list (-1) never wins over a
            // listed one.
            if (latchStatusOutArgs.LatchStatus == LatchStatusType.LatchStatusMismatched)
            {
                // Report the less priority of the two status.
                return PriorityOf(latchStatusOutArgs.LeftStatus) <= PriorityOf(latchStatusOutArgs.RightStatus) ? latchStatusOutArgs.RightStatus : latchStatusOutArgs.LeftStatus;
            }
            return latchStatusOutArgs.LatchStatus;
        }

        /// <summary>
        /// The current latch status of the device, if it is available.
        /// Default operation can throw an exception if the device is not present.
        /// </summary>
        public LatchStatusType LatchStatus
        {
            // Each read issues a blocking status request. It throws when no device is present.
            get => LatchStatusOutArgsToLatchStatusType(m_sidUmDevice.OutputFunctionCall<LatchStatusOutArgs>(g_latchStatusIoctl));
        }

        /// <summary>
        /// Event that signals when the latch device or the arm state change.
        /// Default operation can throw an exception if the device is not present.
        /// Similar to LatchStatus, but it publishes when there is a change.
        /// </summary>
        public event EventHandler<LatchChangedEventArgs> LatchChanged
        {
            add
            {
                if (m_latchChanged == null)
                {
                    // If nobody was subscribed to this event and somebody has just subscribed, then set up collection.
                    m_latchChanged += value;
                    // The first subscriber here is also the first on the driver event, which
                    // starts its loop.
                    m_latchChangedEvent.Event += LatchChangedEvent; // Start collection
                }
                else
                {
                    lock (m_latchChanged)
                    {
                        // If somebody is already subscribed, then just register the new event, and let the current stream of events flow to the new subscriber.
                        m_latchChanged += value;
                    }
                }
            }

            remove
            {
                if (m_latchChanged == null)
                {
                    return;   // Can't do anything, so just leave now.
                }

                lock (m_latchChanged)
                {
                    m_latchChanged -= value;
                    // Removing the last subscriber here cancels and joins the driver event loop on
                    // this thread.
                    if (m_latchChanged == null && m_latchChangedEvent != null)
                    {
                        // Stop the collection of events to the driver, synchronously.
                        m_latchChangedEvent.Event -= LatchChangedEvent; // Stop collection
                    }
                }
            }
         }

        private void LatchChangedEvent(object sender, LatchStatusOutArgs e)
        {
            // Forward the driver event to an overlying event, but do the type conversion so the extended C# event can be used.
            m_latchChanged?.Invoke(this, new LatchChangedEventArgs { LatchStatus = LatchStatusOutArgsToLatchStatusType(e), IsSilent = false });
        }

        private void LatchChangedUnsubscribeAll()
        {
            if (m_latchChanged != null)
            {
                lock (m_latchChanged)
                {
                    var invocationList = m_latchChanged.GetInvocationList();
                    for (int i = invocationList.Length - 1; i >= 0; i--)
                    {
                        // Goes through the LatchChanged accessor so the last removal also stops
                        // collection.
                        LatchChanged -= (EventHandler<LatchChangedEventArgs>)invocationList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the detach state of the device.  Will be delivered via the DetachStateChanged event.
        /// </summary>
        public void RequestDetachStateChangeEvent()
        {
            // Nothing is returned here. Per its summary, the state arrives as a DetachStateChanged
            // event, so only current subscribers receive it.
            m_sidUmDevice.VoidFunctionCall(g_detachStateIoctl);
        }

        /// <summary>
        /// Signals that DetachStateChanged can be Subscribed. 
        /// </summary>
        public event EventHandler CanSubscribeToLatchChanged;

        /// <summary>
        /// Event that signals when the latch device is going to detach or restart attaching
        /// If detach is completing, the device handle needs to be closed.
        /// If detach has been cancelled using RequestRecoverSurface(), the device handle needs to be reacquired.
        /// 
        /// LatchChanged(DetachEnded) comes after this event, so just do the close or re-open here.
        /// </summary>
        public event EventHandler<DetachStateChangedEventArgs> DetachStateChanged
        {
            add
            {
                if (m_detachStateChanged == null)
                {
                    // If nobody was subscribed to this event and somebody has just subscribed, then set up collection.
                    m_detachStateChanged += value;
                    // The first subscriber starts the detach loop, which in turn begins raising
                    // CanSubscribeToLatchChanged.
                    m_detachStateChangedEvent.Event += DetachStateChangedEvent; // Start collection
                }
                else
                {
                    lock (m_detachStateChanged)
                    {
                        // If somebody is already subscribed, then just register the new event, and let the current stream of events flow to the new subscriber.
                        m_detachStateChanged += value;
                    }
                }
            }

            remove
            {
                if (m_detachStateChanged == null)
                {
                    return;   // Can't do anything, so just leave now.
                }

                lock (m_detachStateChanged)
                {
                    m_detachStateChanged -= value;
                    // Removing the last subscriber stops the detach loop synchronously.
                    if (m_detachStateChanged == null && m_detachStateChangedEvent != null)
                    {
                        // Stop the collection of events to the driver, synchronously.
                        m_detachStateChangedEvent.Event -= DetachStateChangedEvent; // Stop collection
                    }
                }
            }
        }

        private void DetachStateChangedUnsubscribeAll()
        {
            if (m_detachStateChanged != null)
            {
                lock (m_detachStateChanged)
                {
                    var invocationList = m_detachStateChanged.GetInvocationList();
                    for (int i = invocationList.Length - 1; i >= 0; i--)
                    {
                        // Goes through the DetachStateChanged accessor so the last removal stops
                        // the detach loop.
                        DetachStateChanged -= (EventHandler<DetachStateChangedEventArgs>)invocationList[i];
                    }
                }
            }
        }

        private void DetachStateChangedEvent(object sender, DetachStateChangedOutArgs e)
        {
            // Forward the driver event to an overlying event, but do the type conversion so the extended C# event can be used.
            m_detachStateChanged?.Invoke(this, new DetachStateChangedEventArgs { DetachState = e.NewState });
        }

        //
        // IDisposable support //
        //
        ~DriverLatch()
        {
            // The finalizer releases nothing; subscriptions and the device are released only by
            // Dispose.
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
            // The loops are cancelled and joined first, while the device is still open, so no loop
            // is left waiting on a disposed device.
            LatchChangedUnsubscribeAll();

            DetachStateChangedUnsubscribeAll();

            if (m_sidUmDevice != null)
            {
                m_sidUmDevice.IsDevicePresentChanged -= DriverDevicePresentChanged;
                // Disposing the device also stops its watcher.
                m_sidUmDevice.Dispose();
                m_sidUmDevice = null;
            }

            // unsubscribe the click events, make sure to do this after the details are unsubscribed so that callers do not need to remember to unsubscribe first.
            if (m_detachStateChangedEvent != null)
            {
                m_detachStateChangedEvent.EventSent -= DetachStateChangedEventSent;
            }
        }
    }
}
