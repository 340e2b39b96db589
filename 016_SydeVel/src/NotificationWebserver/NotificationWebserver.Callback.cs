/*
 * Handles GET callbacks that dismiss a notification, and serves one static font file.
 * handleGetCallbackRequest reads the id, version and si query parameters through a chain of Choice
 * binds, from deleteNotificationRequest5 down to deleteNotificationRequest. Each step either
 * passes its parsed value to the next or stops the chain with an error string. The event is pushed
 * to Phobos only when si parses to a Guid equal to the configured security Guid and the versioned
 * key exists in the map held by the notificationWsHtmlMBP mailbox.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosInterface;
using Suave;
using Suave.Http;
using System;
using System.IO;
using Common.Utilities.FSharp;
using WebPart = Microsoft.FSharp.Core.FSharpFunc<Suave.Http.HttpContext, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpOption<Suave.Http.HttpContext>>>;

namespace NotificationWebserver
{
  public static partial class NotificationWebserver
  {
    /// <summary>
    /// Folds the query pairs into a map, turning a parameter that has no value into an empty
    /// string; when a key repeats, Map.Add lets the later pair replace the earlier one, so
    /// ?a=1&amp;a=2 yields a=2.
    /// </summary>
    private static FSharpMap<string, string> ToFSharpMap(FSharpList<Tuple<string, FSharpOption<string>>> query)
    {
      var folder = FSharpFunc<FSharpMap<string, string>, FSharpFunc<Tuple<string, FSharpOption<string>>, FSharpMap<string, string>>>.FromConverter(
        acc => FSharpFunc<Tuple<string, FSharpOption<string>>, FSharpMap<string, string>>.FromConverter(
          nextKeyVal => acc.Add(nextKeyVal.Item1, OptionModule.DefaultValue("", nextKeyVal.Item2))));

      var oMap = SeqModule.Fold(
        folder,
        MapModule.Empty<string, string>(),
        query
      );

      return oMap;
    }

    private static FSharpChoice<Unit, string> DeleteNotificationRequestHelper(string noteKey, HttpRequest r, IPhobos phobos)
    {
      FSharpMap<string, string> reqParams = ToFSharpMap(r.query);

      // The event carries the bare note key, not the versioned key used for the lookup, along with
      // every query parameter, including id, version and si.
      phobos.PushNotificationEvent(noteKey, reqParams);
      return FSharpChoice<Unit, string>.NewChoice1Of2(null);
    }

    private static FSharpChoice<Unit, string> deleteNotificationRequest(IPhobos phobos, HttpRequest r, string noteKey, int _arg3)
    {
      // The lookup key combines the id with the parsed version, so the same id with a different
      // version counts as a different notification.
      string result = BuildKeyForNotification(noteKey, _arg3);
      // PostAndReply waits for the mailbox to reply with its current map of notification keys to
      // HTML, so the check runs against the map as it stands at this moment.
      var existingNotificationsMap = notificationWsHtmlMBP.PostAndReply(
        FSharpFunc<FSharpAsyncReplyChannel<FSharpMap<string, string>>, NotificationWebServerHtmlMsgs>.FromConverter(
          replyChannel => NotificationWebServerHtmlMsgs.NewGetNotificationHtml(replyChannel)),
        null);

      // A missing key yields the error string and the helper is never run, so nothing is pushed to
      // Phobos.
      return
        FSharpx.Choice.bind(
          FSharpFunc<string, FSharpChoice<Unit, string>>.FromConverter(_arg7 => DeleteNotificationRequestHelper(noteKey, r, phobos))
          ,
          Option.toChoice(existingNotificationsMap.TryFind(result), "Notification not found.")
        );
    }

    private static FSharpChoice<Unit, string> deleteNotificationRequest2(IPhobos phobos, Guid securityGuid, HttpRequest r, string _arg1, int _arg3, string _arg4)
    {
      return
        FSharpx.Choice.bind(
          FSharpFunc<Guid, FSharpChoice<Unit, string>>.FromConverter(_arg5 =>
          {
            FSharpChoice<Unit, string> result;
            // The parsed si must equal the server's security Guid before the lookup can happen; a
            // mismatch ends the chain with an error.
            if (securityGuid == _arg5)
            {
              result = FSharpChoice<Unit, string>.NewChoice1Of2(null);
            }
            else
            {
              result = FSharpChoice<Unit, string>.NewChoice2Of2("si value did not match.");
            }

            return
              FSharpx.Choice.bind(
                FSharpFunc<Unit, FSharpChoice<Unit, string>>.FromConverter(_arg6 => deleteNotificationRequest(phobos, r, _arg1, _arg3))
                ,
                result
              );
          })
         ,
         Option.toChoice(GuidUtil.Guid.TryParseToOption(_arg4), "Failed to parse si.")
      );
    }

    private static FSharpChoice<Unit, string> deleteNotificationRequest3(IPhobos phobos, Guid securityGuid, HttpRequest r, string _arg1, int _arg3)
    {
      // A missing si parameter stops the chain here, before any Guid parsing.
      return
      FSharpx.Choice.bind (
        FSharpFunc<string, FSharpChoice<Unit, string>>.FromConverter(_arg4 => deleteNotificationRequest2(phobos, securityGuid, r, _arg1, _arg3, _arg4))
        ,
        choiceHelper<string, string, string>(r.queryParam("si"), "Server expected 'si' parameter.")
      );
    }

    private static FSharpChoice<Unit, string> deleteNotificationRequest4 (IPhobos phobos, Guid securityGuid, HttpRequest r, string _arg1, string _arg2)
    {
      // A version such as "3" becomes 3; a value such as "abc" ends the chain with the error
      // below.
      return
        FSharpx.Choice.bind (
          FSharpFunc<int, FSharpChoice<Unit, string>>.FromConverter(_arg3 => deleteNotificationRequest3(phobos, securityGuid, r, _arg1, _arg3))
          ,
          Option.toChoice(StringUtil.String.toInt(_arg2), "Parameter 'version' not an integer."));
    }

    private static FSharpChoice<Unit, string> deleteNotificationRequest5(IPhobos phobos, Guid securityGuid, HttpRequest r, string _arg1)
    {
      return
        FSharpx.Choice.bind(
          FSharpFunc<string, FSharpChoice<Unit, string>>.FromConverter(_arg2 => deleteNotificationRequest4(phobos, securityGuid, r, _arg1, _arg2))
          ,
          choiceHelper<string, string, string>(r.queryParam("version"), "Server expected 'version' parameter."));
    }

    public static WebPart handleGetCallbackRequest (IPhobos phobos, Guid securityGuid)
    {
      Func<HttpRequest, WebPart> delMethod = r =>
      {
        Logger.Log.Debug("Received HTTP GET request in handleGetCallbackRequest: {0}", maskGuidInString(r.rawQuery));
        // Checks run in this order: id present, version present, version is an integer, si
        // present, si is a Guid, si matches, notification exists. The first failure's message is
        // the one returned.
        var del =
          FSharpx.Choice.bind(
            FSharpFunc<string, FSharpChoice<Unit, string>>.FromConverter(_arg1 => deleteNotificationRequest5(phobos, securityGuid, r, _arg1))
            ,
            choiceHelper<string, string, string>(r.queryParam("id"), "Server expected 'id' parameter."));

        // Every failure in the chain, whether a missing parameter or a mismatched si, becomes a
        // 404 carrying that message.
        if (del is FSharpChoice<Unit, string>.Choice2Of2 errorResult2)
        {
          return RequestErrors.NOT_FOUND(errorResult2.Item);
        }

        return Successful.OK("");
      };

      WebPart middleApp = WebPart.FromConverter(context =>
      {
        HttpRequest r = context.request;
        return delMethod(r).Invoke(context);
      });

      return middleApp;
    }

    public static WebPart serveResourceFile(string currentDir, string file)
    {
      // Only this exact, case-sensitive file name is served from Resources/webserver; every other
      // name gets a 403.
      if (string.Equals(file, "roboto-regular.ttf"))
      {
        WebPart response;
        try
        {
          response = Files.file(Path.Combine(currentDir, "Resources", "webserver", file));
        }
        catch (Exception ex)
        {
          // If building the file response throws, the error is logged and the client gets a 400
          // instead.
          Logger.Log.Error(ex, "Failed to combine webserver resource path");
          response = RequestErrors.BAD_REQUEST("Invalid Request");
        }
        return response;
      }

      return RequestErrors.FORBIDDEN("Access denied");
    }
  }
}
