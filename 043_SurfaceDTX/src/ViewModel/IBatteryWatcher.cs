namespace SurfaceDTX.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Windows.Interop;

    /// <summary>
    /// The battery watcher's settings changed implementation
    /// </summary>
    public interface IBatteryWatcher : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets available status of the battery watcher
        /// </summary>
        bool IsBaseAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is on ac power.
        /// </summary>
        /// <value><c>true</c> if this instance is on ac power; otherwise, <c>false</c>.</value>
        bool IsOnAcPower { get; }

        /// <summary>
        /// Gets charge remaining percentage
        /// </summary>
        ushort? ChargeRemaining { get; }
        
        /// <summary>
        /// Gets the threshold for the high priority alert
        /// </summary>
        uint CurrentThreshold { get; }

        /// <summary>
        /// Registers for notification of settings changed
        /// </summary>
        /// <param name="source">Window's handle source</param>
        void Start(HwndSource source);

        /// <summary>
        /// Unregisters for notification of settings changed.
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// Indicates which visual state to display
    /// </summary>
    public enum SurfaceDTXVisualState
    {
        /// <summary>
        /// Only show the system tray icon state.
        /// </summary>
        Tray,

        /// <summary>
        /// Render as sliding in or out of the screen's viewport. Typically handled in dedicated animation.
        /// </summary>
        SlidingOut,

        /// <summary>
        /// Render as an notification-area icon in the bottom right corner of the screen's viewport.
        /// </summary>
        NotificationAttached,

        /// <summary>
        /// Render as an notification-area icon with the process list. Typically shown for long-running detach requests.
        /// </summary>
        DetachProcessList,

        /// <summary>
        /// Let the user know this device is ready to detach.
        /// </summary>
        NotificationReadyToDetach,

        /// <summary>
        /// Let the user know this device has a pending detach that needs their acknowledgement
        /// </summary>
        NotificationDetachTimeout,

        /// <summary>
        /// Load battery low alert
        /// </summary>
        BatteryLow,
        
        /// <summary>
        /// Critical threshold has been met or exceeded
        /// </summary>
        BatteryCritical,
        
        /// <summary>
        /// Critical threshold has been met or exceeded, close applications
        /// </summary>
        BatteryCriticalClose,
        
        /// <summary>
        /// Critical threshold has been met or exceeded, sleep as a last resort
        /// </summary>
        BatteryCriticalTerminate,

        /// <summary>
        /// Let the user know the latch did not open within the designated time frame.
        /// </summary>
        NotificationFailedUnlatch,

        /// <summary>
        /// Let the user know the latch did not close within the designated time frame.
        /// </summary>
        NotificationFailedLatch,

        /// <summary>
        /// Let the user know the latch did not open within the designated time frame.
        /// </summary>
        NotificationFailedToStayUnlatched,

        /// <summary>
        /// Let the user know the Latch is not working as expected
        /// </summary>
        NotificationFailedGeneral,

        /// <summary>
        /// Let the user know that an overheating TB is being controlled
        /// </summary>
        NotificationLowTbBattery
    }

    /// <summary>
    /// Represents the state of the Surface DTX system tray icon.
    /// </summary>
    public enum TrayIconState
    {
        /// <summary>
        /// Normal case for not having anything listed, nothing special showing.
        /// </summary>
        ReadyToDetach,

        /// <summary>
        /// Something needs user interaction.
        /// </summary>
        ActionRequired,

        /// <summary>
        /// Clicked to unlatch the tablet.
        /// </summary>
        Detached,

        /// <summary>
        /// Any kind of hardware failure or AML snafu, general alert, should provide more specific notification
        /// </summary>
        HardwareFailure,

        /// <summary>
        /// Low battery notification
        /// </summary>
        BaseBatteryLow,

        /// <summary>
        /// Multiple icon to display all alerts
        /// </summary>
        SystemAlert
    }

    /// <summary>
    /// Indicates the specific type of failure.
    /// </summary>
    public enum LatchFailure
    {
        /// <summary>
        /// Latch functioning correctly or not in use.
        /// </summary>
        None,

        /// <summary>
        /// Failed to Unlatch, i.e. Latch did not open as expected.
        /// </summary>
        FailedToUnlatch,

        /// <summary>
        /// Failed to Remain Unchecked, i.e. Latch did not remain open as expected.
        /// </summary>
        FailedToRemainUnlatch,

        /// <summary>
        /// Failed to Latch, i.e. Latch did not Close as expected.
        /// </summary>
        FailedToLatch
    }
}
