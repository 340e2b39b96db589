using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SurfaceDTX.Model;
using SurfaceDTX.Resources;
using SurfaceDTX.Utility;
using System.Diagnostics.Tracing;

namespace SurfaceDTX.ViewModel
{
    public class SurfaceDTXViewModel : BindableBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Milliseconds handed to the latch driver with every OpenLatch request, so an open latch
        /// gives up after 5000 ms (5 s).
        /// </summary>
        private const uint g_cancelLatchAfterMs = 5000;

        /// <summary>
        /// Base battery percentages handed to the BatteryWatcher, ordered from highest to lowest.
        /// The watcher reports which one was crossed through CurrentThreshold.
        /// </summary>
        private static uint[] g_baseBatteryThresholds =
        {
            12,
            10,
            8,
            5
        };

        private ProcessItems m_processItems = null;
        private IProcessList m_processList = null;
        private ILatch m_latch = null;
        private SurfaceDTXVisualState m_surfaceDTXState = SurfaceDTXVisualState.Tray;
        private IBatteryWatcher m_baseBattery = null;
        private BaseBatteryLevelType m_baseBatteryLevel = BaseBatteryLevelType.High;
        private bool m_devicePresent = false;
        private LatchFailure m_latchFailure = LatchFailure.None;
        private bool m_isLatchOpen = false;
        /// <summary>
        /// Set just before the latch is asked to replay its detach state, so the first attach
        /// report after a (re)start updates the field without raising the attached notification.
        /// </summary>
        private bool m_isNextIsBaseAttachedChangeSilenced = false;
        /// <summary>
        /// Kept false here. The real value arrives through SetIsBaseAttached once the latch replays
        /// its detach state.
        /// </summary>
        private bool m_isBaseAttached = false; // this will be set later; no need to post/fire the PropertyChanged event here
        private TrayIconState m_trayIconState = TrayIconState.HardwareFailure;

        #endregion

        #region Constructors

        public SurfaceDTXViewModel()
        {
            // The battery watcher is created before the process items and latch. Its
            // PropertyChanged handler goes through the dispatcher, which reads ProcessItems only
            // after construction has finished.
#if MOCK
            // Debug build (dotnet build -p:Mock=true): the registry- and WMI-driven mocks stand in for the drivers.
            BaseBattery = new MockBatteryWatcher(g_baseBatteryThresholds);
#else
            BaseBattery = new BatteryWatcher(g_baseBatteryThresholds);
#endif
            BaseBattery.PropertyChanged += BaseBatteryPropertyChanged;

            m_processItems = new ProcessItems();
            m_processItems.CollectionChanged += ProcessItemsChanged;

            // Latch and process list events are hooked before Start, so a presence change raised
            // during Start is not lost.
#if MOCK
            m_latch = new MockLatch();
#else
            m_latch = new DriverLatch();
#endif
            m_latch.IsDevicePresentChanged += LatchDevicePresentChanged;
            m_latch.Start();

#if MOCK
            m_processList = new MockProcessList();
#else
            m_processList = new DriverProcessList();
#endif
            m_processList.IsDevicePresentChanged += ProcessListDevicePresentChanged;
            m_processList.Start();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Opens the latch. Only works attached.
        /// </summary>
        public void OpenLatch()
        {
            // When the device is absent, this does nothing.
            if (IsDevicePresent)
            {
                m_latch.OpenLatch(g_cancelLatchAfterMs);
            }
        }

        /// <summary>
        /// Requests a detach button press.
        /// </summary>
        public void PressDetachButton()
        {
            // A detach press is only requested while the base is reported attached. Once detached,
            // there is nothing to release.
            if (IsDevicePresent && TrayIconState != TrayIconState.Detached)
            {
                m_latch.RequestDetachButtonPress();
            }
        }

        /// <summary>
        /// Cancels a detach button press.
        /// </summary>
        public void CancelDetachButton()
        {
            if (IsDevicePresent)
            {
                m_latch.CancelDetachButtonPress();
            }

            // Any open applet view is animated out. Tray is never overwritten, so the sliding-out
            // animation only plays when something is showing.
            if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
            {
                SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
            }
        }

        /// <summary>
        /// Called when PC is getting ready to close detach-applet behind the scenes.
        /// </summary>
        public void ReadyToSlideOut()
        {
            if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
            {
                SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
            }
        }

        /// <summary>
        /// Called when PC is done closing detach-applet behind the scenes.
        /// </summary>
        public void SlideOutComplete()
        {
            // Final step of the slide-out. It is the only public path back to Tray after
            // SlidingOut.
            SurfaceDTXState = SurfaceDTXVisualState.Tray;
        }

        /// <summary>
        /// Called when performing a soft-detach.
        /// </summary>
        public void SoftDetach()
        {
            // With a hardware failure, the driver is not asked for a detach. The user sees the
            // general failure notification.
            if (TrayIconState == TrayIconState.HardwareFailure)
            {
                // Show latch failed notification if device is present but hardware failure
                SurfaceDTXState = SurfaceDTXVisualState.NotificationFailedGeneral;
            }
            else
            {
                PressDetachButton();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Raised for every change to ProcessItems, including the adds, inserts and removals made
        /// by ProcessListChanged on the dispatcher.
        /// </summary>
        private void ProcessItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // In all cases, the actual process items collection got changed
            OnPropertyChanged(nameof(ProcessItems)); // FYI event arguments (Action) are kept opaque from view thus assuming treated as a single polymorph

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // If the list contains a process not owned by the user, set to the Base Battery Low state
                    if (ProcessItems.Any((p) => p != null && p.ProcessInfo != null && !p.ProcessInfo.Owned))
                    {
                        TrayIconState = TrayIconState.BaseBatteryLow;
                    }
                    else
                    {
                        GotoBatteryState(BaseBatteryLevel, SurfaceDTXState, TrayIconState.ActionRequired);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // In addition to the normal process removal actions, handle the terminate timeout behavior if both
                    // conditions are met: (1) device is present (2) and have chosen to close all remaining processes
                    if ((ProcessItems.Count() == 0))
                    {
                        // DetachProcessList means the user started a detach and was shown the
                        // blockers. Once the list empties, the pending detach continues by opening
                        // the latch.
                        if (IsDevicePresent && SurfaceDTXState == SurfaceDTXVisualState.DetachProcessList)
                        {
                            // Kernel-mode driver will be responsible for canceling the latch
                            // operation if the user performed a button detach and isn't actually detached
                            OpenLatch();
                        }

                        if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
                        {
                            SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                        }

                        // Regardless if the device is not attached or not present, set the tray state to ready to detach since
                        // battery levels don't apply and the UI will show the handle as raised.
                        TrayIconState = TrayIconState.ReadyToDetach;
                    }
                    break;

                default:
                    // Do nothing
                    break;
            }
        }

        /// <summary>
        /// A low visual state and the BaseBatteryLow icon apply only when blockers exist and the
        /// level is below High. Otherwise the caller's states are used. For example, at Critical
        /// with two items the result is BatteryCritical and BaseBatteryLow; with zero items it is
        /// highState and iconState.
        /// </summary>
        private void GotoBatteryState(BaseBatteryLevelType level, SurfaceDTXVisualState highState, TrayIconState iconState)
        {
            // Give detach applet user actions priority by always keeping it in its present state
            SurfaceDTXState = ProcessItems.Any() && level != BaseBatteryLevelType.High ? BaseBatteryLevelToVisualState(level) : highState;

            TrayIconState = ProcessItems.Any() && level != BaseBatteryLevelType.High ? TrayIconState.BaseBatteryLow : iconState;

            // Close and terminate run later on the dispatcher at Background priority. They walk
            // ProcessItems as it is when the delay ends, not as it was when the level changed.
            if (level == BaseBatteryLevelType.CriticalClose)
            {
                // give the PC some time to close all the apps. After this point no apps should be open.
                Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    // One second lets the close request reach the apps before the list is walked.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    foreach (ProcessItemViewModelBase proc in ProcessItems)
                    {
                        if (proc.ProcessInfo != null)
                        {
                            proc.ProcessInfo.CloseProcess();
                        }
                    }
                }, DispatcherPriority.Background);
            }
            else if (level == BaseBatteryLevelType.CriticalTerminate)
            {
                Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    // Three seconds is the grace period before processes are forcibly terminated.
                    await Task.Delay(TimeSpan.FromSeconds(3));
                    foreach (ProcessItemViewModelBase proc in ProcessItems)
                    {
                        if (proc.ProcessInfo != null)
                        {
                            proc.ProcessInfo.TerminateProcess();
                        }
                    }
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// True for the four battery views. BaseBatteryLevel uses it to animate a stale battery
        /// view out when the level changes.
        /// </summary>
        private static bool IsLowBatteryState(SurfaceDTXVisualState visualState)
        {
            return visualState == SurfaceDTXVisualState.BatteryLow ||
                visualState == SurfaceDTXVisualState.BatteryCritical ||
                visualState == SurfaceDTXVisualState.BatteryCriticalClose ||
                visualState == SurfaceDTXVisualState.BatteryCriticalTerminate;
        }

        /// <summary>
        /// Only actual failures change the view. None and any other value keep the current
        /// SurfaceDTXState, so clearing a failure never hides a notification.
        /// </summary>
        private SurfaceDTXVisualState LatchFailureToVisualState(LatchFailure latchFailure)
        {
            switch (latchFailure)
            {
                case LatchFailure.FailedToLatch:
                    return SurfaceDTXVisualState.NotificationFailedLatch;

                case LatchFailure.FailedToRemainUnlatch:
                    return SurfaceDTXVisualState.NotificationFailedToStayUnlatched;

                case LatchFailure.FailedToUnlatch:
                    return SurfaceDTXVisualState.NotificationFailedUnlatch;

                default:
                    return SurfaceDTXState;
            }
        }

        /// <summary>
        /// High and any unknown level map to Tray.
        /// </summary>
        private static SurfaceDTXVisualState BaseBatteryLevelToVisualState(BaseBatteryLevelType level)
        {
            switch (level)
            {
                case BaseBatteryLevelType.CriticalTerminate:
                    return SurfaceDTXVisualState.BatteryCriticalTerminate;

                case BaseBatteryLevelType.CriticalClose:
                    return SurfaceDTXVisualState.BatteryCriticalClose;

                case BaseBatteryLevelType.Critical:
                    return SurfaceDTXVisualState.BatteryCritical;

                case BaseBatteryLevelType.Low:
                    return SurfaceDTXVisualState.BatteryLow;

                default:
                    return SurfaceDTXVisualState.Tray;
            }
        }

        private void BaseBatteryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Watcher events may arrive off the UI thread, so all work is marshalled to the
            // dispatcher.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // A charge change alone only refreshes the title text; it never moves between
                // levels.
                if (e.PropertyName == nameof(IBatteryWatcher.ChargeRemaining))
                {
                    OnPropertyChanged(nameof(BaseBatteryTitle));
                }
                else if ((e.PropertyName == nameof(IBatteryWatcher.CurrentThreshold)) ||
                        (e.PropertyName == nameof(IBatteryWatcher.IsOnAcPower)) ||
                        (e.PropertyName == nameof(IBatteryWatcher.IsBaseAvailable)))
                {
                    // Base battery is present, is not on AC, and is attached
                    BaseBatteryLevel = (BaseBattery.IsOnAcPower || !IsBaseAttached) ?
                        BaseBatteryLevelType.High : (BaseBatteryLevelType)BaseBattery.CurrentThreshold;
                }
            });
        }

        private void LatchDevicePresentChanged(object sender, DevicePresentChangedEventArgs e)
        {
            // The device counts as present only when both the latch and the process list drivers
            // report presence.
            IsDevicePresent = (m_latch != null && m_latch.IsDevicePresent) && (m_processList != null && m_processList.IsDevicePresent);
            if (e.Present)
            {
                // LatchChanged is not hooked here. It is added in CanSubscribeToLatchChanged once
                // the latch says it is ready.
                m_latch.CanSubscribeToLatchChanged += CanSubscribeToLatchChanged;
                m_latch.DetachStateChanged += DetachStateChanged;
            }
            else
            {
                m_latch.DetachStateChanged -= DetachStateChanged;
                // Removing a handler that was never added is harmless for .NET events, so
                // LatchChanged can be removed even if CanSubscribeToLatchChanged never fired.
                m_latch.LatchChanged -= LatchChanged;
                m_latch.CanSubscribeToLatchChanged -= CanSubscribeToLatchChanged;
            }
        }

        /// <summary>
        /// Handles CanSubscribeToLatchChanged event notification: this is just ensuring the view model
        /// doesn't process detach state change/latch change events before it's ready.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void CanSubscribeToLatchChanged(object sender, EventArgs e)
        {
            // One-shot: the handler removes itself so LatchChanged is hooked only once per
            // arrival.
            m_latch.CanSubscribeToLatchChanged -= CanSubscribeToLatchChanged;
            m_latch.LatchChanged += LatchChanged;
            // Must be set before RequestDetachStateChangeEvent. The replayed detach state would
            // otherwise show NotificationAttached at startup.
            IsNextIsBaseAttachedChangeSilenced = true;
            // Asynchronously fires a DetachStateChanged event to the view model
            // to update initial and/or restart state and visualization state.
            m_latch.RequestDetachStateChangeEvent();
        }

        private void ProcessListDevicePresentChanged(object sender, DevicePresentChangedEventArgs e)
        {
            if (e.Present)
            {
                m_processList.ListChanged += ProcessListChanged;
            }
            else
            {
                m_processList.ListChanged -= ProcessListChanged;
            }
            // Same combined presence test as for the latch. It is evaluated after subscribing, so
            // a present device already has its ListChanged handler.
            IsDevicePresent = (m_latch != null && m_latch.IsDevicePresent) && (m_processList != null && m_processList.IsDevicePresent);
        }

        /// <summary>
        /// Called by the driver and, silently, by the IsDevicePresent setter to sync the current
        /// status.
        /// </summary>
        private void LatchChanged(object sender, LatchChangedEventArgs e)
        {
            bool isLatchFailureSetFirst;
            LatchFailure latchFailure;
            bool isLatchOpen;
            bool isDevicePresent;
            // The order of the two assignments matters. The LatchFailure setter always rewrites
            // SurfaceDTXState, and IsLatchOpen may set NotificationReadyToDetach or
            // NotificationDetachTimeout. For a failure, the open flag goes first so the failure
            // notification wins. For open or closed, the failure is cleared first so the
            // open-state view is the one left showing.
            GetLatchChangeResult(e.LatchStatus, out isLatchFailureSetFirst, out latchFailure, out isLatchOpen, out isDevicePresent);

            // The silent path writes the fields directly and raises no notifications or state
            // changes. The caller recalculates the visual state itself right after.
            if (e.IsSilent)
            {
                // silent update from within GUI
                if (isLatchFailureSetFirst)
                {
                    m_latchFailure = latchFailure;
                    m_isLatchOpen = isLatchOpen;
                }
                else
                {
                    m_isLatchOpen = isLatchOpen;
                    m_latchFailure = latchFailure;
                }

                // Written to the field directly, so the IsDevicePresent setter does not re-enter
                // and post another dispatcher call.
                m_devicePresent = isDevicePresent;
            }
            else
            {
                // Driver callbacks are marshalled to the UI thread. The property setters then
                // raise their change side effects there.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (isLatchFailureSetFirst)
                    {
                        LatchFailure = latchFailure;
                        IsLatchOpen = isLatchOpen;
                    }
                    else
                    {
                        IsLatchOpen = isLatchOpen;
                        LatchFailure = latchFailure;
                    }

                    IsDevicePresent = isDevicePresent;
                });
            }
        }

        #endregion

        #region Properties

        public SurfaceDTXVisualState SurfaceDTXState
        {
            get
            {
                return m_surfaceDTXState;
            }

            set
            {
                SetProperty(ref m_surfaceDTXState, value);
            }
        }

        /// <summary>
        /// Battery watcher for base battery. Notifies when battery level changes.
        /// </summary>
        public IBatteryWatcher BaseBattery
        {
            get
            {
                return m_baseBattery;
            }

            set
            {
                SetProperty(ref m_baseBattery, value);
            }
        }

        /// <summary>
        /// Displays the base battery title, including the charge remaining.
        /// </summary>
        public string BaseBatteryTitle
        {
            get
            {
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                // Any level other than Low uses the critical title, including High.
                var resource = BaseBatteryLevel == BaseBatteryLevelType.Low ?
                    Localized.LowBaseBatteryTitle_Text : Localized.CriticalBaseBatteryTitle_Text;

                // ChargeRemaining is nullable, and null stays null after the division. A charge of
                // 37 becomes 0.37 for the format string.
                double? div = BaseBattery.ChargeRemaining / 100.0;

                return string.Format(culture, resource, div);
            }
        }

        /// <summary>
        /// Displays the help text for the current battery state on hover in the detach applet.
        /// </summary>
        public string BaseBatteryHelp
        {
            get
            {
                switch (BaseBatteryLevel)
                {
                    case BaseBatteryLevelType.Low:
                        return Localized.HelpPanelLow_Text;

                    case BaseBatteryLevelType.Critical:
                        return Localized.HelpPanelCritical_Text;

                    case BaseBatteryLevelType.CriticalClose:
                        return Localized.HelpPanelCriticalClose_Text;

                    case BaseBatteryLevelType.CriticalTerminate:
                        return Localized.HelpPanelCriticalTerminate_Text;
                    default:
                        // At High there is no help text.
                        return null;
                }
            }
        }

        /// <summary>
        /// View model's view of the battery level.
        /// </summary>
        public BaseBatteryLevelType BaseBatteryLevel
        {
            get
            {
                return m_baseBatteryLevel;
            }

            set
            {
                // The side effects run only when the level actually changes, so repeated watcher
                // events with the same level cause no state churn.
                if (SetProperty(ref m_baseBatteryLevel, value))
                {
                    // Self-updates view model based off of battery level changes, and provides ability
                    // for user to interact with the application over animations.
                    SurfaceDTXVisualState highState = IsLowBatteryState(SurfaceDTXState) ?
                        SurfaceDTXVisualState.SlidingOut : SurfaceDTXState;
                    // Icon to use when no battery warning applies: action-required while blockers
                    // exist, otherwise ready.
                    TrayIconState lowState = ProcessItems.Any() ? TrayIconState.ActionRequired : TrayIconState.ReadyToDetach;
                    GotoBatteryState(BaseBatteryLevel, highState, lowState);

                    // Runs after GotoBatteryState and may overwrite its icon choice, for example
                    // to Detached or HardwareFailure.
                    UpdateTrayIconState();
                    OnPropertyChanged(nameof(BaseBatteryHelp));
                    OnPropertyChanged(nameof(BaseBatteryTitle));
                }
            }
        }

        /// <summary>
        /// Indicates if device is present. Taken from both latch and process list
        /// </summary>
        public bool IsDevicePresent
        {
            get
            {
                return m_devicePresent;
            }

            private set
            {
                // The setter only posts the change. The getter keeps returning the old value until
                // the dispatcher runs this, even when called on the UI thread.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (SetProperty(ref m_devicePresent, value))
                    {
                        // Update tray icon state for when device present change event occurs
                        UpdateTrayIconState();

                        // If device is present, silently sync the latch state and recalculate the visual state
                        if (IsDevicePresent)
                        {
                            // The latch status is re-read silently so latch fields match the
                            // driver before the visual state is computed from them.
                            LatchChanged(null, new LatchChangedEventArgs() {LatchStatus = m_latch.LatchStatus, IsSilent = true});
                            SurfaceDTXState = CalculateVisualState();
                        }
                        else
                        {
                            // With no device, every applet view is dropped straight to Tray,
                            // without the slide-out animation.
                            SurfaceDTXState = SurfaceDTXVisualState.Tray;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Indicates the state of the system tray icon.
        /// </summary>
        public TrayIconState TrayIconState
        {
            get
            {
                return m_trayIconState;
            }

            set
            {
                SetProperty(ref m_trayIconState, value);
            }
        }

        /// <summary>
        /// Updates <see cref="TrayIconState"/> based on current state.
        /// </summary>
        private void UpdateTrayIconState()
        {
            // Priority order, first match wins: no device, base detached, low battery with
            // blockers, a non-owned blocker, any blocker, none.
            TrayIconState = !IsDevicePresent ? TrayIconState.HardwareFailure :
                !IsBaseAttached ? TrayIconState.Detached :
                (BaseBatteryLevel != BaseBatteryLevelType.High) && ProcessItems.Any() ? TrayIconState.BaseBatteryLow :
                ProcessItems.Any((p) => p != null && p.ProcessInfo != null && !p.ProcessInfo.Owned) ? TrayIconState.SystemAlert :
                ProcessItems.Any() ? TrayIconState.ActionRequired : TrayIconState.ReadyToDetach;
        }

        /// <summary>
        /// Calculates visual state based on view model flags.
        /// </summary>
        /// <returns>SurfaceDTXVisualState</returns>
        private SurfaceDTXVisualState CalculateVisualState()
        {
            // This utility's root window is normally not displayed unless something occurs
            // that has a visualization, or if the device is not attached. This fail-safe will
            // minimize the display if the base battery is high, the base is not attached,
            // and the device is not in a failure state, but this state hasn't been explicitly described.
            if (!IsDevicePresent)
            {
                // Device not present
                return SurfaceDTXVisualState.Tray;
            }
            // Shown views slide out rather than jump to Tray, so the animation can finish.
            if (!IsBaseAttached)
            {
                // Base not attached
                if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
                {
                    return SurfaceDTXVisualState.SlidingOut;
                }
                else
                {
                    return SurfaceDTXVisualState.Tray;
                }
            }
            // At High battery, no battery view is needed, so any shown view slides out.
            if (BaseBatteryLevel == BaseBatteryLevelType.High)
            {
                // Battery level is high enough to perform a safe detach.
                if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
                {
                    return SurfaceDTXVisualState.SlidingOut;
                }
                else
                {
                    return SurfaceDTXVisualState.Tray;
                }
            }

            // Device is present and the base is attached, and battery is low.
            // If the process list contains an item, the user must take action.
            if (ProcessItems.Any())
            {
                switch (BaseBatteryLevel)
                {
                    case BaseBatteryLevelType.Low:
                        return SurfaceDTXVisualState.BatteryLow;

                    case BaseBatteryLevelType.Critical:
                        return SurfaceDTXVisualState.BatteryCritical;

                    case BaseBatteryLevelType.CriticalClose:
                        return SurfaceDTXVisualState.BatteryCriticalClose;

                    case BaseBatteryLevelType.CriticalTerminate:
                        return SurfaceDTXVisualState.BatteryCriticalTerminate;
                }
            }

            // The driver will be actively transmitting enough signals to the base to
            // tell the user to remove. Once the base is removed, then the latch extension
            // can release, thus we should be notified of a SlidingOut/Tray state shortly.
            if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
            {
                return SurfaceDTXVisualState.SlidingOut;
            }
            else
            {
                return SurfaceDTXVisualState.Tray;
            }
        }

        /// <summary>
        /// Gets result of latch status. Used for both actual and silent latch status.
        /// </summary>
        /// <param name="latchStatus">Latch changed status type.</param>
        /// <param name="isLatchFailureSetFirst">Indicates if <see cref="LatchFailure"/> is set first.</param>
        /// <param name="latchFailure">Latch failure.</param>
        /// <param name="isLatchOpen">Indicates if latch is open.</param>
        /// <param name="isDevicePresent">Indicates if device is present.</param>
        private void GetLatchChangeResult(LatchStatusType latchStatus, out bool isLatchFailureSetFirst, out LatchFailure latchFailure, out bool isLatchOpen, out bool isDevicePresent)
        {
            // Defaults describe a closed, present latch with no failure. Statuses not listed keep
            // them.
            isLatchFailureSetFirst = true;
            latchFailure = LatchFailure.None;
            isLatchOpen = false;
            isDevicePresent = true;

            switch (latchStatus)
            {
                case LatchStatusType.LatchStatusOpened:
                    isLatchOpen = true;
                    break;
                case LatchStatusType.LatchStatusFailedToUnlock:
                    // For failures, the failure is assigned after the open flag so its
                    // notification takes precedence (see LatchChanged).
                    isLatchFailureSetFirst = false;
                    latchFailure = LatchFailure.FailedToUnlatch;
                    break;
                case LatchStatusType.LatchStatusFailedToRemainUnlocked:
                    isLatchFailureSetFirst = false;
                    latchFailure = LatchFailure.FailedToRemainUnlatch;
                    break;
                case LatchStatusType.LatchStatusFailedToLock:
                    isLatchFailureSetFirst = false;
                    latchFailure = LatchFailure.FailedToLatch;
                    break;
                case LatchStatusType.LatchStatusNotPresent:
                    // Only this status reports the device as absent.
                    isDevicePresent = false;
                    break;
                case LatchStatusType.LatchStatusClosed:
                    // Do nothing
                    break;
                default:
                    break;
            }

            // Don't show the latch failure notification if the system is detached; body may have been unintentionally bumped.
            latchFailure = TrayIconState == TrayIconState.Detached ? LatchFailure.None : latchFailure;
        }

        #endregion

        #region Latch methods

        public LatchFailure LatchFailure
        {
            get
            {
                return m_latchFailure;
            }

            set
            {
                // Runs on every assignment, even an unchanged one. It maps a failure to its
                // notification and keeps the current state for None.
                SetProperty(ref m_latchFailure, value);
                // Update visual state if it's a problem.
                // UI will ensure this notification can only be displayed in reasonable scenarios.
                SurfaceDTXState = LatchFailureToVisualState(LatchFailure);
            }
        }

        public bool IsLatchOpen
        {
            get
            {
                return m_isLatchOpen;
            }

            set
            {
                // Acts only on a real change, so a repeated closed status does not trigger the
                // timeout view.
                if (SetProperty(ref m_isLatchOpen, value))
                {
                    if (value)
                    {
                        // Opening with the base detached changes no view.
                        if (IsBaseAttached)
                        {
                            // Update non-detach process list, so that users can see ready for detach message.
                            // This will be cleared as soon as a detach state change event fires (detached).
                            SurfaceDTXState = SurfaceDTXVisualState.NotificationReadyToDetach;
                        }
                    }
                    // Base is attached, so timeout while detaching
                    else if (SurfaceDTXState == SurfaceDTXVisualState.NotificationReadyToDetach && IsBaseAttached)
                    {
                        SurfaceDTXState = SurfaceDTXVisualState.NotificationDetachTimeout;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if next "is attached changed" notification is to be silenced. This is so that detach applet launches
        /// in which the device is attached never accidentally show an attached state changed event to the user.
        /// </summary>
        public bool IsNextIsBaseAttachedChangeSilenced
        {
            get
            {
                return m_isNextIsBaseAttachedChangeSilenced;
            }

            set
            {
                SetProperty(ref m_isNextIsBaseAttachedChangeSilenced, value);
            }
        }

        /// <summary>
        /// Sets isAttached property depending on if IsNextIsBaseAttachedChangeSilenced is "true".
        /// </summary>
        /// <param name="newValue">new IsBaseAttached value</param>
        private void SetIsBaseAttached(bool newValue)
        {
            // The silenced path writes the field and refreshes the icon, but skips
            // NotificationAttached and the slide-out in the IsBaseAttached setter.
            if (IsNextIsBaseAttachedChangeSilenced)
            {
                m_isBaseAttached = newValue;
                UpdateTrayIconState();
            }
            else
            {
                IsBaseAttached = newValue;
            }
            // The flag silences exactly one report and is cleared whichever path ran.
            IsNextIsBaseAttachedChangeSilenced = false;
        }

        public bool IsBaseAttached
        {
            get
            {
                return m_isBaseAttached;
            }

            set
            {
                // The notification and slide-out happen only on an actual change of attachment.
                if (SetProperty(ref m_isBaseAttached, value))
                {
                    if (value)
                    {
                        // Notify the user that the base was attached
                        SurfaceDTXState = SurfaceDTXVisualState.NotificationAttached;
                    }
                    else if (SurfaceDTXState != SurfaceDTXVisualState.Tray)
                    {
                        // Close application with animation
                        SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                    }

                    UpdateTrayIconState();
                }
            }
        }

        #endregion

        #region Process methods

        private void ProcessListChanged(object sender, ProcessListChangedEventArgs e)
        {
            // Driver list updates are applied on the UI thread, because ProcessItems is bound to
            // the view.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                #region Convert list of process ids into list of process info

                List<ProcessInfo> ownedProcInfoList = new List<ProcessInfo>();
                List<ProcessInfo> ownedElevatedProcInfoList = new List<ProcessInfo>();
                List<ProcessInfo> nonOwnedProcInfoList = new List<ProcessInfo>();
                // Each id is classified once. Owned and elevated ids go to the elevated group,
                // owned and not elevated to the per-process items, and everything else to the
                // non-owned group.
                foreach (uint procId in e.ProcessList)
                {
                    ProcessInfo info = new ProcessInfo(procId);
                    if (info.Owned)
                    {
                        if (info.Elevated)
                        {
                            ownedElevatedProcInfoList.Add(info);
                        }
                        else
                        {
                            ownedProcInfoList.Add(info);
                        }
                    }
                    else
                    {
                        nonOwnedProcInfoList.Add(info);
                    }
                }

                #endregion

                #region Update items list (add/update records)

                foreach (var currentOwnedProcInfo in ownedProcInfoList)
                {
                    // Add new results
                    if (!ProcessItems.Any((cur) => { return cur.ProcessInfo != null && cur.ProcessInfo.Id == currentOwnedProcInfo.Id; }))
                    {
                        ProcessItems.Add(new OwnedProcessItemViewModel(currentOwnedProcInfo));
                    }
                }

                // Every non-owned process shares one NonOwnedProcessItemViewModel. Its Pids are
                // rebuilt from this report, and a new one is inserted at the top.
                bool wasNonOwnedBefore = nonOwnedProcInfoList.Count > 0;
                if (wasNonOwnedBefore)
                {
                    NonOwnedProcessItemViewModel nb;
                    bool isNonOwnedBefore = ProcessItems.Any((cur) =>
                        cur is NonOwnedProcessItemViewModel && !(cur is ElevatedProcessItemViewModel));
                    if (isNonOwnedBefore)
                    {
                        nb = (NonOwnedProcessItemViewModel)ProcessItems.First((cur) =>
                            cur is NonOwnedProcessItemViewModel && !(cur is ElevatedProcessItemViewModel));
                        // Cleared and refilled, so stale ids from the previous report do not
                        // linger.
                        nb.Pids.Clear();
                    }
                    else
                    {
                        nb = new NonOwnedProcessItemViewModel();
                    }

                    foreach (var currentNonOwnedProcInfo in nonOwnedProcInfoList)
                    {
                        nb.Pids.Add(currentNonOwnedProcInfo.Id);
                    }

                    if (!isNonOwnedBefore)
                    {
                        ProcessItems.Insert(0, nb);
                    }
                }

                // The elevated group is shown only when elevated processes are the sole blockers.
                // With any other blocker present, it is removed below even though elevated ids
                // exist.
                bool wasElevatedBefore = ownedElevatedProcInfoList.Count > 0 && nonOwnedProcInfoList.Count + ownedProcInfoList.Count == 0;
                if (wasElevatedBefore)
                {
                    ElevatedProcessItemViewModel eb;
                    bool isElevatedBefore = ProcessItems.Any((cur) =>
                        cur is ElevatedProcessItemViewModel);
                    if (isElevatedBefore)
                    {
                        eb = (ElevatedProcessItemViewModel)ProcessItems.First((cur) =>
                            cur is ElevatedProcessItemViewModel);
                        eb.Pids.Clear();
                    }
                    else
                    {
                        eb = new ElevatedProcessItemViewModel();
                    }

                    foreach (var currentElevatedOwnedProcInfo in ownedElevatedProcInfoList)
                    {
                        eb.Pids.Add(currentElevatedOwnedProcInfo.Id);
                    }

                    if (!isElevatedBefore)
                    {
                        ProcessItems.Insert(0, eb);
                    }
                }

                #endregion

                #region Remove old items

                // Iterate in reverse order since we might be removing objects
                for (int i = ProcessItems.Count - 1; i >= 0; i--)
                {
                    ProcessItemViewModelBase proc = ProcessItems[i];
                    Type t = proc.GetType();
                    // Exact type checks are used, because the item types derive from one another
                    // and an is-test would match the wrong group.
                    if ((t == typeof(OwnedProcessItemViewModel) &&
                          (proc.ProcessInfo == null ||
                           !ownedProcInfoList.Any((pi) => { return pi.Id == proc.ProcessInfo.Id; }))) ||
                            (t == typeof(ElevatedProcessItemViewModel) && !wasElevatedBefore) ||
                            (t == typeof(NonOwnedProcessItemViewModel) && !wasNonOwnedBefore)
                       )
                    {
                        ProcessItems.RemoveAt(i);
                    }
                }

                #endregion

                // Refreshed once after the whole batch. ProcessItemsChanged already adjusted
                // states for each add or remove on the way.
                UpdateTrayIconState();
            });
        }

        /// <summary>
        /// List of process items
        /// </summary>
        public ProcessItems ProcessItems
        {
            get
            {
                return m_processItems;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The finalizer passes false, so it releases nothing. Cleanup happens only through
        /// Dispose.
        /// </summary>
        ~SurfaceDTXViewModel()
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
            if (m_processList != null)
            {
                // ListChanged and the latch handlers are removed only while the device is present,
                // because presence is when they were added.
                if (IsDevicePresent)
                {
                    m_processList.ListChanged -= ProcessListChanged;
                }
                m_processList.IsDevicePresentChanged -= ProcessListDevicePresentChanged;
                m_processList.Dispose();
                m_processList = null;
            }

            if (m_latch != null)
            {
                if (IsDevicePresent)
                {
                    m_latch.LatchChanged -= LatchChanged;
                    m_latch.DetachStateChanged -= DetachStateChanged;
                    m_latch.CanSubscribeToLatchChanged -= CanSubscribeToLatchChanged;
                }
                m_latch.IsDevicePresentChanged -= LatchDevicePresentChanged;
                m_latch.Dispose();
                m_latch = null;
            }

            if (BaseBattery != null)
            {
                BaseBattery.PropertyChanged -= BaseBatteryPropertyChanged;
                BaseBattery.Dispose();
                // Setting null raises PropertyChanged for BaseBattery.
                BaseBattery = null;
            }
        }

        #endregion

        #region DetachStateChanged

        /// <summary>
        /// Handles changing the current detach applet visualization state based on notification from the
        /// driver. The detach applet performs specific actions based on the onscreen warnings.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments holding the new detach state type.</param>
        private void DetachStateChanged(object sender, DetachStateChangedEventArgs e)
        {
            // Driver detach events are marshalled to the UI thread. Each branch reads
            // TrayIconState and SurfaceDTXState as they are when the dispatcher runs it.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                switch (e.DetachState)
                {
                    case DetachStateType.DetachStateDetached:
                    // AttachedNone is treated the same as detached.
                    case DetachStateType.DetachStateAttachedNone:
                        SetIsBaseAttached(false);
                        break;
                    // A button press toggles. From Tray it opens the view that fits the icon
                    // state; from any shown view it closes it.
                    case DetachStateType.DetachStateButtonPress:
                        switch (TrayIconState)
                        {
                            case TrayIconState.ActionRequired:
                            case TrayIconState.SystemAlert:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    // Update process list so that users may choose to force close blocked apps
                                    foreach (var proc in ProcessItems)
                                    {
                                        // Titles are refreshed before the list is shown, so window
                                        // names match the running apps.
                                        proc.RefreshWindowTitle();
                                    }

                                    SurfaceDTXState = SurfaceDTXVisualState.DetachProcessList;
                                }
                                else
                                {
                                    // We were already there, so hide the user GUI.
                                    CancelDetachButton();
                                }
                                break;
                            case TrayIconState.BaseBatteryLow:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    // Update process list so that users may choose to force close blocked apps
                                    SurfaceDTXState = SurfaceDTXVisualState.DetachProcessList;
                                }
                                else
                                {
                                    // Hide the user GUI. A Cancel will be sent to driver in response to this event.
                                    SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                                }
                                break;
                            case TrayIconState.HardwareFailure:
                                // Show latch failed notification if device is present but hardware failure
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.NotificationFailedGeneral;
                                }
                                else
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                                }
                                break;
                            case TrayIconState.ReadyToDetach:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    // With nothing blocking, a press from Tray releases the latch
                                    // directly without showing the applet.
                                    OpenLatch();
                                }
                                else
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                                }
                                break;
                            default:
                                // Don't care
                                break;
                        }
                        break;
                    // Every attached variant sets the base as attached.
                    case DetachStateType.DetachStateAttachedRz:
                    case DetachStateType.DetachStateAttachedBd:
                    case DetachStateType.DetachStateAttachedOr:
                    case DetachStateType.DetachStateAttachedUr:
                    case DetachStateType.DetachStateAttachedZOr:
                        SetIsBaseAttached(true);
                        break;
                    // When the driver refuses a detach, every icon state shows the same
                    // low-battery notification from Tray. The shown views differ only in how they
                    // close.
                    case DetachStateType.DetachStateButtonPressNotFeasible:
                        switch (TrayIconState)
                        {
                            case TrayIconState.ActionRequired:
                            case TrayIconState.SystemAlert:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.NotificationLowTbBattery;
                                }
                                else
                                {
                                    CancelDetachButton();
                                }
                                break;
                            case TrayIconState.ReadyToDetach:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.NotificationLowTbBattery;
                                }
                                else
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                                }
                                break;
                            case TrayIconState.BaseBatteryLow:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.NotificationLowTbBattery;
                                }
                                else
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                                }
                                break;
                            case TrayIconState.HardwareFailure:
                                if (SurfaceDTXState == SurfaceDTXVisualState.Tray)
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.NotificationLowTbBattery;
                                }
                                else
                                {
                                    SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
                                }
                                break;
                            default:
                                // Don't care
                                break;
                        }
                        break;
                    default:
                        // Don't care
                        break;
                }

                // Reset this flag (see DriverLatch.RequestDetachStateChangeEvent())
                IsNextIsBaseAttachedChangeSilenced = false;
            });
        }

        #endregion

        #region Nested types

        [EventSource(Name = "DtxVmEventSource")]
        private sealed class SurfaceDTXViewModelEventSource : EventSource
        {
            public static SurfaceDTXViewModelEventSource Log = new SurfaceDTXViewModelEventSource();

            [Event(1, Level = EventLevel.Informational, Message = "Using thresholds: {0}, {1}, {2}, {3}.")]
            public void ThresholdOverride(uint one, uint two, uint three, uint four)
            {
                WriteEvent(1, one, two, three, four);
            }

            [Event(2, Level = EventLevel.Informational, Message = "Using BatteryNames: \"{0}\".")]
            public void BatteryNameOverride(string batteryNames)
            {
                WriteEvent(2, batteryNames);
            }
        }

        /// <summary>
        /// Numbered from 0 at High to 4 at CriticalTerminate, in rising severity.
        /// </summary>
        public enum BaseBatteryLevelType
        {
            High = 0,
            Low = 1,
            Critical = 2,
            CriticalClose = 3,
            CriticalTerminate = 4,
        }

        #endregion
    }
}
