/*
 * Gives QueuedTest field-by-field ordering, equality and hashing, defines a two-case ResolveType
 * union over script progress and completion records, and supplies small function objects that
 * HardwareTest's pipelines pass around. Several of them take an accumulator first and an element
 * second, the shape of a fold step. The guid resolvers thread a list of unresolved guids through
 * test-run records and keep the map of resolved guids they were built with. GuidMapAccumulator
 * grows such a map from pairs. The remaining converters turn tips, queued tests and running tests
 * into HTML strings or JSON records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

// ReSharper disable once CheckNamespace
namespace SydeVel.Workers
{
    public static partial class HardwareTest
    {
        public sealed partial class QueuedTest : IEquatable<QueuedTest>, IStructuralEquatable, IComparable<QueuedTest>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Orders by Category, then Name, then Key, each with ordinal string comparison; the
            /// first non-zero result is returned as is. For example, Category "A" against "B"
            /// returns a negative value without looking at Name.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                if (this == null) return !(obj == null) ? -1 : 0;
                else
                {
                    // A non-QueuedTest argument makes this cast throw InvalidCastException; a null
                    // argument passes the cast and sorts before this instance.
                    QueuedTest tupledArg = (QueuedTest)obj;
                    if (tupledArg == null) return 1;
                    else
                    {
                        // The separate less-than and greater-than checks both return c, so only an
                        // equal Category falls through to Name, and only an equal Name reaches
                        // Key.
                        int c = string.CompareOrdinal(this.Category, tupledArg.Category);
                        if (c < 0) return c;
                        else
                        {
                            if (c > 0) return c;
                            else
                            {
                                int c_1 = string.CompareOrdinal(this.Name, tupledArg.Name);
                                if (c_1 < 0) return c_1;
                                else
                                {
                                    if (c_1 > 0) return c_1;
                                    else return string.CompareOrdinal(this.Key, tupledArg.Key);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Mixes the three field hashes in the order Key, Name, Category: each step adds the
            /// field hash to the running value shifted left 6 and right 2, then adds the constant.
            /// A null field contributes 0. Equality compares the same three fields, so equal
            /// instances get equal hashes even though the order differs.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this == null) return 0;
                else
                {
                    int tmp = 0;
                    // tmp is still 0 here, so both shift terms are 0 and the result is the
                    // constant plus Key's hash.
                    tmp = (-1640531527 + (((((this.Key) != null) ? this.Key.GetHashCode() : 0) + ((tmp << 6) + (tmp >> 2)))));
                    tmp = (-1640531527 + (((((this.Name) != null) ? this.Name.GetHashCode() : 0) + ((tmp << 6) + (tmp >> 2)))));
                    tmp = (-1640531527 + (((((this.Category) != null) ? this.Category.GetHashCode() : 0) + ((tmp << 6) + (tmp >> 2)))));
                    return tmp;
                }
            }
            
            public override int GetHashCode()
            {
                // Routes the parameterless hash through the comparer overload so both hash paths
                // give the same value.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            
            /// <summary>
            /// True only when obj is a QueuedTest whose Category, Name and Key all match by ordinal
            /// string equality; null or any other type yields false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this == null) return (object)obj == null;
                else
                {
                    QueuedTest _ = obj as QueuedTest;
                    if (_ != null)
                    {
                        if (string.Equals(this.Category, _.Category))
                        {
                            if (string.Equals(this.Name, _.Name))
                            {
                                return string.Equals(this.Key, _.Key);
                            }
                            else return false;
                        }
                        else return false;
                    }
                    else return false;
                }
            }
            
            /// <summary>
            /// Typed path with the same three-field test; a null argument yields false.
            /// </summary>
            public bool Equals(QueuedTest obj)
            {
                if (this == null) return (object)obj == null;
                else
                {
                    if (obj != null)
                    {
                        if (string.Equals(this.Category, obj.Category))
                        {
                            if (string.Equals(this.Name, obj.Name))
                            {
                                return string.Equals(this.Key, obj.Key);
                            }
                            else return false;
                        }
                        else return false;
                    }
                    else return false;
                }
            }
            
            /// <summary>
            /// Object equality uses the typed overload, so all Equals paths agree.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                QueuedTest _ = obj as QueuedTest;
                if (_ != null) return this.Equals(_);
                else return false;
            }
        }

        /// <summary>
        /// Fold step over TestRunTip records that lets only proxy tips change the list of
        /// unresolved guids.
        /// </summary>
        [Serializable]
        internal sealed class ProxyGuidResolver : OptimizedClosures.FSharpFunc<FSharpList<string>, ScriptObserverRecords.TestRunTip, FSharpList<string>>
        {
            /// <summary>
            /// Resolved-guid map fixed at construction and handed to getProxyGuid for every proxy
            /// tip.
            /// </summary>
            public FSharpMap<string, string> resolvedGuids;

            internal ProxyGuidResolver(FSharpMap<string, string> resolvedGuids)
            {
                this.resolvedGuids = resolvedGuids;
            }

            /// <summary>
            /// The accumulated list comes first and the tip second; tips of any other type return
            /// the list unchanged.
            /// </summary>
            public override FSharpList<string> Invoke(FSharpList<string> allUnresolvedGuids, ScriptObserverRecords.TestRunTip nextTip)
            {
                //only proxy tips carry a guid that needs resolving
                if (nextTip.Type == reaver.TestRunTipType.proxy)
                {
                    // getProxyGuid receives the tip's TextExtended together with the map and the
                    // current list, and its result becomes the next accumulator.
                    return HardwareTest.getProxyGuid(resolvedGuids, allUnresolvedGuids, nextTip.TextExtended);
                }
                return allUnresolvedGuids;
            }
        }

        [Serializable]
        internal sealed partial class EventGuidResolver : OptimizedClosures.FSharpFunc<FSharpList<string>, ScriptObserverRecords.TestRunEvent, FSharpList<string>>
        {
            /// <summary>
            /// Resolved-guid map stored at construction for resolving guids carried by TestRunEvent
            /// records.
            /// </summary>
            public FSharpMap<string, string> resolvedGuids;

            internal EventGuidResolver(FSharpMap<string, string> resolvedGuids)
            {
                this.resolvedGuids = resolvedGuids;
            }
        }

        [Serializable]
        internal sealed partial class CompletionGuidResolver : OptimizedClosures.FSharpFunc<FSharpList<string>, ScriptObserverRecords.TestRunCompletion, FSharpList<string>>
        {
            /// <summary>
            /// Resolved-guid map stored at construction for TestRunCompletion records.
            /// </summary>
            public FSharpMap<string, string> resolvedGuids;

            internal CompletionGuidResolver(FSharpMap<string, string> resolvedGuids)
            {
                this.resolvedGuids = resolvedGuids;
            }
        }

        [Serializable]
        internal sealed partial class ProgressGuidResolver : OptimizedClosures.FSharpFunc<FSharpList<string>, ScriptObserverRecords.MultipassTestRunsProgress, FSharpList<string>>
        {
            /// <summary>
            /// Resolved-guid map stored at construction for MultipassTestRunsProgress records.
            /// </summary>
            public FSharpMap<string, string> resolvedGuids;

            internal ProgressGuidResolver(FSharpMap<string, string> resolvedGuids)
            {
                this.resolvedGuids = resolvedGuids;
            }
        }

        [Serializable]
        internal sealed partial class MultipassCompletionGuidResolver : OptimizedClosures.FSharpFunc<FSharpList<string>, ScriptObserverRecords.MultipassTestRunsCompletion, FSharpList<string>>
        {
            /// <summary>
            /// Resolved-guid map stored at construction for MultipassTestRunsCompletion records.
            /// </summary>
            public FSharpMap<string, string> resolvedGuids;

            internal MultipassCompletionGuidResolver(FSharpMap<string, string> resolvedGuids)
            {
                this.resolvedGuids = resolvedGuids;
            }
        }

        /// <summary>
        /// Two-case union: Progress has Tag 0 and Completion has Tag 1. Tag, hashing and equality
        /// treat every instance that is not a Progress as a Completion, so another subclass would
        /// make their casts throw InvalidCastException.
        /// </summary>
        [Serializable]
        public abstract class ResolveType : IEquatable<ResolveType>, IStructuralEquatable
        {
            internal ResolveType()
            {
            }

            /// <summary>
            /// Factory for the Progress case; the constructors are internal, so callers outside the
            /// assembly build cases through these factories.
            /// </summary>
            public static ResolveType NewProgress(ScriptObserverRecords.ScriptProgress item)
            {
                return new Progress(item);
            }

            public bool IsProgress
            {
                get { return this is Progress; }
            }

            public static ResolveType NewCompletion(ScriptObserverRecords.ScriptComplete item)
            {
                return new Completion(item);
            }

            public bool IsCompletion
            {
                get { return this is Completion; }
            }

            /// <summary>
            /// Returns 1 for Completion and 0 otherwise; the equality methods compare it first so
            /// that the later casts to the same case succeed.
            /// </summary>
            public int Tag
            {
                get { return this is Completion ? 1 : 0; }
            }

            public override string ToString()
            {
                // The F# "%+A" structured format prints the case name and the contents of its
                // item.
                var format = new PrintfFormat<FSharpFunc<ResolveType, string>, Unit, string, string, ResolveType>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ResolveType, string>>(format).Invoke(this);
            }

            /// <summary>
            /// Seeds the hash with the case number so equal-hashing items in different cases still
            /// differ. Progress gives the constant plus the item hash; Completion starts at 1, and
            /// (1 &lt;&lt; 6) + (1 &gt;&gt; 2) adds 64, giving the constant plus the item hash plus
            /// 64.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash;
                var progress = this as Progress;
                if (progress != null)
                {
                    hash = 0;
                    hash = -1640531527 + (progress.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                var completion = (Completion)this;
                hash = 1;
                hash = -1640531527 + (completion.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Unequal tags return false first, so both casts below are to the same case; the items
            /// are compared with the supplied comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                var other = obj as ResolveType;
                if (other == null) return false;
                if (this.Tag != other.Tag) return false;

                var progress = this as Progress;
                if (progress != null)
                {
                    var otherProgress = (Progress)other;
                    return progress.item.Equals((object)otherProgress.item, comp);
                }
                var completion = (Completion)this;
                var otherCompletion = (Completion)other;
                return completion.item.Equals((object)otherCompletion.item, comp);
            }

            /// <summary>
            /// Typed path: same tag check, then the item's own Equals without a comparer.
            /// </summary>
            public bool Equals(ResolveType obj)
            {
                if (obj == null) return false;
                if (this.Tag != obj.Tag) return false;

                var progress = this as Progress;
                if (progress != null)
                {
                    var otherProgress = (Progress)obj;
                    return progress.item.Equals(otherProgress.item);
                }
                var completion = (Completion)this;
                var otherCompletion = (Completion)obj;
                return completion.item.Equals(otherCompletion.item);
            }

            /// <summary>
            /// Object equality uses the typed overload; null or a non-ResolveType yields false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var other = obj as ResolveType;
                if (other != null) return this.Equals(other);
                return false;
            }

            [Serializable]
            public class Progress : ResolveType
            {
                /// <summary>
                /// Wrapped progress record, set once in the constructor and exposed through Item.
                /// </summary>
                internal readonly ScriptObserverRecords.ScriptProgress item;

                internal Progress(ScriptObserverRecords.ScriptProgress item)
                {
                    this.item = item;
                }

                public ScriptObserverRecords.ScriptProgress Item
                {
                    get { return item; }
                }
            }

            [Serializable]
            public class Completion : ResolveType
            {
                /// <summary>
                /// Wrapped completion record, set once in the constructor and exposed through Item.
                /// </summary>
                internal readonly ScriptObserverRecords.ScriptComplete item;

                internal Completion(ScriptObserverRecords.ScriptComplete item)
                {
                    this.item = item;
                }

                public ScriptObserverRecords.ScriptComplete Item
                {
                    get { return item; }
                }
            }
        }

        /// <summary>
        /// Fold step that adds each (key, value) pair to an immutable FSharpMap. Add replaces the
        /// value of an existing key, so the last pair for a key wins. The returned map is new and
        /// the input map stays unchanged.
        /// </summary>
        [Serializable]
        internal sealed class GuidMapAccumulator : OptimizedClosures.FSharpFunc<FSharpMap<string, string>, Tuple<string, string>, FSharpMap<string, string>>
        {
            internal GuidMapAccumulator()
            {
            }

            public override FSharpMap<string, string> Invoke(FSharpMap<string, string> morelyResolvedGuids, Tuple<string, string> tupledArg)
            {
                string item1 = tupledArg.Item1;
                string item2 = tupledArg.Item2;
                return morelyResolvedGuids.Add(item1, item2);
            }
        }

        /// <summary>
        /// Forwards each call to the stored function; ComposedFuncFactory uses it to wrap a partly
        /// applied printf function.
        /// </summary>
        [Serializable]
        internal sealed class ComposedStringFunc : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> secondFunc;

            internal ComposedStringFunc(FSharpFunc<string, string> secondFunc)
            {
                this.secondFunc = secondFunc;
            }

            public override string Invoke(string arg)
            {
                return secondFunc.Invoke(arg);
            }
        }

        /// <summary>
        /// Applies the first argument to the curried function and wraps the resulting one-argument
        /// function, so the printf function can be driven by InvokeFast with two arguments.
        /// </summary>
        [Serializable]
        internal sealed class ComposedFuncFactory : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> firstFunc;

            internal ComposedFuncFactory(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
            {
                this.firstFunc = firstFunc;
            }

            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> partial = firstFunc.Invoke(arg);
                return new ComposedStringFunc(partial);
            }
        }

        /// <summary>
        /// Builds an HTML anchor whose href is the given url and whose link text is the captured
        /// tip's textValue. For url "x" and text "y" the result is &lt;a href="x"&gt;y&lt;/a&gt;.
        /// </summary>
        [Serializable]
        internal sealed class TipLinkFormatter : FSharpFunc<string, string>
        {
            public Tip tip;

            internal TipLinkFormatter(Tip tip)
            {
                this.tip = tip;
            }

            public override string Invoke(string url)
            {
                // The tuple type parameter lists the two %s arguments of the format in order.
                var linkFormat = new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("<a href=\"%s\">%s</a>");
                FSharpFunc<string, FSharpFunc<string, string>> formatLink = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(linkFormat);
                // InvokeFast passes url first and tip.textValue second, so url fills the first %s
                // (the href) and the text fills the second.
                return FSharpFunc<string, string>.InvokeFast<string>(new ComposedFuncFactory(formatLink), url, tip.textValue);
            }
        }

        /// <summary>
        /// Stateless mapper that passes "&lt;li&gt;", "&lt;/li&gt;" and the string to
        /// StringUtil.String.wrap.
        /// </summary>
        [Serializable]
        internal sealed class ListItemWrapper : FSharpFunc<string, string>
        {
            internal ListItemWrapper()
            {
            }

            public override string Invoke(string str)
            {
                return StringUtil.String.wrap("<li>", "</li>", str);
            }
        }

        /// <summary>
        /// Stores the resolved proxy-guid map so each tip can be turned into an optional string by
        /// transformTipToString.
        /// </summary>
        [Serializable]
        internal sealed class TipStringConverter : FSharpFunc<Tip, FSharpOption<string>>
        {
            public FSharpMap<string, string> resolvedProxyGuids;

            internal TipStringConverter(FSharpMap<string, string> resolvedProxyGuids)
            {
                this.resolvedProxyGuids = resolvedProxyGuids;
            }

            public override FSharpOption<string> Invoke(Tip tip)
            {
                // The option is returned as is, so a tip for which transformTipToString gives None
                // stays None here.
                return HardwareTest.transformTipToString(resolvedProxyGuids, tip);
            }
        }

        /// <summary>
        /// Stateless mapper from a tip to its string value.
        /// </summary>
        [Serializable]
        internal sealed class TipTextSelector : FSharpFunc<Tip, string>
        {
            internal TipTextSelector()
            {
            }

            public override string Invoke(Tip tip)
            {
                // Returns the tip's keyValue, not its textValue.
                return tip.keyValue;
            }
        }

        [Serializable]
        internal sealed partial class CompletedTestLabeler : FSharpFunc<CompletedTest, string>
        {
            internal CompletedTestLabeler()
            {
            }
        }

        [Serializable]
        internal sealed partial class TestResultPairer : FSharpFunc<ScriptObserverRecords.TestResult, Tuple<string, string>>
        {
            internal TestResultPairer()
            {
            }
        }

        [Serializable]
        internal sealed partial class CompletedTestJsonConverter : FSharpFunc<CompletedTest, IJsonDocument>
        {
            /// <summary>
            /// Resolved proxy-guid map stored at construction for turning completed tests into
            /// JSON.
            /// </summary>
            public FSharpMap<string, string> resolvedProxyGuids;

            internal CompletedTestJsonConverter(FSharpMap<string, string> resolvedProxyGuids)
            {
                this.resolvedProxyGuids = resolvedProxyGuids;
            }
        }

        /// <summary>
        /// Emits a JSON record with Name and Key only; Category is left out.
        /// </summary>
        [Serializable]
        internal sealed class QueuedTestJsonConverter : FSharpFunc<QueuedTest, IJsonDocument>
        {
            internal QueuedTestJsonConverter()
            {
            }

            public override IJsonDocument Invoke(QueuedTest qtest)
            {
                string name = qtest.Name;
                string key = qtest.Key;
                var properties = new Tuple<string, object>[]
                {
                    new Tuple<string, object>("Name", name),
                    new Tuple<string, object>("Key", key)
                };
                // Builds the record from the property pairs and casts it to IJsonDocument.
                return (IJsonDocument)JsonRuntime.CreateRecord(properties, "");
            }
        }

        /// <summary>
        /// Emits Name and Key plus a nested Progress record. For max 10 and current 3 this gives
        /// {"Name": …, "Key": …, "Progress": {"Max": 10, "Current": 3}}.
        /// </summary>
        [Serializable]
        internal sealed class RunningTestJsonConverter : FSharpFunc<RunningTest, IJsonDocument>
        {
            internal RunningTestJsonConverter()
            {
            }

            public override IJsonDocument Invoke(RunningTest rTest)
            {
                string name = rTest.nameValue;
                string key = rTest.keyValue;
                int max = rTest.progressMaxValue;
                int current = rTest.progressCurrentValue;
                var progressProperties = new Tuple<string, object>[]
                {
                    new Tuple<string, object>("Max", max),
                    new Tuple<string, object>("Current", current)
                };
                // The inner record is built first so it can be stored as the value of the outer
                // Progress property.
                IJsonDocument progress = (IJsonDocument)JsonRuntime.CreateRecord(progressProperties, "");
                var properties = new Tuple<string, object>[]
                {
                    new Tuple<string, object>("Name", name),
                    new Tuple<string, object>("Key", key),
                    new Tuple<string, object>("Progress", progress)
                };
                return (IJsonDocument)JsonRuntime.CreateRecord(properties, "");
            }
        }

        /// <summary>
        /// Stateless mapper that turns a script-observer tip into a Tip by calling
        /// tranformPbTipToTip.
        /// </summary>
        [Serializable]
        internal sealed class TestRunTipConverter : FSharpFunc<ScriptObserverRecords.TestRunTip, Tip>
        {
            internal TestRunTipConverter()
            {
            }

            public override Tip Invoke(ScriptObserverRecords.TestRunTip tip)
            {
                return HardwareTest.tranformPbTipToTip(tip);
            }
        }

        [Serializable]
        internal sealed partial class TestRunEventTipSplitter : FSharpFunc<ScriptObserverRecords.TestRunEvent, IEnumerable<ScriptObserverRecords.TestRunTip>>
        {
            internal TestRunEventTipSplitter()
            {
            }
        }
    }
}
