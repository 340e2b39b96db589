/*
 * Defines two immutable record types that compare by value. ProxyGuidStruct holds three optional
 * strings. ProxyGuidResources groups seven ProxyGuidStruct entries with three sequences of them.
 * Both types are filled once by their constructors and expose their fields only through read-only
 * properties. Equality and hashing work field by field, and ProxyGuidResources delegates to the
 * ProxyGuidStruct methods for its single entries, so any change to how one entry compares or
 * hashes also changes the outer record. Only ProxyGuidStruct defines an ordering.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Static container with no state of its own; it only encloses the two nested record types.
/// </summary>
public static class ProxyGuidRecords
{
    /// <summary>
    /// Triple of optional strings that is compared, ordered and hashed by content, so two instances
    /// built from equal values behave the same as dictionary keys or in sorted collections.
    /// </summary>
    [Serializable]
    public sealed class ProxyGuidStruct : IEquatable<ProxyGuidStruct>, IStructuralEquatable, IComparable<ProxyGuidStruct>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// First key of the ordering and the last value folded into the hash; None is accepted
        /// here, as in the other two fields.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> capability;

        /// <summary>
        /// Second key of the ordering, consulted only when the capabilities compare equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> property;

        /// <summary>
        /// Final tie-breaker of the ordering and the first value mixed into the hash.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> keyOrValue;

        public FSharpOption<string> Capability
        {
            get
            {
                return capability;
            }
        }

        public FSharpOption<string> Property
        {
            get
            {
                return property;
            }
        }

        public FSharpOption<string> KeyOrValue
        {
            get
            {
                return keyOrValue;
            }
        }

        /// <summary>
        /// Stores the three options as given, without validation, and any of them may be None;
        /// nothing in this type reassigns them later, which keeps the hash stable while an instance
        /// sits in a hash-based collection.
        /// </summary>
        public ProxyGuidStruct(FSharpOption<string> capability, FSharpOption<string> property, FSharpOption<string> keyOrValue)
        {
            this.capability = capability;
            this.property = property;
            this.keyOrValue = keyOrValue;
        }

        /// <summary>
        /// Renders the record through the F# structured formatter with the %+A pattern, which lists
        /// each field by name together with its value.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProxyGuidStruct, string>>(new PrintfFormat<FSharpFunc<ProxyGuidStruct, string>, Unit, string, string, ProxyGuidStruct>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Lexicographic ordering: capability decides first, then property, then keyOrValue, each
        /// through the F# generic comparer, where None sorts before any Some. Example: (Some "a",
        /// Some "z", None) sorts before (Some "b", None, None) because the first field already
        /// differs.
        /// </summary>
        public int CompareTo(ProxyGuidStruct obj)
        {
            if (this != null)
            {
                // A null argument counts as the smaller value, so any instance compares greater
                // than null and the method returns 1.
                if (obj != null)
                {
                    // Returns as soon as a field differs, and passes the sign of the field
                    // comparison through as is, without reducing it to -1 or 1.
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, capability, obj.capability);
                    if (num < 0)
                    {
                        return num;
                    }
                    else if (num > 0)
                    {
                        return num;
                    }

                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, property, obj.property);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    else if (num2 > 0)
                    {
                        return num2;
                    }

                    // When the first two fields tie, the comparison of the third field is the
                    // final answer, so 0 means all three fields are equal.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, keyOrValue, obj.keyOrValue);
                }
                return 1;
            }
            else
            {
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Non-generic entry point for APIs that sort by object; the cast throws
        /// InvalidCastException when obj is another type, while a null obj passes the cast and
        /// yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ProxyGuidStruct)obj);
        }

        /// <summary>
        /// Uses the same field order as the typed CompareTo, but every field comparison goes
        /// through the supplied comparer, which lets an IStructuralComparable caller control how
        /// the fields are ordered.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // Casting first means an argument of the wrong type fails with InvalidCastException
            // before any field is read.
            ProxyGuidStruct proxyGuidStruct = (ProxyGuidStruct)obj;
            if (this != null)
            {
                if ((ProxyGuidStruct)obj != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, capability, proxyGuidStruct.capability);
                    if (num < 0)
                    {
                        return num;
                    }
                    else if (num > 0)
                    {
                        return num;
                    }

                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, property, proxyGuidStruct.property);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    else if (num2 > 0)
                    {
                        return num2;
                    }

                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, keyOrValue, proxyGuidStruct.keyOrValue);
                }
                return 1;
            }
            else
            {
                if ((ProxyGuidStruct)obj != null)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Folds the three fields into one int in reverse declaration order: keyOrValue, then
        /// property, then capability. Each step adds the field's hash to a shifted mix of the
        /// running value plus a fixed constant, so swapping two field values usually changes the
        /// result. The same comparer decides both the field hashes and equality, which keeps the
        /// two in step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = default(int);
                // num starts at 0, so both shift terms are 0 here and this step leaves num equal
                // to the constant plus keyOrValue's hash; the next steps add num << 6 and num >> 2
                // of that running value before each new field hash.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, keyOrValue) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, property) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, capability) + ((num << 6) + (num >> 2)));

                return num;
            }
            return 0;
        }

        /// <summary>
        /// Hashes with the F# generic equality comparer, so the default hash depends on the same
        /// three field values that Equals checks.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Structural equality under a caller-supplied comparer: an argument of another type, or
        /// null, gives false; otherwise the three fields are tested in order, and the first
        /// mismatch ends the check.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ProxyGuidStruct proxyGuidStruct = obj as ProxyGuidStruct;
                if (proxyGuidStruct != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, capability, proxyGuidStruct.capability))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, property, proxyGuidStruct.property))
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, keyOrValue, proxyGuidStruct.keyOrValue);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Typed equality used by IEquatable consumers such as generic collections; it checks the
        /// fields in the same order as CompareTo, and a null argument gives false.
        /// </summary>
        public bool Equals(ProxyGuidStruct obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(capability, obj.capability))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(property, obj.property))
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(keyOrValue, obj.keyOrValue);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Object override: anything that is not a ProxyGuidStruct, including null, is unequal;
        /// otherwise the call goes to the typed Equals.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ProxyGuidStruct proxyGuidStruct = obj as ProxyGuidStruct;
            if (proxyGuidStruct != null)
            {
                return Equals(proxyGuidStruct);
            }
            return false;
        }
    }

    /// <summary>
    /// Immutable bundle of seven single ProxyGuidStruct entries and three sequences of them, with
    /// structural equality and hashing but no ordering, since it implements neither comparison
    /// interface.
    /// </summary>
    [Serializable]
    public sealed class ProxyGuidResources : IEquatable<ProxyGuidResources>, IStructuralEquatable
    {
        /// <summary>
        /// This field and the other six single-entry fields must be non-null for hashing and for
        /// equality called on this record, because those methods call their GetHashCode and Equals
        /// directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct buildId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct country;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct language;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct oSLanguageCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct settingsCountry;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct variant;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProxyGuidStruct variantName;

        /// <summary>
        /// Stored as a plain IEnumerable, so whether two records with matching entries are equal
        /// depends on the sequence's runtime type: arrays and F# lists compare by content under F#
        /// generic equality, while other sequence types may fall back to their own Equals.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<ProxyGuidStruct> appstateMap;

        /// <summary>
        /// Follows the same equality and hashing rules as appstateMap; null is accepted, because
        /// the generic helpers treat two nulls as equal and hash null as 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<ProxyGuidStruct> clientDeterminedMap;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<ProxyGuidStruct> deviceTreeMap;

        public ProxyGuidStruct BuildId
        {
            get
            {
                return buildId;
            }
        }

        public ProxyGuidStruct Country
        {
            get
            {
                return country;
            }
        }

        public ProxyGuidStruct Language
        {
            get
            {
                return language;
            }
        }

        public ProxyGuidStruct OSLanguageCode
        {
            get
            {
                return oSLanguageCode;
            }
        }

        public ProxyGuidStruct SettingsCountry
        {
            get
            {
                return settingsCountry;
            }
        }

        public ProxyGuidStruct Variant
        {
            get
            {
                return variant;
            }
        }

        public ProxyGuidStruct VariantName
        {
            get
            {
                return variantName;
            }
        }

        public IEnumerable<ProxyGuidStruct> AppstateMap
        {
            get
            {
                return appstateMap;
            }
        }

        public IEnumerable<ProxyGuidStruct> ClientDeterminedMap
        {
            get
            {
                return clientDeterminedMap;
            }
        }

        public IEnumerable<ProxyGuidStruct> DeviceTreeMap
        {
            get
            {
                return deviceTreeMap;
            }
        }

        /// <summary>
        /// Takes all ten values in declaration order and stores them as given. The sequences are
        /// kept by reference, so if a mutable collection is changed later, the hash and equality of
        /// this record change with it.
        /// </summary>
        public ProxyGuidResources(ProxyGuidStruct buildId, ProxyGuidStruct country, ProxyGuidStruct language, ProxyGuidStruct oSLanguageCode, ProxyGuidStruct settingsCountry, ProxyGuidStruct variant, ProxyGuidStruct variantName, IEnumerable<ProxyGuidStruct> appstateMap, IEnumerable<ProxyGuidStruct> clientDeterminedMap, IEnumerable<ProxyGuidStruct> deviceTreeMap)
        {
            this.buildId = buildId;
            this.country = country;
            this.language = language;
            this.oSLanguageCode = oSLanguageCode;
            this.settingsCountry = settingsCountry;
            this.variant = variant;
            this.variantName = variantName;
            this.appstateMap = appstateMap;
            this.clientDeterminedMap = clientDeterminedMap;
            this.deviceTreeMap = deviceTreeMap;
        }

        /// <summary>
        /// Uses the same structured %+A rendering as ProxyGuidStruct, with the nested entries and
        /// sequences printed inside the record's output.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProxyGuidResources, string>>(new PrintfFormat<FSharpFunc<ProxyGuidResources, string>, Unit, string, string, ProxyGuidResources>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Ten-step fold in reverse declaration order, from deviceTreeMap back to buildId, using
        /// the same mixing step as ProxyGuidStruct. The sequences go through the generic hash
        /// helper, while each single entry hashes itself with the same comparer.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = default(int);
                // A null sequence adds a hash of 0 through the generic helper, so null sequences
                // are tolerated here, unlike the single entries below.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, deviceTreeMap) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, clientDeterminedMap) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, appstateMap) + ((num << 6) + (num >> 2)));
                // This is a direct instance call, so a null variantName, or a null in any single
                // entry that follows, throws NullReferenceException instead of producing a hash.
                num = -1640531527 + (variantName.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (variant.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (settingsCountry.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (oSLanguageCode.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (language.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (country.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                // buildId is mixed in last, so its hash is added once and not shifted by any later
                // step.
                num = -1640531527 + (buildId.GetHashCode(comp) + ((num << 6) + (num >> 2)));

                return num;
            }
            return 0;
        }

        /// <summary>
        /// Default hash using the F# generic equality comparer, matching the comparer-free equality
        /// that the typed Equals applies to the sequences.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the seven single entries first through their comparer-taking Equals, then the
        /// three sequences through the generic helper with the same comparer. The first mismatch
        /// returns false, and an argument that is not a ProxyGuidResources gives false without
        /// reading any field.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ProxyGuidResources proxyGuidResources = obj as ProxyGuidResources;
                if (proxyGuidResources != null)
                {
                    // other and proxyGuidStruct are reused for each pair of single entries in
                    // turn; only the left-hand entry must be non-null, because a null on the right
                    // just makes that Equals return false.
                    ProxyGuidStruct other = buildId;
                    ProxyGuidStruct proxyGuidStruct = proxyGuidResources.buildId;
                    if (other.Equals(proxyGuidStruct, comp))
                    {
                        other = country;
                        proxyGuidStruct = proxyGuidResources.country;
                        if (other.Equals(proxyGuidStruct, comp))
                        {
                            other = language;
                            proxyGuidStruct = proxyGuidResources.language;
                            if (other.Equals(proxyGuidStruct, comp))
                            {
                                other = oSLanguageCode;
                                proxyGuidStruct = proxyGuidResources.oSLanguageCode;
                                if (other.Equals(proxyGuidStruct, comp))
                                {
                                    other = settingsCountry;
                                    proxyGuidStruct = proxyGuidResources.settingsCountry;
                                    if (other.Equals(proxyGuidStruct, comp))
                                    {
                                        other = variant;
                                        proxyGuidStruct = proxyGuidResources.variant;
                                        if (other.Equals(proxyGuidStruct, comp))
                                        {
                                            other = variantName;
                                            proxyGuidStruct = proxyGuidResources.variantName;
                                            if (other.Equals(proxyGuidStruct, comp))
                                            {
                                                // Two null sequences count as equal and a null
                                                // against a non-null sequence as unequal; otherwise
                                                // the sequences' own equality decides.
                                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, appstateMap, proxyGuidResources.appstateMap))
                                                {
                                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, clientDeterminedMap, proxyGuidResources.clientDeterminedMap))
                                                    {
                                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, deviceTreeMap, proxyGuidResources.deviceTreeMap);
                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Typed equality with the same field order as the comparer-taking overload, using
        /// ProxyGuidStruct's typed Equals for the single entries and generic equality without a
        /// comparer for the sequences; a null argument gives false.
        /// </summary>
        public bool Equals(ProxyGuidResources obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Called on this record's own entry, so a null buildId here throws, while a
                    // null entry on obj only makes the result false.
                    if (buildId.Equals(obj.buildId))
                    {
                        if (country.Equals(obj.country))
                        {
                            if (language.Equals(obj.language))
                            {
                                if (oSLanguageCode.Equals(obj.oSLanguageCode))
                                {
                                    if (settingsCountry.Equals(obj.settingsCountry))
                                    {
                                        if (variant.Equals(obj.variant))
                                        {
                                            if (variantName.Equals(obj.variantName))
                                            {
                                                // The sequences are checked only after all seven
                                                // single entries match, so sequence equality, which
                                                // may walk whole collections, is reached last.
                                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(appstateMap, obj.appstateMap))
                                                {
                                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(clientDeterminedMap, obj.clientDeterminedMap))
                                                    {
                                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(deviceTreeMap, obj.deviceTreeMap);
                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Anything that is not a ProxyGuidResources, including null, compares unequal; otherwise
        /// the call goes to the typed Equals.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ProxyGuidResources proxyGuidResources = obj as ProxyGuidResources;
            if (proxyGuidResources != null)
            {
                return Equals(proxyGuidResources);
            }
            return false;
        }
    }
}
