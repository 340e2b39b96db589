namespace SurfaceDTX.Model
{
    using System;

    /// <summary>
    /// Provides access to latch status, latch open/close functions
    /// and events indicating status has changed.
    /// </summary>
    public interface ILatch : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the latch is attached or detached.
        /// </summary>
        bool IsDevicePresent { get; }

        /// <summary>
        /// Indicates the Device present state has changed.
        /// </summary>
        event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        /// <summary>
        /// Indicates the Latch State has changed.
        /// </summary>
        event EventHandler<LatchChangedEventArgs> LatchChanged;

        /// <summary>
        /// Indicates the Detach state has changed.
        /// </summary>
        event EventHandler<DetachStateChangedEventArgs> DetachStateChanged;

        /// <summary>
        /// Indicates that able to subscribe to Latch and Battery change events.
        /// </summary>
        event EventHandler CanSubscribeToLatchChanged;

        /// <summary>
        /// Start the Latch service. This should be called during initalization.
        /// </summary>
        void Start();

        /// <summary>
        /// Checks the status of the Latch
        /// </summary>
        LatchStatusType LatchStatus { get; }

        /// <summary>
        /// Open the latch. The after the cancelAfterMs the Latch is re-closed.
        /// </summary>
        /// <param name="cancelAfterMs">Milliseconds to wait before Closing the valve.
        ///  Use '0' to leave open until explicitly closed.</param>
        void OpenLatch(uint cancelAfterMs);

        /// <summary>
        /// Request the current state of the detach button 
        /// </summary>
        void RequestDetachButtonPress();

        /// <summary>
        /// To cancel a previous request, to detect the next transition from a not pressed to pressed state.
        /// this will be the next point at which the transition from not pressed to pressed will be detected.
        /// </summary>
        void CancelDetachButtonPress();

        /// <summary>
        /// Request the DetachButton press
        /// </summary>
        void RequestDetachStateChangeEvent();
    }
}
