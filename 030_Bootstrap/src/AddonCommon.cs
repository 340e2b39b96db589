/*
 * Defines the data the add-on loaders hand to the orchestrator and the messages its agent accepts.
 * The two triggered-notification classes pair a loaded notification with its criticality, its
 * first trigger time, and the id and version it was loaded under. The GetNotifications message
 * returns sequences of these through its reply channel. AddonOrchestratorMsgs is a closed set of
 * cases: its only constructor is private, so only the nested classes can derive from it. Each case
 * sets a fixed Tag that callers can switch on instead of testing types.
 */
using System;
using System.Collections.Generic;
using Addon.Interfaces.V2;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddOn.Interfaces.V1;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

/// <summary>Types the add-on loaders and the add-on orchestrator share.</summary>
namespace AddonCommon
{
    /// <summary>
    /// A loaded V1 notification with its criticality and the time it was first triggered.
    /// Item1 id, Item2 version, Item3 notification, Item4 criticality, Item5 trigger time.
    /// </summary>
    [Serializable]
    public sealed class TriggeredNotificationV1
    {
        /// <summary>
        /// The fields are readonly and set only by the constructor, so an instance does not change
        /// after loading.
        /// </summary>
        internal readonly ITorritixNotificationV1 notification;
        internal readonly NotificationCriticalityV1 criticality;
        internal readonly DateTime triggerTime;
        internal readonly string triggerId;
        internal readonly int triggerVersion;

        /// <summary>
        /// The argument order differs from the Item order: id and version come last here but are
        /// Item1 and Item2. Passing values by position in Item order would mix them up.
        /// </summary>
        public TriggeredNotificationV1(ITorritixNotificationV1 notification, NotificationCriticalityV1 criticality, DateTime triggerTime, string id, int version)
        {
            this.notification = notification;
            this.criticality = criticality;
            this.triggerTime = triggerTime;
            triggerId = id;
            triggerVersion = version;
        }

        /// <summary>
        /// The Item properties expose the fields in tuple order (id, version, notification,
        /// criticality, trigger time), so callers can read an instance like a five-element tuple.
        /// </summary>
        public string Item1 => triggerId;
        public int Item2 => triggerVersion;
        public ITorritixNotificationV1 Item3 => notification;
        public NotificationCriticalityV1 Item4 => criticality;
        public DateTime Item5 => triggerTime;
    }

    /// <summary>The V2 counterpart of <see cref="TriggeredNotificationV1"/>.</summary>
    [Serializable]
    public sealed class TriggeredNotificationV2
    {
        internal readonly ITorritixNotificationV2 notification;
        /// <summary>
        /// The V2 class also uses the V1 criticality enum, matching the
        /// Tuple&lt;NotificationCriticalityV1, string&gt; that a V2 notification's Load returns in
        /// the loader.
        /// </summary>
        internal readonly NotificationCriticalityV1 criticality;
        internal readonly DateTime triggerTime;
        internal readonly string triggerId;
        internal readonly int triggerVersion;

        /// <summary>
        /// Same argument order as the V1 constructor, which again is not the Item order.
        /// </summary>
        public TriggeredNotificationV2(ITorritixNotificationV2 notification, NotificationCriticalityV1 criticality, DateTime triggerTime, string id, int version)
        {
            this.notification = notification;
            this.criticality = criticality;
            this.triggerTime = triggerTime;
            triggerId = id;
            triggerVersion = version;
        }

        public string Item1 => triggerId;
        public int Item2 => triggerVersion;
        public ITorritixNotificationV2 Item3 => notification;
        public NotificationCriticalityV1 Item4 => criticality;
        public DateTime Item5 => triggerTime;
    }

    /// <summary>
    /// What the orchestrator agent handles. Tag: 0 DownloadAndLoad, 1 Load, 2 Cancel, 3 GetNotifications,
    /// 4 PostRealtimeEvent, 5 ShowRealtimeNotification, 6 LaunchHiddenRealtime, 7 RemoveFromRealtimeSet.
    /// </summary>
    [Serializable]
    public abstract class AddonOrchestratorMsgs
    {
        /// <summary>
        /// Private, so the nested cases below are the only subclasses; Tag is fixed at construction
        /// and never changes.
        /// </summary>
        private AddonOrchestratorMsgs(int tag) { Tag = tag; }
        public int Tag { get; }

        /// <summary>
        /// The factory methods return the base type, so callers build messages without naming the
        /// nested classes. The payload fields are internal and can only be read inside this
        /// assembly.
        /// </summary>
        public static AddonOrchestratorMsgs NewDownloadAndLoad(bool item1, FSharpOption<datastore.AppStateDataStore> item2, FSharpOption<datastore.EventDataStore> item3, PhobosInterface.CertStoreLocation item4) => new DownloadAndLoad(item1, item2, item3, item4);
        public static AddonOrchestratorMsgs NewLoad(FSharpOption<datastore.EventDataStore> item1, PhobosInterface.CertStoreLocation item2) => new Load(item1, item2);
        /// <summary>
        /// A single shared instance serves every cancel, since the case carries no data; a Tag of 2
        /// identifies it.
        /// </summary>
        public static AddonOrchestratorMsgs Cancel { get; } = new CancelMsg();
        /// <summary>
        /// The reply channel is answered with four sequences in this order: V1 notifications, V2
        /// notifications, V3 custom notifications, V4 custom notifications.
        /// </summary>
        public static AddonOrchestratorMsgs NewGetNotifications(FSharpAsyncReplyChannel<Tuple<IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>>> item) => new GetNotifications(item);
        public static AddonOrchestratorMsgs NewPostRealtimeEvent(RealtimeMsgsV3 item) => new PostRealtimeEvent(item);
        public static AddonOrchestratorMsgs NewShowRealtimeNotification(string item1, int item2) => new ShowRealtimeNotification(item1, item2);
        public static AddonOrchestratorMsgs NewLaunchHiddenRealtime(string item1, int item2) => new LaunchHiddenRealtime(item1, item2);
        public static AddonOrchestratorMsgs NewRemoveFromRealtimeSet(string item1, int item2) => new RemoveFromRealtimeSet(item1, item2);

        public sealed class DownloadAndLoad : AddonOrchestratorMsgs
        {
            /// <summary>
            /// Either option can be None, which is held as null, as with the other F# options in
            /// this code.
            /// </summary>
            internal readonly bool item1; internal readonly FSharpOption<datastore.AppStateDataStore> item2; internal readonly FSharpOption<datastore.EventDataStore> item3; internal readonly PhobosInterface.CertStoreLocation item4;
            internal DownloadAndLoad(bool item1, FSharpOption<datastore.AppStateDataStore> item2, FSharpOption<datastore.EventDataStore> item3, PhobosInterface.CertStoreLocation item4) : base(0)
            { this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; }
        }

        public sealed class Load : AddonOrchestratorMsgs
        {
            internal readonly FSharpOption<datastore.EventDataStore> item1; internal readonly PhobosInterface.CertStoreLocation item2;
            internal Load(FSharpOption<datastore.EventDataStore> item1, PhobosInterface.CertStoreLocation item2) : base(1) { this.item1 = item1; this.item2 = item2; }
        }

        /// <summary>
        /// Named CancelMsg because a nested class called Cancel would clash with the static Cancel
        /// property above.
        /// </summary>
        public sealed class CancelMsg : AddonOrchestratorMsgs { internal CancelMsg() : base(2) { } }

        public sealed class GetNotifications : AddonOrchestratorMsgs
        {
            internal readonly FSharpAsyncReplyChannel<Tuple<IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>>> item;
            internal GetNotifications(FSharpAsyncReplyChannel<Tuple<IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>>> item) : base(3) { this.item = item; }
        }

        public sealed class PostRealtimeEvent : AddonOrchestratorMsgs
        {
            internal readonly RealtimeMsgsV3 item;
            internal PostRealtimeEvent(RealtimeMsgsV3 item) : base(4) { this.item = item; }
        }

        public sealed class ShowRealtimeNotification : AddonOrchestratorMsgs
        {
            /// <summary>
            /// The three realtime cases share the same string and int payload shape, so only Tag
            /// (5, 6 or 7) or the runtime type tells them apart.
            /// </summary>
            internal readonly string item1; internal readonly int item2;
            internal ShowRealtimeNotification(string item1, int item2) : base(5) { this.item1 = item1; this.item2 = item2; }
        }

        public sealed class LaunchHiddenRealtime : AddonOrchestratorMsgs
        {
            internal readonly string item1; internal readonly int item2;
            internal LaunchHiddenRealtime(string item1, int item2) : base(6) { this.item1 = item1; this.item2 = item2; }
        }

        public sealed class RemoveFromRealtimeSet : AddonOrchestratorMsgs
        {
            internal readonly string item1; internal readonly int item2;
            internal RemoveFromRealtimeSet(string item1, int item2) : base(7) { this.item1 = item1; this.item2 = item2; }
        }
    }
}
