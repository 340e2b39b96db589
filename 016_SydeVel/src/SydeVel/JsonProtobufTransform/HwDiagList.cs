/*
 * Turns script specifications and diagnostic category definitions into JSON documents that list,
 * for each category, the devices that qualify and the scripts each may run.
 * TransformDiagCategories drives the whole path. TransformScriptSpecs regroups script-to-device
 * pairs by device, and TransformPBDevice turns each group into a DeviceAndScripts.
 * TransformCategories then matches devices against each category's capability and script-key rules
 * and localizes the category name through the phobos interface. TransformCategoryDeviceAndScripts
 * and ScriptsToJson render the result as JSON. The nested classes are immutable holders with
 * structural equality and hashing, and no state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static DeviceAndTestRecords;

namespace SydeVel.JsonProtobufTransform
{
    public static partial class HwDiagList
    {
        /// <summary>
        /// Inverts a script-to-devices relation into a device-to-scripts one. Each (id, spec) pair
        /// is expanded by TransformScriptSpecToDevices into (Device, (id, spec)) pairs, which are
        /// grouped by Device and then stripped back to the (id, spec) pairs.
        /// </summary>
        public static IEnumerable<Tuple<Device, IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>>>>
        TransformScriptSpecs(IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> pbScriptSpecs)
        {
            // Reading right to left, the steps are Collect (expand), GroupBy (key on the Device),
            // then Map (drop the Device from each grouped element). For example, if script "s1"
            // yields devices A and B and "s2" yields only A, the result is A → [s1, s2] and B →
            // [s1]. The result is a lazy sequence, and enumerating any group forces the whole
            // input to be read.
            return
                SeqModule.Map(
                    FSharpFunc<Tuple<Device, IEnumerable<Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>>>,
                               Tuple<Device, IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>>>>.FromConverter(
                        x =>
                            Tuple.Create(
                                x.Item1,
                                SeqModule.Map(
                                    FSharpFunc<Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>, Tuple<string, ScriptObserverRecords.ScriptSpec>>.FromConverter(
                                        x1 => x1.Item2),
                                    x.Item2))),
                    SeqModule.GroupBy(
                        FSharpFunc<Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>, Device>.FromConverter(
                            x => x.Item1),
                        SeqModule.Collect<Tuple<string, ScriptObserverRecords.ScriptSpec>,
                                          IEnumerable<Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>>,
                                          Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>>(
                            FSharpFunc<Tuple<string, ScriptObserverRecords.ScriptSpec>, IEnumerable<Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>>>.FromConverter(
                                x => TransformScriptSpecToDevices(x.Item1, x.Item2)),
                            pbScriptSpecs)));
        }

        /// <summary>
        /// Immutable record of one device: its identifier, its capability strings and the (script
        /// id, spec) pairs it offers. Equality and hashing combine all three fields.
        /// </summary>
        [Serializable]
        public sealed class DeviceAndScripts : IEquatable<DeviceAndScripts>, IStructuralEquatable
        {
            /// <summary>
            /// Stores the arguments as given. The capability array and the script sequence are kept
            /// by reference, so later changes to the caller's array show through
            /// DeviceCapabilities.
            /// </summary>
            public DeviceAndScripts(
                string deviceId, string[] deviceCapabilities,
                IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> scriptIds)
            {
                this.deviceIdentifier = deviceId;
                this.capabilityList = deviceCapabilities;
                this.scriptEntries = scriptIds;
            }

            public string DeviceId { get { return deviceIdentifier; } }

            public string[] DeviceCapabilities { get { return capabilityList; } }

            public IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> ScriptIds { get { return scriptEntries; } }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DeviceAndScripts, string>, Unit, string, string, DeviceAndScripts>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Folds each field into an accumulator with the rule num = C + h + (num &lt;&lt; 6) +
            /// (num &gt;&gt; 2). Fields are mixed in reverse declaration order: scripts, then
            /// capabilities, then the identifier. A null identifier contributes 0 rather than
            /// throwing.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if(this == null) return 0;
                int num = 0;
                // The first step starts from num = 0, so it reduces to C + hash(scriptEntries).
                // Later steps carry the earlier value through the shifts, so swapping the order of
                // these lines changes every hash.
                num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>>>(comp, scriptEntries) + ((num << 6) + (num >> 2));
                num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, capabilityList) + ((num << 6) + (num >> 2));
                int seed = -1640531527;
                string text = deviceIdentifier;
                int num2;
                if (text != null)
                {
                    num2 = text.GetHashCode();
                }
                else
                {
                    num2 = 0;
                }
                // Same mixing rule as above; here the string hash is added to the shifted
                // accumulator before the constant is added.
                num = seed + (num2 + ((num << 6) + (num >> 2)));
                return num;
            }

            /// <summary>
            /// Uses the F# generic equality comparer, so the capability array is hashed by its
            /// elements rather than by reference.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns true only for another DeviceAndScripts whose identifier matches exactly
            /// (ordinal) and whose capabilities and scripts are equal under the supplied comparer.
            /// Any other type, or null, gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this == null) return (object)obj == null;
                DeviceAndScripts deviceAndScripts;
                if ((deviceAndScripts = (obj as DeviceAndScripts)) != null)
                {
                    if (string.Equals(this.deviceIdentifier, deviceAndScripts.deviceIdentifier))
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.capabilityList, deviceAndScripts.capabilityList)
                               && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(
                                   comp, this.scriptEntries, deviceAndScripts.scriptEntries);
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Typed equality that uses F# equivalence-relation semantics for the array and
            /// sequence fields. The identifier is checked first, so the costlier structural
            /// comparisons run only when the identifiers agree.
            /// </summary>
            public bool Equals(DeviceAndScripts obj)
            {
                if (this == null) return (object)obj == null;
                if ((object)obj != null)
                {
                    if (string.Equals(this.deviceIdentifier, obj.deviceIdentifier))
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.capabilityList, obj.capabilityList) 
                            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.scriptEntries, obj.scriptEntries);
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// A non-DeviceAndScripts argument becomes null after the `as` cast, so the typed
            /// overload returns false for it.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (this == null) return (object)obj == null;
                return this.Equals(obj as DeviceAndScripts);
            }

            /// <summary>
            /// Device identifier; the hash treats null as 0, and equality with string.Equals treats
            /// two nulls as equal.
            /// </summary>
            internal readonly string deviceIdentifier;
            /// <summary>
            /// Capability strings. TransformCategories searches this array and throws
            /// ArgumentNullException when it is null.
            /// </summary>
            internal readonly string[] capabilityList;
            /// <summary>
            /// Raw (script id, spec) pairs. GetDistinctScriptTuples converts these to script keys
            /// and removes duplicates.
            /// </summary>
            internal readonly IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> scriptEntries;
        }

        /// <summary>
        /// One device's scripts after they have been filtered against a category's allowed keys.
        /// Each tuple is (script key, display name, interactive flag). Instances sort by device
        /// identifier first, then by the script list.
        /// </summary>
        [Serializable]
        public sealed class MatchedCategoryDeviceAndScripts : IEquatable<MatchedCategoryDeviceAndScripts>, IStructuralEquatable, IComparable<MatchedCategoryDeviceAndScripts>, IComparable, IStructuralComparable
        {
            public MatchedCategoryDeviceAndScripts(string deviceId,
                                                   FSharpList<Tuple<Scripts.Scripts.ScriptKey, string, bool>> scripts)
            {
                this.matchedDeviceId = deviceId;
                this.matchedScripts = scripts;
            }

            public string DeviceId { get { return matchedDeviceId; } }

            public FSharpList<Tuple<Scripts.Scripts.ScriptKey, string, bool>> Scripts { get { return matchedScripts; } }

            public override string ToString()
            {
                return
                    ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MatchedCategoryDeviceAndScripts, string>, Unit, string, string,
                                                             MatchedCategoryDeviceAndScripts>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by ordinal comparison of the device identifiers, then by F# list comparison
            /// of the script lists. A null argument sorts before any instance.
            /// </summary>
            public int CompareTo(MatchedCategoryDeviceAndScripts obj)
            {
                if(this==null)
                    return (object) obj == null ? 0 : -1;
                if (obj== null)
                    return 1;
                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                // CompareOrdinal returns the difference of the first unequal characters, not just
                // -1, 0 or 1, and that raw value is passed straight to the caller. A null
                // identifier compares less than any non-null one.
                int num = string.CompareOrdinal(this.matchedDeviceId, obj.matchedDeviceId);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                // The lists are compared element by element with the F# generic comparer, and a
                // shorter list that is a prefix of the other sorts first.
                return this.matchedScripts.CompareTo(obj.matchedScripts, genericComparer);    
            }

            /// <summary>
            /// The cast throws InvalidCastException for an argument of any other type. A null
            /// argument casts to null and sorts this instance after it.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((MatchedCategoryDeviceAndScripts)obj);
            }

            /// <summary>
            /// Structural comparison using the supplied comparer for the script lists; otherwise it
            /// matches the typed CompareTo.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // A null obj passes the cast and is then caught by the null check below, which
                // returns 1. A non-null object of another type throws here.
                MatchedCategoryDeviceAndScripts deviceScript = (MatchedCategoryDeviceAndScripts)obj;
                if(this == null)
                    return (object) obj == null ? 0 : -1;
                if ((object) obj == null)
                    return 1;
                int num = string.CompareOrdinal(this.matchedDeviceId, deviceScript.matchedDeviceId);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                return this.matchedScripts.CompareTo(deviceScript.matchedScripts, comp);
            }

            /// <summary>
            /// Mixes the script list hash first and the device identifier last, using the same
            /// accumulator rule as DeviceAndScripts.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null) return 0;
                int num = 0;
                // Delegates to the F# list's structural hash with the given comparer, so equal
                // lists of equal tuples hash alike.
                num = -1640531527 + this.matchedScripts.GetHashCode(comp) + ((num << 6) + (num >> 2));
                int seed = -1640531527;
                string text = this.matchedDeviceId;
                int num2;
                if (text != null)
                {
                    num2 = text.GetHashCode();
                }
                else
                {
                    num2 = 0;
                }
                num = seed + (num2 + ((num << 6) + (num >> 2)));
                return num;
            }

            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// True only when the identifiers match exactly and the script lists are structurally
            /// equal under the supplied comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if(this == null)
                {
                    return (object)obj == null;
                }
                MatchedCategoryDeviceAndScripts deviceScript = obj as MatchedCategoryDeviceAndScripts;
                if (deviceScript == null)
                    return false;
                if (string.Equals(this.matchedDeviceId, deviceScript.matchedDeviceId))
                {
                    return
                        this.matchedScripts.Equals(deviceScript.matchedScripts, comp);
                }
                return false;    
            }

            /// <summary>
            /// Typed equality with equivalence-relation semantics for the script list; a null
            /// argument gives false.
            /// </summary>
            public bool Equals(MatchedCategoryDeviceAndScripts obj)
            {
                if (this == null)
                {
                    return (object)obj == null;
                }
                if (obj != null)
                {
                    if (string.Equals(this.matchedDeviceId, obj.matchedDeviceId))
                    {
                        return
                            LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.matchedScripts, obj.matchedScripts);
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Other types become null after the `as` cast and so compare unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return this.Equals(obj as MatchedCategoryDeviceAndScripts);
            }

            /// <summary>
            /// Device identifier copied from DeviceAndScripts.deviceIdentifier; TransformCategories
            /// groups by this value.
            /// </summary>
            internal readonly string matchedDeviceId;
            /// <summary>
            /// Script tuples kept in first-seen order. TransformCategories removes duplicate keys,
            /// but a value built directly may contain repeats.
            /// </summary>
            internal readonly FSharpList<Tuple<Scripts.Scripts.ScriptKey, string, bool>> matchedScripts;
        }

        /// <summary>
        /// A diagnostic category with its identifier, its display name (possibly localized) and the
        /// devices that qualify with their matched scripts. Instances order by identifier, then
        /// name, then device list.
        /// </summary>
        [Serializable]
        public sealed class CategoryDeviceAndScripts : IEquatable<CategoryDeviceAndScripts>, IStructuralEquatable, IComparable<CategoryDeviceAndScripts>, IComparable, IStructuralComparable
        {
            public CategoryDeviceAndScripts(string categoryId, string category,
                                            FSharpList<MatchedCategoryDeviceAndScripts> deviceScripts)
            {
                this.categoryIdentifier = categoryId;
                this.categoryName = category;
                this.deviceScriptList = deviceScripts;
            }

            public string CategoryId { get { return categoryIdentifier; } }

            public string Category { get { return categoryName; } }

            public FSharpList<MatchedCategoryDeviceAndScripts> DeviceScripts { get { return deviceScriptList; } }

            public override string ToString()
            {
                return
                    ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CategoryDeviceAndScripts, string>, Unit, string, string,
                                                             CategoryDeviceAndScripts>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Three-level ordinal ordering: category identifier first, then name, then the F# list
            /// of device entries. The next level is reached only when the earlier one is equal.
            /// </summary>
            public int CompareTo(CategoryDeviceAndScripts obj)
            {
                if (this == null)
                    return (object)obj == null ? 0 : -1;
                if ((object)obj == null)
                    return 1;
                int res;
                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                // For example, "cat10" sorts before "cat2" because the comparison is ordinal,
                // character by character, not numeric.
                res = string.CompareOrdinal(this.categoryIdentifier, obj.categoryIdentifier);
                if (res < 0)
                {
                    return res;
                }
                if (res > 0)
                {
                    return res;
                }
                else
                {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    // Category names are compared ordinally, so names that differ only in letter
                    // case still sort apart.
                    res = string.CompareOrdinal(this.categoryName, obj.categoryName);
                    if (res < 0)
                    {
                        return res;
                    }
                    if (res > 0)
                    {
                        return res;
                    }
                    else
                    {
                        genericComparer = LanguagePrimitives.GenericComparer;
                        // The device lists are compared element by element through
                        // MatchedCategoryDeviceAndScripts.CompareTo, using the generic comparer.
                        return this.deviceScriptList.CompareTo(obj.deviceScriptList, genericComparer);
                    }
                }
            }

            /// <summary>
            /// Throws InvalidCastException when the argument is not a CategoryDeviceAndScripts.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((CategoryDeviceAndScripts)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, except that the supplied comparer is used for
            /// the device list.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                CategoryDeviceAndScripts diagCategory = (CategoryDeviceAndScripts)obj;
                if (this == null)
                    return (object)obj == null ? 0 : -1;
                if ((object)obj == null)
                    return 1;
                int num = string.CompareOrdinal(this.categoryIdentifier, diagCategory.categoryIdentifier);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                else
                {
                    num = string.CompareOrdinal(this.categoryName, diagCategory.categoryName);
                    if (num < 0)
                    {
                        return num;
                    }
                    if (num > 0)
                    {
                        return num;
                    }
                    else
                    {
                        return this.deviceScriptList.CompareTo(diagCategory.deviceScriptList, comp);
                    }
                }
            }

            /// <summary>
            /// Mixes the device list, then the name, then the identifier into one accumulator. Null
            /// strings contribute 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                    return 0;
                int num = 0;
                // Starting from zero, this gives C + hash(deviceScriptList); each later field
                // shifts in the value built so far.
                num = -1640531527 + this.deviceScriptList.GetHashCode(comp) + ((num << 6) + (num >> 2));
                int seed = -1640531527;
                string text = this.categoryName;
                int num2;
                if (text != null)
                {
                    num2 = text.GetHashCode();
                }
                else
                {
                    num2 = 0;
                }
                // The name is folded in second; the identifier, folded last below, has the most
                // direct effect on the final value.
                num = seed + (num2 + ((num << 6) + (num >> 2)));
                seed = -1640531527;
                text = this.categoryIdentifier;
                int num3;
                if (text != null)
                {
                    num3 = text.GetHashCode();
                }
                else
                {
                    num3 = 0;
                }
                num = seed + (num3 + ((num << 6) + (num >> 2)));
                return num;
            }

            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal only when the identifier, the name and the device list (under the comparer)
            /// all match. The checks stop at the first field that differs.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this == null)
                    return (object)obj == null;
                CategoryDeviceAndScripts category_;
                if ((category_ = (obj as CategoryDeviceAndScripts)) != null)
                {
                    if (string.Equals(this.categoryIdentifier, category_.categoryIdentifier))
                    {
                        if (string.Equals(this.categoryName, category_.categoryName))
                        {
                            return
                                this.deviceScriptList.Equals(category_.deviceScriptList, comp);
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Typed equality; a localized name counts, so the same category localized into two
            /// languages compares unequal.
            /// </summary>
            public bool Equals(CategoryDeviceAndScripts obj)
            {
                if (this == null)
                    return (object)obj == null;
                if ((object)obj != null)
                {
                    if (string.Equals(this.categoryIdentifier, obj.categoryIdentifier))
                    {
                        if (string.Equals(this.categoryName, obj.categoryName))
                        {
                            return
                            LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.deviceScriptList, obj.deviceScriptList);
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Non-category arguments become null after the `as` cast and yield false.
            /// </summary>
            public override bool Equals(object obj)
            {
                return this.Equals(obj as CategoryDeviceAndScripts);
            }

            /// <summary>
            /// Category identifier taken from DiagCategory.categoryId.
            /// </summary>
            internal readonly string categoryIdentifier;
            /// <summary>
            /// Either the category's own description or the localized string returned through
            /// phobos.
            /// </summary>
            internal readonly string categoryName;
            /// <summary>
            /// One entry per device that qualifies for the category, in the order in which devices
            /// are first matched.
            /// </summary>
            internal readonly FSharpList<MatchedCategoryDeviceAndScripts> deviceScriptList;
        }
       
        /// <summary>
        /// Linear membership test over an F# list using F# generic equality. It returns on the
        /// first match and gives false for an empty list.
        /// </summary>
        internal
        static bool ContainsValue<t>(t e, FSharpList<t> xs1)
        {
            // An F# empty list has a null TailOrNull, so the loop ends exactly when every element
            // has been checked.
            while (xs1.TailOrNull != null)
            {
                FSharpList<t> res = xs1;
                FSharpList<t> tail = res.TailOrNull;
                t head = res.HeadOrDefault;
                // Structural equality, so two distinct script key values with equal contents count
                // as a match.
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(e, head))
                {
                    return true;
                }
                t e_ = e;
                xs1 = tail;
                e = e_;
            }
            return false;
        }

        /// <summary>
        /// Converts a device's raw (id, spec) pairs into (script key, name, interactive) tuples.
        /// Ids that do not map to a key are dropped, and only the first tuple for each key is kept.
        /// </summary>
        internal static Tuple<Scripts.Scripts.ScriptKey, string, bool>[]
            GetDistinctScriptTuples(DeviceAndScripts dev)
        {
            // Selects the script key as the distinctness key, so name and flag differences never
            // keep a second entry for the same key.
            Scripts.Scripts.ScriptKey projection(Tuple<Scripts.Scripts.ScriptKey, string, bool> x)
            {
                Scripts.Scripts.ScriptKey item = x.Item1;
                string item2 = x.Item2;
                bool item3 = x.Item3;
                return item;
            }
            // Yields None when mapStrToScriptKey does not recognize the id, which makes Choose
            // skip that pair; otherwise it wraps the key with the spec's Name and Interactive
            // values.
            FSharpOption<Tuple<Scripts.Scripts.ScriptKey, string, bool>> chooser(Tuple<string, ScriptObserverRecords.ScriptSpec> tuple)
            {
                string item = tuple.Item1;
                ScriptObserverRecords.ScriptSpec s = tuple.Item2;
                return
                    OptionModule.Map(
                        FSharpFunc<Scripts.Scripts.ScriptKey, Tuple<Scripts.Scripts.ScriptKey, string, bool>>.FromConverter(
                            key => new Tuple<Scripts.Scripts.ScriptKey, string, bool>(key, s.Name, s.Interactive)),
                        Scripts.Scripts.mapStrToScriptKey(item));
            }
            // Order is preserved. For example, ids ["a", "x", "a"], where "x" is unmapped and both
            // "a" entries map to one key, give a single tuple built from the first "a".
            return ArrayModule.OfSeq(
                SeqModule.DistinctBy(
                    FSharpFunc<Tuple<Scripts.Scripts.ScriptKey, string, bool>, Scripts.Scripts.ScriptKey>.FromConverter(projection),
                    SeqModule.Choose(
                        FSharpFunc<Tuple<string, ScriptObserverRecords.ScriptSpec>, FSharpOption<Tuple<Scripts.Scripts.ScriptKey, string, bool>>>.FromConverter(chooser),
                        dev.scriptEntries)));
        }

        /// <summary>
        /// For each device, keeps only its distinct script tuples whose key appears in the given
        /// key list. Every device yields exactly one result in input order, even when no scripts
        /// survive and its list is empty.
        /// </summary>
        internal static FSharpList<MatchedCategoryDeviceAndScripts> MatchDevicesToScripts(FSharpList<DeviceAndScripts> devices, FSharpList<Scripts.Scripts.ScriptKey> scripts)
        {
            // GetDistinctScriptTuples runs once per device, and each tuple then scans the key
            // list, so the cost grows with device scripts times allowed keys.
            MatchedCategoryDeviceAndScripts projection(DeviceAndScripts d)
            {
                Tuple<Scripts.Scripts.ScriptKey, string, bool>[] file = GetDistinctScriptTuples(d);

                bool presicate(Tuple<Scripts.Scripts.ScriptKey, string, bool> tupledArg)
                {
                    Scripts.Scripts.ScriptKey item = tupledArg.Item1;
                    string item2 = tupledArg.Item2;
                    bool item3 = tupledArg.Item3;
                    // Only the key decides membership; name and interactive flag are ignored.
                    return ContainsValue(item, scripts);
                }
                // The filtered array becomes an F# list so that MatchedCategoryDeviceAndScripts
                // can compare and hash it structurally.
                return new MatchedCategoryDeviceAndScripts(d.deviceIdentifier, ArrayModule.ToList(ArrayModule.Filter(FSharpFunc<Tuple<Scripts.Scripts.ScriptKey, string, bool>, bool>.FromConverter(presicate), file)));
            }
            return ListModule.Map(FSharpFunc<DeviceAndScripts, MatchedCategoryDeviceAndScripts>.FromConverter(projection), devices);
        }

        /// <summary>
        /// Builds one CategoryDeviceAndScripts per category, in category order. A device is listed
        /// under a category when one of its capabilities matches a capability rule, and its scripts
        /// are limited to that rule's keys.
        /// </summary>
        internal static FSharpList<CategoryDeviceAndScripts>
            TransformCategories(FSharpList<DeviceAndScripts> devices, FSharpList<Scripts.Categories.DiagCategory> categories,
                                PhobosInterface.IPhobos phobos)
        {
            // Works on one category: matches devices against every capability rule, merges the
            // per-rule results by device, then builds the category and swaps in a localized name
            // when one is available.
            CategoryDeviceAndScripts projection(Scripts.Categories.DiagCategory c)
            {
                // Innermost first: Collect runs every capability rule, GroupBy gathers the results
                // by device identifier in order of first appearance, and Map merges each group.
                FSharpList<MatchedCategoryDeviceAndScripts> devices_ =
                ListModule.Map(FSharpFunc<Tuple<string, FSharpList<MatchedCategoryDeviceAndScripts>>, MatchedCategoryDeviceAndScripts>.FromConverter(
                               tuple =>
                               {
                                   string item = tuple.Item1;
                                   FSharpList<MatchedCategoryDeviceAndScripts> element = tuple.Item2;
                                   // Concatenates the script lists of one device's group and keeps
                                   // the first tuple for each key. For example, rule A gives D1
                                   // [k1, k2] and rule B gives D1 [k2, k3], which merge into D1
                                   // [k1, k2, k3].
                                   return new MatchedCategoryDeviceAndScripts(item, ListModule.DistinctBy(FSharpFunc<Tuple<Scripts.Scripts.ScriptKey, string, bool>, Scripts.Scripts.ScriptKey>.FromConverter(
                                                                                                           tupledArg =>
                                                                                                           {
                                                                                                               Scripts.Scripts.ScriptKey item_ = tupledArg.Item1;
                                                                                                               string item2 = tupledArg.Item2;
                                                                                                               bool item3 = tupledArg.Item3;
                                                                                                               return item_;
                                                                                                           }),
                                                                                                          ListModule.Collect(FSharpFunc<MatchedCategoryDeviceAndScripts, FSharpList<Tuple<Scripts.Scripts.ScriptKey, string, bool>>>.FromConverter(
                                                                                                                              x => x.matchedScripts),
                                                                                                                             element)));
                               }),
                                ListModule.GroupBy(FSharpFunc<MatchedCategoryDeviceAndScripts, string>.FromConverter(
                                                    x => x.matchedDeviceId),
                                                   ListModule.Collect(FSharpFunc<Scripts.Categories.DeviceCapabilitySupportedScripts, FSharpList<MatchedCategoryDeviceAndScripts>>.FromConverter(
                                                                       x =>
                                                                       {
                                                                           // Keeps the devices whose capability array contains
                                                                           // this rule's capability by exact ordinal match.
                                                                           FSharpList<DeviceAndScripts>
                                                                               filteredDevices = ListModule.Filter(
                                                                               FSharpFunc<DeviceAndScripts, bool>.FromConverter(
                                                                               d =>
                                                                               {
                                                                                   string[] capabilities = d.capabilityList;
                                                                                   string y = x.capability;
                                                                                   // A device with a null capability array stops the
                                                                                   // whole transformation with an exception instead of
                                                                                   // being skipped.
                                                                                   if (capabilities == null)
                                                                                       throw new ArgumentNullException("array");
                                                                                   bool result = false;
                                                                                   int num = 0;
                                                                                   // Stops scanning at the first matching capability;
                                                                                   // an empty array never matches.
                                                                                   while (!result && num < capabilities.Length)
                                                                                   {
                                                                                       result =
                                                                                           string.Equals(y,
                                                                                               capabilities[
                                                                                                   num]);
                                                                                       num++;
                                                                                   }
                                                                                   return result;
                                                                               }), devices);
                                                                           // Devices that pass the capability check still
                                                                           // appear, with an empty script list, when none of
                                                                           // their scripts are in the rule's keys.
                                                                           FSharpList<MatchedCategoryDeviceAndScripts>
                                                                               result_ =
                                                                               MatchDevicesToScripts(
                                                                                   filteredDevices,
                                                                                   x.scriptKeys);
                                                                           return result_;
                                                                       }), c.capabilityScripts)));
                // The fallback result uses the category's own description as its name.
                var res = new CategoryDeviceAndScripts(c.categoryId, c.categoryDesc, devices_);
                // F# options arrive in C# as references, with None represented as null, so the
                // null checks below detect a missing lookup result.
                Microsoft.FSharp.Core.FSharpOption<PhobosInterface.LocalizationRecord> query =
                    SydeVel.Workers.Helpers.queryLocalizedString(phobos, c.categoryKey);

                // With no localization record, the unlocalized category is returned.
                if (query == null) return res;
                Microsoft.FSharp.Core.FSharpOption<PhobosInterface.LocalizationRecord> i = query;

                PhobosInterface.LocalizationRecord j = i.Value;
                Microsoft.FSharp.Core.FSharpOption<string> k = j.Value;
                // A record without a value also leaves the original description in place.
                if (k == null)
                {
                    return res;
                }
                Microsoft.FSharp.Core.FSharpOption<string> l = k;
                // Rebuilt with the localized string as the name; the identifier and device list
                // are the same as in the fallback.
                return
                    new CategoryDeviceAndScripts(c.categoryId, l.Value, devices_);
            }
            // Categories keep their input order; categories that no device qualifies for still
            // appear, with an empty device list.
            return ListModule.Map(FSharpFunc<Scripts.Categories.DiagCategory, CategoryDeviceAndScripts>.FromConverter(projection), categories);
        }

        /// <summary>
        /// Renders script tuples as JSON records. Keys that mapScriptKeyToStr cannot turn into a
        /// string are dropped, and the remaining records keep their list order.
        /// </summary>
        internal static FSharp.Data.Runtime.BaseTypes.IJsonDocument[]
        ScriptsToJson(FSharpList<Tuple<Scripts.Scripts.ScriptKey, string, bool>> script)
        {
            FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument> projection1(Tuple<Scripts.Scripts.ScriptKey, string, bool> tupledArg)
            {
                Scripts.Scripts.ScriptKey key = tupledArg.Item1;
                string desc = tupledArg.Item2;
                bool interactive = tupledArg.Item3;
                FSharp.Data.Runtime.BaseTypes.IJsonDocument projection2(string scriptId)
                {
                    // The estimate is always None, so every record is built with an empty
                    // DurationEstimate.
                    FSharpOption<int> durationEstimate = null;
                    // Each record has the fields Key (the key's string form), Name, Interactive
                    // and DurationEstimate, in that order.
                    return FSharp.Data.Runtime.JsonRuntime.CreateRecord(new[]
                                                                            {
                                                                                new Tuple<string, object>("Key", scriptId),
                                                                                new Tuple<string, object>("Name", desc),
                                                                                new Tuple<string, object>(
                                                                                    "Interactive", interactive),
                                                                                new Tuple<string, object>(
                                                                                    "DurationEstimate", durationEstimate)
                                                                            }, "");
                }
                // Returns None when the key has no string form, and Choose below then drops that
                // tuple.
                return OptionModule.Map(FSharpFunc<string, FSharp.Data.Runtime.BaseTypes.IJsonDocument>.FromConverter(projection2), Scripts.Scripts.mapScriptKeyToStr(key));
            }
            // The surviving records are returned as an array in the same order as the input list.
            return ListModule.ToArray(ListModule.Choose(FSharpFunc<Tuple<Scripts.Scripts.ScriptKey, string, bool>, FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument>>.FromConverter(projection1), script));
        }

        /// <summary>
        /// Renders one category as a JSON record with CategoryID, Category and Devices. Each device
        /// is a record of its DeviceID and the Scripts array built by ScriptsToJson.
        /// </summary>
        internal static FSharp.Data.Runtime.BaseTypes.IJsonDocument
            TransformCategoryDeviceAndScripts(CategoryDeviceAndScripts c)
        {
            FSharp.Data.Runtime.BaseTypes.IJsonDocument projection1(MatchedCategoryDeviceAndScripts d)
            {
                string elem = d.matchedDeviceId;
                // A device whose keys all lack a string form still appears, with an empty Scripts
                // array.
                FSharp.Data.Runtime.BaseTypes.IJsonDocument[] scripts = ScriptsToJson(d.matchedScripts);
                FSharp.Data.Runtime.BaseTypes.IJsonDocument res =
                    FSharp.Data.Runtime.JsonRuntime.CreateRecord(new[]
                                                                     {
                                                                         new Tuple<string, object>("DeviceID", elem), 
                                                                         new Tuple<string, object>(
                                                                             "Scripts", scripts)
                                                                     }, "");
                return res;
            }
            // Device records follow the order of deviceScriptList.
            FSharp.Data.Runtime.BaseTypes.IJsonDocument[] elem1 = ListModule.ToArray(ListModule.Map(FSharpFunc<MatchedCategoryDeviceAndScripts, FSharp.Data.Runtime.BaseTypes.IJsonDocument>.FromConverter(projection1), c.deviceScriptList));
            string id = c.categoryIdentifier;
            string name = c.categoryName;
            // The category name is written as stored, so it is the localized one when
            // TransformCategories found one.
            return
                FSharp.Data.Runtime.JsonRuntime.CreateRecord(new[]
                                                                 {
                                                                     new Tuple<string, object>("CategoryID", id), 
                                                                     new Tuple<string, object>("Category", name), 
                                                                     new Tuple<string, object>(
                                                                         "Devices", elem1)
                                                                 }, "");
        }

        /// <summary>
        /// Public entry point: takes the raw script specs, the category definitions and the
        /// localization interface, and returns one JSON document per category, in category order.
        /// </summary>
        public static FSharp.Data.Runtime.BaseTypes.IJsonDocument[]
        TransformDiagCategories(IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> scriptSpec, FSharpList<Scripts.Categories.DiagCategory> diagCategories, PhobosInterface.IPhobos phobos)
        {
            // Still lazy here; nothing is grouped until the next step enumerates it.
            IEnumerable<Tuple<Device, IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>>>> 
                pbDevices = TransformScriptSpecs(scriptSpec);

            // Converting to an F# list forces the grouping exactly once. TransformCategories scans
            // the device list once per capability rule, and a lazy sequence would rerun the
            // grouping on every scan.
            FSharpList<DeviceAndScripts> devices = SeqModule.ToList(
                SeqModule.Map(
                    FSharpFunc<Tuple<Device, IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>>>, DeviceAndScripts>.FromConverter(
                        x => TransformPBDevice(x.Item1, x.Item2)),
                    pbDevices));
            // Matching and localization happen here. A device with a null capability array throws
            // at this step.
            FSharpList<CategoryDeviceAndScripts> categories = TransformCategories(devices, diagCategories, phobos);
            // Each category becomes its JSON form, and the list is then turned into the returned
            // array.
            var res = ListModule.Map(FSharpFunc<CategoryDeviceAndScripts, FSharp.Data.Runtime.BaseTypes.IJsonDocument>.FromConverter(TransformCategoryDeviceAndScripts), categories);

            return ListModule.ToArray(res);
        }
    }
}
