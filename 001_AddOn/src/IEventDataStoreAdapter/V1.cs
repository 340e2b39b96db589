/*
 * Describes read access to the diagnostics history as three immutable record classes and one query
 * interface. The records link by id: TestRunResultLogV1 rows point to a script run through
 * ScriptId, and TestRunEventResultLogV1 rows point to a test run through TestRunId. The interface
 * follows that chain: GetTestRunResultLog takes a script id, and GetTestRunEventResultLog takes a
 * test run id. Every constructor stores its values as given and checks no times, ids or strings.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace IEventDataStoreAdapter
{
    /// <summary>
    /// The static class only groups the V1 types, so they are named V1.TestRunResultLogV1 and so
    /// on, next to the V2 container.
    /// </summary>
    public static class V1
    {
        /// <summary>
        /// One test run of a diagnostic script: the test, the device it ran on and its result.
        /// </summary>
        public sealed class TestRunResultLogV1
        {
            public TestRunResultLogV1(long testRunId, long scriptId, string testName, string deviceType, string deviceName, string deviceGuid,
                string result, DateTime startTime, DateTime endTime)
            {
                TestRunId = testRunId;
                ScriptId = scriptId;
                TestName = testName;
                DeviceType = deviceType;
                DeviceName = deviceName;
                DeviceGuid = deviceGuid;
                Result = result;
                StartTime = startTime;
                // Nothing checks that EndTime falls after StartTime; both are kept exactly as
                // passed.
                EndTime = endTime;
            }

            public long TestRunId { get; }
            public long ScriptId { get; }
            public string TestName { get; }
            public string DeviceType { get; }
            public string DeviceName { get; }
            /// <summary>
            /// Device and script identifiers are kept as strings (DeviceGuid, Guid), not as
            /// System.Guid values.
            /// </summary>
            public string DeviceGuid { get; }
            public string Result { get; }
            public DateTime StartTime { get; }
            public DateTime EndTime { get; }
        }

        /// <summary>
        /// One event a test run logged.
        /// </summary>
        public sealed class TestRunEventResultLogV1
        {
            public TestRunEventResultLogV1(long testRunId, string eventType, string code, string message, DateTime time)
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

        /// <summary>
        /// One run of a diagnostic script (a scan).
        /// </summary>
        public sealed class ScriptResultLogV1
        {
            public ScriptResultLogV1(long scriptId, string guid, string name, string result, DateTime startTime, DateTime endTime, int totalPasses)
            {
                ScriptId = scriptId;
                Guid = guid;
                Name = name;
                Result = result;
                StartTime = startTime;
                EndTime = endTime;
                TotalPasses = totalPasses;
            }

            public long ScriptId { get; }
            public string Guid { get; }
            public string Name { get; }
            public string Result { get; }
            public DateTime StartTime { get; }
            public DateTime EndTime { get; }
            /// <summary>
            /// ScriptResultLogV1 is not returned by IEventDataStoreAdapterV1; it comes from
            /// IEventDataStoreAdapterV2.GetScriptResultLog.
            /// </summary>
            public int TotalPasses { get; }
        }

        /// <summary>
        /// Read access to the diagnostics history. Both times are needed for a limit to apply.
        /// </summary>
        public interface IEventDataStoreAdapterV1
        {
            /// <summary>
            /// Each filter is an F# option whose None is null at run time, so a C# caller can pass
            /// either null or FSharpOption&lt;T&gt;.None.
            /// </summary>
            IEnumerable<TestRunResultLogV1> GetTestRunResultLog(long scriptId, FSharpOption<DateTime> fromTime, FSharpOption<DateTime> toTime, FSharpOption<int> limitResultsTo);
            IEnumerable<TestRunEventResultLogV1> GetTestRunEventResultLog(long testRunId, FSharpOption<DateTime> fromTime, FSharpOption<DateTime> toTime, FSharpOption<int> limitResultsTo);
        }
    }
}
