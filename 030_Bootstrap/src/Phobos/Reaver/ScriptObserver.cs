/*
 * Adapts the engine's script callbacks into ScriptObserverResults for one callback. Progress may
 * be reported any number of times, and a completion or an error is the final report. After the
 * final report, every later call is dropped. The finished flag is claimed with Interlocked, so at
 * most one final report is delivered even if callbacks overlap. Exceptions from the callback are
 * logged instead of reaching the engine.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using static ScriptObserverRecords;

namespace Phobos.Reaver.ScriptObserver
{
    /// <summary>What a running script reports: Progress, Completion or Error (the script could not run).</summary>
    [Serializable]
    public abstract class ScriptObserverResults
    {
        /// <summary>
        /// Tags: 0 Progress, 1 Completion, 2 Error.
        /// </summary>
        private ScriptObserverResults(int tag) { Tag = tag; }
        public int Tag { get; }
        public bool IsProgress => this is Progress;
        public bool IsCompletion => this is Completion;
        public bool IsError => this is Error;

        public static ScriptObserverResults NewProgress(ScriptProgress item) => new Progress(item);
        public static ScriptObserverResults NewCompletion(ScriptComplete item) => new Completion(item);
        public static ScriptObserverResults NewError(string item) => new Error(item);

        public sealed class Progress : ScriptObserverResults { internal Progress(ScriptProgress item) : base(0) { Item = item; } public ScriptProgress Item { get; } }
        public sealed class Completion : ScriptObserverResults { internal Completion(ScriptComplete item) : base(1) { Item = item; } public ScriptComplete Item { get; } }
        public sealed class Error : ScriptObserverResults { internal Error(string item) : base(2) { Item = item; } public string Item { get; } }
    }

    /// <summary>
    /// Turns the engine's script callbacks into records for one run's callback. After the run's
    /// completion or error it stays silent, so a later run is not reported to it.
    /// </summary>
    public sealed class ScriptResultsObserver : reaver.IScriptObserver
    {
        private readonly FSharpFunc<ScriptObserverResults, Unit> callback;
        /// <summary>
        /// 0 until a final report claims it, then 1 for good.
        /// </summary>
        private int finished;

        public ScriptResultsObserver(FSharpFunc<ScriptObserverResults, Unit> callback) { this.callback = callback; }

        private void Report(ScriptObserverResults result, bool last)
        {
            // Fast path: anything arriving after the final report is ignored.
            if (System.Threading.Volatile.Read(ref finished) != 0) return;
            // Exchange returns the old value, so only the first final report sees 0 and is
            // delivered. A completion followed by an error delivers only the completion.
            if (last && System.Threading.Interlocked.Exchange(ref finished, 1) != 0) return;
            try { callback.Invoke(result); }
            catch (Exception ex) { EnumerationDataCache.Log.Error(ex, "Error handling script result"); }
        }

        /// <summary>
        /// A progress test run fills only device, key, name and a whole-number percent; the other
        /// fields are empty, "" or null.
        /// </summary>
        public override void scriptProgress(reaver.IScriptProgress p) =>
            Report(ScriptObserverResults.NewProgress(new ScriptProgress(p.description(), p.elapsedTime(), p.name(), p.guid(), p.percentComplete(),
                p.testRuns().Select(t => new MultipassTestRunsProgress("", Device(t), t.key(), t.name(), null, (int)t.percentComplete(),
                    Enumerable.Empty<DeviceAndTestRecords.TestRunSpec>(), null, Enumerable.Empty<TestRunCompletion>())).ToList())), false);

        /// <summary>
        /// Duration is finished minus started, for example 10:05 − 10:00 gives 5 minutes. Empty
        /// source XML becomes None. Each test run gets a single TestRunCompletion with pass number
        /// 1.
        /// </summary>
        public override void scriptComplete(reaver.IScriptComplete c) =>
            Report(ScriptObserverResults.NewCompletion(new ScriptComplete(c.completedPasses(), c.description(), c.timeFinished() - c.timeStarted(), c.guid(), c.name(),
                new TestResult(c.resultKey(), c.resultName()), string.IsNullOrEmpty(c.sourceXml()) ? null : FSharpOption<string>.Some(c.sourceXml()), c.timeFinished(), c.timeStarted(),
                c.testRuns().Select(t => new MultipassTestRunsCompletion("", Device(t), t.key(), t.name(), t.guid(), new TestResult(t.resultKey(), t.resultName()),
                    Enumerable.Empty<DeviceAndTestRecords.TestParameter>(),
                    new[] { new TestRunCompletion(1, t.endTime() - t.startTime(), FSharpOption<DateTime>.Some(t.endTime()), "", t.guid(), "", t.name(),
                        Enumerable.Empty<TestRunEvent>(), new TestResult(t.resultKey(), t.resultName()), FSharpOption<DateTime>.Some(t.startTime())) })).ToList())), true);

        public override void scriptError(string message) => Report(ScriptObserverResults.NewError(message), true);

        /// <summary>
        /// A test run without a device yields a null device record instead of a conversion.
        /// </summary>
        private static DeviceAndTestRecords.Device Device(reaver.ITestRun t) => t.device() == null ? null : DeviceAndTestRecords.convertDevice(t.device());
    }
}
