using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistUI.Notification;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.SupportAssistUI.ViewModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// Start of SupportAssistUI.exe ["launch"] Action=&lt;action&gt; [Mode=..] [Language=xx-YY] [referrer=..] [SessionId=..]
    /// (033 starts it so): builds the container, takes the agent's launch arguments (pipe request
    /// GetLaunchArguments), applies them through AppViewModel (which hands off to a running main window and
    /// exits), and opens the window of the action: the passive maintenance scan confirmation, the passive driver
    /// scan notification, or the main window for every other action. Action=Notify queueid=.. titleid=..
    /// descriptionid=.. snoozingduration=.. persistanceduration=.. isshowntouser=.. shows the tray notification
    /// instead; a click on it asks the agent to redirect to that notification.
    /// </summary>
    public partial class App : Application
    {
        private const string NotifyAction = "Notify";
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(App));

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ApplicationInfo.CommandLineArgs = new Utility.CommandLineArgs();
            CommandTable.Load();
            DependencyConfiguration.Configure(ApplicationConfiguration.AppSettings);
            UserJourneyTest.UserJourneyConnectionSetup();
            string action = ApplicationInfo.CommandLineArgs[CommandLineArgsName.Action] ?? ApplicationInfo.CommandLineArgs.DefaultAction;

            if (action.Equals(NotifyAction, StringComparison.OrdinalIgnoreCase))
            {
                ApplicationInfo.BalloonNotificationClicked += OnBalloonNotificationClicked;
                // Blocks until the notification is clicked or gone.
                new NotifyMessageHandler().ShowNotification(e.Args.Where(arg => !arg.Equals("launch", StringComparison.OrdinalIgnoreCase)).ToArray());
                Shutdown();
                return;
            }

            LaunchArgs launchArguments = GetLaunchArguments();
            bool isPopup = action == CommandLineArgsValue.PassiveMaintenanceScanConfirmation.ToString()
                || action == CommandLineArgsValue.PassiveDriverScanNotification.ToString();
            if (isPopup)
            {
                // A pop-up is a process of its own beside a running main window: it is not handed off.
                launchArguments.IsUIRunning = bool.FalseString;
            }
            var appViewModel = new AppViewModel(launchArguments);
            appViewModel.MergePlatformStyles();

            Window window;
            if (action == CommandLineArgsValue.PassiveMaintenanceScanConfirmation.ToString())
            {
                window = new PassiveMaintenanceScanConfirmation();
            }
            else if (action == CommandLineArgsValue.PassiveDriverScanNotification.ToString())
            {
                window = new PassiveDriverScanNotification();
            }
            else
            {
                window = new MainWindow();
            }
            MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// The agent's launch arguments; defaults (English) when the agent doesn't answer.
        /// </summary>
        private static LaunchArgs GetLaunchArguments()
        {
            var pipe = new CommunicationPipeClientHelper();
            try
            {
                string reply = pipe.SendRequest(JsonConvert.SerializeObject(new ClientRequest { RequestType = ClientApi.GetLaunchArguments.ToString() }));
                if (!string.IsNullOrEmpty(reply) && !reply.StartsWith("error", StringComparison.OrdinalIgnoreCase))
                {
                    // A ClientRequest whose one entry holds the launch arguments.
                    return JsonConvert.DeserializeObject<LaunchArgs>(JsonConvert.DeserializeObject<ClientRequest>(reply).Response[0].Value);
                }
                Logger.Error("The agent gave no launch arguments: " + reply);
            }
            catch (Exception ex)
            {
                Logger.Error("Launch arguments not received from the agent: " + ex.Message);
            }
            finally
            {
                pipe.ClosePipe();
            }
            return new LaunchArgs { Language = "en-US" };
        }

        private static void OnBalloonNotificationClicked(object sender, string queueId)
        {
            DependencyConfiguration.UnityContainer.Resolve<IWebApiClient>().InvokeWebAPI(new SAWebApiCommand
            {
                ApiName = ClientApi.RedirectNotification.ToString(),
                ApiArg = new List<string> { "QueueID=" + queueId }
            });
        }
    }
}
