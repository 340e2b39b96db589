/*
 * Runs a once-a-day sync through a mailbox agent whose loop handles three messages: RegisterTime,
 * SyncTimeReached and RescheduleTime. RegisterTime registers and starts a DailySync job whose body
 * launches a detached poller, checkDateThenSync, which checks every 10 minutes until the sync time
 * passes. Once it passes, the poller runs the enumeration and then the notification workers
 * through dailySyncDependentJobs, but only if the system is idle and no clients are connected.
 * Otherwise it posts RescheduleTime. SyncTimeReached and RescheduleTime each compute a new time,
 * store it as the last field of the init settings, and post RegisterTime back to the same agent,
 * which closes the cycle.
 */
using System;
using System.Threading;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosInterface;
using TelemetryMsgs = PhobosTelemetry.TelemetryHelper.TelemetryMsgs;
using TelemetrySend = Microsoft.FSharp.Core.FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Microsoft.FSharp.Core.Unit>;
using JobProcessorAgent = FSharpx.Control.AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>;
using InitSettingsAgent = FSharpx.Control.AutoCancelAgent<SydeVel.MessageInitSettings.InitSettingsData>;
using TTLAgent = FSharpx.Control.AutoCancelAgent<SydeVel.LifetimeState.TTLAction>;
using InitSettingsData = SydeVel.MessageInitSettings.InitSettingsData;
using InitSettingsRecord = SydeVel.MessageTypeHelpers.Validated.Incoming.Init.Settings;
using MainState = SydeVel.MessageHandler.MainState;
using PhobosMsgs = SydeVel.MessageHandler.PhobosMsgs;
using RegistrationResponse = SydeVel.Workers.Helpers.RegistrationResponse;
using Helpers = SydeVel.Workers.Helpers;

public static class DailySync
{
    /// <summary>
    /// Mirrors an F# discriminated union: the internal constructor keeps the three nested classes
    /// as the only cases, each built through a NewX factory and tested with IsX.
    /// </summary>
    [Serializable]
    public abstract class DailySyncMsg : IEquatable<DailySyncMsg>
    {
        internal DailySyncMsg()
        {
        }

        public static DailySyncMsg NewRegisterTime(DateTime item)
        {
            return new RegisterTime(item);
        }

        public bool IsRegisterTime
        {
            get { return this is RegisterTime; }
        }

        public static DailySyncMsg NewSyncTimeReached(IPhobos item)
        {
            return new SyncTimeReached(item);
        }

        public bool IsSyncTimeReached
        {
            get { return this is SyncTimeReached; }
        }

        public static DailySyncMsg NewRescheduleTime(Tuple<DateTime, IPhobos> item)
        {
            return new RescheduleTime(item);
        }

        public bool IsRescheduleTime
        {
            get { return this is RescheduleTime; }
        }

        /// <summary>
        /// Case numbers are RegisterTime 0, SyncTimeReached 1 and RescheduleTime 2; Equals and
        /// GetHashCode use them to tell cases apart.
        /// </summary>
        public int Tag
        {
            get
            {
                if (this is RescheduleTime)
                {
                    return 2;
                }
                if (this is SyncTimeReached)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Any instance that is neither RegisterTime nor SyncTimeReached falls through to the
        /// RescheduleTime cast.
        /// </summary>
        private object ItemValue
        {
            get
            {
                if (this is RegisterTime registerTime)
                {
                    return registerTime.Item;
                }
                if (this is SyncTimeReached syncTimeReached)
                {
                    return syncTimeReached.Item;
                }
                return ((RescheduleTime)this).Item;
            }
        }

        /// <summary>
        /// Two messages are equal only when they are the same case and their payloads are equal by
        /// object.Equals. A RescheduleTime tuple therefore compares structurally, field by field.
        /// </summary>
        public bool Equals(DailySyncMsg obj)
        {
            if (obj == null || Tag != obj.Tag)
            {
                return false;
            }
            return object.Equals(ItemValue, obj.ItemValue);
        }

        public sealed override bool Equals(object obj)
        {
            return Equals(obj as DailySyncMsg);
        }

        public sealed override int GetHashCode()
        {
            object item = ItemValue;
            // Multiplication binds tighter than XOR, so a RescheduleTime whose tuple hashes to 5
            // gives (2*397) ^ 5 = 794 ^ 5 = 799.
            return Tag * 397 ^ (item == null ? 0 : item.GetHashCode());
        }

        [Serializable]
        public class RegisterTime : DailySyncMsg
        {
            internal RegisterTime(DateTime item)
            {
                Item = item;
            }

            public DateTime Item { get; }
        }

        [Serializable]
        public class SyncTimeReached : DailySyncMsg
        {
            internal SyncTimeReached(IPhobos item)
            {
                Item = item;
            }

            public IPhobos Item { get; }
        }

        [Serializable]
        public class RescheduleTime : DailySyncMsg
        {
            internal RescheduleTime(Tuple<DateTime, IPhobos> item)
            {
                Item = item;
            }

            public Tuple<DateTime, IPhobos> Item { get; }
        }
    }

    /// <summary>
    /// This is F#'s default async builder. Delay, Bind and Zero on it compose FSharpAsync values
    /// from C#.
    /// </summary>
    private static FSharpAsyncBuilder AsyncBuilder
    {
        get { return ExtraTopLevelOperators.DefaultAsyncBuilder; }
    }

    /// <summary>
    /// Wraps a C# lambda as an F# function value so it can be passed to F# APIs that expect curried
    /// functions.
    /// </summary>
    private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f)
    {
        return FSharpFunc<T, TResult>.FromConverter(f);
    }

    public static DateTime generateNewSyncTimeUtc()
    {
        // DateTime.Today is local midnight, so this gives tomorrow at 09:00 local time.
        DateTime startTime = DateTime.Today.AddDays(1.0).AddHours(9.0); //default start at 9am local time
        TimeSpan maxOffsetHours = TimeSpan.FromHours(8.0); //no random greater than 8 hours

        //Delay the time by up to `maxOffsetHours`.
        //4 should be the expected value, but this provides a wide enough range without ballooning too much
        double maxOffsetMinutes = maxOffsetHours.TotalMinutes;
        Random random = new Random();
        // Next(480) returns 0 to 479, so the start falls between 09:00 and 16:59 local. For
        // example, an offset of 75 gives 10:15 local, which is then converted to UTC.
        int offsetTime = random.Next((int)maxOffsetMinutes);
        DateTime offSetStartTime = startTime.AddMinutes((double)offsetTime);
        return offSetStartTime.ToUniversalTime(); //We always wish dailysync time to be in UTC
    }

    //This is mostly just a formatter to take a DateTime into a human readable format w/ local time and UTC
    public static string humanReadableSyncTime(DateTime utcTime)
    {
        DateTime localTime = utcTime.ToLocalTime();
        return string.Format("{0:yyyy-MM-dd HH':'mm} (local) -> {1:yyyy-MM-dd HH':'mm} (utc)", localTime, utcTime);
    }

    public static void dailySyncDependentJobs(IPhobos phobos,
                                              FSharpMailboxProcessor<DailySyncMsg> dsMBP,
                                              TelemetrySend telemetrySend,
                                              JobProcessorAgent jobProcessor,
                                              InitSettingsAgent jobInitSettings,
                                              TTLAgent enumTTL)
    {
        // Both workers are captured as delegates with phobos and the DailySync source already
        // bound. Enumeration is always launched with forceSync set to false.
        Func<TelemetrySend, TTLAgent, bool, FSharpAsync<Unit>> enumAsyncWorker =
            (send, ttl, forceSync) => InternalJobHelper.launchSystemEnumeration(phobos, InternalJobHelper.InternalJobSource.DailySync, send, ttl, forceSync);
        Func<TelemetrySend, InitSettingsAgent, FSharpAsync<Unit>> notifAsyncWorker =
            (send, settings) => InternalJobHelper.requestNotificationsAndAddons(phobos, InternalJobHelper.InternalJobSource.DailySync, send, settings);

        Logger.Log.Info("Starting job to run enumeration and notification workers");

        //Construct a combined worker
        FSharpAsync<Unit> combinedWorker = AsyncBuilder.Delay(Fun<Unit, FSharpAsync<Unit>>(unitVar =>
            AsyncBuilder.Bind(enumAsyncWorker(telemetrySend, enumTTL, false),
                Fun<Unit, FSharpAsync<Unit>>(enumResult => notifAsyncWorker(telemetrySend, jobInitSettings)))));

        // Each run gets a fresh Guid and its own CancellationTokenSource.
        Guid jobGuid = Guid.NewGuid();
        CancellationTokenSource jobCancel = new CancellationTokenSource();
        var jobType = JobProcessor.JobType.DailySync;
        var allRequiredJob = new JobProcessor.ZENRILINJob(jobGuid, null, jobCancel, true, jobType, combinedWorker);

        RegistrationResponse response = Helpers.registerJob(allRequiredJob, jobProcessor);
        if (response is RegistrationResponse.RegistrationSuccess success)
        {
            //Queue the job up to start
            jobProcessor.Post(JobProcessor.JobProcessorInfo<object>.NewStartJob(success.Item));
            // This is posted as soon as the job is queued, not when it finishes. The next day's
            // time is therefore chosen while the workers may still be running.
            dsMBP.Post(DailySyncMsg.NewSyncTimeReached(phobos)); //Notify dailySync is ready to generate a new time
            return;
        }

        //Retry daily sync job to run sometime later.
        dsMBP.Post(DailySyncMsg.NewRescheduleTime(Tuple.Create(DateTime.UtcNow, phobos)));
    }

    /// <summary>
    /// Returns a curried F# function. dailySyncDependentJobs runs only once all four remaining
    /// arguments have been applied.
    /// </summary>
    public static FSharpFunc<TelemetrySend, FSharpFunc<JobProcessorAgent, FSharpFunc<InitSettingsAgent, FSharpFunc<TTLAgent, Unit>>>> startDailySync(
        IPhobos phobos,
        FSharpMailboxProcessor<DailySyncMsg> dsMBP)
    {
        return Fun<TelemetrySend, FSharpFunc<JobProcessorAgent, FSharpFunc<InitSettingsAgent, FSharpFunc<TTLAgent, Unit>>>>(telemetrySend =>
            Fun<JobProcessorAgent, FSharpFunc<InitSettingsAgent, FSharpFunc<TTLAgent, Unit>>>(jobProcessor =>
                Fun<InitSettingsAgent, FSharpFunc<TTLAgent, Unit>>(jobInitSettings =>
                    Fun<TTLAgent, Unit>(enumTTL =>
                    {
                        dailySyncDependentJobs(phobos, dsMBP, telemetrySend, jobProcessor, jobInitSettings, enumTTL);
                        // F# unit is represented as null when seen from C#.
                        return null;
                    }))));
    }

    //Here we'll wait until the syncTime is reached and then start sync. Down this path we come again after sync is done
    internal static FSharpAsync<Unit> checkDateThenSync(DateTime syncTimeUtc,
                                                        FSharpMailboxProcessor<DailySyncMsg> dsMBP,
                                                        TelemetrySend telemetrySend,
                                                        MainState state,
                                                        DateTime currentTimeUtc)
    {
        // Delay defers the whole body until the async is started. The phobos lookup and time check
        // therefore happen on every run, not when the async is built.
        return AsyncBuilder.Delay(Fun<Unit, FSharpAsync<Unit>>(unitVar =>
        {
            FSharpOption<IPhobos> phobosOption = state.phobos.PostAndReply(
                Fun<FSharpAsyncReplyChannel<FSharpOption<IPhobos>>, PhobosMsgs>(rc => PhobosMsgs.NewGetPhobos(rc)), null);
            // An F# None option is null here. In that case the poller stops and does not
            // reschedule.
            if (phobosOption == null)
            {
                Logger.Log.Error("Daily sync could not get a phobos reference");
                return AsyncBuilder.Zero();
            }

            IPhobos p = phobosOption.Value;
            // The test is inclusive, so a current time exactly equal to the sync time starts the
            // sync.
            if (currentTimeUtc >= syncTimeUtc)
            {
                Logger.Log.Info("Daily sync time has been reached {0}. Starting daily sync.", humanReadableSyncTime(syncTimeUtc));
                state.telemetry.agent.Post(TelemetryMsgs.IssueOutOfBandGetRequest);
                return AsyncBuilder.Bind(Helpers.asyncIdleCheck(p), Fun<bool, FSharpAsync<Unit>>(isSystemIdle =>
                {
                    bool clientsConnected = state.torritixSender.PostAndReply(
                        Fun<FSharpAsyncReplyChannel<bool>, TorritixChannel.TorritixServerData>(r => TorritixChannel.TorritixServerData.NewClientConnectionStatus(r)), null);
                    // Either connected clients or a busy system is enough to postpone the sync. A
                    // postponed sync is retried 15 minutes after now.
                    if (clientsConnected || !isSystemIdle)
                    {
                        Logger.Log.Info("Clients connected: {0}", clientsConnected);
                        Logger.Log.Info("SystemIdle:{0}", isSystemIdle);
                        dsMBP.Post(DailySyncMsg.NewRescheduleTime(Tuple.Create(DateTime.UtcNow, p)));
                        return AsyncBuilder.Zero();
                    }

                    // Applies the curried startDailySync to all four arguments at once, which runs
                    // dailySyncDependentJobs synchronously.
                    FSharpFunc<TelemetrySend, JobProcessorAgent>.InvokeFast(startDailySync(p, dsMBP), telemetrySend, state.jobProcessor, state.jobInitSettings, state.enumTTL);
                    return AsyncBuilder.Zero();
                }));
            }

            // Time was not yet reached
            Logger.Log.Debug("Daily sync time not reached {0}", humanReadableSyncTime(syncTimeUtc));
            // The poll interval is 10 minutes, which is 600000 ms for Sleep. After a reschedule
            // posted at 14:00 UTC with a target of 14:15, the checks at 14:00 and 14:10 fail and
            // the one at 14:20 fires.
            TimeSpan minutes = TimeSpan.FromMinutes(10.0);

            //wait for 10 min and check the DateTime again, and see if it has reached dailysync time.
            return AsyncBuilder.Bind(FSharpAsync.Sleep((int)minutes.TotalMilliseconds),
                Fun<Unit, FSharpAsync<Unit>>(sleepResult => checkDateThenSync(syncTimeUtc, dsMBP, telemetrySend, state, DateTime.UtcNow)));
        }));
    }

    /// <summary>
    /// Returns the registration result without starting the job; the caller posts StartJob on
    /// success.
    /// </summary>
    public static RegistrationResponse asyncTimer(DateTime syncTimeUtc,
                                                  FSharpMailboxProcessor<DailySyncMsg> dsMBP,
                                                  TelemetrySend telemetrySend,
                                                  MainState state)
    {
        // The job body only fires off the poller with FSharpAsync.Start and returns at once.
        // Polling continues detached from the job, with no cancellation token passed.
        FSharpAsync<Unit> startAsyncTimer = AsyncBuilder.Delay(Fun<Unit, FSharpAsync<Unit>>(unitVar =>
        {
            Logger.Log.Info("Daily sync timer started");
            FSharpAsync.Start(checkDateThenSync(syncTimeUtc, dsMBP, telemetrySend, state, DateTime.UtcNow), null);
            return AsyncBuilder.Zero();
        }));

        //Because we depend on both enumeration and notifications completing, we'll make daily sync as a job that block notifications
        CancellationTokenSource cancel = new CancellationTokenSource();
        var job = new JobProcessor.ZENRILINJob(Guid.NewGuid(), null, cancel, true, JobProcessor.JobType.DailySync, startAsyncTimer);
        return Helpers.registerJob(job, state.jobProcessor);
    }

    private static FSharpAsync<Unit> checkDailySyncTimeReached(FSharpMailboxProcessor<DailySyncMsg> inbox, MainState state)
    {
        // Receive with null waits with no timeout. Every branch ends by returning this same
        // function, so the loop continues after each message.
        return AsyncBuilder.Delay(Fun<Unit, FSharpAsync<Unit>>(unitVar =>
            AsyncBuilder.Bind(inbox.Receive(null), Fun<DailySyncMsg, FSharpAsync<Unit>>(msg =>
            {
                if (msg is DailySyncMsg.RegisterTime registerTime)
                {
                    DateTime syncTimeUtc = registerTime.Item;
                    Logger.Log.Trace("DailySyncMBP RegisterTime");

                    var telemetryAgent = state.telemetry.agent; //hold object to call (incase it changes or falls out of scope)
                    TelemetrySend telemetrySend = Fun<TelemetryMsgs, Unit>(arg00 =>
                    {
                        telemetryAgent.Post(arg00);
                        return null;
                    });

                    //immediately register a job because we now have a time
                    RegistrationResponse response = asyncTimer(syncTimeUtc, inbox, telemetrySend, state);
                    // A job that registers is started immediately, which begins polling toward the
                    // new time.
                    if (response is RegistrationResponse.RegistrationSuccess success)
                    {
                        //Queue the job up to start
                        Logger.Log.Debug("Registering the DailySync timer job");
                        state.jobProcessor.Post(JobProcessor.JobProcessorInfo<object>.NewStartJob(success.Item));
                    }
                    else
                    {
                        // On failure, the Guid of the job that blocked registration is taken from
                        // the error or delayed response for the log and telemetry message.
                        Guid jobId = response is RegistrationResponse.RegistrationError error
                            ? error.Item.Item1
                            : ((RegistrationResponse.RegistrationSuccessDelayed)response).Item.Item1;
                        string message = "Failed to start daily sync due to blocking job: " + jobId;
                        Logger.Log.Info(message);
                        state.telemetry.agent.Post(TelemetryMsgs.NewPushClientEvent(
                            new Tuple<string, FSharpOption<string>, FSharpOption<string>>("blocked_dailysync", null, FSharpOption<string>.Some(message))));
                    }

                    return checkDailySyncTimeReached(inbox, state);
                }
                else if (msg is DailySyncMsg.SyncTimeReached syncTimeReached)
                {
                    IPhobos p = syncTimeReached.Item;
                    // The new time is a fresh random slot tomorrow, not the old time plus a day.
                    DateTime syncTimeUtc = generateNewSyncTimeUtc();

                    //set new sync time
                    string message = "Daily sync time reached, setting new sync time to " + humanReadableSyncTime(syncTimeUtc);
                    Logger.Log.Info(message);
                    state.telemetry.agent.Post(TelemetryMsgs.NewPushClientEvent(
                        new Tuple<string, FSharpOption<string>, FSharpOption<string>>("syncreached_dailysync", null, FSharpOption<string>.Some(message))));

                    // PostAndReply blocks this loop until the settings agent answers with the
                    // current record.
                    InitSettingsRecord oldSettings = state.jobInitSettings.PostAndReply(
                        Fun<FSharpAsyncReplyChannel<InitSettingsRecord>, InitSettingsData>(c => InitSettingsData.NewGetSettings(c)), null);
                    // Every field is copied unchanged except the last, which is replaced with the
                    // new sync time in round-trip "o" format under the invariant culture. The
                    // phobos reference is sent along with the record.
                    state.jobInitSettings.Post(InitSettingsData.NewSetSettings(new InitSettingsRecord( //Update settings correctly.
                        oldSettings.Context,
                        oldSettings.Locale,
                        oldSettings.ProxyType,
                        oldSettings.ProxyPort,
                        oldSettings.ProxyURL,
                        oldSettings.ProxyUser,
                        oldSettings.ProxyPassword,
                        oldSettings.Upload,
                        oldSettings.Download,
                        oldSettings.NotificationLow,
                        oldSettings.NotificationMedium,
                        oldSettings.NotificationHigh,
                        oldSettings.Entitlement,
                        JsonHelper.JsonSetting<string>.NewValue(syncTimeUtc.ToString("o", System.Globalization.CultureInfo.InvariantCulture))),
                        p));

                    //Register the new dailysync time
                    inbox.Post(DailySyncMsg.NewRegisterTime(syncTimeUtc));

                    return checkDailySyncTimeReached(inbox, state);
                }
                else
                {
                    // Any message that is not RegisterTime or SyncTimeReached is treated as
                    // RescheduleTime.
                    var rescheduleTime = (DailySyncMsg.RescheduleTime)msg;
                    DateTime utcTimeToReschedule = rescheduleTime.Item.Item1;
                    IPhobos p = rescheduleTime.Item.Item2;
                    // The delay is counted from the time carried in the message, not from the
                    // original sync time. For example, 14:00 UTC becomes 14:15 UTC.
                    DateTime newUtcTimeToReschedule = utcTimeToReschedule.AddMinutes(15.0);
                    Logger.Log.Info("Rescheduling daily sync for {0}", humanReadableSyncTime(newUtcTimeToReschedule));

                    InitSettingsRecord oldSettings = state.jobInitSettings.PostAndReply(
                        Fun<FSharpAsyncReplyChannel<InitSettingsRecord>, InitSettingsData>(c => InitSettingsData.NewGetSettings(c)), null);
                    state.jobInitSettings.Post(InitSettingsData.NewSetSettings(new InitSettingsRecord( //Update settings correctly.
                        oldSettings.Context,
                        oldSettings.Locale,
                        oldSettings.ProxyType,
                        oldSettings.ProxyPort,
                        oldSettings.ProxyURL,
                        oldSettings.ProxyUser,
                        oldSettings.ProxyPassword,
                        oldSettings.Upload,
                        oldSettings.Download,
                        oldSettings.NotificationLow,
                        oldSettings.NotificationMedium,
                        oldSettings.NotificationHigh,
                        oldSettings.Entitlement,
                        JsonHelper.JsonSetting<string>.NewValue(newUtcTimeToReschedule.ToString("o", System.Globalization.CultureInfo.InvariantCulture))),
                        p));

                    //Register the new dailysync time
                    inbox.Post(DailySyncMsg.NewRegisterTime(newUtcTimeToReschedule));

                    return checkDailySyncTimeReached(inbox, state);
                }
            }))));
    }

    /// <summary>
    /// Starts the agent with the message loop as its body. The loop receives this inbox and the
    /// shared MainState.
    /// </summary>
    public static AutoCancelAgent<DailySyncMsg> createDailySyncMBP(MainState state)
    {
        return AutoCancelAgent<DailySyncMsg>.Start(
            Fun<FSharpMailboxProcessor<DailySyncMsg>, FSharpAsync<Unit>>(inbox => checkDailySyncTimeReached(inbox, state)));
    }
}
