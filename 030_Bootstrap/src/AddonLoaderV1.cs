/*
 * Creates add-on and notification types by reflection, asks each instance to load itself with the
 * given parameters, and logs and pushes one telemetry record for the outcome. Accepted instances
 * are wrapped in an AddonOrNotificationOptionV1 that the caller can later run or schedule. When
 * the parameters carry an app-state store adapter,
 * AddonLoaderCommon.GetAndUpdateInitialTriggerTime reads and may update the stored trigger time.
 * For add-ons that time is only a side effect, while for notifications it goes into the result.
 * The nested FSharpFunc subclasses are closures that carry the loaded instance and the telemetry
 * sink into F# option combinators and the deferred run.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using AddOn.Interfaces.V1;

public static class AddonLoaderV1
{
    /// <summary>
    /// Returns Some(AddonOption) when the add-on's Load reports true, and None (null) when it
    /// reports false or anything throws. An accepted add-on is returned whether or not a state
    /// store adapter exists; the adapter only decides whether its trigger time is initialised.
    /// </summary>
    public static FSharpOption<AddonLoaderV1.AddonOrNotificationOptionV1> InstantiateAndRunAddonFromTypeV1(
        LoadParametersV1 loadParameters, 
        Type addonType, 
        FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        try
        {
            // CreateInstance needs a public parameterless constructor, and a type that does not
            // implement IAddonV1 fails the cast; both cases land in the catch below and are not
            // rethrown.
            IAddonV1 addend = ((IAddonV1)Activator.CreateInstance(addonType));
            // Item1 says whether the add-on agreed to load and Item2 gives its reason, which is
            // reused in both the debug log and the telemetry record.
            Tuple<bool, string> x = addend.Load(loadParameters);

            if (x.Item1)
            {
                string reason;
                Telemetry.Addon loadTelemetryEntry;

                reason = x.Item2;
                Logger.Log.Debug("AddOn '{0}' with version {1} loaded with reason '{2}'.", addend.Id, addend.Version, reason);
                // The record is marked DETERMINATION_TRUE, and the reason goes through
                // makeOptional rather than being stored as a raw string.
                loadTelemetryEntry = new Telemetry.Addon(addend.Id, ((uint)addend.Version), Telemetry.AddonRecordType.TARGET, Telemetry.DeterminationType.DETERMINATION_TRUE, Common.optionalString.makeOptional(reason));

                // Telemetry is pushed before the state store is touched, so the load record is
                // sent even if the trigger-time update below throws and the method then returns
                // None.
                telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(loadTelemetryEntry));

                //get and maybe update the time at which this AddOn is to be triggered
                OptionModule.Iterate<IAppStateDataStoreAdapterV1>(new AddonStateInitializer(addend, telemetrySend), loadParameters.appStateDataStoreAdapter);

                // The add-on is not run here; AddonRunFunc defers RunAsync until the caller
                // invokes runAsync.
                return FSharpOption<AddonLoaderV1.AddonOrNotificationOptionV1>.Some(AddonLoaderV1.AddonOrNotificationOptionV1.NewAddonOption(new AddonLoaderV1.TriggeredAddonV1(new AddonRunFunc(addend), addend.Id, addend.Version)));
            }
            else
            {
                string reason;

                Telemetry.Addon loadTelemetryEntry;

                reason = x.Item2;
                Logger.Log.Debug("AddOn '{0}' with version {1} did NOT load with reason '{2}'.", addend.Id, addend.Version, reason);
                // The rejection record has the same shape as the success one but carries
                // DETERMINATION_FALSE.
                loadTelemetryEntry = new Telemetry.Addon(addend.Id, ((uint)addend.Version), Telemetry.AddonRecordType.TARGET, Telemetry.DeterminationType.DETERMINATION_FALSE, Common.optionalString.makeOptional(reason));


                telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(loadTelemetryEntry));
                // A null FSharpOption is F#'s None, so callers can filter rejected add-ons with
                // ordinary option functions.
                return null;
            }
        }
        catch (Exception ex)
        {
            // The F# printf format replaces %s with the type's full name to build the message
            // passed to LogAndTrackException along with the exception and telemetry sink.
            AddonLoaderCommon.LogAndTrackException(ex, ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Error when instantiating addon type '%s'.'")).Invoke(addonType.FullName), telemetrySend);

            return null;
        }
    }

  
    /// <summary>
    /// Works like the add-on loader, but Load returns a criticality instead of a bool. NotLoad
    /// means rejection, and every other value counts as loaded and is mapped to a determination by
    /// TransformCriticalityToDetermination. Unlike add-ons, a loaded notification with no state
    /// store adapter yields None, because Bind returns None for a None input.
    /// </summary>
    public static FSharpOption<AddonOrNotificationOptionV1> InstantiateAndLoadNotificationFromTypeV1(
      LoadParametersV1 loadParameters,
      Type notificationType, 
      FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        FSharpOption<AddonOrNotificationOptionV1> result;

        try
        {
            ITorritixNotificationV1 notification = (ITorritixNotificationV1)Activator.CreateInstance(notificationType);
            Tuple<NotificationCriticalityV1, string> loadResult = notification.Load(loadParameters);
            string reason;
 
            Telemetry.Addon loadTelemetryEntry;
 
            switch (loadResult.Item1)
            {
                case NotificationCriticalityV1.NotLoad:
                    {
                        reason = loadResult.Item2;
                        Logger.Log.Debug("Notification '{0}' with version '{1}' did NOT load with reason '{2}'", notification.Id, notification.Version, reason);
                        loadTelemetryEntry = new Telemetry.Addon(notification.Id, ((uint)notification.Version), Telemetry.AddonRecordType.TARGET, Telemetry.DeterminationType.DETERMINATION_FALSE, Common.optionalString.makeOptional(reason));
                        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(loadTelemetryEntry));
                        return null;
                    }
                default:
                    {
                        reason = loadResult.Item2;
                        NotificationCriticalityV1 criticality = loadResult.Item1;
                        Logger.Log.Debug("Notification '{0}' with version '{1}' loaded with reason '{2}'", notification.Id, notification.Version, reason);
                        // The determination comes from the criticality, so accepted notifications
                        // of different criticalities produce distinguishable telemetry records.
                        loadTelemetryEntry = new Telemetry.Addon(notification.Id, ((uint)notification.Version), Telemetry.AddonRecordType.TARGET, AddonLoaderCommon.TransformCriticalityToDetermination(criticality), Common.optionalString.makeOptional(reason));
                        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(loadTelemetryEntry));

                        //get and maybe update the time at which this AddOn is to be triggered
                        result = OptionModule.Bind<IAppStateDataStoreAdapterV1, AddonOrNotificationOptionV1>(new NotificationTriggerFunc(telemetrySend, notification, criticality), loadParameters.appStateDataStoreAdapter);
                        break;
                    }
            }

            return result;

        }
        catch (Exception ex)
        {
            AddonLoaderCommon.LogAndTrackException(ex, ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Error when instantiating notification type '%s'.'")).Invoke(notificationType.FullName), telemetrySend);

            return null;
        }
    }

    /// <summary>
    /// Immutable holder for an accepted add-on, pairing its deferred run function with the id and
    /// version captured at load time.
    /// </summary>
    [Serializable]
    public sealed class TriggeredAddonV1
    {
        internal FSharpFunc<Unit, FSharpAsync<Unit>> triggerRunAsync;
        internal string triggerId;
        internal int triggerVersion;

        public TriggeredAddonV1(FSharpFunc<Unit, FSharpAsync<Unit>> runAsync, string id, int version)
        {
            this.triggerRunAsync = runAsync; this.triggerId = id; this.triggerVersion = version;
        }

        public FSharpFunc<Unit, FSharpAsync<Unit>> runAsync => triggerRunAsync;
        public string id => triggerId;
        public int version => triggerVersion;

        /// <summary>
        /// %+A prints the object with F#'s structured formatter, including field names.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TriggeredAddonV1, string>, Unit, string, string, TriggeredAddonV1>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Two-case union with AddonOption (Tag 0) and NotificationOption (Tag 1). The internal
    /// constructor keeps outside code from adding cases, so the two Is properties and Tag cover
    /// every instance built by the factories.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class AddonOrNotificationOptionV1
    {
        public static AddonOrNotificationOptionV1 NewAddonOption(TriggeredAddonV1 item) => new AddonOption(item);

        internal AddonOrNotificationOptionV1() { }
        public bool IsAddonOption => (this is AddonLoaderV1.AddonOrNotificationOptionV1.AddonOption);

        public static AddonOrNotificationOptionV1 NewNotificationOption(AddonCommon.TriggeredNotificationV1 item) => new NotificationOption(item);

        public bool IsNotificationOption => (this is AddonLoaderV1.AddonOrNotificationOptionV1.NotificationOption);

        /// <summary>
        /// Tag is found by a type test, so any instance that is not a NotificationOption reports 0.
        /// </summary>
        public int Tag => (this is AddonLoaderV1.AddonOrNotificationOptionV1.NotificationOption) ? 1 : 0;

        /// <summary>
        /// Backs the DebuggerDisplay attribute, giving a compact %+0.8A rendering in the debugger.
        /// </summary>
        internal object __DebugDisplay() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AddonOrNotificationOptionV1, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);


        [Serializable]
        [DebuggerTypeProxy(typeof(AddonOptionDebugProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class AddonOption : AddonOrNotificationOptionV1
        {
            internal readonly TriggeredAddonV1 item;

            internal AddonOption(TriggeredAddonV1 item)
            {
                this.item = item;
            }

            public TriggeredAddonV1 Item => item;
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(NotificationOptionDebugProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class NotificationOption : AddonOrNotificationOptionV1
        {
            internal readonly AddonCommon.TriggeredNotificationV1 item;

            internal NotificationOption(AddonCommon.TriggeredNotificationV1 item)
            {
                this.item = item;
            }

            public AddonCommon.TriggeredNotificationV1 Item => item;
        }

        /// <summary>
        /// Debugger type proxies expose only Item, so inspecting a case shows the wrapped payload
        /// directly.
        /// </summary>
        internal sealed class AddonOptionDebugProxy
        {
            internal AddonLoaderV1.AddonOrNotificationOptionV1.AddonOption _obj;
            public AddonOptionDebugProxy(AddonLoaderV1.AddonOrNotificationOptionV1.AddonOption obj) { this._obj = obj; }

            public TriggeredAddonV1 Item => _obj.item;
        }

        internal sealed class NotificationOptionDebugProxy
        {
            internal AddonLoaderV1.AddonOrNotificationOptionV1.NotificationOption _obj;
            public NotificationOptionDebugProxy(AddonLoaderV1.AddonOrNotificationOptionV1.NotificationOption obj) { _obj = obj; }

            public AddonCommon.TriggeredNotificationV1 Item => _obj.item;
        }

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AddonOrNotificationOptionV1, string>, Unit, string, string, AddonOrNotificationOptionV1>("%+A")).Invoke(this);
    }


    /// <summary>
    /// Closure that captures an id, version, current time, kind and store adapter. Applying it to a
    /// telemetry sink calls GetAndUpdateInitialTriggerTime and returns the resulting trigger time.
    /// </summary>
    [Serializable]
    internal sealed class AddonTriggerTimeFunc : FSharpFunc<FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit>, DateTime>
    {
        public IAppStateDataStoreAdapterV1 appState;
        public string id;
        public int version;
        public DateTime currentTriggerTime;
        public AddonLoaderCommon.AddonOrNotification aon;

        internal AddonTriggerTimeFunc(IAppStateDataStoreAdapterV1 appState, string id, int version, DateTime currentTriggerTime, AddonLoaderCommon.AddonOrNotification aon)
        {
            this.appState = appState;
            this.id = id;
            this.version = version;
            this.currentTriggerTime = currentTriggerTime;
            this.aon = aon;
        }

        public override DateTime Invoke(FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend) =>
            AddonLoaderCommon.GetAndUpdateInitialTriggerTime(this.id, this.version, this.currentTriggerTime, this.aon, this.appState, telemetrySend);
    }

    /// <summary>
    /// Passed to OptionModule.Iterate, so Invoke runs only when the load parameters contain a store
    /// adapter.
    /// </summary>
    [Serializable]
    internal sealed class AddonStateInitializer : FSharpFunc<IAppStateDataStoreAdapterV1, Unit>
    {
        public IAddonV1 addon;
        public FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;

        internal AddonStateInitializer(IAddonV1 addon, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            this.addon = addon;
            this.telemetrySend = telemetrySend;
        }

        public override Unit Invoke(IAppStateDataStoreAdapterV1 appState)
        {
            // The current time is taken as UtcNow at initialisation, and the returned trigger time
            // is discarded because add-on results do not carry it.
            new AddonTriggerTimeFunc(appState, this.addon.Id, this.addon.Version, DateTime.UtcNow, AddonLoaderCommon.AddonOrNotification.Addon).Invoke(this.telemetrySend);
            // Unit's single value is represented as null in F# interop.
            return null;
        }

    }

    /// <summary>
    /// Wraps the loaded add-on so each invocation calls RunAsync on that same instance, ignoring
    /// the unit argument.
    /// </summary>
    [Serializable]
    internal sealed class AddonRunFunc : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public IAddonV1 addon;

        internal AddonRunFunc(IAddonV1 addon)
        {
            this.addon = addon;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar) => addon.RunAsync();
    }

    /// <summary>
    /// Passed to OptionModule.Bind; it always returns Some, so the notification result is None only
    /// when there is no adapter.
    /// </summary>
    [Serializable]
    internal sealed class NotificationTriggerFunc : FSharpFunc<IAppStateDataStoreAdapterV1, FSharpOption<AddonOrNotificationOptionV1>>
    {
        public FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
        public ITorritixNotificationV1 notification;
        public NotificationCriticalityV1 criticality;

        internal NotificationTriggerFunc(FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, ITorritixNotificationV1 notification, NotificationCriticalityV1 criticality)
        {
            this.telemetrySend = telemetrySend;
            this.notification = notification;
            this.criticality = criticality;
        }

        public override FSharpOption<AddonOrNotificationOptionV1> Invoke(IAppStateDataStoreAdapterV1 appSate)
        {
            // Asks the store for the best trigger time, using UtcNow as the current time and
            // tagging the request as a notification.
            DateTime bestTriggerTime = AddonLoaderCommon.GetAndUpdateInitialTriggerTime(notification.Id, notification.Version, DateTime.UtcNow, 
                AddonLoaderCommon.AddonOrNotification.Notification, appSate, telemetrySend);

            //Now we have the time of trigger
            AddonCommon.TriggeredNotificationV1 notificationOption = new AddonCommon.TriggeredNotificationV1(notification, criticality, bestTriggerTime, notification.Id, notification.Version);

            // The trigger time, criticality and instance travel together in
            // TriggeredNotificationV1 so the caller can schedule the notification without
            // consulting the store again.
            return FSharpOption<AddonOrNotificationOptionV1>.Some(AddonOrNotificationOptionV1.NewNotificationOption(notificationOption));
        }
    }
}
