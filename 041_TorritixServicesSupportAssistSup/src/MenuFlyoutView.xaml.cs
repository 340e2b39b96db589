/*
 * Code-behind for a flyout menu control: it passes menu clicks on to listeners through static
 * events, repositions the popup when it opens, and turns the whole control off while either of two
 * remote states is active. The constructor resolves the message wrapper from the Unity container
 * and subscribes to the wrapper's SRE-state and backdrop notifications and to the login window's
 * static backdrop event. Both handlers write their own flag and then recompute IsEnabled from both
 * flags, so the control stays disabled until neither reports "true". Because the click events are
 * static, a handler attached once receives clicks from every instance.
 */
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Unity;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    public partial class MenuFlyoutView
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MenuFlyoutView));
        private IMessageCallWrapper MessageCallWrapper { get; set; }
        public static event EventHandler OnDeRegister;
        public static event EventHandler OnMyaccountClick;
        public static event FlyMenuEventHandler OnFlyoutMenuClick;
        /// <summary>
        /// Both flags start false, so the control is enabled until a notification arrives; they are
        /// written only inside the dispatched handler actions.
        /// </summary>
        private bool isSRERunning;
        private bool isUIBackdropOpened;
        public delegate void FlyMenuEventHandler(object sender, FlyoutMenuType e);

        public MenuFlyoutView()
        {
            InitializeComponent();
            MessageCallWrapper = DependencyConfiguration.UnityContainer.Resolve<IMessageCallWrapper>();
            MessageCallWrapper.IsSREStateChanged += OnMessageCallWrapperIsSREStateChanged;
            MessageCallWrapper.IsUIBackdropOpened += OnMessageCallWrapperIsUIBackdropOpened;
            LoginWindow.IsUIBackdropOpened += OnMessageCallWrapperIsUIBackdropOpened;
            FlyOutMenu.Opened += OnFlyOutMenuOpened;
            FlyOutMenu.Closed += OnFlyOutMenuClosed;
        }

        private void OnFlyOutMenuClosed(object sender, EventArgs e)
        {
            // Clears the shift applied on open, so the next opening measures from the popup's
            // unshifted position.
            FlyOutMenu.HorizontalOffset = 0;
        }

        private void OnFlyOutMenuOpened(object sender, EventArgs e)
        {
            Point menuToggleButtonPoints = RegsiterToggleButton.PointToScreen(new Point(0, 0));
            Point mainFlyoutMenuContainer = FlyOutMenuContainer.PointToScreen(new Point(0, 0));
            // When the toggle button sits at or left of the container on screen, the popup is
            // moved by the width difference; for a 40-wide button and a 200-wide container the
            // offset is 40 - 200 = -160, a shift to the left.
            if (menuToggleButtonPoints.X <= mainFlyoutMenuContainer.X)
            {
                FlyOutMenu.HorizontalOffset = RegsiterToggleButton.ActualWidth - FlyOutMenuContainer.ActualWidth;
            }
        }
        public void OnFlyoutClick(object sender, RoutedEventArgs e)
        {
            FlyOutMenu.IsOpen = false;
        }

        private void OnMessageCallWrapperIsSREStateChanged(object sender, CommunicationPipe.MessageEventArguments e)
        {
            // The update is queued to this control's dispatcher at background priority; any
            // message other than exactly "true" clears the flag.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                isSRERunning = e.Message == "true" ? true : false;
                IsEnabled = !isSRERunning && !isUIBackdropOpened;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void OnMessageCallWrapperIsUIBackdropOpened(object sender, CommunicationPipe.MessageEventArguments e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                isUIBackdropOpened = e.Message == "true" ? true : false;
                IsEnabled = !isSRERunning && !isUIBackdropOpened;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void DeRegisterClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Sign in with different account.");
            if (OnDeRegister != null)
            {
                OnDeRegister(this, new EventArgs());
            }
        }

        public void AccountDetailsClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Account details menu is clicked.");
            if (OnMyaccountClick != null)
            {
                OnMyaccountClick(this, new EventArgs());
            }
        }
        public void PreferencesDetailsClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Preferences menu is clicked.");
            if (OnFlyoutMenuClick != null)
            {
                OnFlyoutMenuClick(this, FlyoutMenuType.PreferencesClick);
            }
        }
        private void OnFlyOutMenuPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In this tunnelling preview, the second and later clicks of a rapid sequence are
            // marked handled so they don't reach the menu items; single clicks pass through.
            if (e.ClickCount > 1)
                e.Handled = true;
       }
    }
}
