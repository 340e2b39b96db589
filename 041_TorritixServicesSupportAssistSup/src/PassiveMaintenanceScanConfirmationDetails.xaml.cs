using System;
using System.Windows;
using System.Windows.Threading;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// Details of the passive maintenance scan, opened from its confirmation pop-up: goes on with the pop-up's
    /// countdown and runs the scan when it ends, unless the user runs it now or later (Run later only while
    /// deferrals are left). Uses the pop-up's connection to the agent.
    /// </summary>
    public partial class PassiveMaintenanceScanConfirmationDetails : Window
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly IClientRequestUtility _clientRequestUtility;
        private int _remainingSeconds;

        public PassiveMaintenanceScanConfirmationDetails(int remainingSeconds)
        {
            InitializeComponent();
            _clientRequestUtility = DependencyConfiguration.UnityContainer.Resolve<IClientRequestUtility>();
            _remainingSeconds = remainingSeconds;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SupportAssistClient.ScheduleScanConfirmationTitle;
            TbDetails.Text = SupportAssistClient.PassiveScanDetailsText;
            BtnRunNow.Content = SupportAssistClient.PassiveScanRunNow;
            BtnRunLater.Content = SupportAssistClient.PassiveScanRunlater;
            Rect workingArea = SystemParameters.WorkArea;
            Left = workingArea.Right - ActualWidth - 3;
            Top = workingArea.Bottom - ActualHeight - 3;
            ShowRemainingTime();
            _timer.Tick += (timer, args) =>
            {
                if (_remainingSeconds-- <= 0)
                {
                    Send("RunPassiveMaintenanceScan");
                }
                else
                {
                    ShowRemainingTime();
                }
            };
            _timer.Start();
            BtnRunLater.Visibility = int.TryParse(_clientRequestUtility.GetWebApiResponseByCommand("GetPassiveMaintenanceScanRemainingDeferralCount"), out int deferrals)
                && deferrals > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowRemainingTime()
        {
            TbCountdown.Text = string.Format(SupportAssistClient.PassiveScanConfirmDialogMessage, _remainingSeconds);
        }

        private void RunNow_Click(object sender, RoutedEventArgs e)
        {
            Send("RunPassiveMaintenanceScan");
        }

        private void RunLater_Click(object sender, RoutedEventArgs e)
        {
            Send("DeferPassiveMaintenanceScan");
        }

        private void Send(string command)
        {
            _timer.Stop();
            _clientRequestUtility.GetWebApiResponseByCommand(command);
            Dispatcher.BeginInvoke(new Action(Close), DispatcherPriority.Background);
        }
    }
}
