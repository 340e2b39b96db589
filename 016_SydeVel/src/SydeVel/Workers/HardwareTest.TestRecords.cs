/*
 * Defines immutable record types for hardware test tips, completed tests, running tests and queued
 * tests. Each type has field-by-field equality, ordering and hashing in the shape FSharp.Core
 * expects of records. createHardwareTestAsync prepares a cache folder and an output XML path, then
 * creates a job id, a cancellation source, a stopwatch and a flush-and-send function. It hands a
 * deferred workflow sharing all of these to Helpers.registerJob. StartHardwareTestWorkflow builds
 * a similar deferred workflow from the same kinds of inputs, and neither workflow does any work
 * until its returned async is started.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using FSharpx.Control;
using FSharp.Data.Runtime.BaseTypes;
using PhobosInterface;

namespace SydeVel.Workers
{
    public static partial class HardwareTest
    {
        /// <summary>
        /// Mixes one field hash into the running seed: seed shifted left 6, plus seed shifted right
        /// 2 (arithmetic, so a negative seed stays negative), plus the value, plus a fixed
        /// constant, in default unchecked int arithmetic that wraps on overflow. Example: seed 0
        /// and value 5 give -1640531527 + 5 = -1640531522. The record hash methods fold their
        /// fields through this starting from seed 0, so reordering the folds changes every hash.
        /// </summary>
        private static int CombineRecordHash(int seed, int value)
        {
            return -1640531527 + (value + ((seed << 6) + (seed >> 2)));
        }

        /// <summary>
        /// Immutable tip with a key, title, text, extended text and type, set only by the
        /// constructor and read through same-named properties. Two tips are equal and compare as 0
        /// exactly when all five fields match ordinally.
        /// </summary>
        [Serializable]
        public sealed class Tip : IEquatable<HardwareTest.Tip>, IStructuralEquatable, IComparable<HardwareTest.Tip>, IComparable, IStructuralComparable
        {
            internal string keyValue;
            internal string titleValue;
            internal string textValue;
            internal string textExtendedValue;
            internal HardwareTest.TipTypeEnum tipTypeValue;

            public string key { get { return keyValue; } }

            public string title { get { return titleValue; } }

            public string text { get { return textValue; } }

            public string textExtended { get { return textExtendedValue; } }

            public HardwareTest.TipTypeEnum tipType { get { return tipTypeValue; } }

            /// <summary>
            /// Stores each argument unchanged; nulls are accepted, and every comparison and hash
            /// below treats a null string as an ordinary value.
            /// </summary>
            public Tip(string key, string title, string text, string textExtended, HardwareTest.TipTypeEnum tipType)
            {
                this.keyValue = key;
                this.titleValue = title;
                this.textValue = text;
                this.textExtendedValue = textExtended;
                this.tipTypeValue = tipType;
            }

            /// <summary>
            /// Renders the tip through FSharp.Core structured "%A" printing with the "+" flag
            /// rather than a hand-built string.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.Tip, string>>(new PrintfFormat<FSharpFunc<HardwareTest.Tip, string>, Unit, string, string, HardwareTest.Tip>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Passes FSharp.Core's generic comparer, which for Tip goes unused because the string
            /// and enum fields are compared directly.
            /// </summary>
            public int CompareTo(HardwareTest.Tip obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// A null obj passes the cast and reaches the null check that returns 1; a non-Tip obj
            /// throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((HardwareTest.Tip)obj);
            }

            /// <summary>
            /// Orders by key, then title, text, extended text and finally tip type, stopping at the
            /// first field that differs. Strings compare ordinally, so case and culture are not
            /// folded and a null string sorts before any non-null one. A null other returns 1, and
            /// an obj of another type makes the cast throw. Example: keys "A" and "B" give a
            /// negative result without reading any later field.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                HardwareTest.Tip other = (HardwareTest.Tip)obj;
                if (other == null)
                {
                    return 1;
                }
                int result = string.CompareOrdinal(keyValue, other.keyValue);
                if (result != 0)
                {
                    return result;
                }
                result = string.CompareOrdinal(titleValue, other.titleValue);
                if (result != 0)
                {
                    return result;
                }
                result = string.CompareOrdinal(textValue, other.textValue);
                if (result != 0)
                {
                    return result;
                }
                result = string.CompareOrdinal(textExtendedValue, other.textExtendedValue);
                if (result != 0)
                {
                    return result;
                }
                // Enum CompareTo compares the underlying numeric values, and equal types end the
                // chain with 0.
                return tipTypeValue.CompareTo(other.tipTypeValue);
            }

            /// <summary>
            /// Folds the five fields in reverse declaration order, tip type first and key last,
            /// with a null string contributing 0. String hashes are ordinal like the equality
            /// below, so equal tips hash alike; comp is not consulted.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineRecordHash(hash, tipTypeValue.GetHashCode());
                hash = CombineRecordHash(hash, textExtendedValue == null ? 0 : textExtendedValue.GetHashCode());
                hash = CombineRecordHash(hash, textValue == null ? 0 : textValue.GetHashCode());
                hash = CombineRecordHash(hash, titleValue == null ? 0 : titleValue.GetHashCode());
                hash = CombineRecordHash(hash, keyValue == null ? 0 : keyValue.GetHashCode());
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Ignores comp and falls back to the typed Equals; a null or non-Tip obj becomes null
            /// through as and yields false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return Equals(obj as HardwareTest.Tip);
            }

            /// <summary>
            /// Compares all five fields, strings with ordinal equality where two nulls match; these
            /// are the same fields that feed the hash.
            /// </summary>
            public bool Equals(HardwareTest.Tip obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return string.Equals(keyValue, obj.keyValue)
                    && string.Equals(titleValue, obj.titleValue)
                    && string.Equals(textValue, obj.textValue)
                    && string.Equals(textExtendedValue, obj.textExtendedValue)
                    && tipTypeValue == obj.tipTypeValue;
            }

            public override bool Equals(object obj)
            {
                HardwareTest.Tip other = obj as HardwareTest.Tip;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Immutable record of one finished test: device id, duration, name, key, result, result
        /// key, customer error code and an array of tips. The array reference is stored as given
        /// and returned by tips. Equality, ordering and hashing look into its elements, not just at
        /// the reference.
        /// </summary>
        [Serializable]
        public sealed class CompletedTest : IEquatable<HardwareTest.CompletedTest>, IStructuralEquatable, IComparable<HardwareTest.CompletedTest>, IComparable, IStructuralComparable
        {
            internal string deviceIdValue;
            internal int durationValue;
            internal string nameValue;
            internal string keyValue;
            internal string resultValue;
            internal string resultKeyValue;
            internal string customerErrorCodeValue;
            internal HardwareTest.Tip[] tipsValue;

            public string deviceId { get { return deviceIdValue; } }

            public int duration { get { return durationValue; } }

            public string name { get { return nameValue; } }

            public string key { get { return keyValue; } }

            public string result { get { return resultValue; } }

            public string resultKey { get { return resultKeyValue; } }

            public string customerErrorCode { get { return customerErrorCodeValue; } }

            public HardwareTest.Tip[] tips { get { return tipsValue; } }

            /// <summary>
            /// Stores every argument unchanged, including a null tips array.
            /// </summary>
            public CompletedTest(string deviceId, int duration, string name, string key, string result, string resultKey, string customerErrorCode, HardwareTest.Tip[] tips)
            {
                this.deviceIdValue = deviceId;
                this.durationValue = duration;
                this.nameValue = name;
                this.keyValue = key;
                this.resultValue = result;
                this.resultKeyValue = resultKey;
                this.customerErrorCodeValue = customerErrorCode;
                this.tipsValue = tips;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.CompletedTest, string>>(new PrintfFormat<FSharpFunc<HardwareTest.CompletedTest, string>, Unit, string, string, HardwareTest.CompletedTest>("%+A")).Invoke(this);
            }

            public int CompareTo(HardwareTest.CompletedTest obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((HardwareTest.CompletedTest)obj);
            }

            /// <summary>
            /// Compares device id, duration, name, key, result, result key and customer error code
            /// in that order, returning the first non-zero result. Only after all of these match
            /// are the tips arrays compared, through FSharp.Core generic comparison with comp.
            /// Strings are ordinal with null first; a null other returns 1 and a different type
            /// throws at the cast. Example: equal device ids with durations 30 and 45 give a
            /// negative result before any later field is read.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                HardwareTest.CompletedTest other = (HardwareTest.CompletedTest)obj;
                if (other == null)
                {
                    return 1;
                }
                int compared = string.CompareOrdinal(deviceIdValue, other.deviceIdValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = durationValue.CompareTo(other.durationValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(nameValue, other.nameValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(keyValue, other.keyValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(resultValue, other.resultValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(resultKeyValue, other.resultKeyValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(customerErrorCodeValue, other.customerErrorCodeValue);
                if (compared != 0)
                {
                    return compared;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<HardwareTest.Tip[]>(comp, tipsValue, other.tipsValue);
            }

            /// <summary>
            /// Folds the tips array first, hashed through comp over its elements, then the strings
            /// in reverse field order and the raw duration, ending with device id. Null strings
            /// contribute 0, and a duration of 30 enters CombineRecordHash as 30.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineRecordHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<HardwareTest.Tip[]>(comp, tipsValue));
                hash = CombineRecordHash(hash, customerErrorCodeValue == null ? 0 : customerErrorCodeValue.GetHashCode());
                hash = CombineRecordHash(hash, resultKeyValue == null ? 0 : resultKeyValue.GetHashCode());
                hash = CombineRecordHash(hash, resultValue == null ? 0 : resultValue.GetHashCode());
                hash = CombineRecordHash(hash, keyValue == null ? 0 : keyValue.GetHashCode());
                hash = CombineRecordHash(hash, nameValue == null ? 0 : nameValue.GetHashCode());
                hash = CombineRecordHash(hash, durationValue);
                hash = CombineRecordHash(hash, deviceIdValue == null ? 0 : deviceIdValue.GetHashCode());
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Unlike the typed overload, passes comp through to the tips array equality, so the
            /// caller's comparer decides how Tip elements match; the other fields are still
            /// compared ordinally or by value.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                HardwareTest.CompletedTest other = obj as HardwareTest.CompletedTest;
                if (other == null)
                {
                    return false;
                }
                return string.Equals(deviceIdValue, other.deviceIdValue)
                    && durationValue == other.durationValue
                    && string.Equals(nameValue, other.nameValue)
                    && string.Equals(keyValue, other.keyValue)
                    && string.Equals(resultValue, other.resultValue)
                    && string.Equals(resultKeyValue, other.resultKeyValue)
                    && string.Equals(customerErrorCodeValue, other.customerErrorCodeValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HardwareTest.Tip[]>(comp, tipsValue, other.tipsValue);
            }

            /// <summary>
            /// Same field checks as the comparer overload. The tips arrays use FSharp.Core's
            /// equivalence-relation generic equality, compared element by element with no external
            /// comparer.
            /// </summary>
            public bool Equals(HardwareTest.CompletedTest obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return string.Equals(deviceIdValue, obj.deviceIdValue)
                    && durationValue == obj.durationValue
                    && string.Equals(nameValue, obj.nameValue)
                    && string.Equals(keyValue, obj.keyValue)
                    && string.Equals(resultValue, obj.resultValue)
                    && string.Equals(resultKeyValue, obj.resultKeyValue)
                    && string.Equals(customerErrorCodeValue, obj.customerErrorCodeValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HardwareTest.Tip[]>(tipsValue, obj.tipsValue);
            }

            public override bool Equals(object obj)
            {
                HardwareTest.CompletedTest other = obj as HardwareTest.CompletedTest;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Immutable snapshot of a test in progress, with device id, name, key and two progress
        /// counters. The fields are set only in the constructor, so a changed progress value means
        /// a new instance. The counters are stored as given with no range check.
        /// </summary>
        [Serializable]
        public sealed class RunningTest : IEquatable<HardwareTest.RunningTest>, IStructuralEquatable, IComparable<HardwareTest.RunningTest>, IComparable, IStructuralComparable
        {
            internal string deviceIdValue;
            internal string nameValue;
            internal string keyValue;
            internal int progressMaxValue;
            internal int progressCurrentValue;

            public string deviceId { get { return deviceIdValue; } }

            public string name { get { return nameValue; } }

            public string key { get { return keyValue; } }

            public int progressMax { get { return progressMaxValue; } }

            public int progressCurrent { get { return progressCurrentValue; } }

            public RunningTest(string deviceId, string name, string key, int progressMax, int progressCurrent)
            {
                this.deviceIdValue = deviceId;
                this.nameValue = name;
                this.keyValue = key;
                this.progressMaxValue = progressMax;
                this.progressCurrentValue = progressCurrent;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.RunningTest, string>>(new PrintfFormat<FSharpFunc<HardwareTest.RunningTest, string>, Unit, string, string, HardwareTest.RunningTest>("%+A")).Invoke(this);
            }

            public int CompareTo(HardwareTest.RunningTest obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((HardwareTest.RunningTest)obj);
            }

            /// <summary>
            /// Orders by device id, name and key ordinally, then by progress max and progress
            /// current numerically. A null other returns 1, and another type throws at the cast.
            /// Example: snapshots of one test at 3 of 10 and 7 of 10 differ only at the last step,
            /// giving a negative result.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                HardwareTest.RunningTest other = (HardwareTest.RunningTest)obj;
                if (other == null)
                {
                    return 1;
                }
                int compared = string.CompareOrdinal(deviceIdValue, other.deviceIdValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(nameValue, other.nameValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(keyValue, other.keyValue);
                if (compared != 0)
                {
                    return compared;
                }
                compared = progressMaxValue.CompareTo(other.progressMaxValue);
                if (compared != 0)
                {
                    return compared;
                }
                return progressCurrentValue.CompareTo(other.progressCurrentValue);
            }

            /// <summary>
            /// Folds progress current, then progress max as raw ints, then key, name and device id,
            /// with null strings contributing 0; comp is not used.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineRecordHash(hash, progressCurrentValue);
                hash = CombineRecordHash(hash, progressMaxValue);
                hash = CombineRecordHash(hash, keyValue == null ? 0 : keyValue.GetHashCode());
                hash = CombineRecordHash(hash, nameValue == null ? 0 : nameValue.GetHashCode());
                hash = CombineRecordHash(hash, deviceIdValue == null ? 0 : deviceIdValue.GetHashCode());
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Ignores comp and delegates to the typed Equals, which returns false for null or any
            /// non-RunningTest.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return Equals(obj as HardwareTest.RunningTest);
            }

            /// <summary>
            /// Equal only when all five fields match, strings ordinally, so two snapshots of one
            /// test at different progress are unequal.
            /// </summary>
            public bool Equals(HardwareTest.RunningTest obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return string.Equals(deviceIdValue, obj.deviceIdValue)
                    && string.Equals(nameValue, obj.nameValue)
                    && string.Equals(keyValue, obj.keyValue)
                    && progressMaxValue == obj.progressMaxValue
                    && progressCurrentValue == obj.progressCurrentValue;
            }

            public override bool Equals(object obj)
            {
                HardwareTest.RunningTest other = obj as HardwareTest.RunningTest;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        [Serializable]
        public sealed partial class QueuedTest : IEquatable<HardwareTest.QueuedTest>, IStructuralEquatable, IComparable<HardwareTest.QueuedTest>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Holds the deviceId argument, which the deviceId property returns.
            /// </summary>
            internal string Category;
            internal string Name;
            internal string Key;

            public string deviceId { get { return Category; } }

            public string name { get { return Name; } }

            public string key { get { return Key; } }

            public QueuedTest(string deviceId, string name, string key)
            {
                this.Category = deviceId;
                this.Name = name;
                this.Key = key;
            }

            /// <summary>
            /// Formats through FSharp.Core "%+A" structured printing like the other records.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.QueuedTest, string>>(new PrintfFormat<FSharpFunc<HardwareTest.QueuedTest, string>, Unit, string, string, HardwareTest.QueuedTest>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by Category, then Name, then Key, using ordinal string comparison with null
            /// strings first. A null obj returns 1, and no IComparer is involved.
            /// </summary>
            public int CompareTo(HardwareTest.QueuedTest obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                int compared = string.CompareOrdinal(Category, obj.Category);
                if (compared != 0)
                {
                    return compared;
                }
                compared = string.CompareOrdinal(Name, obj.Name);
                if (compared != 0)
                {
                    return compared;
                }
                return string.CompareOrdinal(Key, obj.Key);
            }

            /// <summary>
            /// Casts, then delegates, so a null obj reaches the typed overload and returns 1, while
            /// a non-QueuedTest throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((HardwareTest.QueuedTest)obj);
            }
        }

        /// <summary>
        /// Wraps a SendProxyGuidRequestAsync built from every argument in the default async
        /// builder's Delay, so building the value does no work. The closure runs each time the
        /// returned async is started, and every input, including the stopwatch and cancellation
        /// source, is passed through unchanged.
        /// </summary>
        internal static FSharpAsync<Unit> StartHardwareTestWorkflow(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags diags, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, Guid jobId, CancellationTokenSource cancel, string filteredXmlOutputPath, FSharpFunc<Stopwatch, FSharpFunc<ScriptObserverRecords.ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> flushAndSendJSONScript, Stopwatch sw)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SendProxyGuidRequestAsync(torritixSender, phobos, diags, jobProcessor, jobId, cancel, filteredXmlOutputPath, flushAndSendJSONScript, sw));
        }

        /// <summary>
        /// Builds one hardware test job and returns the registration result from
        /// Helpers.registerJob. The workflow is deferred, so this method itself does not run it.
        /// </summary>
        public static Helpers.RegistrationResponse createHardwareTestAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, bool isInternalJob, MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags diags, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
        {
            Logger.Log.Info("createHardwareTestAsync");
            // Each call gets a fresh job id and cancellation source. The workflow captures both,
            // and the flush function and the job record also receive the id, tying all three to
            // one job.
            Guid jobId = Guid.NewGuid();
            var cancel = new CancellationTokenSource();

            // A null result selects the shared cache folder; otherwise its Value becomes a folder
            // segment. Example: a value "abc" yields a path ending in "/abc/cache/" after
            // environment expansion.
            var bdidPath = Helper.getBDID();
            var pcdrwiSessionOutputPath = bdidPath == null ? Environment.ExpandEnvironmentVariables(@"%ProgramData%/PCDr/cache/") : Environment.ExpandEnvironmentVariables(string.Concat(@"%ProgramData%/PCDr/", bdidPath.Value, @"/cache/"));
            // CreateDirectory makes every missing folder on the path and does nothing if it
            // exists, so the XML file can be written there without a further check.
            Directory.CreateDirectory(pcdrwiSessionOutputPath);
            // GetFullPath turns the mixed-slash combined path into one absolute, normalized path,
            // and that single path is shared by the flush function and the workflow.
            var filteredXmlOutputPath = Path.GetFullPath(Path.Combine(pcdrwiSessionOutputPath, "filtered_diagnostics.xml"));

            // Curried function taking a stopwatch, a script completion and a string map, bound
            // here to the sender, phobos, job id and output path.
            FSharpFunc<Stopwatch, FSharpFunc<ScriptObserverRecords.ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> flushAndSendJSONScript = new FlushAndSendJsonScript(torritixSender, phobos, jobId, filteredXmlOutputPath);

            // Created stopped, and handed to the workflow together with the flush function, whose
            // first parameter is a Stopwatch.
            Stopwatch sw = new Stopwatch();

            // Delay defers the HardwareTestWorkflow closure, so building func does no work. It
            // captures the job id, cancellation source, output path, flush function and stopwatch
            // created above.
            FSharpAsync<Unit> func = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new HardwareTestWorkflow(torritixSender, phobos, diags, jobProcessor, jobId, cancel, filteredXmlOutputPath, flushAndSendJSONScript, sw));

            // The job record carries the id, a null second argument, the cancellation source, the
            // internal flag, the HardwareTest job type and the deferred workflow. Registering it
            // with the job processor yields the returned response.
            return Helpers.registerJob(new JobProcessor.ZENRILINJob(jobId, null, cancel, isInternalJob, JobProcessor.JobType.HardwareTest, func), jobProcessor);
        }
    }
}
