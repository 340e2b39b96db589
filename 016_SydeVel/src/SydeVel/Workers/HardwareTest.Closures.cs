/*
 * Gives the hardware-test worker its small closures and record converters. The guid resolvers are
 * fold steps: each one takes the guid list built so far and one progress, completion or event
 * record, and passes the record's parts to an enumerate helper together with the captured resolved
 * map. getProxyGuid grows such a list without repeats. The transform functions turn completed
 * tests, tips and multipass progress into engine-independent records or JSON records.
 * TestJobLoopStep receives one script result from its mailbox and hands it, along with the current
 * resolved-guid map, to ScriptResultHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static ScriptObserverRecords;

namespace SydeVel.Workers
{
    public static partial class HardwareTest
    {
        /// <summary>The kinds of tip a test can give.</summary>
        public enum TipTypeEnum
        {
            /// <summary>
            /// As the first member this has the value 0, so a default TipTypeEnum is UNINITIALIZED.
            /// </summary>
            UNINITIALIZED,
            TEXT,
            URL,
            SCRIPT,
            APPPLAUNCHER,
            PCDRHELP,
            HELPANDSUPPORT,
            HTML,
            INVENTORY,
            INVENTORYXML,
            APPLAUNCHERANDREFRESHSYSINFO,
            DEVPROPPAGELAUNCHER,
            RMA
        }

        internal sealed partial class EventGuidResolver
        {
            /// <summary>
            /// The argument order (accumulator, then element) makes this usable as a fold step;
            /// only the event's tips are examined, together with the resolvedGuids field captured
            /// by the closure.
            /// </summary>
            public override FSharpList<string> Invoke(FSharpList<string> allUnresolvedGuids, TestRunEvent nextEvent) => enumerateTips(resolvedGuids, allUnresolvedGuids, nextEvent.Tips);
        }

        internal sealed partial class CompletionGuidResolver
        {
            /// <summary>
            /// Same fold shape, one level up: a completion is reduced to its events, and
            /// enumerateTestRunEvents continues from there.
            /// </summary>
            public override FSharpList<string> Invoke(FSharpList<string> allUnresolvedGuids, TestRunCompletion nextCompletion) => enumerateTestRunEvents(resolvedGuids, allUnresolvedGuids, nextCompletion.Events);
        }

        internal sealed partial class ProgressGuidResolver
        {
            /// <summary>
            /// Both multipass resolvers end in enumerateCompletedTests, on TestRunsCompleted here
            /// and on TestRuns in the completion case.
            /// </summary>
            public override FSharpList<string> Invoke(FSharpList<string> allUnresolvedGuids, MultipassTestRunsProgress nextProgress) => enumerateCompletedTests(resolvedGuids, allUnresolvedGuids, nextProgress.TestRunsCompleted);
        }

        internal sealed partial class MultipassCompletionGuidResolver
        {
            public override FSharpList<string> Invoke(FSharpList<string> allUnresolvedGuids, MultipassTestRunsCompletion nextCompletion) => enumerateCompletedTests(resolvedGuids, allUnresolvedGuids, nextCompletion.TestRuns);
        }

        /// <summary>A completed test's device, the key its tests are grouped by.</summary>
        internal sealed partial class CompletedTestLabeler
        {
            /// <summary>
            /// Because this returns deviceId, tests from several devices in one list end up in
            /// separate groups.
            /// </summary>
            public override string Invoke(CompletedTest completedTest) => completedTest.deviceId;
        }

        /// <summary>(localized name, key) of a result.</summary>
        internal sealed partial class TestResultPairer
        {
            public override Tuple<string, string> Invoke(TestResult result) => Tuple.Create(result.LocalizedName, result.Key);
        }

        internal sealed partial class CompletedTestJsonConverter
        {
            /// <summary>
            /// resolvedProxyGuids is captured when the closure is built, so every test it converts
            /// uses that same map.
            /// </summary>
            public override IJsonDocument Invoke(CompletedTest completedTest) => transformCompletedTestToJson(completedTest, resolvedProxyGuids);
        }

        internal sealed partial class TestRunEventTipSplitter
        {
            public override IEnumerable<TestRunTip> Invoke(TestRunEvent testRunEvent) => testRunEvent.Tips;
        }

        /// <summary>The list with the proxy guid added, unless it is resolved already or listed.</summary>
        internal static FSharpList<string> getProxyGuid(FSharpMap<string, string> resolvedGuids, FSharpList<string> unresolvedGuids, string guid)
        {
            // A null or empty guid, one already resolved, or one already in the list leaves the
            // list as it is, so no guid enters twice. For example, with list ["b"], guid "a" gives
            // ["a"; "b"] and guid "b" gives ["b"]. Contains walks the whole list, so the cost
            // grows with its length.
            if (string.IsNullOrEmpty(guid) || resolvedGuids.ContainsKey(guid) || unresolvedGuids.Contains(guid))
            {
                return unresolvedGuids;
            }
            // Cons puts the new guid at the front, so the list runs from newest to oldest.
            return FSharpList<string>.Cons(guid, unresolvedGuids);
        }

        /// <summary>
        /// Only the tip type is converted, through transformPbTipTypeToTipType; key, title, text
        /// and extended text are copied as they are.
        /// </summary>
        internal static Tip tranformPbTipToTip(TestRunTip tip) => new Tip(tip.Key, tip.Title, tip.Text, tip.TextExtended, transformPbTipTypeToTipType(tip.Type));

        /// <summary>The elapsed time of the runs in whole seconds.</summary>
        internal static int aggregateTestCompletedElapsedTime(IEnumerable<TestRunCompletion> testRuns) => (int)testRuns.Sum(run => run.ElapsedTime.TotalSeconds);

        /// <summary>
        /// The overall result of a device's completed tests, as (localized name, key): the first
        /// result that is not a pass, or the pass; None when there are no tests.
        /// </summary>
        internal static FSharpOption<Tuple<string, string>> transformCompletedTestsToOverallResult(PhobosInterface.IPhobos phobos, CompletedTest[] completedTests)
        {
            // An empty array yields null, which is F# None.
            if (completedTests.Length == 0)
            {
                return null;
            }
            // The comparison ignores case, and a null resultKey also counts as not passed. For
            // keys ["passed", "FAILED", "warning"] the "FAILED" test is picked; when every key is
            // "Passed", the first test is picked.
            CompletedTest worst = completedTests.FirstOrDefault(t => !string.Equals(t.resultKey, "passed", StringComparison.OrdinalIgnoreCase)) ?? completedTests[0];
            // The tuple is ordered (result, resultKey), which is (localized name, key).
            return FSharpOption<Tuple<string, string>>.Some(Tuple.Create(worst.result, worst.resultKey));
        }

        /// <summary>
        /// The tips are rendered through transformTipsToHtmlList with the resolved map, and
        /// ErrorCode takes its value from customerErrorCode.
        /// </summary>
        internal static IJsonDocument transformCompletedTestToJson(CompletedTest test, FSharpMap<string, string> resolvedProxyGuids)
        {
            return JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("Name", test.name),
                new Tuple<string, object>("Key", test.key),
                new Tuple<string, object>("Result", test.result),
                new Tuple<string, object>("ResultKey", test.resultKey),
                new Tuple<string, object>("Duration", test.duration),
                new Tuple<string, object>("ErrorCode", test.customerErrorCode),
                new Tuple<string, object>("Tips", transformTipsToHtmlList(test.tips, resolvedProxyGuids))
            }, "");
        }

        /// <summary>A device's completed tests with their overall result (localized name and key).</summary>
        internal static IJsonDocument transformCompletedTestsToJson(string deviceGuid, FSharpOption<string> overallResult, FSharpOption<string> overallResultKey,
            IEnumerable<CompletedTest> completedTests, FSharpMap<string, string> resolvedProxyGuids)
        {
            // ToArray builds every test record right away instead of leaving a lazy sequence in
            // the record; Result and ResultKey are passed on as options.
            return JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("DeviceID", deviceGuid),
                new Tuple<string, object>("Result", overallResult),
                new Tuple<string, object>("ResultKey", overallResultKey),
                new Tuple<string, object>("Tests", completedTests.Select(t => transformCompletedTestToJson(t, resolvedProxyGuids)).ToArray())
            }, "");
        }

        /// <summary>A test of a script in progress split into its completed run, its running run and its queued runs.</summary>
        internal static Tuple<FSharpOption<CompletedTest>, FSharpOption<RunningTest>, QueuedTest[]> transformPBMultiPassTestRunProgress(MultipassTestRunsProgress progress)
        {
            // The completed part comes from the whole progress record, not only from
            // TestRunRunning.
            FSharpOption<CompletedTest> completed = transformMultiPassTestProgressToTestCompleted(progress);
            // The running test is built only when TestRunRunning is Some; it is tagged with the
            // device guid and the progress key.
            FSharpOption<RunningTest> running = OptionModule.Map(new TestRunProgressToRunningTest(progress.Device.Guid, progress.Key), progress.TestRunRunning);
            // Each queued spec gets its own converter, tagged with the device guid.
            QueuedTest[] queued = progress.TestRunsQueued.Select(spec => new TestRunSpecToQueuedTest(progress.Device.Guid).Invoke(spec)).ToArray();
            return Tuple.Create(completed, running, queued);
        }

        /// <summary>The details of a script completion reply: its log records.</summary>
        internal static IEnumerable<IJsonDocument> scriptCompleteMessageDetails() => new ScriptCompleteLogSequence(0, null);
    
        internal sealed partial class TestJobLoopStep
        {
            /// <summary>Receives the next script result and hands it to the result handler.</summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
                AsyncPrimitives.MakeAsync(new ScriptResultReceiveBind(inbox.Receive(null), new ScriptResultHandler(mbpResources, inbox, resolvedProxyGuids)));
        }
    }
}
