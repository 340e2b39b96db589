/*
 * Defines immutable tagged-union types for notifications and web-server messages, with tags,
 * structural equality, hashing and ordering, plus the function objects that run an HTML mailbox
 * loop. The loop starts with two empty string maps and a new Guid, waits for one message, and the
 * handler returns the next loop iteration with the maps and Guid passed on as arguments, so its
 * state lives only in those arguments and not in shared fields. MailboxReceiveStep builds the
 * wait, AsyncBindStep joins the wait to MailboxMessageHandler, and the handler either replies on
 * the message's channel or adds to a map before looping again. TorritixNotifications wraps a V1 or
 * V2 record and compares first by case tag, then by the wrapped record.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace NotificationWebserver
{
    public static partial class NotificationWebserver
    {
        public abstract partial class TorritixNotifications : IEquatable<TorritixNotifications>, IStructuralEquatable, IComparable<TorritixNotifications>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case index used by the comparison and equality methods below: 1 for a
            /// Version2Notification and 0 otherwise, so any instance that is not Version2 counts as
            /// the V1 case.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                get
                {
                    return this is Version2Notification ? 1 : 0;
                }
            }

            /// <summary>
            /// Target of the DebuggerDisplay attributes on both case classes, so the debugger shows
            /// the union formatted with F#'s %A printer instead of a bare type name.
            /// </summary>
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TorritixNotifications, string>>(
                    new PrintfFormat<FSharpFunc<TorritixNotifications, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Formats the whole union value, including the wrapped record, with the %+A printer.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TorritixNotifications, string>>(
                    new PrintfFormat<FSharpFunc<TorritixNotifications, string>, Unit, string, string, TorritixNotifications>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Delegates to the comparer overload with F#'s generic comparer, so the wrapped
            /// records are ordered structurally.
            /// </summary>
            public int CompareTo(TorritixNotifications obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException when obj is not a TorritixNotifications; a null
            /// obj passes the cast and reaches the null check below.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((TorritixNotifications)obj);
            }

            /// <summary>
            /// Orders by case first, then by wrapped record, so every V1 value sorts before every
            /// V2 value whatever their contents.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                TorritixNotifications other = (TorritixNotifications)obj;
                // A null argument sorts before this instance, hence the positive result.
                if (other == null)
                {
                    return 1;
                }

                int thisTag = Tag;
                int otherTag = other.Tag;
                // Different cases: the tag difference decides, e.g. V1 (0) against V2 (1) gives 0
                // - 1 = -1.
                if (thisTag != otherTag)
                {
                    return thisTag - otherTag;
                }

                // Equal tags guarantee that other is the same case, so the unchecked casts below
                // cannot fail.
                Version1Notification thisV1 = this as Version1Notification;
                if (thisV1 != null)
                {
                    Version1Notification otherV1 = (Version1Notification)other;
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, thisV1.item, otherV1.item);
                }

                Version2Notification thisV2 = (Version2Notification)this;
                Version2Notification otherV2 = (Version2Notification)other;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, thisV2.item, otherV2.item);
            }

            /// <summary>
            /// Mixes the case tag into the record's hash so that a V1 and a V2 wrapping equally
            /// hashed records still tend to differ.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash;
                Version1Notification v1 = this as Version1Notification;
                if (v1 != null)
                {
                    hash = 0;
                    // With hash = 0 the shift term is (0 << 6) + (0 >> 2) = 0, so the result is
                    // -1640531527 plus the record's hash.
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, v1.item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                Version2Notification v2 = (Version2Notification)this;
                hash = 1;
                // With hash = 1 the shift term is (1 << 6) + (1 >> 2) = 64 + 0 = 64, so the result
                // is -1640531527 + 64 plus the record's hash.
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, v2.item) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            /// <summary>
            /// Sealed so that subclasses keep the same hash as the comparer-based overload, which
            /// Equals relies on for dictionary and set use.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality through the supplied comparer; an obj of another type fails the
            /// as-cast and yields false instead of throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                TorritixNotifications other = obj as TorritixNotifications;
                if (other == null)
                {
                    return false;
                }

                // Differing tags mean differing cases, so the values are unequal before any record
                // is examined.
                if (Tag != other.Tag)
                {
                    return false;
                }

                Version1Notification thisV1 = this as Version1Notification;
                if (thisV1 != null)
                {
                    Version1Notification otherV1 = (Version1Notification)other;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisV1.item, otherV1.item);
                }

                Version2Notification thisV2 = (Version2Notification)this;
                Version2Notification otherV2 = (Version2Notification)other;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisV2.item, otherV2.item);
            }

            /// <summary>
            /// Typed equality: same case, then the wrapped records are compared with their own
            /// Equals rather than with a supplied comparer.
            /// </summary>
            public bool Equals(TorritixNotifications obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (Tag != obj.Tag)
                {
                    return false;
                }

                Version1Notification thisV1 = this as Version1Notification;
                if (thisV1 != null)
                {
                    Version1Notification otherV1 = (Version1Notification)obj;
                    return thisV1.item.Equals(otherV1.item);
                }

                Version2Notification thisV2 = (Version2Notification)this;
                Version2Notification otherV2 = (Version2Notification)obj;
                return thisV2.item.Equals(otherV2.item);
            }

            /// <summary>
            /// Non-union objects and null give false; everything else goes through the typed
            /// Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                TorritixNotifications other = obj as TorritixNotifications;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }

            /// <summary>
            /// Case holding a V1 record; the constructor is internal, so only code in this assembly
            /// can create the case.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(Version1DebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Version1Notification : TorritixNotifications
            {
                /// <summary>
                /// Hidden from the debugger because the proxy and Item already expose it; readonly,
                /// so the wrapped record never changes after construction.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly NotificationRecords.TorritixNotificationV1 item;

                internal Version1Notification(NotificationRecords.TorritixNotificationV1 item)
                {
                    this.item = item;
                }

                public NotificationRecords.TorritixNotificationV1 Item
                {
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Case holding a V2 record, built the same way as the V1 case.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(Version2DebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Version2Notification : TorritixNotifications
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly NotificationRecords.TorritixNotificationV2 item;

                internal Version2Notification(NotificationRecords.TorritixNotificationV2 item)
                {
                    this.item = item;
                }

                public NotificationRecords.TorritixNotificationV2 Item
                {
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for the V1 case: it shows only Item, not the hidden field.
            /// </summary>
            internal class Version1DebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Version1Notification _obj;

                public Version1DebugView(Version1Notification obj)
                {
                    _obj = obj;
                }

                public NotificationRecords.TorritixNotificationV1 Item
                {
                    get
                    {
                        return _obj.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for the V2 case, matching the V1 proxy.
            /// </summary>
            internal class Version2DebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Version2Notification _obj;

                public Version2DebugView(Version2Notification obj)
                {
                    _obj = obj;
                }

                public NotificationRecords.TorritixNotificationV2 Item
                {
                    get
                    {
                        return _obj.item;
                    }
                }
            }
        }

        /// <summary>
        /// Start function for the HTML mailbox: each invocation enters the message loop with no
        /// stored HTML and a new Guid.
        /// </summary>
        [Serializable]
        internal sealed class MailboxStartFunction : FSharpFunc<FSharpMailboxProcessor<NotificationWebServerHtmlMsgs>, FSharpAsync<Unit>>
        {
            internal MailboxStartFunction()
            {
            }

            public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> inbox)
            {
                // Guid.NewGuid runs once per start, so each mailbox keeps one Guid for its whole
                // life, since no handler case replaces it.
                return htmlMessageLoop<Unit>(inbox, MapModule.Empty<string, string>(), MapModule.Empty<string, string>(), Guid.NewGuid());
            }
        }

        /// <summary>
        /// Handles one received message and returns the next loop iteration; the four fields are
        /// the loop state as it stood when the message arrived.
        /// </summary>
        [Serializable]
        internal sealed class MailboxMessageHandler<TResult> : FSharpFunc<NotificationWebServerHtmlMsgs, FSharpAsync<TResult>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> inbox;
            public FSharpMap<string, string> notificationDictionary;
            public FSharpMap<string, string> updatedHtmlDictionary;
            public Guid secGuid;

            internal MailboxMessageHandler(FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> inbox, FSharpMap<string, string> notificationDictionary, FSharpMap<string, string> updatedHtmlDictionary, Guid secGuid)
            {
                this.inbox = inbox;
                this.notificationDictionary = notificationDictionary;
                this.updatedHtmlDictionary = updatedHtmlDictionary;
                this.secGuid = secGuid;
            }

            /// <summary>
            /// Each case ends by calling htmlMessageLoop again, so the loop keeps running after
            /// every message, including ones it does not recognise.
            /// </summary>
            public override FSharpAsync<TResult> Invoke(NotificationWebServerHtmlMsgs message)
            {
                switch (message)
                {
                    case NotificationWebServerHtmlMsgs.AddNotificationHtml addHtml:
                        // Map.Add returns a new map, and a key that is already present has its
                        // value replaced, e.g. adding ("a","x") then ("a","y") leaves "a" mapped
                        // to "y".
                        return htmlMessageLoop<TResult>(inbox, notificationDictionary.Add(addHtml.Item.Item1, addHtml.Item.Item2), updatedHtmlDictionary, secGuid);

                    case NotificationWebServerHtmlMsgs.GetNotificationHtml getHtml:
                        // The map is immutable, so the caller gets a snapshot that later adds
                        // cannot change.
                        getHtml.Item.Reply(notificationDictionary);
                        return htmlMessageLoop<TResult>(inbox, notificationDictionary, updatedHtmlDictionary, secGuid);

                    case NotificationWebServerHtmlMsgs.UpdateNotificationHtml updateHtml:
                        // Same add-or-replace rule as AddNotificationHtml, but it works on the
                        // second map and leaves the first map untouched.
                        return htmlMessageLoop<TResult>(inbox, notificationDictionary, updatedHtmlDictionary.Add(updateHtml.Item.Item1, updateHtml.Item.Item2), secGuid);

                    case NotificationWebServerHtmlMsgs.GetUpdatedNotificationHtml getUpdatedHtml:
                        getUpdatedHtml.Item.Reply(updatedHtmlDictionary);
                        return htmlMessageLoop<TResult>(inbox, notificationDictionary, updatedHtmlDictionary, secGuid);

                    case NotificationWebServerHtmlMsgs.GetSecurityGuid getGuid:
                        // Replies with the Guid fixed when the mailbox started; it never changes.
                        getGuid.Item.Reply(secGuid);
                        return htmlMessageLoop<TResult>(inbox, notificationDictionary, updatedHtmlDictionary, secGuid);

                    // Any other message kind clears both maps while keeping the Guid.
                    default:
                        return htmlMessageLoop<TResult>(inbox, MapModule.Empty<string, string>(), MapModule.Empty<string, string>(), secGuid);
                }
            }
        }

        /// <summary>
        /// Async step that waits for computation to yield a message and then runs binder on it,
        /// chaining one receive to one handler.
        /// </summary>
        [Serializable]
        internal sealed class AsyncBindStep<TResult> : FSharpFunc<AsyncActivation<TResult>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<NotificationWebServerHtmlMsgs> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<NotificationWebServerHtmlMsgs, FSharpAsync<TResult>> binder;

            internal AsyncBindStep(FSharpAsync<NotificationWebServerHtmlMsgs> computation, FSharpFunc<NotificationWebServerHtmlMsgs, FSharpAsync<TResult>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<TResult> ctxt)
            {
                // Hands the activation context to the F# async bind, which continues with the
                // handler's returned computation once a message arrives.
                return AsyncPrimitives.Bind<TResult, NotificationWebServerHtmlMsgs>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Delayed body of one loop iteration: it holds the current state until invoked and only
        /// then starts waiting for a message.
        /// </summary>
        [Serializable]
        internal sealed class MailboxReceiveStep<TResult> : FSharpFunc<Unit, FSharpAsync<TResult>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> inbox;
            public FSharpMap<string, string> notificationDictionary;
            public FSharpMap<string, string> updatedHtmlDictionary;
            public Guid secGuid;

            internal MailboxReceiveStep(FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> inbox, FSharpMap<string, string> notificationDictionary, FSharpMap<string, string> updatedHtmlDictionary, Guid secGuid)
            {
                this.inbox = inbox;
                this.notificationDictionary = notificationDictionary;
                this.updatedHtmlDictionary = updatedHtmlDictionary;
                this.secGuid = secGuid;
            }

            public override FSharpAsync<TResult> Invoke(Unit unitVar)
            {
                // Passing null gives no timeout argument, so the mailbox's default timeout applies
                // to the wait.
                FSharpAsync<NotificationWebServerHtmlMsgs> receive = inbox.Receive(null);
                FSharpFunc<NotificationWebServerHtmlMsgs, FSharpAsync<TResult>> handler = new MailboxMessageHandler<TResult>(inbox, notificationDictionary, updatedHtmlDictionary, secGuid);
                // A new handler is built for each iteration with the current state, so state flows
                // forward only through these constructor arguments.
                return AsyncPrimitives.MakeAsync<TResult>(new AsyncBindStep<TResult>(receive, handler));
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public abstract partial class NotificationWebServerMsgs : IEquatable<NotificationWebServerMsgs>, IStructuralEquatable
        {
            /// <summary>
            /// The argument-free case has one shared instance, returned by UnregisterAllWS, so
            /// callers need not allocate it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly NotificationWebServerMsgs _unique_UnregisterAllWS = new _UnregisterAllWS();

            internal NotificationWebServerMsgs()
            {
            }

            /// <summary>
            /// Wraps a CancellationTokenSource, an address and a ushort value in the RegisterWS
            /// case.
            /// </summary>
            public static NotificationWebServerMsgs NewRegisterWS(CancellationTokenSource item1, IPAddress item2, ushort item3)
            {
                return new RegisterWS(item1, item2, item3);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRegisterWS
            {
                get
                {
                    return this is RegisterWS;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static NotificationWebServerMsgs UnregisterAllWS
            {
                get
                {
                    return _unique_UnregisterAllWS;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsUnregisterAllWS
            {
                get
                {
                    return this is _UnregisterAllWS;
                }
            }

            /// <summary>
            /// The reply channel expects an address and ushort pair back from whoever handles the
            /// message.
            /// </summary>
            public static NotificationWebServerMsgs NewGetWSInformation(FSharpAsyncReplyChannel<Tuple<IPAddress, ushort>> item)
            {
                return new GetWSInformation(item);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsGetWSInformation
            {
                get
                {
                    return this is GetWSInformation;
                }
            }

            /// <summary>
            /// Case index: 2 for GetWSInformation, 1 for UnregisterAllWS, and 0 for anything else,
            /// which includes RegisterWS.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                get
                {
                    if (this is GetWSInformation)
                    {
                        return 2;
                    }
                    if (this is _UnregisterAllWS)
                    {
                        return 1;
                    }
                    return 0;
                }
            }
        }
    }
}
