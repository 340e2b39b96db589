/*
 * Serializable data records that cross the `IPhobos` interface, each set only through its
 * constructor and exposed through get-only properties. Absent values are F# options, where null
 * stands for None. `ProxyType` and `ScanStatus` are closed sets of cases: their constructors are
 * private, so each case is one static instance and its integer `Tag` tells the cases apart.
 * `ProxySettings` derives from `Tuple`, so it gets the tuple's structural equality.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace PhobosInterface
{
    /// <summary>A string id to localize; Value is None until (or unless) the engine has a text for it.</summary>
    [Serializable]
    public sealed class LocalizationRecord
    {
        /// <summary>
        /// All three values are fixed here, since the properties have no setters. A localized
        /// result must be a new record.
        /// </summary>
        public LocalizationRecord(string stringId, bool percentRendered, FSharpOption<string> value)
        {
            this.stringId = stringId;
            this.percentRendered = percentRendered;
            Value = value;
        }

        public string stringId { get; }
        public bool percentRendered { get; }
        public FSharpOption<string> Value { get; }
    }

    /// <summary>An engine setting (basename and key); Value is None when the engine has no such setting.</summary>
    [Serializable]
    public sealed class SettingRecord
    {
        /// <summary>
        /// `basename` and `key` together name the setting. `value` is passed as null (None) when it
        /// is absent.
        /// </summary>
        public SettingRecord(string basename, string key, FSharpOption<string> value)
        {
            this.basename = basename;
            this.key = key;
            Value = value;
        }

        public string basename { get; }
        public string key { get; }
        public FSharpOption<string> Value { get; }
    }

    /// <summary>How the host reaches the network; only a Manual proxy carries settings.</summary>
    [Serializable]
    public sealed class ProxyType
    {
        /// <summary>
        /// These constants equal the `Tag` values of the two instances, so a switch on `Tag` can
        /// use them as case labels.
        /// </summary>
        public static class Tags
        {
            public const int NoProxy = 0;
            public const int Manual = 1;
        }

        /// <summary>
        /// Code outside the class can only reach the two static instances below, and `Tag` is what
        /// tells them apart.
        /// </summary>
        private ProxyType(int tag) { Tag = tag; }

        public int Tag { get; }
        public static ProxyType NoProxy { get; } = new ProxyType(Tags.NoProxy);
        public static ProxyType Manual { get; } = new ProxyType(Tags.Manual);
    }

    /// <summary>Manual proxy: host, password, port and user name, each optional.</summary>
    [Serializable]
    public sealed class ProxySettings : Tuple<FSharpOption<string>, FSharpOption<string>, FSharpOption<uint>, FSharpOption<string>>
    {
        /// <summary>
        /// Stored in tuple order: `Item1` is host, `Item2` password, `Item3` port and `Item4` user
        /// name. `optionUintToOptional` in `TelemetryHelper` converts an option-wrapped port such
        /// as this one.
        /// </summary>
        public ProxySettings(FSharpOption<string> host, FSharpOption<string> password, FSharpOption<uint> port, FSharpOption<string> userName)
            : base(host, password, port, userName) { }
    }

    /// <summary>A script the caller offers the engine: its key and its script XML.</summary>
    [Serializable]
    public sealed class ScriptProvider
    {
        /// <summary>
        /// A plain pair of key and XML text, with no check on either string.
        /// </summary>
        public ScriptProvider(string key, string scriptXml)
        {
            Key = key;
            ScriptXml = scriptXml;
        }

        public string Key { get; }
        public string ScriptXml { get; }
    }

    /// <summary>The certificate store the add-on signatures are checked against.</summary>
    public enum CertStoreLocation
    {
        /// <summary>
        /// Numbering starts at 1, so `default(CertStoreLocation)`, which is 0, is not one of the
        /// named members.
        /// </summary>
        CurrentUser = 1,
        LocalMachine = 2
    }

    /// <summary>The kind of system enumeration asked for.</summary>
    public enum PhobosEnumerationType
    {
        /// <summary>
        /// The values are set explicitly, so the numbers stay the same if members are reordered.
        /// </summary>
        Complete = 0,
        Full = 1,
        Granular = 2,
        HardwareList = 3
    }

    [Serializable]
    public sealed class Locale
    {
        /// <summary>
        /// Language, customer and variant are kept as given, with no check.
        /// </summary>
        public Locale(string language, string customer, string variant)
        {
            Language = language;
            Customer = customer;
            Variant = variant;
        }

        public string Language { get; }
        public string Customer { get; }
        public string Variant { get; }
    }

    /// <summary>Overall state of a scan. Tag: 0 Cancelled, 1 Interrupted, 2 Critical, 3 Warning, 4 Healthy.</summary>
    [Serializable]
    public sealed class ScanStatus
    {
        /// <summary>
        /// Private, like `ProxyType`, so only the five static cases below exist. Their tags run
        /// from 0 for `Cancelled` to 4 for `Healthy`.
        /// </summary>
        private ScanStatus(int tag) { Tag = tag; }

        public int Tag { get; }
        public static ScanStatus Cancelled { get; } = new ScanStatus(0);
        public static ScanStatus Interrupted { get; } = new ScanStatus(1);
        public static ScanStatus Critical { get; } = new ScanStatus(2);
        public static ScanStatus Warning { get; } = new ScanStatus(3);
        public static ScanStatus Healthy { get; } = new ScanStatus(4);
    }

    [Serializable]
    public sealed class TestEvent
    {
        /// <summary>
        /// `testRunId` links this event to its run. `TestTip` carries the same id, so events and
        /// tips of one run can be matched.
        /// </summary>
        public TestEvent(long testRunId, string eventType, string code, string message, DateTime time)
        {
            TestRunId = testRunId;
            EventType = eventType;
            Code = code;
            Message = message;
            Time = time;
        }

        public long TestRunId { get; }
        public string EventType { get; }
        public string Code { get; }
        public string Message { get; }
        public DateTime Time { get; }
    }

    [Serializable]
    public sealed class TestTip
    {
        /// <summary>
        /// The six strings are stored unchanged; none is checked or defaulted.
        /// </summary>
        public TestTip(long testRunId, string key, string text, string title, string type, string extendedText)
        {
            TestRunId = testRunId;
            Key = key;
            Text = text;
            Title = title;
            Type = type;
            ExtendedText = extendedText;
        }

        public long TestRunId { get; }
        public string Key { get; }
        public string Text { get; }
        public string Title { get; }
        public string Type { get; }
        public string ExtendedText { get; }
    }

    /// <summary>One test of a hardware scan; ErrorCode is the code of its first event, or empty.</summary>
    [Serializable]
    public sealed class TestHistory
    {
        public TestHistory(string testName, string testResult, string errorCode)
        {
            TestName = testName;
            TestResult = testResult;
            ErrorCode = errorCode;
        }

        public string TestName { get; }
        public string TestResult { get; }
        public string ErrorCode { get; }
    }

    [Serializable]
    public sealed class SoftwareScanDetails
    {
        public SoftwareScanDetails(string scanName, string scanResult)
        {
            ScanName = scanName;
            ScanResult = scanResult;
        }

        public string ScanName { get; }
        public string ScanResult { get; }
    }

    /// <summary>The tests one device went through in a scan, with their events and tips.</summary>
    [Serializable]
    public sealed class HardwareScanDetails
    {
        /// <summary>
        /// The sequences are kept as passed, not copied. A lazy sequence is therefore evaluated
        /// again each time `Tests`, `Events` or `Tips` is enumerated.
        /// </summary>
        public HardwareScanDetails(string deviceName, string deviceGuid, string scanResult, IEnumerable<TestHistory> tests, IEnumerable<TestEvent> events, IEnumerable<TestTip> tips)
        {
            DeviceName = deviceName;
            DeviceGuid = deviceGuid;
            ScanResult = scanResult;
            Tests = tests;
            Events = events;
            Tips = tips;
        }

        public string DeviceName { get; }
        public string DeviceGuid { get; }
        public string ScanResult { get; }
        public IEnumerable<TestHistory> Tests { get; }
        public IEnumerable<TestEvent> Events { get; }
        public IEnumerable<TestTip> Tips { get; }
    }

    /// <summary>One diagnostic script run read back from the event store.</summary>
    [Serializable]
    public sealed class ScanDetails
    {
        /// <summary>
        /// The parameters take `endTime` before `startTime`, so a call that passes them by position
        /// in start-then-end order swaps them.
        /// </summary>
        public ScanDetails(IEnumerable<HardwareScanDetails> hardwareScans, IEnumerable<SoftwareScanDetails> softwareScans, ScanStatus status, string scriptName,
            string scanType, string overallResult, DateTime endTime, DateTime startTime, int totalPasses, string guid)
        {
            HardwareScans = hardwareScans;
            SoftwareScans = softwareScans;
            Status = status;
            ScriptName = scriptName;
            ScanType = scanType;
            OverallResult = overallResult;
            EndTime = endTime;
            StartTime = startTime;
            TotalPasses = totalPasses;
            Guid = guid;
        }

        public IEnumerable<HardwareScanDetails> HardwareScans { get; }
        public IEnumerable<SoftwareScanDetails> SoftwareScans { get; }
        public ScanStatus Status { get; }
        public string ScriptName { get; }
        public string ScanType { get; }
        public string OverallResult { get; }
        public DateTime EndTime { get; }
        public DateTime StartTime { get; }
        public int TotalPasses { get; }
        /// <summary>
        /// A string, not `System.Guid`.
        /// </summary>
        public string Guid { get; }
    }
}
