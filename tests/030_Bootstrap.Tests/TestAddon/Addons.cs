// A small add-on assembly the 030 tests load: each add-on reports what it sees through the
// adapters the host hands it (app-state entries, notification messages, realtime requests).
using System;
using System.Collections.Generic;
using System.Linq;
using Addon.Interfaces.V2;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddOn.Interfaces.V1;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Torritix.Notification.V1;

namespace TestAddon
{
    /// <summary>
    /// Wraps a plain action as an F# Async&lt;unit&gt; for the add-on interfaces. Delay defers the
    /// action, so it runs when the host starts the async rather than when Run is called; Zero then
    /// completes it with unit.
    /// </summary>
    internal static class Async
    {
        internal static FSharpAsync<Unit> Run(Action action) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                action();
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
    }

    public class CheckupNotification : ITorritixNotificationV1
    {
        /// <summary>
        /// Set by Load; HandleCallbackAsync and Dispose both read it, so Load has to come first.
        /// </summary>
        private LoadParametersV1 host;
        public string Id => "checkup";
        public int Version => 1;
        public string Category => "health";

        public Tuple<NotificationCriticalityV1, string> Load(LoadParametersV1 loadParameters)
        {
            host = loadParameters;
            return Tuple.Create(NotificationCriticalityV1.Medium, "device needs a checkup");
        }

        public string Html() => "<p>checkup</p>";
        public string Title() => "Checkup";
        public string ShortText() => "Time for a checkup";

        /// <summary>
        /// Sends one HTML update for each callback pair, in order, and then a single completion
        /// message. With no pairs, only the completion is sent.
        /// </summary>
        public FSharpAsync<Unit> HandleCallbackAsync(IEnumerable<Tuple<string, string>> callbackParams) => Async.Run(() =>
        {
            foreach (var p in callbackParams) host.phobosCommunicator.SendNotificationHtmlUpdateMessage(Id, Version, p.Item1, p.Item2);
            host.phobosCommunicator.SendNotificationCompleteMessage(Id, Version, NotificationCompleteResultEnumV1.COMPLETED, DateTime.UtcNow);
        });

        /// <summary>
        /// Leaves a marker in app state so a test can see that the host disposed this notification.
        /// </summary>
        public void Dispose() => host.appStateDataStoreAdapter.Value.AddEntry("testaddon.checkup.disposed", "true");
    }

    public class ReminderNotification : ITorritixNotificationV2
    {
        private LoadParametersV2 host;
        public string Id => "reminder";
        public int Version => 2;
        public string Category => "health";

        public Tuple<NotificationCriticalityV1, string> Load(LoadParametersV2 loadParameters)
        {
            host = loadParameters;
            return Tuple.Create(NotificationCriticalityV1.Low, "reminder due");
        }

        public string Html() => "<p>reminder</p>";
        public string Title() => "Reminder";
        public string ShortText() => "A reminder";

        public FSharpAsync<Unit> HandleCallbackAsync(IEnumerable<Tuple<string, string>> callbackParams) => Async.Run(() =>
            host.phobosCommunicator.SendNotificationCompleteMessage(Id, Version, NotificationCompleteResultEnumV1.COMPLETED, DateTime.UtcNow));

        /// <summary>
        /// The same disposal marker as the checkup notification, under this notification's own key.
        /// </summary>
        public void Dispose() => host.appStateDataStoreAdapter.Value.AddEntry("testaddon.reminder.disposed", "true");
    }

    public class InventoryAddon : IAddonV1
    {
        private LoadParametersV1 host;
        public string Id => "inventory";
        public int Version => 2;

        /// <summary>
        /// Keeps the host parameters for RunAsync and always asks to be loaded, giving a fixed
        /// reason text.
        /// </summary>
        public Tuple<bool, string> Load(LoadParametersV1 loadParameters)
        {
            host = loadParameters;
            return Tuple.Create(true, "always");
        }

        /// <summary>
        /// Each step reports through an app-state entry. testaddon.ran is added last, so its
        /// presence shows that the run got past every earlier entry.
        /// </summary>
        public FSharpAsync<Unit> RunAsync() => Async.Run(() =>
        {
            IAppStateDataStoreAdapterV1 appState = host.appStateDataStoreAdapter.Value;
            appState.AddEntry("testaddon.locale", host.reaverAdapter.GetLocale().Language);
            // An absent F# option arrives as null in C#, so a missing setting skips the download
            // and records "none". A download that returns no value also records "none".
            FSharpOption<string> url = host.reaverAdapter.GetSetting("wick", "test.download.url");
            FSharpOption<string> downloaded = url == null ? null : host.downloader.DownloadString(new Uri(url.Value));
            appState.AddEntry("testaddon.download", downloaded == null ? "none" : downloaded.Value);
            // Records, as a string, the number of items the test run log query returns for these
            // arguments.
            int runs = host.eventDataStoreAdapter.Value.GetTestRunResultLog(1, null, null, null).Count();
            appState.AddEntry("testaddon.testruns", runs.ToString());
            host.loggerAdapter.Info(Id, Version, "inventory done");
            appState.AddEntry("testaddon.ran", "true");
        });
    }

    public class ToolboxTip : IToolboxCustomNotificationV3, IDisposable
    {
        private LoadParametersV3 host;
        public string Id => "tip";
        public int Version => 3;
        public string ToastTitle => "Tip";
        public string ToastDescription => "A tip";
        public string Title => "Tip of the day";
        public string ShortDescription => "Tip";
        public string HTML => "<p>tip</p>";
        public string Status => "new";
        public string Level => "info";
        public string Category => "tips";
        public DateTime DisplayDate => new DateTime(2024, 1, 2, 0, 0, 0, DateTimeKind.Utc);
        public int Rank => 5;

        public Tuple<bool, string> Load(LoadParametersV3 loadParameters)
        {
            host = loadParameters;
            return Tuple.Create(true, "tips on");
        }

        /// <summary>
        /// Sends the event name together with the parameters flattened into one string; for
        /// example, pairs (a,1) and (b,2) give "a=1,b=2", and no parameters give an empty string.
        /// </summary>
        public FSharpAsync<Unit> HandleCallbackAsync(string eventName, IEnumerable<Tuple<string, string>> parameters) => Async.Run(() =>
            host.phobosCommunicator.SendNotificationHtmlUpdateMessage(Id, Version, eventName, string.Join(",", parameters.Select(p => p.Item1 + "=" + p.Item2))));

        public void Dispose() { }
    }

    public class RealtimeWatcher : IToolboxRealtimeAddonV4, IDisposable
    {
        private LoadParametersV4 host;
        public string Id => "watcher";
        public int Version => 4;

        public Tuple<bool, string> Load(LoadParametersV4 loadParameters)
        {
            host = loadParameters;
            return Tuple.Create(true, "watching");
        }

        public FSharpAsync<Unit> CheckRealtimeEvent(RealtimeMsgsV3 realtimeEvent) => Async.Run(() =>
        {
            // Each tag gets its own entry, which holds the device id of the latest event with that
            // tag. The host is then asked to show this watcher's notification.
            host.appStateDataStoreAdapter.Value.AddEntry("testaddon.realtime." + realtimeEvent.Tag, realtimeEvent.Device.Id);
            host.realtimeAdapter.ShowRealtimeNotification(Id, Version);
        });

        /// <summary>
        /// Reports that the add-on polls, although its RunAsync does nothing.
        /// </summary>
        public bool IsPolling() => true;
        public FSharpAsync<Unit> RunAsync() => Async.Run(() => { });
        public void Dispose() { }
    }
}
