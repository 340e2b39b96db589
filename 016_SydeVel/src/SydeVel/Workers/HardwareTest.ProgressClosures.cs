/*
 * Turns hardware-test completion and progress data into completed, running and queued test
 * records, and then into JSON documents for each device, using small function objects that can be
 * passed wherever an F# function is expected. Selectors read single fields from events, results
 * and tests. The converters capture a completion or progress record at construction and build a
 * CompletedTest for each run passed in. The multipass splitter produces a (completed, running,
 * queued) triple, and the three Part functions each take one slot of it. The DeviceId selectors
 * supply a device guid, and the group-to-JSON functions take a device guid with its tests;
 * ScriptCompleteLogSequence yields one "Diagnostic completed" log record, and DiagnosticState is a
 * three-case union whose only data-carrying case holds a bool reply channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using static DeviceAndTestRecords;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using PhobosInterface;
using static ScriptObserverRecords;

#nullable disable
namespace SydeVel.Workers
{
  public static partial class HardwareTest
  {
    internal sealed partial class EventTipsSelector : FSharpFunc<TestRunEvent, IEnumerable<TestRunTip>>
    {
      /// <summary>
      /// Returns the event's own Tips sequence as it stands, without filtering or reordering it.
      /// </summary>
      public override IEnumerable<TestRunTip> Invoke(TestRunEvent @event) => @event.Tips;
    }

    /// <summary>
    /// Maps a completion to its events; its output type is EventTipsSelector's input, so the two
    /// chain from completions to events to tips.
    /// </summary>
    [Serializable]
    internal sealed class CompletionEventsSelector : FSharpFunc<TestRunCompletion, IEnumerable<TestRunEvent>>
    {
      internal CompletionEventsSelector()
      {
      }

      public override IEnumerable<TestRunEvent> Invoke(TestRunCompletion completion) => completion.Events;
    }

    [Serializable]
    internal sealed class CompletionRunToCompletedTest : FSharpFunc<TestRunCompletion, HardwareTest.CompletedTest>
    {
      /// <summary>
      /// The completion captured at construction; every Invoke reads the device, key, result, error
      /// code and runs from it, not from its argument.
      /// </summary>
      public MultipassTestRunsCompletion testCompletion;

      internal CompletionRunToCompletedTest(MultipassTestRunsCompletion testCompletion) => this.testCompletion = testCompletion;

      public override HardwareTest.CompletedTest Invoke(TestRunCompletion tr)
      {
        // Tips and elapsed time are aggregated over all runs of the captured completion rather
        // than over tr, so every call for the same completion gets the same tips and time, and
        // only the test name varies.
        HardwareTest.Tip[] tipArray = HardwareTest.aggregateTestCompletedTips(this.testCompletion.TestRuns);
        // Argument order is device guid, elapsed time, run name, test key, result name, result
        // key, customer error code, tips; the two name/key pairs must not be swapped.
        return new HardwareTest.CompletedTest(this.testCompletion.Device.Guid, HardwareTest.aggregateTestCompletedElapsedTime(this.testCompletion.TestRuns), tr.LocalizedName, this.testCompletion.Key, this.testCompletion.Result.LocalizedName, this.testCompletion.Result.Key, this.testCompletion.CustomerErrorCode, tipArray);
      }
    }

    [Serializable]
    internal sealed class TestResultNameSelector : FSharpFunc<TestResult, string>
    {
      internal TestResultNameSelector()
      {
      }

      public override string Invoke(TestResult x) => x.LocalizedName;
    }

    [Serializable]
    internal sealed class TestResultKeySelector : FSharpFunc<TestResult, string>
    {
      internal TestResultKeySelector()
      {
      }

      public override string Invoke(TestResult x) => x.Key;
    }

    [Serializable]
    internal sealed class ProgressRunToCompletedTest : FSharpFunc<TestRunCompletion, HardwareTest.CompletedTest>
    {
      /// <summary>
      /// The progress snapshot captured at construction; only its finished runs and overall result
      /// feed the record.
      /// </summary>
      public MultipassTestRunsProgress testProgress;

      internal ProgressRunToCompletedTest(MultipassTestRunsProgress testProgress) => this.testProgress = testProgress;

      public override HardwareTest.CompletedTest Invoke(TestRunCompletion tr)
      {
        // Only runs already listed as completed are aggregated, so tips and time cover the work
        // finished so far, not the whole test.
        HardwareTest.Tip[] tipArray = HardwareTest.aggregateTestCompletedTips(this.testProgress.TestRunsCompleted);
        int elapsedTime = HardwareTest.aggregateTestCompletedElapsedTime(this.testProgress.TestRunsCompleted);
        // This option may be None, and the name and key below then fall back to empty strings.
        FSharpOption<TestResult> completedResult = this.testProgress.OverallCompletedResult;
        // Map then DefaultValue turns the option into plain strings: Some result with
        // LocalizedName "Passed" gives "Passed" for the name and that result's Key for the key,
        // while None gives "" for both.
        return new HardwareTest.CompletedTest(this.testProgress.Device.Guid, elapsedTime, tr.LocalizedName, this.testProgress.Key, OptionModule.DefaultValue<string>("", OptionModule.Map<TestResult, string>((FSharpFunc<TestResult, string>) new HardwareTest.TestResultNameSelector(), completedResult)), OptionModule.DefaultValue<string>("", OptionModule.Map<TestResult, string>((FSharpFunc<TestResult, string>) new HardwareTest.TestResultKeySelector(), completedResult)), this.testProgress.CustomerErrorCode, tipArray);
      }
    }

    [Serializable]
    internal sealed class ScriptCompletedTestsToJson : FSharpFunc<Tuple<string, IEnumerable<HardwareTest.CompletedTest>>, IJsonDocument>
    {
      /// <summary>
      /// Passed only to the overall-result calculation, not to the JSON builder.
      /// </summary>
      public IPhobos phobos;
      /// <summary>
      /// Handed on unchanged to the JSON builder on both branches.
      /// </summary>
      public FSharpMap<string, string> resolvedProxyGuids;

      internal ScriptCompletedTestsToJson(IPhobos phobos, FSharpMap<string, string> resolvedProxyGuids)
      {
        this.phobos = phobos;
        this.resolvedProxyGuids = resolvedProxyGuids;
      }

      public override IJsonDocument Invoke(Tuple<string, IEnumerable<HardwareTest.CompletedTest>> tupledArg)
      {
        // The pair is a device guid and that device's completed tests.
        string deviceGuid = tupledArg.Item1;
        IEnumerable<HardwareTest.CompletedTest> item2 = tupledArg.Item2;
        // The overall result is computed from an array built from the tests; the option, when
        // present, holds the OS value in Item1 and the overall result in Item2.
        FSharpOption<Tuple<string, string>> overallResult = HardwareTest.transformCompletedTestsToOverallResult(this.phobos, SeqModule.ToArray<HardwareTest.CompletedTest>( item2));
        // FSharpOption represents None as a null reference, so this test picks the case with no
        // overall result, and the JSON then carries neither an OS value nor an overall result.
        if (object.ReferenceEquals((object) overallResult, (object) null))
          return HardwareTest.transformCompletedTestsToJson(deviceGuid, (FSharpOption<string>) null, (FSharpOption<string>) null, item2, this.resolvedProxyGuids);
        FSharpOption<Tuple<string, string>> fsharpOption = overallResult;
        // Item2 goes to the overall-result parameter and Item1 to the OS parameter; swapping them
        // would put each value in the other's JSON field.
        string overallResult2 = fsharpOption.Value.Item2;
        string os = fsharpOption.Value.Item1;
        return HardwareTest.transformCompletedTestsToJson(deviceGuid, FSharpOption<string>.Some(os), FSharpOption<string>.Some(overallResult2), item2, this.resolvedProxyGuids);
      }
    }

    [Serializable]
    internal sealed class ScriptCompletedTestDeviceId : FSharpFunc<HardwareTest.CompletedTest, string>
    {
      internal ScriptCompletedTestDeviceId()
      {
      }

      /// <summary>
      /// Supplies the device id of a completed test as a key value.
      /// </summary>
      public override string Invoke(HardwareTest.CompletedTest mptr) => mptr.deviceId;
    }

    [Serializable]
    internal sealed class MultipassCompletionConverter : FSharpFunc<MultipassTestRunsCompletion, FSharpOption<HardwareTest.CompletedTest>>
    {
      internal MultipassCompletionConverter()
      {
      }

      public override FSharpOption<HardwareTest.CompletedTest> Invoke(
        MultipassTestRunsCompletion testCompletion)
      {
        // Only wraps the conversion as a function value; whatever decides between Some and None is
        // inside transformPBMultiPassTestCompletedToTestCompleted.
        return HardwareTest.transformPBMultiPassTestCompletedToTestCompleted(testCompletion);
      }
    }

    /// <summary>
    /// A sequence built as an explicit state machine: pc 0 means not started, 1 means the one
    /// record has been yielded, 2 means finished.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ScriptCompleteLogSequence : GeneratedSequenceBase<IJsonDocument>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int pc;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IJsonDocument current;

      public ScriptCompleteLogSequence(int pc, IJsonDocument current)
      {
        this.pc = pc;
        this.current = current;
      }

      /// <summary>
      /// Returns 1 when a new item is in current and 0 when the sequence is done. Trace: the first
      /// call at pc 0 builds the record, sets pc to 1 and returns 1; the next call sets pc to 2 and
      /// returns 0; every later call returns 0.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<IJsonDocument> next)
      {
        switch (this.pc)
        {
          case 1:
            this.pc = 2;
            this.current = (IJsonDocument) null;
            return 0;
          case 2:
            this.current = (IJsonDocument) null;
            return 0;
          default:
            // The text "367" is parsed with toInt, and DefaultArg falls back to 0 if parsing gives
            // None; the result becomes the LineNo field.
            int num = Operators.DefaultArg<int>(StringUtil.String.toInt("367"), 0);
            this.pc = 1;
            ScriptCompleteLogSequence rsVar = this;
            // The timestamp is taken when the record is generated, not when the sequence object is
            // created, so each enumeration stamps its own time.
            DateTime now = DateTime.Now;
            // Formatted with the pattern yyyy-MM-ddTHH:mm:ssZ from DateTime.Now.
            string str = now.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Builds a JSON record with exactly four fields: LineNo, DateTime, Level set to
            // "Info", and LogEntry set to "Diagnostic completed".
            rsVar.current = (IJsonDocument) (object) FSharp.Data.Runtime.JsonRuntime.CreateRecord(new Tuple<string, object>[4]
            {
              new Tuple<string, object>("LineNo", (object) num),
              new Tuple<string, object>("DateTime", (object) str),
              new Tuple<string, object>("Level", (object) "Info"),
              new Tuple<string, object>("LogEntry", (object) "Diagnostic completed")
            }, "");
            return 1;
        }
      }

      /// <summary>
      /// Jumps straight to the finished state, so any later GenerateNext returns 0 without
      /// yielding.
      /// </summary>
      public override void Close() => this.pc = 2;

      /// <summary>
      /// Returning false means there is nothing for Close to release.
      /// </summary>
      public override bool CheckClose => false;

      [DebuggerNonUserCode]
      public override IJsonDocument LastGenerated => this.current;

      [DebuggerNonUserCode]
      public override IEnumerator<IJsonDocument> GetFreshEnumerator() => (IEnumerator<IJsonDocument>) new HardwareTest.ScriptCompleteLogSequence(0, (IJsonDocument) null);
    }

    [Serializable]
    internal sealed class TestRunProgressToRunningTest : FSharpFunc<TestRunProgress, HardwareTest.RunningTest>
    {
      /// <summary>
      /// The device guid copied into every RunningTest this function builds.
      /// </summary>
      public string deviceGuid;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string key;

      internal TestRunProgressToRunningTest(string deviceGuid, string key)
      {
        this.deviceGuid = deviceGuid;
        this.key = key;
      }

      /// <summary>
      /// The fixed value 100 goes into the slot before PercentComplete whatever the run's progress,
      /// and only the name and percentage come from testRunProgress.
      /// </summary>
      public override HardwareTest.RunningTest Invoke(TestRunProgress testRunProgress) => new HardwareTest.RunningTest(this.deviceGuid, testRunProgress.LocalizedName, this.key, 100, testRunProgress.PercentComplete);
    }

    [Serializable]
    internal sealed class TestRunSpecToQueuedTest : FSharpFunc<TestRunSpec, HardwareTest.QueuedTest>
    {
      /// <summary>
      /// The device guid stamped on every QueuedTest built from a spec.
      /// </summary>
      public string deviceGuid;

      internal TestRunSpecToQueuedTest(string deviceGuid) => this.deviceGuid = deviceGuid;

      /// <summary>
      /// The queued entry takes its name and key straight from the spec.
      /// </summary>
      public override HardwareTest.QueuedTest Invoke(TestRunSpec spec) => new HardwareTest.QueuedTest(this.deviceGuid, spec.Name, spec.Key);
    }

    /// <summary>
    /// Splits a multipass progress record into an optional completed test, an optional running test
    /// and an array of queued tests.
    /// </summary>
    [Serializable]
    internal sealed class MultipassProgressSplitter : FSharpFunc<MultipassTestRunsProgress, Tuple< FSharpOption< HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]>>
    {
      internal MultipassProgressSplitter()
      {
      }

      public override Tuple< FSharpOption<HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]> Invoke(
        MultipassTestRunsProgress multiPassTestRunProgress)
      {
        // Only wraps the transform as a function value; the three Part functions below each take
        // one slot of the triple it returns.
        return HardwareTest.transformPBMultiPassTestRunProgress(multiPassTestRunProgress);
      }
    }

    [Serializable]
    internal sealed class ProgressCompletedTestsToJson : FSharpFunc<Tuple<string, IEnumerable<HardwareTest.CompletedTest>>, IJsonDocument>
    {
      public IPhobos phobos;
      public FSharpMap<string, string> resolvedProxyGuids;

      internal ProgressCompletedTestsToJson(IPhobos phobos, FSharpMap<string, string> resolvedProxyGuids)
      {
        this.phobos = phobos;
        this.resolvedProxyGuids = resolvedProxyGuids;
      }

      public override IJsonDocument Invoke(Tuple<string, IEnumerable<HardwareTest.CompletedTest>> tupledArg)
      {
        string deviceGuid = tupledArg.Item1;
        IEnumerable<HardwareTest.CompletedTest> item2 = tupledArg.Item2;
        // Same steps as ScriptCompletedTestsToJson: with no overall result, both optional fields go to JSON as None.
        FSharpOption<Tuple<string, string>> overallResult = HardwareTest.transformCompletedTestsToOverallResult(this.phobos, SeqModule.ToArray<HardwareTest.CompletedTest>( item2));
        if (object.ReferenceEquals((object) overallResult, (object) null))
          return HardwareTest.transformCompletedTestsToJson(deviceGuid, (FSharpOption<string>) null, (FSharpOption<string>) null, item2, this.resolvedProxyGuids);
        FSharpOption<Tuple<string, string>> fsharpOption = overallResult;
        string overallResult2 = fsharpOption.Value.Item2;
        string os = fsharpOption.Value.Item1;
        return HardwareTest.transformCompletedTestsToJson(deviceGuid, FSharpOption<string>.Some(os), FSharpOption<string>.Some(overallResult2), item2, this.resolvedProxyGuids);
      }
    }

    /// <summary>
    /// Supplies the device id of a completed test as a key value, the same way
    /// ScriptCompletedTestDeviceId does.
    /// </summary>
    [Serializable]
    internal sealed class ProgressCompletedTestDeviceId : FSharpFunc<HardwareTest.CompletedTest, string>
    {
      internal ProgressCompletedTestDeviceId()
      {
      }

      public override string Invoke(HardwareTest.CompletedTest completedTest) => completedTest.deviceId;
    }

    /// <summary>
    /// Takes the completed slot of the splitter's triple.
    /// </summary>
    [Serializable]
    internal sealed class ProgressCompletedPart : FSharpFunc<Tuple< FSharpOption< HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]>, FSharpOption<HardwareTest.CompletedTest>>
    {
      internal ProgressCompletedPart()
      {
      }

      public override FSharpOption<HardwareTest.CompletedTest> Invoke(
        Tuple< FSharpOption<HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]> tupledArg)
      {
        FSharpOption<HardwareTest.CompletedTest> fsharpOption1 = tupledArg.Item1;
        FSharpOption<HardwareTest.RunningTest> fsharpOption2 = tupledArg.Item2;
        HardwareTest.QueuedTest[] queues = tupledArg.Item3;
        // The running and queued slots are read but unused; only the completed option is returned.
        return fsharpOption1;
      }
    }

    /// <summary>
    /// Takes a device guid with its running tests and builds one JSON document from them.
    /// </summary>
    [Serializable]
    internal sealed class RunningTestGroupToJson : FSharpFunc<Tuple<string, IEnumerable<HardwareTest.RunningTest>>, IJsonDocument>
    {
      internal RunningTestGroupToJson()
      {
      }

      public override IJsonDocument Invoke(
        Tuple<string, IEnumerable<HardwareTest.RunningTest>> tupledArg)
      {
        string deviceGuid = tupledArg.Item1;
        IEnumerable<HardwareTest.RunningTest> item2 = tupledArg.Item2;
        // The guid and tests are passed straight to transformRunningTestsToJSON.
        return HardwareTest.transformRunningTestsToJSON(deviceGuid, item2);
      }
    }

    /// <summary>
    /// Supplies the device id of a running test as a key value.
    /// </summary>
    [Serializable]
    internal sealed class RunningTestDeviceId : FSharpFunc<HardwareTest.RunningTest, string>
    {
      internal RunningTestDeviceId()
      {
      }

      public override string Invoke(HardwareTest.RunningTest runningTest) => runningTest.deviceId;
    }

    /// <summary>
    /// Takes the running slot of the splitter's triple.
    /// </summary>
    [Serializable]
    internal sealed class ProgressRunningPart : FSharpFunc<Tuple< FSharpOption< HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]>, FSharpOption<HardwareTest.RunningTest>>
    {
      internal ProgressRunningPart()
      {
      }

      public override FSharpOption<HardwareTest.RunningTest> Invoke(
        Tuple< FSharpOption<HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]> tupledArg)
      {
        FSharpOption<HardwareTest.CompletedTest> fsharpOption1 = tupledArg.Item1;
        FSharpOption<HardwareTest.RunningTest> fsharpOption2 = tupledArg.Item2;
        HardwareTest.QueuedTest[] queues = tupledArg.Item3;
        // Only the running option is returned; the other two slots are ignored.
        return fsharpOption2;
      }
    }

    /// <summary>
    /// Takes a device guid with its queued tests and builds one JSON document from them.
    /// </summary>
    [Serializable]
    internal sealed class QueuedTestGroupToJson : FSharpFunc<Tuple<string, IEnumerable<HardwareTest.QueuedTest>>, IJsonDocument>
    {
      internal QueuedTestGroupToJson()
      {
      }

      public override IJsonDocument Invoke(
        Tuple<string, IEnumerable<HardwareTest.QueuedTest>> tupledArg)
      {
        string deviceGuid = tupledArg.Item1;
        IEnumerable<HardwareTest.QueuedTest> item2 = tupledArg.Item2;
        return HardwareTest.transformQueuedTestsToJSON(deviceGuid, item2);
      }
    }

    /// <summary>
    /// Supplies the device id of a queued test as a key value.
    /// </summary>
    [Serializable]
    internal sealed class QueuedTestDeviceId : FSharpFunc<HardwareTest.QueuedTest, string>
    {
      internal QueuedTestDeviceId()
      {
      }

      public override string Invoke(HardwareTest.QueuedTest queuedTest) => queuedTest.deviceId;
    }

    /// <summary>
    /// Takes the queued slot of the splitter's triple.
    /// </summary>
    [Serializable]
    internal sealed class ProgressQueuedPart : FSharpFunc<Tuple< FSharpOption< HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]>, HardwareTest.QueuedTest[]>
    {
      internal ProgressQueuedPart()
      {
      }

      public override HardwareTest.QueuedTest[] Invoke(
        Tuple< FSharpOption<HardwareTest.CompletedTest>, FSharpOption< HardwareTest.RunningTest>, HardwareTest.QueuedTest[]> tupledArg)
      {
        FSharpOption<HardwareTest.CompletedTest> fsharpOption = tupledArg.Item1;
        FSharpOption<HardwareTest.RunningTest> runningTest = tupledArg.Item2;
        HardwareTest.QueuedTest[] queues = tupledArg.Item3;
        // Returns the queued array from the triple as it is.
        return queues;
      }
    }

    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract partial class DiagnosticState : 
      IEquatable<HardwareTest.DiagnosticState>,
      IStructuralEquatable
    {
      /// <summary>
      /// Shared instances for the two cases that carry no data, so every DiagnosticFinished or
      /// TerminateMBP value is one of these two objects.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly HardwareTest.DiagnosticState _unique_DiagnosticFinished = (HardwareTest.DiagnosticState) new HardwareTest.DiagnosticState._DiagnosticFinished();
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly HardwareTest.DiagnosticState _unique_TerminateMBP = (HardwareTest.DiagnosticState) new HardwareTest.DiagnosticState._TerminateMBP();

      [DebuggerNonUserCode]
      internal DiagnosticState()
      {
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static HardwareTest.DiagnosticState DiagnosticFinished
      {
        // Case tag 0; returns the shared instance rather than allocating.
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => HardwareTest.DiagnosticState._unique_DiagnosticFinished;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsDiagnosticFinished
      {
        // Case tests use type checks, not Tag.
        [DebuggerNonUserCode] get => this is HardwareTest.DiagnosticState._DiagnosticFinished;
      }

      /// <summary>
      /// Case tag 1 and the only case with data: each call creates a new value holding a reply
      /// channel, through which the sender can wait for a bool answer.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static HardwareTest.DiagnosticState NewGetDiagnosticState(
        FSharpAsyncReplyChannel<bool> item)
      {
        return (HardwareTest.DiagnosticState) new HardwareTest.DiagnosticState.GetDiagnosticState(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsGetDiagnosticState
      {
        [DebuggerNonUserCode] get => this is HardwareTest.DiagnosticState.GetDiagnosticState;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static HardwareTest.DiagnosticState TerminateMBP
      {
        // Case tag 2; returns the shared instance.
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => HardwareTest.DiagnosticState._unique_TerminateMBP;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsTerminateMBP
      {
        [DebuggerNonUserCode] get => this is HardwareTest.DiagnosticState._TerminateMBP;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode] get
        {
          HardwareTest.DiagnosticState diagnosticState = this;
          // Tag comes from type tests: TerminateMBP gives 2, GetDiagnosticState gives 1, and any
          // other value gives 0, which is DiagnosticFinished.
          return diagnosticState is HardwareTest.DiagnosticState._TerminateMBP ? 2 : (diagnosticState is HardwareTest.DiagnosticState.GetDiagnosticState ? 1 : 0);
        }
      }

      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.DiagnosticState, string>>(new PrintfFormat<FSharpFunc<HardwareTest.DiagnosticState, string>, Unit, string, string>("%+0.8A")).Invoke(this);

      /// <summary>
      /// Prints the case with %+A, the same printer as the debugger display but with a different
      /// format.
      /// </summary>
      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.DiagnosticState, string>>(new PrintfFormat<FSharpFunc<HardwareTest.DiagnosticState, string>, Unit, string, string, HardwareTest.DiagnosticState>("%+A")).Invoke(this);

      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int num1 = 0;
        HardwareTest.DiagnosticState.GetDiagnosticState getDiagnosticState;
        if (this is HardwareTest.DiagnosticState.GetDiagnosticState)
        {
          getDiagnosticState = (HardwareTest.DiagnosticState.GetDiagnosticState) this;
          num1 = 1;
          int num2 = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, getDiagnosticState.item) + ((num1 << 6) + (num1 >> 2)));
          return num2;
        }
        HardwareTest.DiagnosticState diagnosticState = this;
        return diagnosticState is HardwareTest.DiagnosticState._TerminateMBP ? 2 : (diagnosticState is HardwareTest.DiagnosticState.GetDiagnosticState ? 1 : 0);
      }

      [DebuggerNonUserCode]
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
  }
}
