/*
 * Shows a tray icon with a balloon tip built from checked key=value arguments and keeps a WinForms
 * message loop running until the notification ends. With neither snooze nor persistence, the icon
 * lasts about ten seconds and the application shuts down. Otherwise click handlers are attached
 * and, with a snooze, a static timer repeats the balloon until the persistence period has passed.
 * A click hands the queue id kept in the icon's Tag to ApplicationInfo, then shuts both the WPF
 * and WinForms applications down.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Services.SupportAssist.DomainModel;
using System.Windows.Forms;
using System.Drawing;
using Torritix.Services.SupportAssist.Logger;
using System.Text;
using System.Threading.Tasks;
using Application = System.Windows.Application;
using Torritix.Services.SupportAssist.CommunicationPipe;
using System.Collections.Generic;
using System.Threading;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.CommonUtilities;


namespace Torritix.Services.SupportAssist.SupportAssistUI.Notification
{
    /// <summary>
    /// Notification implementation for prewin 10 OSes
    /// </summary>
    public class PreWin10NotificationCommand : BaseNotification, INotificationCommand
    {
        readonly static ILogger Logger = LogManager.GetLogger(typeof(PreWin10NotificationCommand));
        StringBuilder ClickFeedData;
        IWebApiClient WebApiClient { get; set; }
        /// <summary>
        /// Static, so the timer handler, the click handlers and DisposeNotificationFromTray all act
        /// on the icon created by the latest ShowNotification.
        /// </summary>
        public static NotifyIcon NotifyIcon { get; set; }
        public NotificationModel NotificationInfo { get; set; }
        /// <summary>
        /// Set when the icon is shown; TimerEventProcessor measures the persistence period in days
        /// from it.
        /// </summary>
        public static DateTime CurrentDateTime { get; set; }
        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="webApiClient">Object instance for IWebApiClient interface</param>
        public PreWin10NotificationCommand(IWebApiClient webApiClient)
        {
            WebApiClient = webApiClient;
        }

        /// <summary>
        /// Method to show notification
        /// </summary>
        /// <param name="arg">Collection of args passed in from command line</param>
        [ExcludeFromCodeCoverage]
        public void ShowNotification(string[] arg)
        {
            try
            {
                // Arguments after arg[0] are read by position as key=value pairs: queueid,
                // titleid, descriptionid, snoozingduration, persistanceduration, isshowntouser.
                // Keys compare case-insensitively. Fewer arguments, an empty value or a different
                // key returns without showing anything.
                if (arg == null || arg.Length < 7)
                {
                    return;
                }

                // For "queueid=42" the key check passes case-insensitively, and "42" later becomes
                // the icon's Tag, the value handed on when the notification is clicked.
                CommandKalueInfo commandKalueInfo = GetValueFromCommand(arg[1], '=');
                if(commandKalueInfo == null || string.IsNullOrEmpty(commandKalueInfo.Key) || string.IsNullOrEmpty(commandKalueInfo.Value) || commandKalueInfo.Key.ToLower() != "queueid")
                {
                    return;
                }

                CommandKalueInfo title = GetValueFromCommand(arg[2], '=');
                if (title == null || string.IsNullOrEmpty(title.Key) || string.IsNullOrEmpty(title.Value) || title.Key.ToLower() != "titleid")
                {
                    return;
                }

                CommandKalueInfo description = GetValueFromCommand(arg[3], '=');
                if (description == null || string.IsNullOrEmpty(description.Key) || string.IsNullOrEmpty(description.Value) || description.Key.ToLower() != "descriptionid")
                {
                    return;
                }

                CommandKalueInfo snoozingDuration = GetValueFromCommand(arg[4], '=');
                if (snoozingDuration == null || string.IsNullOrEmpty(snoozingDuration.Key) || string.IsNullOrEmpty(snoozingDuration.Value) || snoozingDuration.Key.ToLower() != "snoozingduration")
                {
                    return;
                }

                CommandKalueInfo persistanceDuration = GetValueFromCommand(arg[5], '=');
                if (persistanceDuration == null || string.IsNullOrEmpty(persistanceDuration.Key) || string.IsNullOrEmpty(persistanceDuration.Value) || persistanceDuration.Key.ToLower() != "persistanceduration")
                {
                    return;
                }

                CommandKalueInfo IsShownToUser = GetValueFromCommand(arg[6], '=');
                if (IsShownToUser == null || string.IsNullOrEmpty(IsShownToUser.Key) || string.IsNullOrEmpty(IsShownToUser.Value) || IsShownToUser.Key.ToLower() != "isshowntouser")
                {
                    return;
                }

                // A value that doesn't parse leaves 0 for the durations and false for
                // isShownTouser, so "snoozingduration=abc" behaves like no snooze and an
                // unparsable flag still shows the balloon.
                int snoozeDuration, persistDuration;
                int.TryParse(snoozingDuration.Value, out snoozeDuration);
                int.TryParse(persistanceDuration.Value, out persistDuration);
                bool.TryParse(IsShownToUser.Value, out bool isShownTouser);
                NotificationInfo = new NotificationModel { TitleId = title.Value, DescriptionID = description.Value, SnoozingDuration = snoozeDuration, PersistanceDuration = persistDuration, IsShownToUser = isShownTouser };

                // Icon is null when the bundled SVG is missing; Tag carries the queue id read by
                // OnNotificatinIconClick.
                NotifyIcon = new NotifyIcon
                {
                    Visible = true,
                    Icon = GetNotificationIcon(GetNotificationImage()),
                    Text = "SupportAssist" + Environment.NewLine + title.Value,
                    Tag = commandKalueInfo.Value,
                    BalloonTipTitle = title.Value,
                    BalloonTipText = description.Value,
                };
                
                PreWin10NotificationCommand.CurrentDateTime = DateTime.Now;
                Logger.Info("InsideUI  IsShownToUser :" + isShownTouser);

                //If Persistant and Snooze notifications are not available.
                if (snoozeDuration < 1 && persistDuration < 1)
                {
                    if (!isShownTouser)
                    {
                        NotifyIcon.ShowBalloonTip(7000);
                    }

                    Task.Run(() =>
                    {
                        System.Windows.Forms.Application.Run();
                    });

                    Thread.Sleep(10000);
                    DisposeNotificationFromTray();
                    return;
                }
                // If Snooze duration have value.
                else
                {
                    // Snooze is in hours: 2 gives an interval of 7,200,000 ms, and values above
                    // about 596 hours do not fit in the int Interval. With persistence set but no
                    // snooze, no timer starts and the icon stays until clicked.
                    if (snoozeDuration > 0)
                    {
                        reminder.Tick += new EventHandler(TimerEventProcessor);
                        reminder.Interval = (int)TimeSpan.FromHours(snoozeDuration).TotalMilliseconds;
                        reminder.Start();
                    }
                }

                // Handlers are attached only on the persistent path; the one-shot path above
                // returns before reaching them.
                NotifyIcon.BalloonTipClosed += _notifyIcon_BalloonTipClosed;
                NotifyIcon.BalloonTipClicked += OnBalloonTipClicked;
                NotifyIcon.Click += OnNotificatinIconClick;

                if (!isShownTouser)
                {
                    NotifyIcon.ShowBalloonTip(7000);
                }
                
                // Blocks this thread in a message loop, which also delivers the timer ticks
                // started above, until Application.Exit in DisposeNotificationFromTray.
                System.Windows.Forms.Application.Run();
            }
            catch (Exception e)
            {
                Logger.Error("Unable to initialize notify icon " + e);
            }
        }

        /// <summary>
        /// Method to call on timer tick and check the persistanceDuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerEventProcessor(Object sender, EventArgs e)
        {
            //Check wheather the persistance period (days from the first showing) is over.
            //If Yes then stop the timer.
            if (
                    DateTime.Now > PreWin10NotificationCommand.CurrentDateTime.AddDays(NotificationInfo.PersistanceDuration)
                )
            {
                reminder.Stop();
            }

            NotifyIcon.ShowBalloonTip(7000);

        }

        private void _notifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
        }

        private void OnBalloonTipClicked(object sender, EventArgs e)
        {
            // Clicking the balloon behaves exactly like clicking the icon.
            OnNotificatinIconClick(null,null);
        }

        private void OnNotificatinIconClick(object sender, EventArgs e)
        {
            try
            {
                List<string> susloadParams = new List<string>();
                // The queue id from Tag is stored and passed to ApplicationInfo's click event
                // before the tray is disposed; if anything throws first, the error is logged and
                // the icon stays.
                ApplicationInfo.NotificationQueueId = NotifyIcon.Tag.ToString();
                susloadParams.Add("QueueID=" + NotifyIcon.Tag?.ToString());
                ApplicationInfo.IsFromNotification = true;
                ApplicationInfo.OnBalloonNotificationClickEvent(NotifyIcon.Tag.ToString());
                DisposeNotificationFromTray();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in PreWin10NotificationCommand.OnNotificatinIconClick: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Static and shared by all instances, so each ShowNotification that starts a snooze adds
        /// another Tick subscription to this one timer.
        /// </summary>
        private static System.Windows.Forms.Timer reminder = new System.Windows.Forms.Timer();
        
        public void DisposeNotificationFromTray()
        {
            // Hides the icon before disposing it, then switches WPF to explicit shutdown, shuts it
            // down and exits the WinForms loops, which ends the Application.Run in
            // ShowNotification; Application.Current must exist.
            NotifyIcon.Visible = false;
            NotifyIcon.Icon = null;
            NotifyIcon.Dispose();
            Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
            System.Windows.Forms.Application.Exit();
        }

        private void _notifyIcon_Disposed(object sender, EventArgs e)
        {
            Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
            System.Windows.Forms.Application.Exit();
        }
    }
}
