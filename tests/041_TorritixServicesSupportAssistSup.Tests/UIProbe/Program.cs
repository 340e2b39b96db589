// Runs one job of SupportAssistUI as its start does, without a window, and prints what it left as JSON:
//   UIProbe launch <UI command line...>   env UIPROBE_LAUNCHARGS (LaunchArgs JSON), UIPROBE_KATANAPORT, UIPROBE_KEY
//   UIProbe ie                              env UIPROBE_IEVERSION (the IE version the machine's registry gives)
//   UIProbe notify <notification args...>  (needs DISPLAY)
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.Notification;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.SupportAssistUI.ViewModel;
using Unity;

namespace UIProbe
{
    public static class Program
    {
        /// <summary>
        /// Returns 0 after the launch, ie or notify job and 2 for any other first argument. The
        /// configuration and container setup runs before the switch, so every job starts from the
        /// same state.
        /// </summary>
        public static int Main(string[] args)
        {
            // The host and port are set before DependencyConfiguration.Configure receives these
            // settings; when UIPROBE_KATANAPORT is unset, the port is "1".
            ApplicationConfiguration.AppSettings.HostName = "127.0.0.1";
            ApplicationConfiguration.AppSettings.KatanaPort = Environment.GetEnvironmentVariable("UIPROBE_KATANAPORT") ?? "1";
            ApplicationInfo.CommandLineArgs = new Torritix.Services.SupportAssist.SupportAssistUI.Utility.CommandLineArgs();
            DependencyConfiguration.Configure(ApplicationConfiguration.AppSettings);
            // The key the agent's web API checks the calls' signatures with (the UI's SupportAssistKey setting).
            string key = Environment.GetEnvironmentVariable("UIPROBE_KEY");
            if (key != null)
            {
                // Registered under the name "SupportAssist" after Configure has built the
                // container the jobs resolve from. The environment variable holds the key bytes in
                // base64.
                DependencyConfiguration.UnityContainer.RegisterInstance<IKeyProvider>("SupportAssist", new SupportAssistKeyProvider { Key = Convert.FromBase64String(key) });
            }
            switch (args[0])
            {
                case "launch":
                    // Only the constructor runs and the view model is dropped. What is printed is
                    // read back afterwards from ApplicationInfo and from the current thread's UI
                    // culture.
                    new AppViewModel(JsonConvert.DeserializeObject<LaunchArgs>(Environment.GetEnvironmentVariable("UIPROBE_LAUNCHARGS")));
                    Console.WriteLine(JsonConvert.SerializeObject(new
                    {
                        ApplicationInfo.Language,
                        ApplicationInfo.Culture,
                        UICulture = Thread.CurrentThread.CurrentUICulture.Name,
                        ApplicationInfo.LaunchAction,
                        ApplicationInfo.LaunchSource,
                        ApplicationInfo.WindowState,
                        ApplicationInfo.Referrer,
                        ApplicationInfo.GuidID,
                        ApplicationInfo.Platform,
                        ApplicationInfo.WSPort
                    }));
                    return 0;
                case "ie":
                    // Writes the chosen IE version into the local machine key before
                    // SetBrowserFeature runs, so the emulator reads the value the test set.
                    // UIPROBE_IEVERSION must be set, because SetValue rejects a null value.
                    using (RegistryKey ie = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                    {
                        ie.SetValue("svcVersion", Environment.GetEnvironmentVariable("UIPROBE_IEVERSION"));
                    }
                    DependencyConfiguration.UnityContainer.Resolve<IBrowserEmulator>().SetBrowserFeature();
                    string[] features = { "FEATURE_BROWSER_EMULATION", "FEATURE_WEBSOCKET", "FEATURE_SSLUX", "FEATURE_SCRIPTURL_MITIGATION" };
                    // Each feature is read under the SupportAssistUI.exe value name in the current
                    // user's FeatureControl key, and a missing value gives null. ZoomFactor is
                    // then added from the Zoom key, and all pairs are printed as one JSON object.
                    Console.WriteLine(JsonConvert.SerializeObject(features.ToDictionary(f => f, f => Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\" + f, "SupportAssistUI.exe", null))
                        .Concat(new[] { new System.Collections.Generic.KeyValuePair<string, object>("ZoomFactor", Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Internet Explorer\Zoom", "ZoomFactor", null)) })
                        .ToDictionary(p => p.Key, p => p.Value)));
                    return 0;
                case "notify":
                    var command = new PreWin10NotificationCommand(DependencyConfiguration.UnityContainer.Resolve<IWebApiClient>());
                    // Running as a background thread, the notification and its message loop cannot
                    // keep the process alive once Main exits.
                    var shown = new Thread(() => command.ShowNotification(args.Skip(1).ToArray())) { IsBackground = true };
                    shown.Start();
                    // Polls every 100 ms, at most 300 times (about 30 seconds), stopping early
                    // once the icon is visible or the thread has ended.
                    for (int i = 0; i < 300 && PreWin10NotificationCommand.NotifyIcon?.Visible != true && shown.IsAlive; i++)
                    {
                        Thread.Sleep(100);
                    }
                    var icon = PreWin10NotificationCommand.NotifyIcon;
                    // StillShowing is true when ShowNotification had not yet returned at this
                    // point. The two durations are null when the command has no NotificationInfo.
                    Console.WriteLine(JsonConvert.SerializeObject(new
                    {
                        Shown = icon?.Visible == true,
                        Tag = icon?.Tag,
                        BalloonTipTitle = icon?.BalloonTipTitle,
                        BalloonTipText = icon?.BalloonTipText,
                        StillShowing = shown.IsAlive,
                        SnoozingDuration = command.NotificationInfo?.SnoozingDuration,
                        PersistanceDuration = command.NotificationInfo?.PersistanceDuration
                    }));
                    // The notification's message loop is left to the process's end (the icon's finalizer would
                    // talk to the ended loop).
                    if (icon != null)
                    {
                        GC.SuppressFinalize(icon);
                    }
                    // Ends the process here, so the still-running notification thread and its loop
                    // end along with it.
                    Environment.Exit(0);
                    return 0;
            }
            return 2;
        }
    }
}
