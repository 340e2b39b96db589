/*
 * Turns addon types into loaded instances. Each of the two loader functions creates an object from
 * a Type, casts it to its V3 interface, calls Load with the given parameters, logs the outcome and
 * pushes a telemetry record through the caller's telemetrySend function. A successful load is
 * wrapped in AddonOrNotificationOptionV3, a two-case union that lets callers hold either kind in
 * one value and tell them apart by Tag or the Is... properties. A refused load or a caught
 * exception yields None, so callers only receive instances whose Load reported success. The
 * loaders share no state, and every call builds a fresh instance.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Telemetry;
using FSharpPrintf = Microsoft.FSharp.Core.PrintfModule;
using Microsoft.FSharp.Core;

/// <summary>
/// The class is static and holds only the two loader functions plus the nested union type; its
/// mapping attribute lets F# code see it as a module.
/// </summary>
[CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static class AddonLoaderV3 {
    /// Instantiate your custom notification from its type.
    /// Returns None when the notification cannot be created or does not load.
    [CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
    public static FSharpOption<AddonOrNotificationOptionV3>
    InstantiateAndLoadToolboxCustomNotificationFromTypeV3(Addon.Interfaces.V3.LoadParametersV3 loadParameters, Type notificationType, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Microsoft.FSharp.Core.Unit> telemetrySend) {

        // Construction, the cast, Load, logging and telemetrySend all sit inside one try, so an
        // exception from any of them ends in the catch branch and a None result.
        try {
            // Activator.CreateInstance needs a public parameterless constructor. The unbox throws
            // an InvalidCastException when the created object does not implement
            // IToolboxCustomNotificationV3, which is how a type of the wrong kind is rejected.
            var customNotif_UnboxedFromType = (Addon.Interfaces.V3.IToolboxCustomNotificationV3)Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Addon.Interfaces.V3.IToolboxCustomNotificationV3>(Activator.CreateInstance(notificationType));
            // Load answers with a pair: the first item says whether the notification accepted the
            // parameters, and the second is the reason text that goes to the log and into the
            // telemetry record.
            var load_TupleBoolString = customNotif_UnboxedFromType.Load(loadParameters);

            string fromLoadMsg;
            Telemetry.Addon pushAddonRecord;
            if (load_TupleBoolString.Item1) {
                fromLoadMsg = load_TupleBoolString.Item2;
                Logger.Log.Debug("Toolbox Custom notification '{0}' with version '{1}' loaded with reason '{2}'", customNotif_UnboxedFromType.Id, customNotif_UnboxedFromType.Version, fromLoadMsg);
                // The record marks the outcome as DETERMINATION_TRUE and the kind as TARGET.
                // Version is cast to uint for the record, and the reason is passed through
                // makeOptional rather than as a bare string.
                pushAddonRecord = new Telemetry.Addon(customNotif_UnboxedFromType.Id, (uint)customNotif_UnboxedFromType.Version, AddonRecordType.TARGET, DeterminationType.DETERMINATION_TRUE, Common.optionalString.makeOptional(fromLoadMsg));
                // Telemetry is sent before the return, so the caller gets the instance only after
                // its load has been reported.
                telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushAddon(pushAddonRecord));
                // This is the only place the instance is kept. It is wrapped in the notification
                // case of the union so the caller can store it alongside realtime addons.
                return FSharpOption<AddonOrNotificationOptionV3>.Some(AddonOrNotificationOptionV3.NewToolboxCustomNotificationOption(customNotif_UnboxedFromType));
            }
            else {
                fromLoadMsg = load_TupleBoolString.Item2;
                Logger.Log.Debug("Toolbox Custom notification '{0}' with version '{1}' did NOT load with reason '{2}'", customNotif_UnboxedFromType.Id, customNotif_UnboxedFromType.Version, fromLoadMsg);
                // This is the same record as in the success branch except for DETERMINATION_FALSE,
                // so telemetry receives a record whether or not Load accepts.
                pushAddonRecord = new Telemetry.Addon(customNotif_UnboxedFromType.Id, (uint)customNotif_UnboxedFromType.Version, AddonRecordType.TARGET, DeterminationType.DETERMINATION_FALSE, Common.optionalString.makeOptional(fromLoadMsg));
                telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushAddon(pushAddonRecord));
                // A null FSharpOption is F# None; the created instance is dropped here and never
                // returned.
                return null;
            }
        }
        catch (Exception ex) {
            // The error text is built with an F# printf format, with the type's full name filling
            // %s.
            var exMsg = FSharpPrintf.PrintFormatToStringThen(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string,string>,Microsoft.FSharp.Core.Unit,string,string>("Error when instantiating notification type '%s'." + "'")).Invoke((string)notificationType.FullName);
            // The exception, that text and the sender go to the shared helper; this method pushes
            // no Addon record of its own on this path.
            AddonLoaderCommon.LogAndTrackException(ex, exMsg, telemetrySend);
            return null;
        }
    }

    /// <summary>
    /// Loads a realtime addon the same way the notification loader does. It creates the object from
    /// the type, casts it to IToolboxRealtimeAddonV3, calls Load, logs the outcome and sends a
    /// TARGET record. The instance is returned wrapped only when Load reports success, and any
    /// exception is caught and turned into None.
    /// </summary>
    [CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
    public static FSharpOption<AddonOrNotificationOptionV3>
    InstantiateAndLoadToolboxRealtimeAddonFromTypeV3(Addon.Interfaces.V3.LoadParametersV3 loadParameters, Type addonType, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Microsoft.FSharp.Core.Unit> telemetrySend) {
        try {
            // A type that does not implement IToolboxRealtimeAddonV3, or that lacks a usable
            // parameterless constructor, throws here and lands in the catch.
            var addon_UnboxedFromType = (Addon.Interfaces.V3.IToolboxRealtimeAddonV3)Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Addon.Interfaces.V3.IToolboxRealtimeAddonV3>(Activator.CreateInstance(addonType));
            var load_TupleBoolString = addon_UnboxedFromType.Load(loadParameters);

            string fromLoadMsg;
            Telemetry.Addon pushAddonRecord;
            // Item1 of the Load result picks the branch, and Item2 supplies the reason in both
            // branches.
            if (load_TupleBoolString.Item1) {
                fromLoadMsg = load_TupleBoolString.Item2;
                Logger.Log.Debug("Toolbox Realtime addon '{0}' with version '{1}' did loaded with reason '{2}'", addon_UnboxedFromType.Id, addon_UnboxedFromType.Version, fromLoadMsg);
                pushAddonRecord = new Telemetry.Addon(addon_UnboxedFromType.Id, (uint)addon_UnboxedFromType.Version, AddonRecordType.TARGET, DeterminationType.DETERMINATION_TRUE, Common.optionalString.makeOptional(fromLoadMsg));
                telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushAddon(pushAddonRecord));
                // The instance is wrapped in the realtime case, whose Tag is 1.
                return FSharpOption<AddonOrNotificationOptionV3>.Some(AddonOrNotificationOptionV3.NewToolboxRealtimeAddonOption(addon_UnboxedFromType));
            }
            else {
                fromLoadMsg = load_TupleBoolString.Item2;
                Logger.Log.Debug("Toolbox Realtime addon '{0}' with version '{1}' did NOT load with reason '{2}'", addon_UnboxedFromType.Id, addon_UnboxedFromType.Version, fromLoadMsg);
                pushAddonRecord = new Telemetry.Addon(addon_UnboxedFromType.Id, (uint)addon_UnboxedFromType.Version, AddonRecordType.TARGET, DeterminationType.DETERMINATION_FALSE, Common.optionalString.makeOptional(fromLoadMsg));
                telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushAddon(pushAddonRecord));
                // Returns None after the DETERMINATION_FALSE record has been sent.
                return null;
            }
        }
        catch (Exception ex) {
            // The type's full name fills the %s slot before the text is handed, with the
            // exception, to the shared helper.
            var exMsg = FSharpPrintf.PrintFormatToStringThen(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string,string>,Microsoft.FSharp.Core.Unit,string,string>("Error when instantiating notification type '%s'." + "'")).Invoke((string)addonType.FullName);
            AddonLoaderCommon.LogAndTrackException(ex, exMsg, telemetrySend);
            return null;
        }
    }

    /// Wrap either an IToolboxCustomNotificationV3 or an IToolboxRealtimeAddonV3.
    [SerializableAttribute]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class AddonOrNotificationOptionV3 : IEquatable<AddonOrNotificationOptionV3>, System.Collections.IStructuralEquatable {
        /// <summary>
        /// The constructor is internal, so code outside this assembly cannot add further cases;
        /// values come from the two New... factories.
        /// </summary>
        [DebuggerNonUserCodeAttribute]
        internal AddonOrNotificationOptionV3() { }

        /// <summary>
        /// Factory for case 0, which wraps a custom notification.
        /// </summary>
        [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        public static AddonOrNotificationOptionV3 NewToolboxCustomNotificationOption(Addon.Interfaces.V3.IToolboxCustomNotificationV3 item) { return new ToolboxCustomNotificationOption(item); }
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCodeAttribute]
        public bool IsToolboxCustomNotificationOption { get { return this is ToolboxCustomNotificationOption; } }

        /// <summary>
        /// Factory for case 1, which wraps a realtime addon.
        /// </summary>
        [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        public static AddonOrNotificationOptionV3 NewToolboxRealtimeAddonOption(Addon.Interfaces.V3.IToolboxRealtimeAddonV3 item) { return new ToolboxRealtimeAddonOption(item); }
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCodeAttribute]
        public bool IsToolboxRealtimeAddonOption { get { return this is ToolboxRealtimeAddonOption; } }

        /// <summary>
        /// Tag is 1 for the realtime case and 0 otherwise, which means the notification case. Both
        /// Equals overloads derive tags the same way.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCodeAttribute]
        public int Tag { get { return (this is ToolboxRealtimeAddonOption ? 1 : 0); } }

        /// <summary>
        /// Backs the DebuggerDisplay attribute by printing the value with F#'s structured %A
        /// formatting, the same style ToString uses.
        /// </summary>
        [DebuggerNonUserCodeAttribute]
        internal object __DebugDisplay() {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<AddonLoaderV3.AddonOrNotificationOptionV3,string>,Microsoft.FSharp.Core.Unit,string,string>("%+0.8A")).Invoke(this);
        }
        public override string ToString() {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<AddonLoaderV3.AddonOrNotificationOptionV3,string>,Microsoft.FSharp.Core.Unit,string,string,AddonLoaderV3.AddonOrNotificationOptionV3>("%+A")).Invoke(this);
        }

        /// <summary>
        /// The case and its item are hashed together. The running value starts at the tag and then
        /// becomes -1640531527 plus the item's hash under comp plus (tag &lt;&lt; 6) + (tag
        /// &gt;&gt; 2). For the realtime case, tag 1 gives 64 + 0, so the hash is the item hash
        /// plus 64 minus 1640531527; for the notification case that mix is 0. The arithmetic is
        /// unchecked, so overflow wraps instead of throwing.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) {
            if (this != null) {
                int hashed = 0;
                if (this is AddonOrNotificationOptionV3.ToolboxCustomNotificationOption) {
                    AddonOrNotificationOptionV3.ToolboxCustomNotificationOption _ToolboxCustomNotificationOption = (AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)this;
                    hashed = 0;
                    hashed = unchecked(-1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _ToolboxCustomNotificationOption.item) + ((hashed << 6) + (hashed >> 2))));
                    return hashed;
                }
                else {
                    AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption _ToolboxRealtimeAddonOption = (AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)this;
                    hashed = 1;
                    hashed = unchecked(-1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _ToolboxRealtimeAddonOption.item) + ((hashed << 6) + (hashed >> 2))));
                    return hashed;
                }
            }
            else {
                return 0;
            }
        }
        
        /// <summary>
        /// The parameterless hash passes F#'s generic equality comparer into the comparer-based
        /// overload, so both produce the same value for that comparer.
        /// </summary>
        public sealed override int GetHashCode() {
            return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// Structural equality under a supplied comparer: an object that is not this union type is
        /// unequal, and items of the same case are compared through comp.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
            if (this != null) {
                AddonOrNotificationOptionV3 _Source0 = obj as AddonOrNotificationOptionV3;
                if (_Source0 != null) {
                    // Tags are worked out the same way as the Tag property, so values of different
                    // cases return false before any item is cast.
                    int thisTag = (this is AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption ? 1 : 0);
                    int otherTag = (_Source0 is AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption ? 1 : 0);
                    if (thisTag == otherTag) {
                        // Once the tags match, checking this alone decides the case, and casting
                        // the other value to the same case cannot fail.
                        if (this is AddonOrNotificationOptionV3.ToolboxCustomNotificationOption) {
                            AddonOrNotificationOptionV3.ToolboxCustomNotificationOption _ToolboxCustomNotificationOption = (AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)this;
                            AddonOrNotificationOptionV3.ToolboxCustomNotificationOption _ToolboxCustomNotificationOption_ = (AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)_Source0;
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _ToolboxCustomNotificationOption.item, _ToolboxCustomNotificationOption_.item);
                        }
                        else {
                            AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption _ToolboxRealtimeAddonOption = (AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)this;
                            AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption _ToolboxRealtimeAddonOption_ = (AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)_Source0;
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _ToolboxRealtimeAddonOption.item, _ToolboxRealtimeAddonOption_.item);
                        }
                    }
                    else return false;
                }
                else return false;
            }
            else {
                return obj == null;
            }
        }

        /// <summary>
        /// Typed equality checks the case first and then the item, comparing items with F#'s
        /// generic equality and no comparer; a null argument gives false.
        /// </summary>
        public bool Equals(AddonOrNotificationOptionV3 obj) {
            if (this != null) {
                if (obj != null) {
                    int thisTag = (this is AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption ? 1 : 0);
                    int otherTag = (obj is AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption ? 1 : 0);
                    if (thisTag == otherTag) {
                        if (this is AddonOrNotificationOptionV3.ToolboxCustomNotificationOption) {
                            AddonOrNotificationOptionV3.ToolboxCustomNotificationOption _ToolboxCustomNotificationOption = (AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)this;
                            AddonOrNotificationOptionV3.ToolboxCustomNotificationOption _ToolboxCustomNotificationOption_ = (AddonOrNotificationOptionV3.ToolboxCustomNotificationOption)obj;
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_ToolboxCustomNotificationOption.item, _ToolboxCustomNotificationOption_.item);
                        }
                        else {
                            AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption _ToolboxRealtimeAddonOption = (AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)this;
                            AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption _ToolboxRealtimeAddonOption_ = (AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption)obj;
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_ToolboxRealtimeAddonOption.item, _ToolboxRealtimeAddonOption_.item);
                        }
                    }
                    else return false;
                }
                else {
                    return false;
                }
            }
            else {
                return obj == null;
            }
        }
        
        /// <summary>
        /// Arguments that are not this union type, including null, give false, and the rest go to
        /// the typed overload.
        /// </summary>
        public sealed override bool Equals(object obj) {
            AddonOrNotificationOptionV3 _Source0 = obj as AddonOrNotificationOptionV3;
            if (_Source0 != null) {
                return Equals((AddonOrNotificationOptionV3)_Source0);
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// The notification case. Its item is read through Item, and the debugger shows it through
        /// the DebugView proxy.
        /// </summary>
        [SerializableAttribute]
        [DebuggerTypeProxyAttribute(typeof(AddonOrNotificationOptionV3.ToolboxCustomNotificationOptionDebugView))]
        [DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class ToolboxCustomNotificationOption : AddonOrNotificationOptionV3 {
            /// <summary>
            /// The field is readonly and set only by the constructor, so a case value never changes
            /// what it wraps after creation.
            /// </summary>
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            internal readonly Addon.Interfaces.V3.IToolboxCustomNotificationV3 item;
            /// <summary>
            /// Internal, so outside code builds this case only through
            /// NewToolboxCustomNotificationOption.
            /// </summary>
            [DebuggerNonUserCodeAttribute]
            internal ToolboxCustomNotificationOption(Addon.Interfaces.V3.IToolboxCustomNotificationV3 item) : base() { this.item = item; }
            [DebuggerNonUserCodeAttribute]
            [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            public Addon.Interfaces.V3.IToolboxCustomNotificationV3 Item { [DebuggerNonUserCodeAttribute] get { return item; } }
        }

        /// <summary>
        /// The realtime case, built only through NewToolboxRealtimeAddonOption; its Field mapping
        /// ties its item to case 1.
        /// </summary>
        [SerializableAttribute]
        [DebuggerTypeProxyAttribute(typeof(AddonOrNotificationOptionV3.ToolboxRealtimeAddonOptionDebugView))]
        [DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class ToolboxRealtimeAddonOption : AddonOrNotificationOptionV3 {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            internal readonly Addon.Interfaces.V3.IToolboxRealtimeAddonV3 item;
            /// <summary>
            /// Stores the addon as given; Item and the debug proxy both read this field.
            /// </summary>
            [DebuggerNonUserCodeAttribute]
            internal ToolboxRealtimeAddonOption(Addon.Interfaces.V3.IToolboxRealtimeAddonV3 item) : base() { this.item = item; }
            [DebuggerNonUserCodeAttribute]
            [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            public Addon.Interfaces.V3.IToolboxRealtimeAddonV3 Item { [DebuggerNonUserCodeAttribute] get { return item; } }
        }

        /// <summary>
        /// Debugger proxy that shows the wrapped notification as Item while the raw field stays
        /// hidden.
        /// </summary>
        internal class ToolboxCustomNotificationOptionDebugView {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            internal AddonOrNotificationOptionV3.ToolboxCustomNotificationOption _obj;
            [DebuggerNonUserCodeAttribute]
            public ToolboxCustomNotificationOptionDebugView(AddonOrNotificationOptionV3.ToolboxCustomNotificationOption obj) { this._obj = obj; }
            [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCodeAttribute]
            public Addon.Interfaces.V3.IToolboxCustomNotificationV3 Item { [DebuggerNonUserCodeAttribute] get { return this._obj.item; } }
        }

        /// <summary>
        /// Same proxy for the realtime case, reading the item field of the wrapped option.
        /// </summary>
        internal class ToolboxRealtimeAddonOptionDebugView {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            internal AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption _obj;
            [DebuggerNonUserCodeAttribute]
            public ToolboxRealtimeAddonOptionDebugView(AddonOrNotificationOptionV3.ToolboxRealtimeAddonOption obj) { this._obj = obj; }
            [DebuggerNonUserCodeAttribute]
            [CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            public Addon.Interfaces.V3.IToolboxRealtimeAddonV3 Item { [DebuggerNonUserCodeAttribute] get { return this._obj.item; } }
        }
    }
}
