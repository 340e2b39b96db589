/*
 * Creates add-on and notification objects from runtime types, asks each one to load, and wraps
 * those that accept in a two-case union. Each loader builds an instance with the type's
 * parameterless constructor and calls Load with the given parameters. It then logs the outcome and
 * pushes a telemetry record through the caller-supplied send function, whether or not the load
 * succeeded. A successful load returns Some of the matching union case, while a refusal or any
 * exception returns null, which F# code reads as None. The union type compares and hashes by first
 * checking the case and then the wrapped object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Common;
using Addon.Interfaces.V4;
using PhobosTelemetry;

  
[CompilationMapping(SourceConstructFlags.Module)]
public static class AddonLoaderV4
{
  
  ////////////////////////
  /// Notification loader
  [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
  public static FSharpOption<AddonOrNotificationOptionV4> InstantiateAndLoadToolboxCustomNotificationFromTypeV4(LoadParametersV4 loadParameters, Type notificationType, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
  {
    // Several failures end in the catch and yield null: a type without a public parameterless
    // constructor, a type that does not implement the notification interface (the cast throws), an
    // exception from Load, or a null result tuple.
    try
    {
      IToolboxCustomNotificationV4 notificationTypeInst = ((IToolboxCustomNotificationV4)Activator.CreateInstance(notificationType));
      // Load reports a pair. Item1 says whether the notification accepted loading, and Item2 is
      // the reason text sent to both the log and telemetry.
      Tuple<bool, string> result = notificationTypeInst.Load(loadParameters);

      if (result.Item1) //didLoad
      {
        var didLoadReasonStr = result.Item2;
        Logger.Log.Debug("Toolbox Custom notification '{0}' with version '{1}' loaded with reason '{2}'",
          notificationTypeInst.Id, notificationTypeInst.Version, didLoadReasonStr);
        // Both branches build the same telemetry record except for the determination value, TRUE
        // here and FALSE below, so refusals are counted as well as loads.
        var telemetryAddon = new Telemetry.Addon(
          notificationTypeInst.Id,
          (uint)notificationTypeInst.Version,
          Telemetry.AddonRecordType.TARGET,
          Telemetry.DeterminationType.DETERMINATION_TRUE,
          optionalString.makeOptional(didLoadReasonStr));
        // Telemetry is sent before the wrapper is returned. If the send function throws, the catch
        // runs and the caller gets null even though Load succeeded.
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(telemetryAddon));

      // The union case lets callers keep notifications and realtime add-ons in one collection and
      // tell them apart by Tag.
      var toReturn = FSharpOption<AddonOrNotificationOptionV4>.Some(AddonOrNotificationOptionV4.NewToolboxCustomNotificationOption(notificationTypeInst));
      return toReturn;
      }
      else //DidNOT Load
      {
        var didLoadReasonStr = result.Item2;
        Logger.Log.Debug("Toolbox Custom notification '{0}' with version '{1}' did NOT load with reason '{2}'", notificationTypeInst.Id, notificationTypeInst.Version, didLoadReasonStr);
        var telemetryAddon = new Telemetry.Addon(
          notificationTypeInst.Id, 
          (uint)notificationTypeInst.Version,
          Telemetry.AddonRecordType.TARGET,
          Telemetry.DeterminationType.DETERMINATION_FALSE, 
          optionalString.makeOptional(didLoadReasonStr));
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(telemetryAddon));

        // Null here is F#'s None, so callers match it as an absent option rather than catching an
        // error.
        return null;
      }

    }
    catch (Exception exn)
    {
      // The format string has one %s, which is filled with the type's full name. The resulting
      // message goes with the exception to the shared logging and telemetry helper.
      AddonLoaderCommon.LogAndTrackException(exn, PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Error when instantiating notification type '%s'.'")).Invoke(notificationType.FullName), telemetrySend);
    }
    return null;
  }
  
  /// <summary>
  /// Follows the same flow as the notification loader, but casts to the realtime add-on interface
  /// and wraps the instance in the realtime case.
  /// </summary>
  [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
  public static FSharpOption<AddonOrNotificationOptionV4> InstantiateAndLoadToolboxRealtimeAddonFromTypeV4(LoadParametersV4 loadParameters, Type addonType, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
  {
    try
    {
      IToolboxRealtimeAddonV4 addonTypeInst = ((IToolboxRealtimeAddonV4)Activator.CreateInstance(addonType));
      Tuple<bool, string> result = addonTypeInst.Load(loadParameters);

      if (result.Item1) //didLoad
      {
        var didLoadReasonStr = result.Item2;
        Logger.Log.Debug("Toolbox Realtime addon '{0}' with version '{1}' did loaded with reason '{2}'",
          addonTypeInst.Id, addonTypeInst.Version, didLoadReasonStr);
        var telemetryAddon = new Telemetry.Addon(
          addonTypeInst.Id,
          (uint)addonTypeInst.Version,
          Telemetry.AddonRecordType.TARGET,
          Telemetry.DeterminationType.DETERMINATION_TRUE,
          optionalString.makeOptional(didLoadReasonStr));
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(telemetryAddon));

      var toReturn = FSharpOption<AddonOrNotificationOptionV4>.Some(AddonOrNotificationOptionV4.NewToolboxRealtimeAddonOption(addonTypeInst));
      return toReturn;
      }
      else //DidNOT Load
      {
        var didLoadReasonStr = result.Item2;
        Logger.Log.Debug("Toolbox Realtime addon '{0}' with version '{1}' did NOT load with reason '{2}'", addonTypeInst.Id, addonTypeInst.Version, didLoadReasonStr);
        var telemetryAddon = new Telemetry.Addon(
          addonTypeInst.Id, 
          (uint)addonTypeInst.Version, 
          Telemetry.AddonRecordType.TARGET,
          Telemetry.DeterminationType.DETERMINATION_FALSE, 
          optionalString.makeOptional(didLoadReasonStr));
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(telemetryAddon));

        return null;
      }

    }
    catch (Exception exn)
    {
      // Builds the message with the add-on type's full name in place of %s, in the same text the
      // notification loader uses.
      AddonLoaderCommon.LogAndTrackException(exn, PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Error when instantiating notification type '%s'.'")).Invoke(addonType.FullName), telemetrySend);
    }
    return null;
  }
  
  /// <summary>
  /// Two-case union: case 0 wraps a custom notification and case 1 wraps a realtime add-on. The
  /// internal constructors mean code outside this assembly can only get instances from the two New
  /// factories.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class AddonOrNotificationOptionV4 : IEquatable<AddonOrNotificationOptionV4>, IStructuralEquatable
  {
    [DebuggerNonUserCode]
    internal AddonOrNotificationOptionV4() { }

    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static AddonOrNotificationOptionV4 NewToolboxCustomNotificationOption(IToolboxCustomNotificationV4 item)
    {
      return new AddonOrNotificationOptionV4.ToolboxCustomNotificationOption(item);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsToolboxCustomNotificationOption
    {
      [DebuggerNonUserCode]
      get { return this is AddonOrNotificationOptionV4.ToolboxCustomNotificationOption; }
    }
    

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static AddonOrNotificationOptionV4 NewToolboxRealtimeAddonOption(IToolboxRealtimeAddonV4 item)
    {
      return new AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption(item);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsToolboxRealtimeAddonOption
    {
      [DebuggerNonUserCode]
      get { return this is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption; }
    }
    
    /// <summary>
    /// Tag comes from a type test: the realtime case gives 1 and anything else gives 0, the same
    /// values the equality methods compare before looking at the wrapped item.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public int Tag
    {
      [DebuggerNonUserCode]
      get { return (this is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)? (1) : (0); }
    }
    /// <summary>
    /// Supplies the debugger display text, using F# structured formatting of the whole union value.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal string __DebugDisplay()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AddonOrNotificationOptionV4,string>>(new PrintfFormat<FSharpFunc<AddonOrNotificationOptionV4,string>,Unit,string,string,string>("%+0.8A")).Invoke(this);
    }
    /// <summary>
    /// Uses F# structured %A formatting, so the text shows the case name and the wrapped object.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AddonOrNotificationOptionV4,string>>(new PrintfFormat<FSharpFunc<AddonOrNotificationOptionV4,string>,Unit,string,string,AddonOrNotificationOptionV4>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Mixes the case number into the item's hash. A notification starts at 0, so
    /// (0&lt;&lt;6)+(0&gt;&gt;2) adds nothing and the result is -1640531527 plus the item hash. A
    /// realtime add-on starts at 1 and adds (1&lt;&lt;6)+(1&gt;&gt;2) = 64, so the same item in
    /// different cases hashes differently.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      int hash = 0;
      if (this is AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)
      {
        AddonOrNotificationOptionV4.ToolboxCustomNotificationOption x_ = (AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)this;
        hash = 0;
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IToolboxCustomNotificationV4>(comp, x_.item) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      else
      {
        // Any value that is not the notification case is cast to the realtime case here.
        AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption x_ = (AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)this;
        hash = 1;
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IToolboxRealtimeAddonV4>(comp, x_.item) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
    }
    /// <summary>
    /// Hashes with F#'s generic equality comparer so that plain hashing agrees with Equals(object).
    /// </summary>
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Comparer-aware equality for structural collections, where the given comparer decides whether
    /// the wrapped items match. A null or a non-union object gives false.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      AddonOrNotificationOptionV4 y = obj as AddonOrNotificationOptionV4;
      if (y == null)
      {
        return false;
      }
      else
      {
        AddonOrNotificationOptionV4 x = this;
        // The cases must match first. Once both sides are known to be the same subclass, the casts
        // below cannot fail.
        if (((x is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)? (1) : (0)) == ((y is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)? (1) : (0)))
        {
          if (this is AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)
          {
            AddonOrNotificationOptionV4.ToolboxCustomNotificationOption x_ = (AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)this;
            AddonOrNotificationOptionV4.ToolboxCustomNotificationOption y_ = (AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)((object)y);
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IToolboxCustomNotificationV4>(comp, x_.item, y_.item))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
          else
          {
            AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption x_ = (AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)this;
            AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption y_ = (AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)((object)y);
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IToolboxRealtimeAddonV4>(comp, x_.item, y_.item))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Typed equality runs the same case check, then compares the wrapped items with F# generic
    /// equality without an outside comparer.
    /// </summary>
    public bool Equals(AddonOrNotificationOptionV4 obj)
    {
      if (obj == null)
      {
        return false;
      }
      else
      {
        AddonOrNotificationOptionV4 x = this;
        AddonOrNotificationOptionV4 y = obj;
        if (((x is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)? (1) : (0)) == ((y is AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)? (1) : (0)))
        {
          if (this is AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)
          {
            AddonOrNotificationOptionV4.ToolboxCustomNotificationOption x_ = (AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)this;
            AddonOrNotificationOptionV4.ToolboxCustomNotificationOption y_ = (AddonOrNotificationOptionV4.ToolboxCustomNotificationOption)((object)obj);
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IToolboxCustomNotificationV4>(x_.item, y_.item))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
          else
          {
            AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption x_ = (AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)this;
            AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption y_ = (AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption)((object)obj);
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IToolboxRealtimeAddonV4>(x_.item, y_.item))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
        else
        {
          return false;
        }
      }
    }
    /// <summary>
    /// Routes object equality to the typed overload, so null or any object of another type is
    /// unequal.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      AddonOrNotificationOptionV4 other = obj as AddonOrNotificationOptionV4;
      if (other != null)
      {
        return this.Equals(other);
      }
      return false;
    }

    /// <summary>
    /// Case 0 holder. The item is stored once in the constructor and exposed read-only through
    /// Item.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(AddonOrNotificationOptionV4.ToolboxCustomNotificationOptionProxy))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ToolboxCustomNotificationOption : AddonOrNotificationOptionV4
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly IToolboxCustomNotificationV4 item;
      [DebuggerNonUserCode]
      internal ToolboxCustomNotificationOption(IToolboxCustomNotificationV4 item) : base() { this.item = item;}
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public IToolboxCustomNotificationV4 Item
      {
        [DebuggerNonUserCode]
        get { return this.item; }
      }
    }

    /// <summary>
    /// Case 1 holder, built the same way as the notification case.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(AddonOrNotificationOptionV4.ToolboxRealtimeAddonOptionProxy))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ToolboxRealtimeAddonOption : AddonOrNotificationOptionV4
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly IToolboxRealtimeAddonV4 item;
      [DebuggerNonUserCode]
      internal ToolboxRealtimeAddonOption(IToolboxRealtimeAddonV4 item) : base() { this.item = item;}
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public IToolboxRealtimeAddonV4 Item
      {
        [DebuggerNonUserCode]
        get { return this.item; }
      }
    }
    /// <summary>
    /// Debugger view for case 0 that shows only the wrapped item, since the raw field is hidden
    /// from the debugger.
    /// </summary>
    [SpecialName]
    internal class ToolboxCustomNotificationOptionProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly AddonOrNotificationOptionV4.ToolboxCustomNotificationOption _obj;
      [DebuggerNonUserCode]
      public ToolboxCustomNotificationOptionProxy(AddonOrNotificationOptionV4.ToolboxCustomNotificationOption obj) { this._obj = obj;}
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public IToolboxCustomNotificationV4 Item
      {
        [DebuggerNonUserCode]
        get { return this._obj.item; }
      }
    }

    /// <summary>
    /// Debugger view for case 1 that shows only the wrapped add-on.
    /// </summary>
    [SpecialName]
    internal class ToolboxRealtimeAddonOptionProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption _obj;
      [DebuggerNonUserCode]
      public ToolboxRealtimeAddonOptionProxy(AddonOrNotificationOptionV4.ToolboxRealtimeAddonOption obj) { this._obj = obj;}
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public IToolboxRealtimeAddonV4 Item
      {
        [DebuggerNonUserCode]
        get { return this._obj.item; }
      }
    }

  }

 }
