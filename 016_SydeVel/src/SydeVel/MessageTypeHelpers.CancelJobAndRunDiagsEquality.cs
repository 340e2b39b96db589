/*
 * Gives two message shapes their equality, hashing, ordering and display: the single-case Stop
 * wrapper around a Guid, and the RunDiags union with its Script, ScriptLimitedDevice and DeviceId
 * cases. Stop carries its own members, while the RunDiags helpers are static methods taking the
 * value as _this plus a trailing Unit argument, so RunDiags members can delegate to them. Every
 * RunDiags helper first picks the case of _this and then reads the other operand's fields through
 * a cast to that same case. Comparison works field by field in declaration order and stops at the
 * first non-zero result. Hashing seeds with a per-case tag and folds the fields in reverse order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using SydeVel;
using System.Runtime.InteropServices;
using FSharp.Data;
namespace SydeVel
{
    public static partial class MessageTypeHelpers
    {
        
        public static partial class Validated
        {
            
            public static partial class Incoming
            {
                
                /// <summary>
                /// Module holding the Stop shape; it has no state of its own.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Module)]
                public static class CancelJob
                {
                    /// <summary>
                    /// Single-case union whose only payload is a Guid; two Stop values are equal,
                    /// hash alike and order exactly as their Guids do, so it can be used as a
                    /// dictionary key or sorted by job id.
                    /// </summary>
                    [Serializable]
                    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [CompilationMapping(SourceConstructFlags.SumType)]
                    public sealed class Stop : IEquatable<Stop>, IStructuralEquatable, IComparable<Stop>, IComparable, IStructuralComparable
                    {
                        
                        /// <summary>
                        /// Set once in the constructor and never changed, so the hash and ordering
                        /// of a Stop stay fixed for its lifetime.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal readonly Guid item;
                        /// <summary>
                        /// Public read-only view of the Guid; every equality, comparison and hash
                        /// member below reads the field directly rather than this property.
                        /// </summary>
                        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                        [DebuggerNonUserCode]
                        public Guid Item
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return this.item;
                            }
                        }
                        /// <summary>
                        /// The public way to build a Stop, since the constructor is internal; it
                        /// wraps the given Guid with no check, so Guid.Empty is accepted like any
                        /// other value.
                        /// </summary>
                        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                        public static Stop NewJobId(Guid item)
                        {
                            return new Stop(item);
                        }
                        /// <summary>
                        /// Internal so code outside the assembly must go through NewJobId.
                        /// </summary>
                        [DebuggerNonUserCode]
                        internal Stop(Guid item)
                        {
                            this.item = item;
                        }
                        /// <summary>
                        /// Always 0 because Stop has a single case; it matches the case index given
                        /// on NewJobId.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        [DebuggerNonUserCode]
                        public int Tag
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return 0;
                            }
                        }

                        /// <summary>
                        /// Feeds the DebuggerDisplay attribute; the "%+0.8A" format prints the
                        /// value in structured form for the debugger.
                        /// </summary>
                        [SpecialName]
                        [DebuggerNonUserCode]
                        internal string __DebugDisplay()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Stop, string>>(new PrintfFormat<FSharpFunc<Stop, string>, Unit, string, string, Stop>("%+0.8A")).Invoke(this);
                        }

                        /// <summary>
                        /// Uses the "%+A" structured format, so the text shows the case name with
                        /// its Guid.
                        /// </summary>
                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Stop, string>>(new PrintfFormat<FSharpFunc<Stop, string>, Unit, string, string, Stop>("%+A")).Invoke(this);
                        }
                        /// <summary>
                        /// Null sorts before any Stop: two nulls give 0, a null receiver gives -1
                        /// and a null argument gives 1; otherwise the result is the generic
                        /// comparison of the two Guids, using the default comparer.
                        /// </summary>
                        public int CompareTo(Stop obj)
                        {
                            if (this == null)
                            {
                                return obj == null ? 0 : -1;
                            }
                            else if (obj == null)
                            {
                                return 1;
                            }
                            else
                            {
                                // The copies only rename the operands; the result depends on
                                // nothing but the two Guid fields.
                                Stop stop = this;
                                Stop stop2 = obj;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, stop.item, stop2.item);
                            }
                        }
                        /// <summary>
                        /// Casts before comparing, so an object that is not a Stop raises
                        /// InvalidCastException, while null passes the cast and yields 1 from the
                        /// typed overload.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return this.CompareTo((Stop)obj);
                        }
                        /// <summary>
                        /// Same ordering as CompareTo(Stop) except the Guid comparison goes through
                        /// the caller's comparer, which lets structural comparison of an enclosing
                        /// value pass its comparer down.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            // The cast comes first, so a non-Stop argument throws here before any
                            // null check is made.
                            Stop stop = (Stop)obj;
                            if (this == null)
                            {
                                return (Stop)obj == null ? 0 : -1;
                            }
                            else if ((Stop)obj == null)
                            {
                                return 1;
                            }
                            else
                            {
                                Stop stop2 = this;
                                Stop stop3 = stop;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, stop2.item, stop3.item);
                            }
                        }
                        /// <summary>
                        /// Starts from 0 and folds in one field: with h as the comparer's hash of
                        /// the Guid, the result is -1640531527 + (h + (0 &lt;&lt; 6) + (0 &gt;&gt;
                        /// 2)), which is h - 1640531527, with wrap-around in the default unchecked
                        /// context.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            if (this != null)
                            {
                                int num = 0;
                                Stop stop = this;
                                num = 0;
                                // Both shift terms are 0 here because num was just reset, so only
                                // the Guid hash and the constant matter.
                                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, stop.item) + (num << 6) + (num >> 2));
                                return num;
                            }
                            return 0;
                        }
                        /// <summary>
                        /// Routes through the structural overload with the generic equality
                        /// comparer, so this hash matches Equals(Stop) for the same Guid.
                        /// </summary>
                        public sealed override int GetHashCode()
                        {
                            return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }
                        /// <summary>
                        /// Returns false when obj is not a Stop (including null), because the
                        /// as-cast yields null; otherwise the Guids are compared with the comparer
                        /// passed in.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            if (this != null)
                            {
                                // Using as rather than a cast means a foreign type gives false
                                // instead of an exception.
                                Stop stop = obj as Stop;
                                if (stop != null)
                                {
                                    Stop stop2 = this;
                                    Stop stop3 = stop;
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, stop2.item, stop3.item);
                                }
                                return false;
                            }
                            else
                            {
                                return obj == null;
                            }
                        }
                        /// <summary>
                        /// Typed equality with null handling: two nulls are equal and a null
                        /// argument against a live receiver is not; two live values are equal
                        /// exactly when their Guids are.
                        /// </summary>
                        public bool Equals(Stop obj)
                        {
                            if (this == null)
                            {
                                return obj == null;
                            }
                            else if (obj != null)
                            {
                                Stop stop = this;
                                Stop stop2 = obj;
                                // Equivalence-relation equality, the form that agrees with the
                                // hash from GetHashCode(), which is what keyed collections need.
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(stop.item, stop2.item);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        /// <summary>
                        /// Any non-Stop object, including null, gives false; a Stop goes on to the
                        /// typed overload.
                        /// </summary>
                        public sealed override bool Equals(object obj)
                        {
                            Stop stop = obj as Stop;
                            return stop != null && this.Equals(stop);
                        }
                    }
                }
                
                [CompilationMapping(SourceConstructFlags.Module)]
                public static partial class HardwareTest
                {
                    /// <summary>
                    /// Orders two RunDiags of the same case, with the case chosen from _this; obj
                    /// must be non-null and of that same case, as its fields are read through a
                    /// direct cast. Within a case, fields are compared in order and the first
                    /// non-zero result is returned unchanged, so callers should test its sign, not
                    /// its size.
                    /// </summary>
                    internal static int CompareRunDiags(MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags _this, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags obj, Unit unitVar)
                    {
                        MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags runDiags = _this;
                        // ScriptLimitedDevice has three fields: two strings compared ordinally,
                        // then a third compared generically.
                        if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)_this;
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)obj;
                            // Ordinal comparison orders by UTF-16 code units, ignoring culture; a
                            // null string sorts before any non-null one, and two nulls compare
                            // equal. Only a zero result falls through to the next field.
                            int num = string.CompareOrdinal(scriptLimitedDevice.item1, scriptLimitedDevice2.item1);
                            if (num < 0)
                            {
                                return num;
                            }
                            else if (num > 0)
                            {
                                return num;
                            }
                            else
                            {
                                int num2 = string.CompareOrdinal(scriptLimitedDevice.item2, scriptLimitedDevice2.item2);
                                if (num2 < 0)
                                {
                                    return num2;
                                }
                                else if (num2 > 0)
                                {
                                    return num2;
                                }
                                else
                                {
                                    // Reached only when both strings match, so the third field
                                    // alone decides the order, using the default generic comparer
                                    // rather than a caller-supplied one.
                                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, scriptLimitedDevice.item3, scriptLimitedDevice2.item3);
                                }
                            }
                        }
                        else if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                        {
                            // DeviceId case: the string first, then the second field compared
                            // generically.
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)_this;
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)obj;
                            int num3 = string.CompareOrdinal(deviceId.item1, deviceId2.item1);
                            if (num3 < 0)
                            {
                                return num3;
                            }
                            else if (num3 > 0)
                            {
                                return num3;
                            }
                            else
                            {
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, deviceId.item2, deviceId2.item2);
                            }
                        }
                        else
                        {
                            // Any value that is neither ScriptLimitedDevice nor DeviceId is
                            // treated as Script, so a fourth case would be cast as Script here.
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)_this;
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)obj;
                            int num = string.CompareOrdinal(script.item1, script2.item1);
                            if (num < 0)
                            {
                                return num;
                            }
                            else if (num > 0)
                            {
                                return num;
                            }
                            else
                            {
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, script.item2, script2.item2);
                            }
                        }
                    }
                    /// <summary>
                    /// Same field order and same-case rule as CompareRunDiags; the only difference
                    /// is that each non-string field goes through the comparer passed in, while
                    /// strings are still compared ordinally whatever comparer is given.
                    /// </summary>
                    internal static int CompareRunDiagsUsingComparer(IComparer comp, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags _this, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags objTemp, Unit unitVar)
                    {
                        MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags runDiags = _this;
                        if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)_this;
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)objTemp;
                            int num = string.CompareOrdinal(scriptLimitedDevice.item1, scriptLimitedDevice2.item1);
                            if (num < 0)
                            {
                                return num;
                            }
                            else if (num > 0)
                            {
                                return num;
                            }
                            else
                            {
                                int num2 = string.CompareOrdinal(scriptLimitedDevice.item2, scriptLimitedDevice2.item2);
                                if (num2 < 0)
                                {
                                    return num2;
                                }
                                else if (num2 > 0)
                                {
                                    return num2;
                                }
                                else
                                {
                                    // The caller's comparer is used here, so structural comparison
                                    // of a containing value stays consistent with the comparer it
                                    // was given.
                                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, scriptLimitedDevice.item3, scriptLimitedDevice2.item3);
                                }
                            }
                        }
                        else if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)_this;
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)objTemp;
                            int num3 = string.CompareOrdinal(deviceId.item1, deviceId2.item1);
                            if (num3 < 0)
                            {
                                return num3;
                            }
                            else if (num3 > 0)
                            {
                                return num3;
                            }
                            else
                            {
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, deviceId.item2, deviceId2.item2);
                            }
                        }
                        else
                        {
                            // Script's second field is the optional int given to NewScript;
                            // generic comparison decides how an absent value orders against a
                            // present one.
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)_this;
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)objTemp;
                            int num = string.CompareOrdinal(script.item1, script2.item1);
                            if (num < 0)
                            {
                                return num;
                            }
                            else if (num > 0)
                            {
                                return num;
                            }
                            else
                            {
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, script.item2, script2.item2);
                            }
                        }
                    }
                    /// <summary>
                    /// Hashes one RunDiags value: the seed is the case tag (Script 0,
                    /// ScriptLimitedDevice 1, DeviceId 2), and fields are folded from last to
                    /// first, each step computing constant + (fieldHash + (num &lt;&lt; 6) + (num
                    /// &gt;&gt; 2)). The right shift keeps the sign of a negative num, and in the
                    /// default unchecked context the additions wrap.
                    /// </summary>
                    internal static int HashRunDiags(IEqualityComparer comp, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags _this, Unit unitVar)
                    {
                        int num = 0;
                        MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags runDiags = _this;
                        if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)_this;
                            // Tag 1 is the starting value: with h3 the hash of the third field,
                            // the first step is -1640531527 + (h3 + 64 + 0), since 1 << 6 is 64
                            // and 1 >> 2 is 0.
                            num = 1;
                            // The non-string field goes through the comparer passed in, so it
                            // hashes the same way the comparer tests equality.
                            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, scriptLimitedDevice.item3) + (num << 6) + (num >> 2));
                            int num5 = -1640531527;
                            string text = scriptLimitedDevice.item2;
                            int num6;
                            // A null string hashes as 0, so null and a string whose own hash is 0
                            // feed the same value into the fold.
                            if (text != null)
                            {
                                num6 = text.GetHashCode();
                            }
                            else
                            {
                                num6 = 0;
                            }
                            // Each step shifts the running value, so the same two strings in
                            // swapped fields usually give a different hash.
                            num = num5 + (num6 + (num << 6) + (num >> 2));
                            int num7 = -1640531527;
                            text = scriptLimitedDevice.item1;
                            int num8;
                            if (text != null)
                            {
                                num8 = text.GetHashCode();
                            }
                            else
                            {
                                num8 = 0;
                            }
                            num = num7 + (num8 + (num << 6) + (num >> 2));
                            return num;
                        }
                        else if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)_this;
                            // Tag 2 gives a first step of -1640531527 + (h2 + 128 + 0), since 2 <<
                            // 6 is 128 and 2 >> 2 is 0.
                            num = 2;
                            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, deviceId.item2) + (num << 6) + (num >> 2));
                            int num9 = -1640531527;
                            string text2 = deviceId.item1;
                            int num10;
                            if (text2 != null)
                            {
                                num10 = text2.GetHashCode();
                            }
                            else
                            {
                                num10 = 0;
                            }
                            num = num9 + (num10 + (num << 6) + (num >> 2));
                            return num;
                        }
                        else
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)_this;
                            // With tag 0 both shift terms vanish, so the first step is just
                            // -1640531527 + h2, the hash of the optional int.
                            num = 0;
                            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, script.item2) + (num << 6) + (num >> 2));
                            int num3 = -1640531527;
                            string text = script.item1;
                            int num4;
                            if (text != null)
                            {
                                num4 = text.GetHashCode();
                            }
                            else
                            {
                                num4 = 0;
                            }
                            num = num3 + (num4 + (num << 6) + (num >> 2));
                            return num;
                        }
                    }
                    /// <summary>
                    /// Equality through a caller-supplied comparer: both operands are mapped to a
                    /// case tag first, and differing tags return false without touching any field.
                    /// With equal tags the strings are tested first and the remaining field runs
                    /// through comp only when every string matched.
                    /// </summary>
                    internal static bool EqualsRunDiagsUsingComparer(MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags _this, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags that, IEqualityComparer comp, Unit unitVar)
                    {
                        int tag;
                        // DeviceId is tested first, then ScriptLimitedDevice, and everything else
                        // counts as Script with tag 0; this has to match the tag order in
                        // HashRunDiags and EqualsRunDiags.
                        if (_this is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                        {
                            tag = 2;
                        }
                        else if (_this is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                        {
                            tag = 1;
                        }
                        else
                        {
                            tag = 0;
                        }
                        int num = tag;
                        // The same mapping applied to that; any value that matches neither test, a
                        // null reference included, gets tag 0.
                        if (that is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                        {
                            tag = 2;
                        }
                        else if (that is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                        {
                            tag = 1;
                        }
                        else
                        {
                            tag = 0;
                        }
                        int num2 = tag;
                        bool result;
                        // Equal tags are what make the casts below line up, since both operands
                        // are then the same case.
                        if (num == num2)
                        {
                            MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags runDiags = _this;
                            if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                            {
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)(object)_this;
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)(object)that;
                                // The static string.Equals is ordinal and treats two nulls as
                                // equal, matching the null-as-0 rule in HashRunDiags.
                                if (string.Equals(scriptLimitedDevice.item1, scriptLimitedDevice2.item1))
                                {
                                    if (string.Equals(scriptLimitedDevice.item2, scriptLimitedDevice2.item2))
                                    {
                                        // Only reached when both strings matched; this last field
                                        // decides the result through comp.
                                        result = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, scriptLimitedDevice.item3, scriptLimitedDevice2.item3);
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            else if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                            {
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)(object)_this;
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)(object)that;
                                // The negated test gives false as soon as the strings differ, so
                                // the second field is compared only when they match.
                                if (!string.Equals(deviceId.item1, deviceId2.item1))
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, deviceId.item2, deviceId2.item2);
                                }
                            }
                            else
                            {
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)(object)_this;
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)(object)that;
                                if (string.Equals(script.item1, script2.item1))
                                {
                                    result = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, script.item2, script2.item2);
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            result = false;
                        }
                        return result;
                    }
                    /// <summary>
                    /// Typed equality without a comparer: a null obj gives false at once, differing
                    /// case tags give false, and otherwise strings are matched ordinally before the
                    /// last field is compared with equivalence-relation equality.
                    /// </summary>
                    internal static bool EqualsRunDiags(MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags _this, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags obj, Unit unitVar)
                    {
                        bool result;
                        // This null check keeps the field casts below away from a missing operand;
                        // note that _this itself is not checked.
                        if (obj != null)
                        {
                            int tag;
                            if (_this is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                            {
                                tag = 2;
                            }
                            else if (_this is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                            {
                                tag = 1;
                            }
                            else
                            {
                                tag = 0;
                            }
                            int num = tag;
                            // Tags obj the same way _this was tagged, so values of different cases
                            // never reach the casts.
                            if (obj is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                            {
                                tag = 2;
                            }
                            else if (obj is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                            {
                                tag = 1;
                            }
                            else
                            {
                                tag = 0;
                            }
                            int num2 = tag;
                            if (num == num2)
                            {
                                MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags runDiags = _this;
                                if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)
                                {
                                    MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)_this;
                                    MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice scriptLimitedDevice2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.ScriptLimitedDevice)obj;
                                    if (string.Equals(scriptLimitedDevice.item1, scriptLimitedDevice2.item1))
                                    {
                                        if (string.Equals(scriptLimitedDevice.item2, scriptLimitedDevice2.item2))
                                        {
                                            // Equivalence-relation equality, consistent with the
                                            // hash from HashRunDiags, so equal values hash alike
                                            // in keyed collections.
                                            result = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(scriptLimitedDevice.item3, scriptLimitedDevice2.item3);
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else if (runDiags is MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)
                                {
                                    MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)_this;
                                    MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId deviceId2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.DeviceId)obj;
                                    if (!string.Equals(deviceId.item1, deviceId2.item1))
                                    {
                                        result = false;
                                    }
                                    else
                                    {
                                        // DeviceId equality is string match first, then the second
                                        // field under the same equality as above.
                                        result = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(deviceId.item2, deviceId2.item2);
                                    }
                                }
                                else
                                {
                                    MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)_this;
                                    MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script script2 = (MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags.Script)obj;
                                    if (string.Equals(script.item1, script2.item1))
                                    {
                                        // Script values are equal when their strings match and
                                        // their optional ints are both absent or hold the same
                                        // number.
                                        result = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(script.item2, script2.item2);
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            // A null obj is never equal to a RunDiags value here, even though
                            // EqualsRunDiagsUsingComparer has no such guard.
                            result = false;
                        }
                        return result;
                    }

                    [Serializable]
                    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [CompilationMapping(SourceConstructFlags.SumType)]
                    public abstract partial class RunDiags : IEquatable<RunDiags>, IStructuralEquatable, IComparable<RunDiags>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// True only for the Script case, tested by runtime type rather than a
                        /// stored tag.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        [DebuggerNonUserCode]
                        public bool IsScript
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return this is RunDiags.Script;
                            }
                        }
                        /// <summary>
                        /// Internal with no body, so only types in this assembly, the nested case
                        /// classes, can derive from RunDiags.
                        /// </summary>
                        [DebuggerNonUserCode]
                        internal RunDiags()
                        {
                        }
                        /// <summary>
                        /// Builds the Script case, index 0, from a string and an optional int;
                        /// neither argument is checked, so a null string or an absent int is stored
                        /// as given.
                        /// </summary>
                        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                        public static RunDiags NewScript(string item1, FSharpOption<int> item2)
                        {
                            return new RunDiags.Script(item1, item2);
                        }
                    }
                }
            }
        }
    }
}
