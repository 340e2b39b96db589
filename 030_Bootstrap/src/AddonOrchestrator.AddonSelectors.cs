/*
 * Function objects that the orchestrator state passes around: one path runs a triggered V1 addon,
 * and others split addon-or-notification unions of four interface versions and build a
 * notifications request message. The run path starts when AddonRunDelayed gets an addon and wraps
 * an AddonRunAsync in a delayed async. When that async is started, it runs the addon's
 * triggerRunAsync under Catch and binds the outcome to RunAsyncErrorHandler through
 * AsyncBindContinuation. The same OrchestratorState owner is handed along that chain. Each
 * selector returns Some for its own union case and null, which is F# None, for every other case,
 * so it can serve as a choose-style filter.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using AddonCommon;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using FSharp.Control.Reactive;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Data.UnitSystems.SI.UnitNames;
using FSharp.Data;
using static AddonLoaderV1;
using static AddonLoaderV2;
using static AddonLoaderV3;
using static AddonLoaderV4;

public static partial class AddonOrchestrator
{
  internal sealed partial class AsyncBindContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    /// <summary>
    /// Runs the stored computation in the given activation context and feeds its result to the
    /// stored binder, so the binder only sees the finished outcome.
    /// </summary>
    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
    {
      return AsyncPrimitives.Bind(ctxt, computation, binder);
    }
  }

  /// <summary>
  /// Builds the run of one triggered V1 addon, with any exception it throws turned into a value for
  /// the error handler.
  /// </summary>
  [Serializable]
  internal sealed class AddonRunAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    /// <summary>
    /// Owner state, handed on unchanged to the error handler.
    /// </summary>
    public AddonOrchestrator.OrchestratorState Owner;

    /// <summary>
    /// The addon whose triggerRunAsync is run and which is reported to the error handler.
    /// </summary>
    public TriggeredAddonV1 addon;

    [DebuggerNonUserCode]
    internal AddonRunAsync(AddonOrchestrator.OrchestratorState owner, TriggeredAddonV1 addon)
    {
      this.Owner = owner;
      this.addon = addon;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // Catch turns a throw inside the addon's run into a Choice value, so a failing addon reaches
      // the handler and the exception does not escape. The null argument is the F# unit value.
      FSharpAsync<FSharpChoice<Unit, Exception>> computation = FSharpAsync.Catch(this.addon.triggerRunAsync.Invoke(null));
      // The handler gets the same owner and addon, so it can tell which addon succeeded or failed.
      FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder = new AddonOrchestrator.RunAsyncErrorHandler(this.Owner, this.addon);
      // MakeAsync only wraps the bind, so nothing runs until the returned async is started.
      return AsyncPrimitives.MakeAsync(new AddonOrchestrator.AsyncBindContinuation(computation, binder));
    }
  }

  /// <summary>
  /// Maps a triggered V1 addon to an async that runs it, keeping the owner for the error path.
  /// </summary>
  [Serializable]
  internal sealed class AddonRunDelayed : FSharpFunc<TriggeredAddonV1, FSharpAsync<Unit>>
  {
    public AddonOrchestrator.OrchestratorState Owner;

    [DebuggerNonUserCode]
    internal AddonRunDelayed(AddonOrchestrator.OrchestratorState owner)
    {
      this.Owner = owner;
    }

    public override FSharpAsync<Unit> Invoke(TriggeredAddonV1 addon)
    {
      // Delay means the AddonRunAsync body, and therefore triggerRunAsync, is invoked only when
      // the async is run and again on each run, not when this method returns.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new AddonOrchestrator.AddonRunAsync(this.Owner, addon));
    }
  }

  [Serializable]
  internal sealed class SelectNotificationV1 : FSharpFunc<AddonOrNotificationOptionV1, FSharpOption<TriggeredNotificationV1>>
  {
    [DebuggerNonUserCode]
    internal SelectNotificationV1()
    {
    }

    public override FSharpOption<TriggeredNotificationV1> Invoke(AddonOrNotificationOptionV1 _arg3)
    {
      // Only the NotificationOption case yields a value. An AddonOption gives None.
      if (_arg3 is AddonOrNotificationOptionV1.NotificationOption)
      {
        AddonOrNotificationOptionV1.NotificationOption notificationOption = (AddonOrNotificationOptionV1.NotificationOption)_arg3;
        return FSharpOption<TriggeredNotificationV1>.Some(notificationOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectAddonV1 : FSharpFunc<AddonOrNotificationOptionV1, FSharpOption<TriggeredAddonV1>>
  {
    [DebuggerNonUserCode]
    internal SelectAddonV1()
    {
    }

    public override FSharpOption<TriggeredAddonV1> Invoke(AddonOrNotificationOptionV1 _arg4)
    {
      // Only the AddonOption case yields a value. A NotificationOption gives None.
      if (_arg4 is AddonOrNotificationOptionV1.AddonOption)
      {
        AddonOrNotificationOptionV1.AddonOption addonOption = (AddonOrNotificationOptionV1.AddonOption)_arg4;
        return FSharpOption<TriggeredAddonV1>.Some(addonOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectNotificationV2 : FSharpFunc<AddonOrNotificationOptionV2, FSharpOption<TriggeredNotificationV2>>
  {
    [DebuggerNonUserCode]
    internal SelectNotificationV2()
    {
    }

    public override FSharpOption<TriggeredNotificationV2> Invoke(AddonOrNotificationOptionV2 _arg5)
    {
      // Same split as the V1 selector, applied to the V2 union.
      if (_arg5 is AddonOrNotificationOptionV2.NotificationOption)
      {
        AddonOrNotificationOptionV2.NotificationOption notificationOption = (AddonOrNotificationOptionV2.NotificationOption)_arg5;
        return FSharpOption<TriggeredNotificationV2>.Some(notificationOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectAddonV2 : FSharpFunc<AddonOrNotificationOptionV2, FSharpOption<AddonLoaderV1.TriggeredAddonV1>>
  {
    [DebuggerNonUserCode]
    internal SelectAddonV2()
    {
    }

    /// <summary>
    /// V2 addon options carry the V1 triggered addon type, so addons picked here fit the same run
    /// path as V1 ones.
    /// </summary>
    public override FSharpOption<AddonLoaderV1.TriggeredAddonV1> Invoke(AddonOrNotificationOptionV2 _arg6)
    {
      if (_arg6 is AddonOrNotificationOptionV2.AddonOption)
      {
        AddonOrNotificationOptionV2.AddonOption addonOption = (AddonOrNotificationOptionV2.AddonOption)_arg6;
        return FSharpOption<AddonLoaderV1.TriggeredAddonV1>.Some(addonOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectCustomNotificationV3 : FSharpFunc<AddonOrNotificationOptionV3, FSharpOption<IToolboxCustomNotificationV3>>
  {
    [DebuggerNonUserCode]
    internal SelectCustomNotificationV3()
    {
    }

    public override FSharpOption<IToolboxCustomNotificationV3> Invoke(AddonOrNotificationOptionV3 _arg7)
    {
      // Picks the custom-notification case of the V3 union. The realtime-addon case and any other
      // case give None.
      if (_arg7 is AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)
      {
        AddonOrNotificationOptionV3.ToolboxCustomNotificationOption toolboxCustomNotificationOption = (AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)_arg7;
        return FSharpOption<IToolboxCustomNotificationV3>.Some(toolboxCustomNotificationOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectRealtimeAddonV3 : FSharpFunc<AddonOrNotificationOptionV3, FSharpOption<IToolboxRealtimeAddonV3>>
  {
    [DebuggerNonUserCode]
    internal SelectRealtimeAddonV3()
    {
    }

    public override FSharpOption<IToolboxRealtimeAddonV3> Invoke(AddonOrNotificationOptionV3 _arg8)
    {
      // Picks the realtime-addon case of the V3 union. Every other case gives None.
      if (_arg8 is AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)
      {
        AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption toolboxRealtimeAddonOption = (AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)_arg8;
        return FSharpOption<IToolboxRealtimeAddonV3>.Some(toolboxRealtimeAddonOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectCustomNotificationV4 : FSharpFunc<AddonOrNotificationOptionV4, FSharpOption<IToolboxCustomNotificationV4>>
  {
    [DebuggerNonUserCode]
    internal SelectCustomNotificationV4()
    {
    }

    public override FSharpOption<IToolboxCustomNotificationV4> Invoke(AddonOrNotificationOptionV4 _arg9)
    {
      // V4 counterpart of the custom-notification selector, with the same None rule for other
      // cases.
      if (_arg9 is AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)
      {
        AddonOrNotificationOptionV4.ToolboxCustomNotificationOption toolboxCustomNotificationOption = (AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)_arg9;
        return FSharpOption<IToolboxCustomNotificationV4>.Some(toolboxCustomNotificationOption.item);
      }
      return null;
    }
  }

  [Serializable]
  internal sealed class SelectRealtimeAddonV4 : FSharpFunc<AddonOrNotificationOptionV4, FSharpOption<IToolboxRealtimeAddonV4>>
  {
    [DebuggerNonUserCode]
    internal SelectRealtimeAddonV4()
    {
    }

    public override FSharpOption<IToolboxRealtimeAddonV4> Invoke(AddonOrNotificationOptionV4 _arg10)
    {
      // V4 counterpart of the realtime-addon selector, with the same None rule for other cases.
      if (_arg10 is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)
      {
        AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption toolboxRealtimeAddonOption = (AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)_arg10;
        return FSharpOption<IToolboxRealtimeAddonV4>.Some(toolboxRealtimeAddonOption.item);
      }
      return null;
    }
  }

  /// <summary>
  /// Turns a reply channel into a GetNotifications message. A function of this shape is what an F#
  /// mailbox PostAndReply call expects.
  /// </summary>
  [Serializable]
  internal sealed class GetNotificationsMessageFactory : FSharpFunc<FSharpAsyncReplyChannel<Tuple<IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>>>, AddonOrchestratorMsgs>
  {
    [DebuggerNonUserCode]
    internal GetNotificationsMessageFactory()
    {
    }

    public override AddonOrchestratorMsgs Invoke(FSharpAsyncReplyChannel<Tuple<IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>>> rc)
    {
      // Whoever handles the message answers on rc with four sequences, one for each notification
      // version (V1, V2, V3 custom, V4 custom), in that order.
      return AddonOrchestratorMsgs.NewGetNotifications(rc);
    }
  }

}
