using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using SurfaceDTX.Native;
using SurfaceDTX.Utility;
using SurfaceDTX.ViewModel;

namespace SurfaceDTX.View
{
    /// <summary>
    /// This view class displays the SC control control panel user interface.
    /// </summary>
    public partial class SurfaceDTXView : Window, IDisposable
    {
        private SurfaceDTXViewModel m_vm;

        #region Notification Attach Close Animation

        private double m_closeThreshold; // In device independent resolution
        private double m_closeStartY; 
        private double m_closeProcessGridStartY; 
        private bool m_closing; 

        #endregion

        #region Other
        private SurfaceDTXVisualState m_oldState;
        private bool m_cancelNextSlideout;
        #endregion

        #region Constructor and Support

        /// <summary>
        /// Initializes a new instance of the SC control panel user interface class.
        /// </summary>
        public SurfaceDTXView()
        {
            // Create Application Delegate and Context
            DataContext = m_vm = new SurfaceDTXViewModel();
            // Seeded from the view model so the first state change is compared against the real
            // starting state rather than the enum default.
            m_oldState = m_vm.SurfaceDTXState;

            InitializeComponent();

            // The window is placed at the bottom-right of the work area, so it stays clear of the
            // taskbar. This uses only the work area's width and height, which assumes the work
            // area starts at 0,0.
            Left = SystemParameters.WorkArea.Width - Width;
            Top = SystemParameters.WorkArea.Height - Height;

            SystemParameters.StaticPropertyChanged += SystemParametersStaticPropertyChanged;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            m_vm.PropertyChanged += VMPropertyChanged;

            // Prepare UI
            VisualStateManager.GoToElementState(MainOuterGrid, "Default", true);

            // Prepare UI, slide out
            Dispatcher.InvokeAsync(() =>
            {
                // Setting NotificationAttached first makes the following SlidingOut pick the
                // attach-notification fade-out, so the window starts with its panel faded away and
                // SlideOutComplete is reported to the view model. Background priority defers this
                // until after layout and the constructor finish.
                m_vm.SurfaceDTXState = SurfaceDTXVisualState.NotificationAttached;
                m_vm.SurfaceDTXState = SurfaceDTXVisualState.SlidingOut;
            }, System.Windows.Threading.DispatcherPriority.Background);

        }
        #endregion

        #region Methods

        /// <summary>
        /// Once we have a WPF window and it has a valid window handle, start the base battery
        /// monitoring and the tray background watcher.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;

            // These need the HWND source, which exists only once OnSourceInitialized runs, not in
            // the constructor.
            m_vm.BaseBattery.Start(source);
            NotificationArea.StartTrayBackgroundWatcher(source);
        }

        #endregion

        #region Event Receivers

        /// <summary>
        /// Handle window load to remove alt-tab support.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void SurfaceDTXWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Make application not alt-tab-able.
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // This adds WS_EX_TOOLWINDOW to the existing extended style instead of replacing it,
            // so the other bits are kept.
            int extStyle = (int)NativeMethods.GetWindowLong(helper.Handle, NativeMethods.GWL_EXSTYLE);
            extStyle |= NativeMethods.WS_EX_TOOLWINDOW;
            NativeMethods.SetWindowLongPtr(helper.Handle, NativeMethods.GWL_EXSTYLE, (IntPtr)extStyle);
        }
       
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The icon state is toggled away and then back, so the setter runs twice and the tray
            // icon is re-applied after a display change. Setting the same value once might be
            // ignored.
            var soid = m_vm.TrayIconState;
            m_vm.TrayIconState = TrayIconState.SystemAlert;
            m_vm.TrayIconState = soid;
        }

        /// <summary>
        /// Handles the static property changed event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event for the property changed.</param>
        private void SystemParametersStaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Listen for work area changes in order to dynamically update
            // location if taskbar moves.
            if (e.PropertyName == "WorkArea")
            {
                Left = SystemParameters.WorkArea.Width - Width;
                Top = SystemParameters.WorkArea.Height - Height;
            }
        }

        /// <summary>
        /// Handles the view model property changed event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event for the property changed.</param>
        private void VMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Listen to the visual state property to trigger the proper animation
            if (e.PropertyName == "SurfaceDTXState")
            {
                SurfaceDTXVisualState currentState = m_vm.SurfaceDTXState;

                if (currentState != m_oldState)
                {
                    switch (currentState)
                    {
                        // ProcessList
                        case SurfaceDTXVisualState.DetachProcessList:
                        case SurfaceDTXVisualState.BatteryLow:
                        case SurfaceDTXVisualState.BatteryCritical:
                        case SurfaceDTXVisualState.BatteryCriticalClose:
                        case SurfaceDTXVisualState.BatteryCriticalTerminate:
                            // Process list, early pop
                            string visualStateName = VisualStateToVisualStateName(currentState);
                            // The transition is instant (useTransitions false); the panel shows at
                            // once.
                            VisualStateManager.GoToElementState(MainOuterGrid, visualStateName, false);

                            // Grab focus for keyboard use
                            Focus();
                            Keyboard.Focus(this);
                            break;

                        // AttachListNotification
                        case SurfaceDTXVisualState.NotificationAttached:
                        case SurfaceDTXVisualState.NotificationReadyToDetach:
                        case SurfaceDTXVisualState.NotificationDetachTimeout:
                        case SurfaceDTXVisualState.NotificationFailedUnlatch:
                        case SurfaceDTXVisualState.NotificationFailedLatch:
                        case SurfaceDTXVisualState.NotificationFailedToStayUnlatched:
                        case SurfaceDTXVisualState.NotificationFailedGeneral:
                        case SurfaceDTXVisualState.NotificationLowTbBattery:
                            ShowAttachNotification(currentState, m_oldState);

                            // Grab focus for keyboard use
                            Focus();
                            Keyboard.Focus(this);
                            break;

                        // The fade-out chosen depends on which panel was showing, so this relies
                        // on m_oldState still holding the previous state at this point.
                        case SurfaceDTXVisualState.SlidingOut:
                            switch (m_oldState)
                            {
                                case SurfaceDTXVisualState.DetachProcessList:
                                case SurfaceDTXVisualState.BatteryLow:
                                case SurfaceDTXVisualState.BatteryCritical:
                                case SurfaceDTXVisualState.BatteryCriticalClose:
                                case SurfaceDTXVisualState.BatteryCriticalTerminate:
                                    ((Storyboard)Resources["SlideOutProcessList"]).Begin();
                                    break;
                                case SurfaceDTXVisualState.NotificationAttached:
                                case SurfaceDTXVisualState.NotificationReadyToDetach:
                                case SurfaceDTXVisualState.NotificationDetachTimeout:
                                case SurfaceDTXVisualState.NotificationFailedUnlatch:
                                case SurfaceDTXVisualState.NotificationFailedLatch:
                                case SurfaceDTXVisualState.NotificationFailedToStayUnlatched:
                                case SurfaceDTXVisualState.NotificationFailedGeneral:
                                case SurfaceDTXVisualState.NotificationLowTbBattery:
                                    {
                                        ((Storyboard)Resources["SlideOutAttachNotification"]).Begin();
                                        break;
                                    }
                                default:
                                    // Shouldn't happen
                                    break;
                            }
                            break;

                        case SurfaceDTXVisualState.Tray:
                            // Fly down, no state
                            VisualStateManager.GoToElementState(MainOuterGrid, "Default", false);
                            break;

                        default: 
                            // Shouldn't reach this case
                            break;
                    }
                }

                // Updated even when the state did not change, so SlidingOut always sees the state
                // that was showing just before it.
                m_oldState = currentState;
            }
        }

        /// <summary>
        /// Handle window close to do cleanup.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Window_Closed disposes the view model directly. Dispose() may later unhook the
            // handlers and dispose it again.
            m_vm.Dispose();
        }

        /// <summary>
        /// Notification area icon click handler.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void NotificationAreaIconClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                m_vm.SoftDetach();
            }
        }

        private static string VisualStateToVisualStateName(SurfaceDTXVisualState visualState)
        {
            string visualStateName = visualState.ToString();

            // Remove "Notification" prefix as the name doesn't match the visual state.
            if (visualStateName.Contains("BatteryCritical"))
            {
                visualStateName = "BatteryCritical";
            }
            else if (visualStateName.Contains("Notification"))
            {
                // This keeps the text after the first "Notification". For example,
                // NotificationFailedLatch becomes FailedLatch. Enum names must match the XAML
                // VisualState names after this mapping, or GoToElementState finds no state and
                // nothing is shown.
                visualStateName = visualStateName.Substring(visualStateName.IndexOf("Notification", StringComparison.Ordinal) + "Notification".Length);
            }
            return visualStateName;
        }

        /// <summary>
        /// Show the notification for attach states
        /// </summary>
        /// <param name="state">SurfaceDTX View model state to show notification for.</param>
        /// <param name="previousState">SurfaceDTX View model state before the transition to notification state.</param>
        private void ShowAttachNotification(SurfaceDTXVisualState state, SurfaceDTXVisualState previousState)
        {
            string visualStateName = VisualStateToVisualStateName(state);
            // The flag is set from the state being left, not the one being entered. If the
            // previous notification had its own timed storyboard, that storyboard's Completed may
            // still fire, and the flag makes BeginSlideOut swallow that one call so it cannot
            // slide out the new notification early.
            m_cancelNextSlideout = IsAutoSlideOutNotification(previousState);
            VisualStateManager.GoToElementState(MainOuterGrid, visualStateName, false);
        }

        /// <summary>
        /// Indicates whether a notification state should animation out after a predefined time.
        /// </summary>
        /// <param name="visualState">SurfaceDTX notification state to check.</param>
        private bool IsAutoSlideOutNotification(SurfaceDTXVisualState visualState)
        {
            switch (visualState)
            {
                case SurfaceDTXVisualState.NotificationAttached:
                case SurfaceDTXVisualState.NotificationDetachTimeout:
                case SurfaceDTXVisualState.NotificationFailedUnlatch:
                case SurfaceDTXVisualState.NotificationFailedLatch:
                case SurfaceDTXVisualState.NotificationFailedToStayUnlatched:
                case SurfaceDTXVisualState.NotificationFailedGeneral:
                case SurfaceDTXVisualState.NotificationLowTbBattery:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Starts slide out animation and begins sending the ReadyToSlideOut events 
        /// to the state machine so visible data is updated.
        /// </summary>
        /// <param name="sender">UI event source.</param>
        /// <param name="e">UI event args.</param>
        private void BeginSlideOut(object sender, EventArgs e)
        {
            // This consumes exactly one pending Completed event and then clears itself. Every
            // later timer expiry goes on to ReadyToSlideOut.
            if (m_cancelNextSlideout)
            {
                m_cancelNextSlideout = false;
                return;
            }

            m_vm.ReadyToSlideOut();
        }

        /// <summary>
        /// Slide out complete handler
        /// </summary>
        /// <param name="sender">UI event source.</param>
        /// <param name="e">UI event args.</param>
        private void SlideOutComplete(object sender, EventArgs e)
        {
            m_vm.SlideOutComplete();
        }

        /// <summary>
        /// Handler to detach key combination sequence and call into the state machine.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void SysKeyListenerPress(object sender, KeyEventArgs e)
        {
            // This is queued on the dispatcher rather than called inline, so the state change runs
            // after the key event finishes.
            Dispatcher.InvokeAsync(() => { m_vm.PressDetachButton(); } );
        }

        #endregion

        #region Process Close Swipe Support

        private void SetCloseThreshold(double partWayExposedY)
        {
            // The threshold is the minimum of the following (measured in device independent pixels):
            // (1) Halfway through the ProcessGrid's displayed opening (5.I)
            // (2) 150
            m_closeThreshold = Math.Min((ProcessGrid.ActualHeight - partWayExposedY) / 2, 150);
        }

        /// <summary>
        /// Sets the close threshold and makes the window the manipulation container.
        /// Right now, the close threshold does not update if the window is resized.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void CloseGrabberHitTest_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            SetCloseThreshold(
                ((TranslateTransform)((TransformGroup)ProcessGrid.RenderTransform).Children[3]).Y);
            // Using the window as container keeps the reported deltas stable while the grabber
            // itself moves with the grid.
            e.ManipulationContainer = this;
            e.Handled = true;
        }

        private void OnCloseManipulationStarting(double startY, bool mouse)
        {
            double processGridY =
                ((TranslateTransform)((TransformGroup)ProcessGrid.RenderTransform).Children[3]).Y;
            SetCloseThreshold(processGridY);
            m_closeStartY = startY;
            m_closeProcessGridStartY = processGridY;
            m_closing = true;
            if (mouse)
            {
                Mouse.Capture(CloseGrabberHitTest);
            }
            else
            {
                Stylus.Capture(CloseGrabberHitTest);
            }
        }

        private void CloseGrabberHitTest_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnCloseManipulationStarting(e.GetPosition(MainOuterGrid).Y, true);
        }

        private void CloseGrabberHitTest_StylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            OnCloseManipulationStarting(e.GetPosition(MainOuterGrid).Y, false);
        }

        private void SetProcessGridYTranslation(double y)
        {
            TransformGroup t = ProcessGrid.RenderTransform as TransformGroup;
            TranslateTransform y_transform = new TranslateTransform();
            y_transform.Y = y;
            // The transform is replaced rather than mutated, which also drops any value the
            // SlideInProcessList animation was holding on the old transform.
            t.Children[3] = y_transform;
        }

        /// <summary>
        /// Move the ProcessGrid down as directed by the finger.  As the slide is performed, do not allow the 
        /// ProcessGrid to move up.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void CloseGrabberHitTest_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
           // The touch path clamps at zero, so the grid can never move above its resting position.
           // Unlike the mouse and stylus path, it ignores any offset the grid already had when the
           // gesture started.
           double translation = e.CumulativeManipulation.Translation.Y <= 0 ? 0 : e.CumulativeManipulation.Translation.Y;

            SetProcessGridYTranslation(translation);

            e.Handled = true;
        }

        private void OnCloseManipulationDelta(double currentYPosition)
        {
            // Moves are only applied between a mouse or stylus down and up on the grabber. Plain
            // hovering also raises MouseMove, and this check ignores it.
            if (m_closing)
            {
                // The grid's starting offset is added back so a drag resumed mid-slide continues
                // from where the grid sits. For example, starting at Y=100 with a 30 offset and
                // moving to 150 gives 80.
                var originalY = currentYPosition - m_closeStartY + m_closeProcessGridStartY;
                double translation = originalY <= 0 ? 0 : originalY;
                SetProcessGridYTranslation(translation);
            }
        }

        private void CloseGrabberHitTest_MouseMove(object sender, MouseEventArgs e)
        {
            OnCloseManipulationDelta(e.GetPosition(MainOuterGrid).Y);
        }

        private void CloseGrabberHitTest_StylusMove(object sender, StylusEventArgs e)
        {
            OnCloseManipulationDelta(e.GetPosition(MainOuterGrid).Y);
        }

        private void OnCloseManipulationCompleted(double totalYTranslation)
        {
            // Only a downward drag past the threshold dismisses the panel. An upward or short drag
            // animates the grid back to Y=0.
            if (totalYTranslation > m_closeThreshold)
            {
                // The process list is dismissed through the detach-button path, so the state
                // machine treats the swipe like a second press. Other panels simply request a
                // slide-out.
                if (m_vm.SurfaceDTXState == SurfaceDTXVisualState.DetachProcessList)
                {
                    m_vm.PressDetachButton();
                }
                else
                {
                    m_vm.ReadyToSlideOut();
                }
            }
            else
            {
                ((Storyboard)Resources["SlideInProcessList"]).Begin();
            }
        }
        /// <summary>
        /// The finger has been lifted.  If past the threshold, slide the ProcessGrid down and fade away.
        /// If not past the threshold, slide the ProcessGrid back up.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void CloseGrabberHitTest_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            OnCloseManipulationCompleted(e.TotalManipulation.Translation.Y);
        }

        private void OnCloseManipulationCompleted(double endY, bool mouse)
        {
            m_closing = false;
            // This is measured from where the pointer went down and excludes the grid's starting
            // offset. It is compared against the threshold computed from that offset.
            double totalMoveY = endY - m_closeStartY;
            OnCloseManipulationCompleted(totalMoveY);
            if (mouse)
            {
                // Capture is released on the same device that was captured in
                // OnCloseManipulationStarting.
                Mouse.Capture(null);
            }
            else
            {
                Stylus.Capture(null);
            }
        }

        private void CloseGrabberHitTest_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnCloseManipulationCompleted(e.GetPosition(MainOuterGrid).Y, true);
        }

        private void CloseGrabberHitTest_StylusUp(object sender, StylusEventArgs e)
        {
            OnCloseManipulationCompleted(e.GetPosition(MainOuterGrid).Y, false);
        }

        #endregion
        #region Latch Error Support

        private void LatchErrorLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI comes from the hyperlink and is opened with the shell's default handler.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so no managed objects are touched from the finalizer thread.
        /// </summary>
        ~SurfaceDTXView()
        {
            // Do not re-create Dispose clean-up code here.
            Dispose(false);
        }

        public void Dispose()
        {
            // Put cleanup code in Dispose(bool disposing).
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
            // Remove event handlers
            SystemParameters.StaticPropertyChanged -= SystemParametersStaticPropertyChanged;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            // Release the VM
            if (m_vm != null)
            {
                m_vm.PropertyChanged -= VMPropertyChanged;
                m_vm.Dispose();
                m_vm = null;
            }
        }
        #endregion
    }
}
