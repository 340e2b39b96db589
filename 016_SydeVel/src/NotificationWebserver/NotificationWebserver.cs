using Common;
using static Torritix.Notification.V1;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using static PhobosCommunicator;
using PhobosInterface;
using PhobosTelemetry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using HttpContext = Suave.Http.HttpContext;
using HttpRequest = Suave.Http.HttpRequest;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
namespace NotificationWebserver
{
  public static partial class NotificationWebserver
  {
    /// Defines a literal inside a module.
    public const string notificationViewEndpoint = "/notification_view";

    /// Defines a literal inside a module.
    public const string notificationViewUpdateEndpoint = "/notification_view_update";

    // Click endpoints
    /// Defines a literal inside a module.
    public const string notificationClickEndpoint = "/notification_click";

    /// Defines a literal inside a module.
    public const string notificationCallbackEndpoint = "/notification_callback";
    internal static int hashHtmlMessage(IEqualityComparer comp, NotificationWebServerHtmlMsgs message, Unit unitVar)
    {
      int tag = message.Tag;
      // The tag is mixed into every case's hash so that two messages of different cases holding
      // equal payloads still tend to hash differently.
      int mix = (tag << 6) + (tag >> 2);
      switch (tag)
      {
        case 0:
        {
          Tuple<string, string> item = ((NotificationWebServerHtmlMsgs.AddNotificationHtml) message).item;
          // A null string counts as 0, so a null and an empty string may collide, but equality
          // still tells them apart.
          int first = item.Item1 == null ? 0 : item.Item1.GetHashCode();
          int second = item.Item2 == null ? 0 : item.Item2.GetHashCode();
          // The first string is combined as first*33 before the XOR, so swapping the two strings
          // usually changes the hash. For example, first=1 and second=2 gives (33^2)=35, while
          // first=2 and second=1 gives (66^1)=67.
          return -1640531527 + ((((first << 5) + first) ^ second) + mix);
        }
        case 1:
          return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((NotificationWebServerHtmlMsgs.GetNotificationHtml) message).item) + mix);
        case 2:
        {
          Tuple<string, string> item = ((NotificationWebServerHtmlMsgs.UpdateNotificationHtml) message).item;
          int first = item.Item1 == null ? 0 : item.Item1.GetHashCode();
          int second = item.Item2 == null ? 0 : item.Item2.GetHashCode();
          return -1640531527 + ((((first << 5) + first) ^ second) + mix);
        }
        case 3:
          return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((NotificationWebServerHtmlMsgs.GetUpdatedNotificationHtml) message).item) + mix);
        case 5:
          return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((NotificationWebServerHtmlMsgs.GetSecurityGuid) message).item) + mix);
        // Cases without a payload hash to their tag alone, so all messages of such a case share
        // one hash value.
        default:
          return tag;
      }
    }
    internal static bool equalsHtmlMessage(NotificationWebServerHtmlMsgs message, NotificationWebServerHtmlMsgs other, IEqualityComparer comp, Unit unitVar)
    {
      // This switches only on the tag of the message, not on the tag of the other message. The
      // casts of the other message assume the caller has already checked that both tags are equal.
      switch (message.Tag)
      {
        case 0:
        {
          Tuple<string, string> item1 = ((NotificationWebServerHtmlMsgs.AddNotificationHtml) message).item;
          Tuple<string, string> item2 = ((NotificationWebServerHtmlMsgs.AddNotificationHtml) other).item;
          // This uses ordinal string equality rather than the comparer, so comp does not affect
          // the AddNotificationHtml and UpdateNotificationHtml cases.
          if (string.Equals(item1.Item1, item2.Item1))
            return string.Equals(item1.Item2, item2.Item2);
          return false;
        }
        case 1:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((NotificationWebServerHtmlMsgs.GetNotificationHtml) message).item, ((NotificationWebServerHtmlMsgs.GetNotificationHtml) other).item);
        case 2:
        {
          Tuple<string, string> item1 = ((NotificationWebServerHtmlMsgs.UpdateNotificationHtml) message).item;
          Tuple<string, string> item2 = ((NotificationWebServerHtmlMsgs.UpdateNotificationHtml) other).item;
          if (string.Equals(item1.Item1, item2.Item1))
            return string.Equals(item1.Item2, item2.Item2);
          return false;
        }
        case 3:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((NotificationWebServerHtmlMsgs.GetUpdatedNotificationHtml) message).item, ((NotificationWebServerHtmlMsgs.GetUpdatedNotificationHtml) other).item);
        case 5:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((NotificationWebServerHtmlMsgs.GetSecurityGuid) message).item, ((NotificationWebServerHtmlMsgs.GetSecurityGuid) other).item);
        // Payload-free cases with matching tags are always equal.
        default:
          return true;
      }
    }
    /// <summary>
    /// A mailbox processor used for storage of added and updated notification html
    /// </summary>
    public static FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> notificationWsHtmlMBP
    {
      get
      {
        // This returns the single shared storage agent, so all handlers read and write the same
        // notification html state.
        return SydeVel.StartupCode.NotificationWebserver.HtmlMailbox;
      }
    }
    /// <summary>
    /// The loop state is immutable. The two maps and the security guid are passed along to the next
    /// iteration rather than mutated, so each message sees the state left by the one before it.
    /// </summary>
    internal static FSharpAsync<T> htmlMessageLoop<T>(FSharpMailboxProcessor<NotificationWebServerHtmlMsgs> inbox, FSharpMap<string, string> notificationDictionary, FSharpMap<string, string> updatedHtmlDictionary, Guid secGuid)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>((FSharpFunc<Unit, FSharpAsync<T>>) new MailboxReceiveStep<T>(inbox, notificationDictionary, updatedHtmlDictionary, secGuid));
    }
    /// <summary>
    /// A mailbox processor used for lifetime controls of the notification webserver
    /// </summary>
    public static FSharpMailboxProcessor<NotificationWebServerMsgs> notificationWSLifetime
    {
      get
      {
        // This returns the single shared lifetime agent that starts and stops the servers.
        return SydeVel.StartupCode.NotificationWebserver.ConnectionMailbox;
      }
    }
    /// <summary>
    /// ws lists the running servers as cancellation source, address and port, so the lifetime loop
    /// can stop each one by cancelling its token.
    /// </summary>
    internal static FSharpAsync<T> lifetimeLoop<T>(FSharpMailboxProcessor<NotificationWebServerMsgs> inbox, FSharpList<Tuple<CancellationTokenSource, IPAddress, ushort>> ws)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>((FSharpFunc<Unit, FSharpAsync<T>>) new LifetimeReceiveStep<T>(inbox, ws));
    }
    internal static string completeResultToString(NotificationCompleteResultEnumV1 ncr)
    {
      switch (ncr)
      {
        case NotificationCompleteResultEnumV1.COMPLETED:
          return "Completed";
        case NotificationCompleteResultEnumV1.FAILED:
          return "Failed";
        case NotificationCompleteResultEnumV1.SUPPRESSED:
          return "Suppressed By User";
        case NotificationCompleteResultEnumV1.POSTPONED:
          return "Postponed By User";
        case NotificationCompleteResultEnumV1.WAITING_FOR_REBOOT:
          return "Waiting For Reboot";
        default:
          string str = ncr.ToString();
          // An unknown enum value is logged and then sent as its raw ToString text, so the message
          // is still built rather than failing.
          Logger.Log.Error("Unrecognized NotificationCompleteResult of {0}.", (object) str);
          return str;
      }
    }
    /// <summary>
    /// Builds the three-part JSON envelope (MetaData, MessageHeader and MessageDetails) that
    /// reports how one notification ended.
    /// </summary>
    public static IJsonDocument buildNotificationCompleteMessage(NotificationCompletionRecord msg)
    {
      Logger.Log.Trace("buildNotificationCompleteMessage");
      DateTime completionTime = msg.CompletionTime;
      // The time is formatted with the invariant culture and a literal Z suffix. The value is not
      // converted to UTC here, so the text reads as UTC only if CompletionTime already holds UTC.
      string str1 = completionTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
      string str2 = completeResultToString(msg.Result);
      // The metadata fields carry fixed values, including a zero sequence number and an empty
      // session signature, for the outer envelope.
      IJsonDocument record1 = JsonRuntime.CreateRecord(new Tuple<string, object>[7]
      {
        new Tuple<string, object>("SequenceNumber", (object) 0),
        new Tuple<string, object>("Source", (object) "PLACEHOLDER"),
        new Tuple<string, object>("Target", (object) "PLACEHOLDER"),
        new Tuple<string, object>("Version", (object) "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", (object) "New"),
        new Tuple<string, object>("AckRequired", (object) null),
        new Tuple<string, object>("SessionSignature", (object) Guid.Empty)
      }, "");
      string id = msg.Id;
      // Only three fields differ from the defaults: the notification id, the readable result text
      // and the formatted completion time. All are wrapped in Some, so they are always present.
      IJsonDocument document3 = SydeVel.MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new SydeVel.MessageTypeHelpers.Validated.Outgoing.JsonMessage(SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobID, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Message, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Duration, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges, FSharpOption<string>.Some(id), FSharpOption<string>.Some(str2), FSharpOption<string>.Some(str1), SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4, SydeVel.MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs));
      // The header marks this as the Complete command of Notifications and nests the document
      // built above as its Message.
      IJsonDocument record2 = JsonRuntime.CreateRecord(new Tuple<string, object>[6]
      {
        new Tuple<string, object>("MessageID", (object) "Notifications"),
        new Tuple<string, object>("Command", (object) "Complete"),
        new Tuple<string, object>("ErrorDetails", (object) null),
        new Tuple<string, object>("Status", (object) null),
        new Tuple<string, object>("Progress", (object) null),
        new Tuple<string, object>("Message", (object) FSharpOption<IJsonDocument>.Some(document3))
      }, "");
      // MessageDetails is always an empty array, never null.
      IJsonDocument[] jsonDocumentArray = new IJsonDocument[0];
      return JsonRuntime.CreateRecord(new Tuple<string, object>[3]
      {
        new Tuple<string, object>("MetaData", (object) record1),
        new Tuple<string, object>("MessageHeader", (object) record2),
        new Tuple<string, object>("MessageDetails", (object) jsonDocumentArray)
      }, "");
    }
    /// <summary>
    /// Builds a storage key for the given notification element update.
    /// </summary>
    /// <param name="id">The unique identifier of the notification.</param>
    /// <param name="version">The version of the notification.</param>
    /// <param name="elementId">The identifier of the updated element.</param>
    /// <returns>A string that represents a Dictionary lookup key.</returns>
    public static string BuildKeyForNotificationUpdate(string id, int version, string elementId)
    {
      // The format is "%s_%i_%s". For example, id "abc", version 3 and element "btn" give
      // "abc_3_btn". Underscores inside the id or element id can make two different inputs produce
      // the same key.
      FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, int, string>>("%s_%i_%s"));
      return FSharpFunc<string, int>.InvokeFast<string, string>(format, id, version, elementId);
    }
    /// <summary>
    /// The loop is delayed, so nothing runs until the agent starts it. torritixSender is the only
    /// way it sends outgoing messages.
    /// </summary>
    internal static FSharpAsync<T> phobosMessageLoop<T>(FSharpFunc<IJsonDocument, Unit> torritixSender, FSharpMailboxProcessor<PhobosCommunicationMessages> inbox, Unit unitVar0)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>((FSharpFunc<Unit, FSharpAsync<T>>) new PhobosMessageReceiveStep<T>(torritixSender, inbox));
    }
    /// <summary>
    /// Creates the notification webserver command's mailbox processor.
    /// </summary>
    /// <param name="torritixSender">A closure that can be used to send a Torritix actionable message.</param>
    /// <returns>An object of type AutoCancelAgent initialized appropriately.</returns>
    public static AutoCancelAgent<PhobosCommunicationMessages> phobosNotificationMessageMBP(FSharpFunc<IJsonDocument, Unit> torritixSender)
    {
      // Because an AutoCancelAgent is used, disposing the returned agent cancels its message loop.
      return AutoCancelAgent<PhobosCommunicationMessages>.Start((FSharpFunc<FSharpMailboxProcessor<PhobosCommunicationMessages>, FSharpAsync<Unit>>) new PhobosMailboxStartFunction(torritixSender));
    }
    /// <summary>
    /// Builds a storage key for the given notification.
    /// </summary>
    /// <param name="id">The unique identifier of the notification.</param>
    /// <param name="version">The version of the notification.</param>
    /// <returns>A string that represents a Dictionary lookup key.</returns>
    public static string BuildKeyForNotification(string id, int version)
    {
      // The format is "%s_%i". For example, id "abc" and version 3 give "abc_3". This key is a
      // prefix of the update keys for the same id and version.
      FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("%s_%i"));
      return FSharpFunc<string, int>.InvokeFast<string>(format, id, version);
    }
    internal static optionalMapStringString toOptionalMapStringString(FSharpOption<FSharpMap<string, string>> mapOption)
    {
      // In F#, a None option is represented as null, so a null argument means no map.
      if (mapOption == null)
        return optionalMapStringString.none();
      FSharpOption<FSharpMap<string, string>> fsharpOption = mapOption;
      FSharpMap<string, string> fsharpMap = fsharpOption.Value;
      MapStringString mapStringString = new MapStringString();
      
      // Copies each entry into the mutable MapStringString before it is wrapped as optional.
      MapModule.Iterate<string, string>((FSharpFunc<string, FSharpFunc<string, Unit>>)new NativeMapEntryAdder(mapStringString), fsharpMap);
      return optionalMapStringString.makeOptional(mapStringString);
    }
    /// <summary>
    /// Uses the given securityGuid value to process all HttpRequests (over all HttpMethods) made to the associated notification url
    /// </summary>
    /// <param name="securityGuid">The guid value that a request must contain in the notification url in order to be accepted.</param>
    /// <param name="telemetry">A closure that can be used to send a Telemetry event.</param>
    /// <returns>An object of FSharpOption that HttpRequests can be tested against. An operation will run when the request matches the notification url, otherwise the request is left to be handled by other provided WebParts.</returns>
    internal static FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>> handleGetViewRequest(Guid securityGuid, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetry)
    {
      // The handler pairs the security guid with the request. A request that does not match yields
      // None, so the next WebPart in the chain can try it.
      FSharpFunc<HttpRequest, FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>> f = (FSharpFunc<HttpRequest, FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>) new ViewRequestHandler(securityGuid, telemetry);
      return (FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>) new ViewRequestPart(f);
    }
    /// <summary>
    /// Uses the given securityGuid value to process all HttpRequests (over all HttpMethods) made to the associated notification update url
    /// </summary>
    /// <param name="securityGuid">The guid value that a request must contain in the notification url in order to be accepted.</param>
    /// <returns>An object of FSharpOption that HttpRequests can be tested against. An operation will run when the request matches the notification url update, otherwise the request is left to be handled by other provided WebParts.</returns>
    internal static FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>> handleGetViewUpdateRequest(Guid securityGuid)
    {
      // The update view is checked against the same security guid. Unlike the view handler, it
      // sends no telemetry.
      FSharpFunc<HttpRequest, FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>> f = (FSharpFunc<HttpRequest, FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>) new ViewUpdateRequestHandler(securityGuid);
      return (FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>) new ViewUpdateRequestPart(f);
    }
    /// <summary>
    /// Uses F# structural equality, so the elements are compared by value for records and tuples.
    /// </summary>
    internal static bool listContains<T>(T e, FSharpList<T> xs1)
    {
      // The empty list is the node whose tail is null, so the loop checks every head and stops
      // before the sentinel.
      while (xs1.TailOrNull != null)
      {
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(e, xs1.HeadOrDefault))
          return true;
        xs1 = xs1.TailOrNull;
      }
      return false;
    }
    /// <summary>
    /// Uses the given data passed on from an HttpRequest in order to extract parameters contained wthin and store them in a F# Map
    /// </summary>
    /// <param name="parameters">A list of various strings and its associated optional string.</param>
    /// <returns>An object of FSharpOption with data from the request wrapped within it.</returns>
    internal static FSharpOption<FSharpMap<string, string>> extractNotificationParameters(FSharpList<Tuple<string, FSharpOption<string>>> parameters)
    {
      // Only these six parameter names are kept, and every other query or form field is dropped.
      FSharpList<string> fsharpList = FSharpList<string>.Cons("id", FSharpList<string>.Cons("version", FSharpList<string>.Cons("objectId", FSharpList<string>.Cons("parentId", FSharpList<string>.Cons("action", FSharpList<string>.Cons("description", FSharpList<string>.Empty))))));
      // The parameters are filtered to the allowed names and then mapped to plain key/value pairs.
      // When a name repeats, the later pair overwrites the earlier one in the map.
      FSharpMap<string, string> fsharpMap = MapModule.OfSeq<string, string>(SeqModule.Map<Tuple<string, FSharpOption<string>>, Tuple<string, string>>((FSharpFunc<Tuple<string, FSharpOption<string>>, Tuple<string, string>>) new ParameterValueOrEmpty(), SeqModule.Filter<Tuple<string, FSharpOption<string>>>((FSharpFunc<Tuple<string, FSharpOption<string>>, bool>) new AllowedParameterFilter(fsharpList), (IEnumerable<Tuple<string, FSharpOption<string>>>) parameters)));
      // A request with none of the allowed parameters yields None (null) rather than an empty map,
      // so callers can test a single case.
      if (fsharpMap.IsEmpty)
        return (FSharpOption<FSharpMap<string, string>>) null;
      return FSharpOption<FSharpMap<string, string>>.Some(fsharpMap);
    }
    /// <summary>
    /// Uses the given securityGuid value to process all HttpRequests (over all HttpMethods) made to the associated notification click url. It then sends an event to Phobos in attempt to have it process the given notificaion.
    /// </summary>
    /// <param name="phobos">A handle to a phobos agent used to send a message with click data</param>
    /// <param name="securityGuid">The guid value that a request must contain in the notification url in order to be accepted.</param>
    /// <param name="telemetry">A closure that can be used to send a Telemetry event.</param>
    /// <returns>An object of FSharpOption that HttpRequests can be tested against. An operation will run when the request matches the notification url click, otherwise the request is left to be handled by other provided WebParts.</returns>
    internal static FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>> handleGetClickRequest(IPhobos phobos, Guid securityGuid, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetry)
    {
      // A click is forwarded to phobos only after the guid check passes. Telemetry is captured
      // here for the click path.
      FSharpFunc<HttpRequest, FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>> f = (FSharpFunc<HttpRequest, FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>) new ClickRequestHandler(phobos, securityGuid, telemetry);
      return (FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>) new ClickRequestPart(f);
    }
  }
}
