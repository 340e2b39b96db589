namespace SurfaceDTX.Model
{
    using System;
    using System.Globalization;
    using System.Management;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using System.Text;

    /// <summary>
    /// Simulates the latch on the device.
    /// This is being used for Debugging.
    /// </summary>
    public class MockLatch : ILatch, IDisposable
    {
        // A formatting string used to define a WMI query.
        private const string WMI_LATCH_EVENT_QUERY = @"SELECT * FROM RegistryKeyChangeEvent WHERE "
                                                     + @"Hive='HKEY_USERS' AND KeyPath='{0}\\Software\\Microsoft\\SurfaceDTX\\Latch'";

        // Watcher object to watch for changes for latch settings.
        private ManagementEventWatcher m_changeWatcher;

        // Member variable to store the state of the latch.
        private LatchStatusType m_latchStatus;

        // Member variable to store the detach state.
        private DetachStateType m_detachState;

        // Timer that sets they state of the latch to "open"
        private DispatcherTimer m_latchOpenTimer;

        // Timer that sets they state of the latch to "closed"
        private DispatcherTimer m_latchCloseTimer;

        // Number of milleseconds it takes have the latch switch to open.
        private const long g_timeForlatchToOpen = 200;

        // Used to hold the value of IsDevicePresent.
        private bool m_isDevicePresent;

        /// <summary>
        /// Initializes a new instance of the MockLatch class.
        /// </summary>
        public MockLatch()
        {
            // Both timers run on the dispatcher of the creating thread, so ticks, registry writes
            // and events all happen there; construct on the UI thread.
            m_latchOpenTimer = new DispatcherTimer();
            m_latchCloseTimer = new DispatcherTimer();
            // The close timer gets its interval per call in OpenLatch, so only the open delay is
            // fixed here.
            m_latchOpenTimer.Interval = TimeSpan.FromMilliseconds(g_timeForlatchToOpen);
            m_latchOpenTimer.Tick += LatchIsOpenTimerTick;
            m_latchCloseTimer.Tick += LatchIsClosedTimerTick;

            // Get whatever the current values are.
            LatchWatcherEventHandler(null, null);

            // WMI RegistryKeyChangeEvent cannot watch HKEY_CURRENT_USER, so the query targets the
            // same key under HKEY_USERS by the current user's SID.
            string userSidAsString = WindowsIdentity.GetCurrent().User.Value;

            // Setup to watch for a change in settings.
            m_changeWatcher =
                new ManagementEventWatcher(
                    new WqlEventQuery(string.Format(
                        CultureInfo.InvariantCulture,
                        WMI_LATCH_EVENT_QUERY,
                        userSidAsString)));
            // The watcher is not started here; Start does that, so registry edits before Start are
            // only picked up by its initial read.
            m_changeWatcher.EventArrived += LatchWatcherEventHandler;
        }

        /// <summary>
        /// This function gets called when a change is detected in the Latch settings in the Registry.
        /// Get the values in the registry that correspond to latch status.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event args.</param>
        private void LatchWatcherEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Runs on a WMI thread when raised by the watcher, so the events it fires arrive off
            // the UI thread in that case. A missing key yields null and leaves both properties
            // unchanged.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(@"Software\Microsoft\SurfaceDTX\Latch"))
                UpdateProperties(key);
        }

        /// <summary>
        /// Updates the properties.
        /// </summary>
        /// <param name="key">The registry key containing the properties.</param>
        private void UpdateProperties(RegistryKey key)
        {
            if (key != null)
            {
                // Only string values count; a DWORD or a missing value is treated as closed.
                Object valueAsObject = key.GetValue("LatchStatus");
                if ((valueAsObject != null) && (valueAsObject is string))
                {
                    try
                    {
                        // Enum.Parse accepts names and numeric strings, so "1" parses too, even to
                        // a value with no named member.
                        LatchStatus = (LatchStatusType)Enum.Parse(typeof(LatchStatusType), (string)valueAsObject);
                    }
                    catch (ArgumentException)
                    {
                        // Lists valid names up to but not including MaximumValue, for example "A,
                        // B, C" when MaximumValue follows C.
                        StringBuilder foo = new StringBuilder();
                        foreach (var latchStatus in Enum.GetValues(typeof(LatchStatusType)))
                        {
                            // GetValues returns members sorted by value, so every member after
                            // MaximumValue is skipped as well.
                            if (((LatchStatusType)latchStatus) == LatchStatusType.MaximumValue)
                            {
                                // Enum's are loaded in order,
                                // the highest value we want to print out is one lower than maximum
                                break;
                            }

                            if (foo.Length > 0)
                            {
                                foo.Append(", ");
                            }

                            foo.Append(latchStatus.ToString());
                        }

                        // Modal box on whatever thread raised the change; the latch status keeps
                        // its previous value.
                        MessageBox.Show(
                            string.Format(CultureInfo.InvariantCulture,
                            "LatchStatus must be one of: {0}.",
                            foo.ToString()),
                            "LatchStatus Invalid",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                }
                else
                {
                    // A missing LatchStatus value means closed, and raises LatchChanged only if
                    // the status was something else.
                    LatchStatus = LatchStatusType.LatchStatusClosed;
                }

                Object detachState = key.GetValue("DetachState");
                if ((detachState != null) && (detachState is string))
                {
                    try
                    {
                        // Enum.Parse ignores surrounding whitespace, so a value with the trailing
                        // space written by SetDetachState parses to the same state.
                        DetachState = (DetachStateType)Enum.Parse(typeof(DetachStateType), (string)detachState);

                        // Event only triggered when value of DetachState has changed in registry.
                        // Therefore keep track of repeat detach state messages with a trailing space (typically a debug artifact).
                        if (((string)detachState).EndsWith(" ", StringComparison.Ordinal))
                        {
                            // With a trailing space the setter saw no change and fired nothing, so
                            // the repeat is raised here. Without a space and with an unchanged
                            // state, no event is raised at all.
                            FireDetachStateChangedEvent(m_detachState);
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Unlike LatchStatus, a missing or non-string DetachState leaves the
                        // current state as it is.
                        StringBuilder foo = new StringBuilder();

                        foreach (var state in Enum.GetValues(typeof(DetachStateType)))
                        {
                            if (((DetachStateType)state) == DetachStateType.DetachStateMaximum)
                            {
                                // Enum's are loaded in order,
                                // the highest value we want to print out is one lower than maximum
                                break;
                            }

                            if (foo.Length > 0)
                            {
                                foo.Append(", ");
                            }

                            foo.Append(state.ToString());
                        }

                        MessageBox.Show(
                            string.Format(CultureInfo.InvariantCulture,
                            "DetachState must be one of: {0}.",
                            foo.ToString()),
                            "DetachState Invalid",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Start the latch.
        /// </summary>
        public void Start()
        {
            // Re-read in case the registry changed between construction and Start; the
            // constructor's read happened before any handler could subscribe.
            LatchWatcherEventHandler(null, null);
            m_changeWatcher.Start();
            // Fires IsDevicePresentChanged only the first time, because the setter ignores a
            // repeated true.
            IsDevicePresent = true;
            // Raised last, after the state has been loaded, so subscribers attaching now do not
            // miss events raised later.
            FireCanSubscribeToLatchChanged();
        }

        /// <summary>
        /// Open the Latch.
        /// </summary>
        /// <param name="cancelAfterMs">If greater than zero the latch will automatically close back up after the interval specified.</param>
        public void OpenLatch(uint cancelAfterMs)
        {
            ////  The Latch takes time to open, therefore...
            ////    We open the latch now, then once it is open we close it back up.
            m_latchCloseTimer.Interval = TimeSpan.FromMilliseconds(cancelAfterMs);
            // A second call while the open timer runs only resets the close interval; the timer
            // does not start twice.
            m_latchOpenTimer.Start();
        }

        /// <summary>
        /// This gets executed after a specified interval to simulate the time it takes the latch to open.
        /// When we hit this event we set the latch status to be open and launch a timer to simulate the time
        /// it takes the latch to re-establish its self.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event Args.</param>
        private void LatchIsOpenTimerTick(object sender, EventArgs e)
        {
            // Only writes the registry; LatchStatus changes when the watcher reports the edit, so
            // a stopped watcher means no LatchChanged event.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey(@"Software\Microsoft\SurfaceDTX\Latch"))
                key.SetValue("LatchStatus", LatchStatusType.LatchStatusOpened.ToString());

            m_latchOpenTimer.Stop();
            // With an interval of 0 the close tick follows on the next dispatcher pass, so the
            // latch reopens and closes almost at once.
            m_latchCloseTimer.Start();
        }

        /// <summary>
        /// This gets executed after a specified interval to simulate the time it takes the latch to close.
        /// When we hit this event we set the latch status to be closed.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event Args.</param>
        private void LatchIsClosedTimerTick(object sender, EventArgs e)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey(@"Software\Microsoft\SurfaceDTX\Latch"))
            {
                key.SetValue("LatchStatus", LatchStatusType.LatchStatusClosed.ToString());

                // A pending button press that ends with the latch closing back is turned into a
                // cancel.
                if (DetachState == DetachStateType.DetachStateButtonPress)
                {
                    SetDetachState(DetachStateType.DetachStateCancel);
                }
            }

            // Stopped after the write so the close tick runs once per open.
            m_latchCloseTimer.Stop();
        }

        /// <summary>
        /// Helper method to abstract updating the registry Detach state value.
        /// </summary>
        /// <param name="newState">The new DetachState to write to the key.</param>
        private void SetDetachState(DetachStateType newState)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey(@"Software\Microsoft\SurfaceDTX\Latch"))
            {
                // The cast assumes a string; a DWORD written by hand throws InvalidCastException
                // here.
                var value = (string)key.GetValue("DetachState");

                // Repeat DetachState messages are expected. 
                // Thus, any detach state setting received does NOT force a "change" in containing windows registry key. 
                // Therefore, force a change, via trailing space, if current value matches incoming. Trimmed on read.
                if ((value == null) || (value != newState.ToString()))
                    key.SetValue("DetachState", newState.ToString());
                else
                    key.SetValue("DetachState", newState.ToString() + " ");
            }
        }

        /// <summary>
        /// Request that the system come out of a suspended state so we can continue to raise detach events.
        /// </summary>
        public void RequestDetachButtonPress()
        {
            // Only writes the registry; the DetachStateChanged event comes through the watcher.
            SetDetachState(DetachStateType.DetachStateButtonPress);
        }

        /// <summary>
        /// Helper method to cancel the pending button press.
        /// </summary>
        public void CancelDetachButtonPress()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey(@"Software\Microsoft\SurfaceDTX\Latch"))
            {
                // The current time makes each write differ, so the watcher sees a change even when
                // DetachState is already Cancel.
                key.SetValue("CancelDetachButtonPress", DateTime.Now.ToString());
                SetDetachState(DetachStateType.DetachStateCancel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the status of the latch.
        /// </summary>
        public LatchStatusType LatchStatus
        {
            get
            {
                return m_latchStatus;
            }

            private set
            {
                // Repeats are dropped here, so LatchChanged fires only on a real change.
                if (m_latchStatus == value)
                {
                    return;
                }

                m_latchStatus = value;
                FireLatchChangedEvent(m_latchStatus);
            }
        }

        /// <summary>
        /// Request that we generate a Detach State changed event
        /// </summary>
        public void RequestDetachStateChangeEvent()
        {
            // Only Cancel moves to AttachedBd; any other state is assigned to itself and raises no
            // event.
            DetachState = DetachState == DetachStateType.DetachStateCancel ? DetachStateType.DetachStateAttachedBd : DetachState;
        }

        /// <summary>
        /// Gets the DetachState.
        /// </summary>
        public DetachStateType DetachState
        {
            get
            {
                return m_detachState;
            }

            private set
            {
                // Equal states raise nothing here; repeats reach listeners only through the
                // trailing-space path in UpdateProperties.
                if (m_detachState == value)
                {
                    return;
                }

                m_detachState = value;
                FireDetachStateChangedEvent(m_detachState);
            }
        }

        /// <summary>
        /// Fires after the device present changed.
        /// </summary>
        public event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        /// <summary>
        /// This function does the actual firing of the event.
        /// </summary>
        /// <param name="present">True if the device is now connected.</param>
        private void FireDevicePresentChangedEvent(bool present)
        {
            // Copying the delegate keeps it from turning null between the check and the call if a
            // handler unsubscribes on another thread.
            var handler = IsDevicePresentChanged;
            if (handler != null)
            {
                handler(this, new DevicePresentChangedEventArgs { Present = present });
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the device is present.
        /// </summary>
        public bool IsDevicePresent
        {
            get
            {
                return m_isDevicePresent;
            }

            private set
            {
                if (m_isDevicePresent != value)
                {
                    m_isDevicePresent = value;
                    FireDevicePresentChangedEvent(value);
                }
            }
        }

        /// <summary>
        /// Occurs when the latch status has changed.
        /// </summary>
        public event EventHandler<LatchChangedEventArgs> LatchChanged;

        /// <summary>
        /// This function does the actual firing of the event.
        /// </summary>
        /// <param name="latchStatus">The passed in new latch status.</param>
        private void FireLatchChangedEvent(LatchStatusType latchStatus)
        {
            var handler = LatchChanged;
            if (handler != null)
            {
                handler(this, new LatchChangedEventArgs { LatchStatus = latchStatus, IsSilent = false });
            }
        }

        /// <summary>
        /// Raised when the state of the detach switch changes.
        /// </summary>
        public event EventHandler<DetachStateChangedEventArgs> DetachStateChanged;

        /// <summary>
        /// This function raises the DetachStateChanged event
        /// </summary>
        /// <param name="state">the state to send with the event args.</param>
        private void FireDetachStateChangedEvent(DetachStateType state)
        {
            var handler = DetachStateChanged;
            if (handler != null)
            {
                handler(this, new DetachStateChangedEventArgs { DetachState = state });
            }
        }

        /// <summary>
        /// This is so that the client application knows when they can subscribe to our events.
        /// If they are loose coupled to this class they may get raised events before they have a chace to 
        /// Subscribe to the event.
        /// </summary>
        public event EventHandler CanSubscribeToLatchChanged;

        /// <summary>
        /// Actually does the firing of the event.
        /// </summary>
        private void FireCanSubscribeToLatchChanged()
        {
            EventHandler handler = CanSubscribeToLatchChanged;
            if (handler != null)
            {
                // Passes null instead of EventArgs.Empty, so handlers must not dereference the
                // args.
                handler(this, null);
            }
        }

        // Finalizer.
        ~MockLatch()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(disposing) with false is optimal in terms of
            // maintainability and readability.
            Dispose(false);
        }

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // So the garbage collector doesn't call our destructor.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Actual method that does the clean-up.
        /// </summary>
        /// <param name="disposing">True if Dispose is calling us.</param>
        private void Dispose(bool disposing)
        {
            // With disposing false nothing is released, because the timers and the watcher are
            // managed objects that may already be finalized.
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        /// <summary>
        /// Calling this a second time throws, because m_changeWatcher is null after the first call.
        /// </summary>
        private void ReleaseManagedResources()
        {
            // The timers are detached but not stopped; a running one keeps ticking with no
            // handler.
            m_latchOpenTimer.Tick -= LatchIsOpenTimerTick;
            m_latchCloseTimer.Tick -= LatchIsClosedTimerTick;
            m_changeWatcher.Stop();
            m_changeWatcher.EventArrived -= LatchWatcherEventHandler;
            m_changeWatcher.Dispose();
            m_changeWatcher = null;
        }
    }
}
