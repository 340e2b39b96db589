/*
 * Runs the service's own start-up work and builds the BSOD and Notifications jobs for clients.
 * launchInitFullSync chains three steps: a complete system enumeration, then add-on processing
 * with notification storage, then reading the current settings and passing them to the
 * scheduled-events function, which registers a daily sync time with the daily sync agent. The
 * download opt-in and the settings are read with PostAndReply and no timeout, so each read blocks
 * until the settings agent replies. storeNotifications merges the four notification record
 * versions into one tuple list and posts each HTML body to the notification web server agent. Both
 * job builders wrap their async work in a job with a fresh id and return a function that registers
 * it, so no work runs until a job processor is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosInterface;
using SydeVel;
using SydeVel.Workers;
using JobProcessorAgent = FSharpx.Control.AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>;
using InitSettingsAgent = FSharpx.Control.AutoCancelAgent<SydeVel.MessageInitSettings.InitSettingsData>;
using TTLAgent = FSharpx.Control.AutoCancelAgent<SydeVel.LifetimeState.TTLAction>;
using TelemetrySend = Microsoft.FSharp.Core.FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Microsoft.FSharp.Core.Unit>;
using TelemetryMsgs = PhobosTelemetry.TelemetryHelper.TelemetryMsgs;
using InitSettingsRecord = SydeVel.MessageTypeHelpers.Validated.Incoming.Init.Settings;
using Outgoing = SydeVel.MessageTypeHelpers.Validated.Outgoing;

/// <summary>The work the service does on its own (at start and at the daily sync): enumeration, add-ons and notifications.</summary>
public static class InternalJobHelper
{
    /// <summary>
    /// Tags where the internal work came from; its ToString text goes into the logs and into the
    /// telemetry events.
    /// </summary>
    public enum InternalJobSource
    {
        InitFullSync,
        DailySync
    }

    /// <summary>
    /// Posts one push-client event: the event name, then the source name as text (for example
    /// "DailySync"), then None.
    /// </summary>
    private static void track(TelemetrySend send, string name, InternalJobSource source) =>
        send.Invoke(TelemetryMsgs.NewPushClientEvent(Tuple.Create(name, FSharpOption<string>.Some(source.ToString()), (FSharpOption<string>)null)));

    /// <summary>A complete enumeration of the system (its TTL starts when the engine gives one).</summary>
    public static FSharpAsync<Unit> launchSystemEnumeration(IPhobos phobos, InternalJobSource source, TelemetrySend send, TTLAgent enumTTL, bool forceSync)
    {
        // Discards every progress report; returning null yields F# unit.
        FSharpFunc<Phobos.Reaver.EnumerationObserver.EnumerationObserverResults, Unit> ignoreProgress = FSharpFunc<Phobos.Reaver.EnumerationObserver.EnumerationObserverResults, Unit>.FromConverter(_ => null);
        // Bind makes the log line and the telemetry event wait until the enumeration helper's
        // async has completed. If the helper throws, neither runs. forceSync is only logged here
        // and never reaches the helper.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
            Helpers.systemEnumerationHelper(phobos, PhobosEnumerationType.Complete, FSharpOption<string>.Some(source.ToString()), send, enumTTL, ignoreProgress),
            FSharpFunc<Helpers.SystemEnumerationResults, FSharpAsync<Unit>>.FromConverter(results =>
            {
                Logger.Log.Info("{0} enumeration done in {1} s (forced: {2})", source, results.Duration, forceSync);
                track(send, "complete_internal_enumeration", source);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
    }

    /// <summary>The user's download opt-in (unset counts as opted in).</summary>
    internal static bool downloadAllowed(InitSettingsAgent settings)
    {
        // The null timeout makes PostAndReply wait without limit, so the caller's thread is held
        // until the settings agent answers.
        var optIn = settings.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<MessageInitSettings.UploadDownloadSettings>, MessageInitSettings.InitSettingsData>.FromConverter(
            rc => MessageInitSettings.InitSettingsData.NewGetUploadDownloadSetting(rc)), null).OptInDownloads;
        // OptInDownloads is an option: None (null here) gives true, Some true gives true and Some
        // false gives false.
        return optIn == null || optIn.Value;
    }

    /// <summary>The add-ons are loaded (downloaded when the user allows it) and their notifications gathered.</summary>
    public static FSharpAsync<Unit> requestNotificationsAndAddons(IPhobos phobos, InternalJobSource source, TelemetrySend send, InitSettingsAgent settings)
    {
        // Delay puts off the opt-in read and the add-on work until the async is run, so each run
        // reads the opt-in at that moment.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
        {
            bool download = downloadAllowed(settings);
            // Add-ons are processed before the query, so the count logged below comes from
            // notifications queried after processing.
            phobos.ProcessAddons(download, CertStoreLocation.LocalMachine);
            // Besides listing the notifications, storeNotifications posts each HTML body to the
            // web server. Only the count is kept here.
            int count = Notifications.storeNotifications(phobos.QueryAllNotification(CertStoreLocation.LocalMachine)).Count;
            Logger.Log.Info("{0}: add-ons processed (downloads allowed: {1}), {2} notifications", source, download, count);
            track(send, "complete_notifications", source);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }));
    }
}

namespace SydeVel
{
    /// <summary>The scheduled events kept in the settings: the daily sync time.</summary>
    public static class ScheduledEventsSettings
    {
        /// <summary>
        /// Registers the stored daily sync time with the daily sync agent, or a new one (tomorrow,
        /// 09:00 to 17:00 local) when none is stored or it cannot be read.
        /// </summary>
        public static FSharpFunc<InitSettingsRecord, FSharpAsync<Unit>> initScheduledEventSettingsAsync(AutoCancelAgent<DailySync.DailySyncMsg> dailySyncMBP)
        {
            // Each call of the returned function with a settings record gives a new delayed async,
            // so nothing is read or posted until that async runs.
            return FSharpFunc<InitSettingsRecord, FSharpAsync<Unit>>.FromConverter(settings => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                // Only the Value case of the setting is parsed. Any other case, or a string
                // parseISO8601 rejects, leaves stored as None.
                FSharpOption<DateTime> stored = settings.DailySyncTime is JsonHelper.JsonSetting<string>.Value value ? StringUtil.parseISO8601(value.Item) : null;
                // With no usable stored time, generateNewSyncTimeUtc picks one. A stored time goes
                // through ToUniversalTime before it is registered.
                DateTime syncTimeUtc = stored == null ? DailySync.generateNewSyncTimeUtc() : stored.Value.ToUniversalTime();
                Logger.Log.Info("Daily sync time: {0}", DailySync.humanReadableSyncTime(syncTimeUtc));
                // Post only queues the registration, so the async completes without waiting for
                // the daily sync agent.
                dailySyncMBP.Post(DailySync.DailySyncMsg.NewRegisterTime(syncTimeUtc));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            })));
        }
    }

    /// <summary>The service's first work after starting: enumeration, add-ons and notifications, then the daily sync.</summary>
    public static class InitFullSync
    {
        public static FSharpAsync<Unit> launchInitFullSync(IPhobos phobos, PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetry, InitSettingsAgent jobInitSettings,
            FSharpFunc<InitSettingsRecord, FSharpAsync<Unit>> scheduledEvents, TTLAgent enumTTL)
        {
            // Each telemetry message is posted to the telemetry agent without waiting. null is the
            // unit result.
            TelemetrySend send = FSharpFunc<TelemetryMsgs, Unit>.FromConverter(m => { telemetry.agent.Post(m); return null; });
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Every start of the returned async runs the whole chain again from the enumeration.
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                Logger.Log.Info("InitFullSync started");
                // forceSync is false for the start-up run. Each Bind starts the next step only
                // after the previous one finishes, so an exception in the enumeration or the
                // add-on step skips everything after it.
                return builder.Bind(InternalJobHelper.launchSystemEnumeration(phobos, InternalJobHelper.InternalJobSource.InitFullSync, send, enumTTL, false), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ =>
                    builder.Bind(InternalJobHelper.requestNotificationsAndAddons(phobos, InternalJobHelper.InternalJobSource.InitFullSync, send, jobInitSettings), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(___ =>
                    {
                        // Settings are read after the add-on step, without a timeout, and reflect
                        // whatever the settings agent holds at that moment.
                        InitSettingsRecord settings = jobInitSettings.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<InitSettingsRecord>, MessageInitSettings.InitSettingsData>.FromConverter(
                            rc => MessageInitSettings.InitSettingsData.NewGetSettings(rc)), null);
                        // The scheduled-events async becomes the last step, so the chain completes
                        // only when the daily sync time has been posted.
                        return scheduledEvents.Invoke(settings);
                    }))));
            }));
        }
    }

    /// <summary>The crashes (blue screens) the engine recorded.</summary>
    public static class BSOD
    {
        /// <summary>A job reporting the blue screens since the time to the client (BSOD Details).</summary>
        public static FSharpFunc<JobProcessorAgent, Helpers.RegistrationResponse> createBsodAnalyzeAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, bool isInternalJob, DateTime since)
        {
            // The same id goes into the registered job and into the outgoing message's job field.
            Guid jobId = Guid.NewGuid();
            FSharpAsync<Unit> work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                Logger.Log.Info("BSOD analyze worker started");
                // Only alerts whose type equals "bsod" ignoring case are kept, so "BSoD" matches.
                // Each becomes a record with its trigger time in UTC, written as
                // "yyyy-MM-ddTHH:mm:ssZ", its title, its message and its key/value pairs as
                // records.
                IJsonDocument[] crashes = phobos.GetSystemEvents(since)
                    .Where(alert => string.Equals(alert.Alert.type(), "bsod", StringComparison.OrdinalIgnoreCase))
                    .Select(alert => JsonRuntime.CreateRecord(new[]
                    {
                        new Tuple<string, object>("DateTime", alert.Alert.timeTriggered().ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                        new Tuple<string, object>("Title", alert.Alert.title()),
                        new Tuple<string, object>("Detail", alert.Alert.message()),
                        new Tuple<string, object>("Parameters", alert.AlertKeyValues.Select(kv => JsonRuntime.CreateRecord(new[] { new Tuple<string, object>("Key", kv.Item1), new Tuple<string, object>("Value", kv.Item2) }, "")).ToArray())
                    }, "")).ToArray();
                // The message is sent even when no crash matched, carrying an empty array. The
                // timestamp field holds the current UTC time in the same format as the crash
                // times.
                torritixSender.Invoke(Outgoing.outgoingMessage("BSOD", "Details", new Outgoing.JsonMessage(FSharpOption<Guid>.Some(jobId), null, null, null, null, null, null, null,
                    new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], null, null, new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], null,
                    new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], null, null, FSharpOption<string>.Some(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)), null, null, crashes)));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
            // Each job gets its own CancellationTokenSource. isInternalJob is passed through
            // unchanged.
            var job = new JobProcessor.ZENRILINJob(jobId, null, new CancellationTokenSource(), isInternalJob, JobProcessor.JobType.BSOD, work);
            // The job object is built once, and each call of the returned function hands that same
            // object to registerJob with the given processor.
            return FSharpFunc<JobProcessorAgent, Helpers.RegistrationResponse>.FromConverter(jobProcessor => Helpers.registerJob(job, jobProcessor));
        }
    }
}

namespace SydeVel.Workers
{
    /// <summary>The add-ons' notifications: their HTML is kept for the notification web server, their list goes to the client.</summary>
    public static class Notifications
    {
        /// <summary>(id, version, title, short text, category, HTML) of every notification.</summary>
        internal static List<Tuple<string, int, string, string, string, string>> storeNotifications(FSharpOption<NotificationRecords.Notifications> notifications)
        {
            var all = new List<Tuple<string, int, string, string, string, string>>();
            // With None, the empty list is returned and nothing is posted to the web server.
            if (notifications == null)
            {
                return all;
            }
            NotificationRecords.Notifications n = notifications.Value;
            // Versions are appended in order V1 to V4. V1 and V2 supply ShortText and Html, V3 and
            // V4 ShortDescription and HTML, so all four map to the same tuple layout.
            all.AddRange(n.V1.Select(x => Tuple.Create(x.Id, x.Version, x.Title, x.ShortText, x.Category, x.Html)));
            all.AddRange(n.V2.Select(x => Tuple.Create(x.Id, x.Version, x.Title, x.ShortText, x.Category, x.Html)));
            all.AddRange(n.V3.Select(x => Tuple.Create(x.Id, x.Version, x.Title, x.ShortDescription, x.Category, x.HTML)));
            all.AddRange(n.V4.Select(x => Tuple.Create(x.Id, x.Version, x.Title, x.ShortDescription, x.Category, x.HTML)));
            foreach (var notification in all)
            {
                // The web server key is built from the id and the version, so one id with two
                // versions is posted under two keys. Every entry is posted, repeated ones
                // included.
                NotificationWebserver.NotificationWebserver.notificationWsHtmlMBP.Post(NotificationWebserver.NotificationWebserver.NotificationWebServerHtmlMsgs.NewAddNotificationHtml(
                    Tuple.Create(NotificationWebserver.NotificationWebserver.BuildKeyForNotification(notification.Item1, notification.Item2), notification.Item6)));
            }
            return all;
        }

        /// <summary>
        /// A job gathering the notifications (resynced when forced; add-ons downloaded only when the
        /// user allows it) and sending their list with the address of each one's view.
        /// </summary>
        public static FSharpFunc<JobProcessorAgent, Helpers.RegistrationResponse> createNotificationsAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, bool isInternalJob,
            bool force, TelemetrySend telemetrySend, InitSettingsAgent jobInitSettings, TTLAgent enumTTL)
        {
            Guid jobId = Guid.NewGuid();
            FSharpAsync<Unit> work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                Logger.Log.Info("Notifications worker started (force: {0})", force);
                // The opt-in is read each time the job runs. It changes the outcome only on the
                // forced path, because the plain query takes no download flag.
                bool download = InternalJobHelper.downloadAllowed(jobInitSettings);
                var notifications = storeNotifications(force ? phobos.ForceResyncQueryAllNotifications(download, CertStoreLocation.LocalMachine) : phobos.QueryAllNotification(CertStoreLocation.LocalMachine));
                // With a 5000 ms timeout, PostAndReply throws a TimeoutException when the web
                // server agent does not answer. The work then stops before any telemetry or
                // response is sent.
                Tuple<IPAddress, ushort> server = NotificationWebserver.NotificationWebserver.notificationWSLifetime.PostAndReply(
                    FSharpFunc<FSharpAsyncReplyChannel<Tuple<IPAddress, ushort>>, NotificationWebserver.NotificationWebserver.NotificationWebServerMsgs>.FromConverter(
                        rc => NotificationWebserver.NotificationWebserver.NotificationWebServerMsgs.NewGetWSInformation(rc)), FSharpOption<int>.Some(5000));
                // Read once, this value is placed in the si parameter of every Url in this
                // response.
                Guid si = NotificationWebserver.NotificationWebserver.securityGuid();
                IJsonDocument[] list = notifications.Select(x => JsonRuntime.CreateRecord(new[]
                {
                    new Tuple<string, object>("Id", x.Item1),
                    new Tuple<string, object>("Version", x.Item2),
                    new Tuple<string, object>("Title", x.Item3),
                    new Tuple<string, object>("ShortText", x.Item4),
                    new Tuple<string, object>("Category", x.Item5),
                    new Tuple<string, object>("Url", server.Item2 == 0 ? null : FSharpOption<string>.Some(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}{2}?id={3}&version={4}&si={5}",
                        server.Item1, server.Item2, NotificationWebserver.NotificationWebserver.notificationViewEndpoint, Uri.EscapeDataString(x.Item1), x.Item2, si)))
                }, "")).ToArray();
                // The event's second item is the number of notifications as invariant text, for
                // example "4" for four entries.
                telemetrySend.Invoke(TelemetryMsgs.NewPushClientEvent(Tuple.Create("complete_notifications", FSharpOption<string>.Some(list.Length.ToString(CultureInfo.InvariantCulture)), (FSharpOption<string>)null)));
                // The list goes into its own field of the message, tagged with the job id, so the
                // client can match the response to its job.
                torritixSender.Invoke(Outgoing.outgoingMessage("Notifications", "Response", new Outgoing.JsonMessage(FSharpOption<Guid>.Some(jobId), null, null, null, null, null, null, null,
                    new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], null, null, new IJsonDocument[0], list, new IJsonDocument[0], null,
                    new IJsonDocument[0], new IJsonDocument[0], new IJsonDocument[0], null, null, null, null, null, new IJsonDocument[0])));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
            // The job is built the same way as the BSOD job, with JobType.Notifications and a
            // fresh CancellationTokenSource.
            var job = new JobProcessor.ZENRILINJob(jobId, null, new CancellationTokenSource(), isInternalJob, JobProcessor.JobType.Notifications, work);
            return FSharpFunc<JobProcessorAgent, Helpers.RegistrationResponse>.FromConverter(jobProcessor => Helpers.registerJob(job, jobProcessor));
        }
    }
}
