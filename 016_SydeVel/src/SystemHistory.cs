/*
 * Builds outbound JSON messages that report system history, meaning scan results and application
 * crash events, and wraps their collection in jobs for a job processor. getHardwareScansAsync and
 * getAppCrash each make a new job id and a delayed workflow. When the workflow runs, it asks
 * phobos for records from dateTime and turns them into a MetaData/MessageHeader/MessageDetails
 * envelope, which it passes to torritixSender. Scan data goes through nested converters (system
 * scan, then scan, then hardware or software scan, then hardware test), and mapOverallResult
 * normalizes result strings at each level. The empty builders produce the same envelopes with
 * every payload slot left at its default.
 */
using SydeVel.Workers;
using PhobosInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using JobProcessor;
using FSharp.Data.Runtime.BaseTypes;
using FSharp.Data;
using FSharp.Data.Runtime;
using FSharpx.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using datastore;
using static SydeVel.MessageTypeHelpers.Validated.Outgoing;

public static partial class SystemHistory
{
    /// <summary>
    /// Turns each ScanDetails into a record with parseSystemScan and puts the array into the
    /// SystemScans slot of a JsonMessage. It transforms that message and returns it inside an
    /// envelope whose header names SystemHistory/HardwareScansDetails. An empty systemScans gives
    /// an empty array, not a missing field.
    /// </summary>
    internal static IJsonDocument createHardwareScansMessage (FSharpFunc<ScanDetails, IJsonDocument> parseSystemScan, IEnumerable<ScanDetails> systemScans, Guid jobId, Unit unitVar)
    {
        // ToArray forces the lazy Select here, so parseSystemScan runs once per scan, in input
        // order, before the message is built. For example, three scans give three records, and any
        // exception from a converter surfaces at this point.
        IJsonDocument[] systemScansJson = Enumerable.Select(systemScans, parseSystemScan.Invoke).ToArray();

        // The metadata depends on neither the scans nor the job id, and all four message builders
        // here build the same record, so a change to it must be repeated in each.
        IJsonDocument metaData = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber",0), new Tuple<string, object>("Source","PLACEHOLDER"), new Tuple<string, object>("Target","PLACEHOLDER"), new Tuple<string, object>("Version","PLACEHOLDER"), new Tuple<string, object>("MessageType","New"), new Tuple<string, object>("AckRequired",null), new Tuple<string, object>("SessionSignature",Guid.Empty)}, "");

        // systemScansJson takes the place of DefaultJsonMessage.SystemScans, the slot
        // createEmptyHardwareScansMessage leaves at its default. Every other argument is the
        // default, so this one position carries the whole payload.
        var outBoundMessage = new JsonMessage(FSharpOption<Guid>.Some(jobId), DefaultJsonMessage.MessageID, DefaultJsonMessage.Command, DefaultJsonMessage.CorrelationID, DefaultJsonMessage.Message, DefaultJsonMessage.Duration, DefaultJsonMessage.Script, DefaultJsonMessage.Scripts, DefaultJsonMessage.DiagCategories, DefaultJsonMessage.TestsCompleted, DefaultJsonMessage.TestsRunning, DefaultJsonMessage.TestsQueued, DefaultJsonMessage.FullResultsLocation, DefaultJsonMessage.FilteredResultsLocation, DefaultJsonMessage.Devices, DefaultJsonMessage.Notifications, DefaultJsonMessage.StepInformation, DefaultJsonMessage.TestLog, systemScansJson, DefaultJsonMessage.SystemEvents, DefaultJsonMessage.SystemChanges, DefaultJsonMessage.NotificationId, DefaultJsonMessage.Result, DefaultJsonMessage.DateTime, DefaultJsonMessage.JobStatus, DefaultJsonMessage.Extension4, DefaultJsonMessage.BSODs);
        // The transformed result, not the JsonMessage itself, becomes the header's Message value
        // below, wrapped in Some.
        IJsonDocument transformedMessage = transformJsonMessage(outBoundMessage);

        // ErrorDetails, Status and Progress are set to null; only MessageID and Command tell this
        // message apart from the app crash message, which uses the Command AppCrashDetails.
        IJsonDocument messageHeader = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID","SystemHistory"), new Tuple<string, object>("Command","HardwareScansDetails"), new Tuple<string, object>("ErrorDetails",null), new Tuple<string, object>("Status",null), new Tuple<string, object>("Progress",null), new Tuple<string, object>("Message",FSharpOption<IJsonDocument>.Some(transformedMessage))}, "");
        // MessageDetails is always an empty array, so the whole payload travels inside the
        // header's Message field.
        IJsonDocument[] messageDetails = new IJsonDocument[]{};

        return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData",metaData), new Tuple<string, object>("MessageHeader",messageHeader), new Tuple<string, object>("MessageDetails",messageDetails)}, "");
    }
    /// <summary>
    /// Builds the same envelope and HardwareScansDetails header as createHardwareScansMessage, but
    /// every JsonMessage slot, SystemScans included, keeps its default; only the job id differs
    /// between calls.
    /// </summary>
    internal static IJsonDocument createEmptyHardwareScansMessage (Guid jobId, Unit unitVar)
    {
        IJsonDocument metaData = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber",0), new Tuple<string, object>("Source","PLACEHOLDER"), new Tuple<string, object>("Target","PLACEHOLDER"), new Tuple<string, object>("Version","PLACEHOLDER"), new Tuple<string, object>("MessageType","New"), new Tuple<string, object>("AckRequired",null), new Tuple<string, object>("SessionSignature",Guid.Empty)}, "");

        var outBoundMessage = new JsonMessage(FSharpOption<Guid>.Some(jobId), DefaultJsonMessage.MessageID, DefaultJsonMessage.Command, DefaultJsonMessage.CorrelationID, DefaultJsonMessage.Message, DefaultJsonMessage.Duration, DefaultJsonMessage.Script, DefaultJsonMessage.Scripts, DefaultJsonMessage.DiagCategories, DefaultJsonMessage.TestsCompleted, DefaultJsonMessage.TestsRunning, DefaultJsonMessage.TestsQueued, DefaultJsonMessage.FullResultsLocation, DefaultJsonMessage.FilteredResultsLocation, DefaultJsonMessage.Devices, DefaultJsonMessage.Notifications, DefaultJsonMessage.StepInformation, DefaultJsonMessage.TestLog, DefaultJsonMessage.SystemScans, DefaultJsonMessage.SystemEvents, DefaultJsonMessage.SystemChanges, DefaultJsonMessage.NotificationId, DefaultJsonMessage.Result, DefaultJsonMessage.DateTime, DefaultJsonMessage.JobStatus, DefaultJsonMessage.Extension4, DefaultJsonMessage.BSODs);
        IJsonDocument transformedMessage = transformJsonMessage(outBoundMessage);

        IJsonDocument messageHeader = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID","SystemHistory"), new Tuple<string, object>("Command","HardwareScansDetails"), new Tuple<string, object>("ErrorDetails",null), new Tuple<string, object>("Status",null), new Tuple<string, object>("Progress",null), new Tuple<string, object>("Message",FSharpOption<IJsonDocument>.Some(transformedMessage))}, "");
        IJsonDocument[] messageDetails = new IJsonDocument[]{};

        return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData",metaData), new Tuple<string, object>("MessageHeader",messageHeader), new Tuple<string, object>("MessageDetails",messageDetails)}, "");
    }
    /// <summary>
    /// Chooses by the union case Tag: 0 to 3 map to fixed strings, for example Tag 2 gives
    /// "Critical". Tag 4 leaves the switch through break, and any other tag also skips every case,
    /// so both end at "Healthy".
    /// </summary>
    internal static string mapScanStatus (ScanStatus status)
    {
        switch (status.Tag) {
            case 0:
                return "Test.Canceled";
            case 1:
                return "Test.Interrupted";
            case 2:
                return "Critical";
            case 3:
                return "Warning";
            case 4:
                break;
        }

        // Reached by Tag 4 and by any tag the switch does not list.
        return "Healthy";
    }
    /// <summary>
    /// Builds one record for a ScanDetails. The nested software and hardware scans are converted by
    /// the functions passed in, so the field layout of the inner records is decided by the caller,
    /// getHardwareScansAsync.
    /// </summary>
    internal static IJsonDocument parseScan (FSharpFunc<HardwareScanDetails, IJsonDocument> parseHardwareScan, FSharpFunc<SoftwareScanDetails, IJsonDocument> parseSoftwareScan, ScanDetails scriptHistory)
    {
        // Software scans are converted before hardware scans. Each list keeps its order, and an
        // empty list gives an empty array.
        IJsonDocument[] softwareScans = Enumerable.Select(scriptHistory.SoftwareScans, parseSoftwareScan.Invoke).ToArray();

        IJsonDocument[] hardwareScans = Enumerable.Select(scriptHistory.HardwareScans, parseHardwareScan.Invoke).ToArray();

        // In the format, "T" and "Z" are copied as literal characters, so EndTime is converted to
        // UTC first.
        string lastScanTime = scriptHistory.EndTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

        // An F# None option is null in C#, which is why the check below compares with null.
        FSharpOption<string> _temp = Scripts.Scripts.mapScriptNameToScriptKey(scriptHistory.ScriptName);

        string scriptId;
        // An unknown script name does not stop the record: a warning is logged and ScriptId is
        // sent as an empty string.
        if (_temp == null)
        {
            Logger.Log.Warn("ScriptId not found for {0}", scriptHistory.ScriptName);
            scriptId = "";
        }
        else
        {
            scriptId = _temp.Value;
        }

        string scriptName = scriptHistory.ScriptName;

        string scanType = scriptHistory.ScanType;

        // The raw engine result is normalized, for example "COMPLETED" becomes "Passed".
        string overallResult = mapOverallResult(scriptHistory.OverallResult);

        // ScanDateTimeFinished carries the UTC time formatted above, and ScriptId is empty when
        // the lookup failed.
        return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("ScriptName",scriptName), new Tuple<string, object>("ScanType",scanType), new Tuple<string, object>("OverallResult",overallResult), new Tuple<string, object>("ScanDateTimeFinished",lastScanTime), new Tuple<string, object>("ScriptId",scriptId), new Tuple<string, object>("SoftwareScans",softwareScans), new Tuple<string, object>("HardwareScans",hardwareScans)}, "");
    }
    /// <summary>
    /// The static string.Equals is an ordinal, case-sensitive comparison, so "pass" matches none of
    /// these branches and goes through the fallback unchanged. Two inputs map to "Passed" (PASS,
    /// COMPLETED) and two to "Test.Interrupted" (TEST NOT STARTED, TESTING IN PROGRESS). The same
    /// function maps scan, device, test and software results alike.
    /// </summary>
    internal static string mapOverallResult (string overallResult)
    {
        if (string.Equals(overallResult, "USER ABORTED"))
        {
            return "Test.Canceled";
        }
        else if (string.Equals(overallResult, "TEST NOT STARTED"))
        {
            return "Test.Interrupted";
        }
        else if (string.Equals(overallResult, "FAIL"))
        {
            return "Failure";
        }
        else if (string.Equals(overallResult, "PASS"))
        {
            return "Passed";
        }
        else if (string.Equals(overallResult, "COMPLETED"))
        {
            return "Passed";
        }
        else if (string.Equals(overallResult, "TESTING IN PROGRESS"))
        {
            return "Test.Interrupted";
        }
        else
        {
            // Unmatched values are logged as a warning and sent as the engine gave them, so a
            // record is sent and the message is not dropped.
            Logger.Log.Warn("Device \"OveralResult\" parsed with unknown type: {0}", overallResult);
            // A null input reaches here, because each comparison with null is false, and is sent
            // as an empty string.
            return overallResult ?? "";
        }
    }
    /// <summary>
    /// Sets up the converters and a new job id, then wraps a delayed workflow in a job. It returns
    /// a function that registers that job with a processor agent, so the registration step stays
    /// separate from building the job.
    /// </summary>
    public static FSharpFunc<AutoCancelAgent<JobProcessorInfo<object>>, SydeVel.Workers.Helpers.RegistrationResponse> 
        getHardwareScansAsync (FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, bool isInternalJob, DateTime dateTime)
    {
        // Only TestResult is normalized; ErrorCode is passed through as the test history holds it.
        FSharpFunc<TestHistory, IJsonDocument> parseHardwareTests = FSharpFunc<TestHistory, IJsonDocument>.FromConverter(testHistory =>
            JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("TestName",testHistory.TestName), new Tuple<string, object>("TestResult",mapOverallResult(testHistory.TestResult)), new Tuple<string, object>("ErrorCode",testHistory.ErrorCode)}, ""));

        // A device record nests its tests. The device result and each test result both go through
        // mapOverallResult.
        FSharpFunc<HardwareScanDetails, IJsonDocument> parseHardwareScan = FSharpFunc<HardwareScanDetails, IJsonDocument>.FromConverter(hardwareScan =>
            {
                IJsonDocument[] tests = Enumerable.Select(hardwareScan.Tests, parseHardwareTests.Invoke).ToArray();

                return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("Device",hardwareScan.DeviceName), new Tuple<string, object>("DeviceTestResult",mapOverallResult(hardwareScan.ScanResult)), new Tuple<string, object>("Tests",tests)}, "");
            });

        FSharpFunc<SoftwareScanDetails, IJsonDocument> parseSoftwareScan;

        // Software scan records use the keys TestName and Result, while hardware test records use
        // TestName and TestResult, so consumers see different field names for the two kinds.
        parseSoftwareScan = FSharpFunc<SoftwareScanDetails, IJsonDocument>.FromConverter(softwareScan =>
            JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("TestName",softwareScan.ScanName), new Tuple<string, object>("Result",mapOverallResult(softwareScan.ScanResult))}, ""));

        // Each ScanDetails yields a one-element Scans array holding the parseScan record, under a
        // DateTime and a Status of its own.
        FSharpFunc<ScanDetails, IJsonDocument> parseSystemScan = FSharpFunc<ScanDetails, IJsonDocument>.FromConverter(systemScan =>
            {
                IJsonDocument[] scans = new IJsonDocument[]{parseScan(parseHardwareScan, parseSoftwareScan, systemScan)};

                // The conversion and format are the same as in parseScan, so DateTime here and
                // ScanDateTimeFinished inside Scans hold the same text for a given scan.
                string scanTime = systemScan.EndTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

                // Status comes from the ScanStatus union, while OverallResult inside Scans comes
                // from the result string, so the two can disagree, for example "Warning" next to
                // "Passed".
                string status = mapScanStatus(systemScan.Status);

                return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("DateTime",scanTime), new Tuple<string, object>("Status",status), new Tuple<string, object>("Scans",scans)}, "");
            });

        Logger.Log.Debug("getHardwareScansAsync");

        // The id is made once per call and captured by both the workflow and the job, so the JobID
        // in the sent message matches the registered job.
        Guid jobId = Guid.NewGuid();

        // Delay means the body runs only when the async is started, not now, so phobos is queried
        // at run time with the dateTime captured here. An exception from GetSystemScans or from
        // the sender propagates out of the async.
        FSharpAsync<Unit> workerWorkflow =
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay
            (
                FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter
                (
                    unitVar =>
                        {
                            Logger.Log.Info("getHardwareScans async worker started");

                            // The result is enumerated once, inside createHardwareScansMessage's
                            // ToArray.
                            IEnumerable<ScanDetails> systemScans = phobos.GetSystemScans(dateTime, false);

                            // F# unit is null in C#, so null is passed for the Unit parameter. The
                            // message is sent before the workflow returns.
                            torritixSender.Invoke(createHardwareScansMessage(parseSystemScan, systemScans, jobId, null));

                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);
                        }
                )
            );

        // Each call gets its own CancellationTokenSource, and the job type marks this as the
        // hardware scans job rather than the app crash job.
        var job = new ZENRILINJob
        (
            jobId,
            null,
            new System.Threading.CancellationTokenSource(),
            isInternalJob,
            JobProcessor.JobType.SystemHistoryGetHardwareScans,
            workerWorkflow
        );

        // registerJob runs only when the returned function is applied to a processor. Every
        // application passes the same job object and id.
        return FSharpFunc<AutoCancelAgent<JobProcessorInfo<object>>, SydeVel.Workers.Helpers.RegistrationResponse>.FromConverter(jobProcessor => SydeVel.Workers.Helpers.registerJob(job, jobProcessor));
    }
    /// <summary>
    /// Keeps only alerts whose type is application_crash and sets a status from whether any remain.
    /// It places one status record in the SystemEvents slot, then wraps the message as
    /// SystemHistory/AppCrashDetails.
    /// </summary>
    internal static IJsonDocument createAppCrashMessage (IEnumerable<SystemInformationRecords.SystemAlert> systemAlerts, Guid jobId, Unit unitVar)
    {
        // Each crash becomes a title, detail and UTC time record in the same format as the scan
        // times.
        Func<AlertResultLog, IJsonDocument> createEventJson = appCrash =>
            {
                string eventTime = appCrash.timeTriggered().ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

                return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("EventTitle",appCrash.title()), new Tuple<string, object>("EventDetail",appCrash.message()), new Tuple<string, object>("DateTime",eventTime)}, "");
            };

        // Lowercasing first makes the match case-insensitive, so "Application_Crash" is kept. Any
        // other alert type is dropped.
        IEnumerable<AlertResultLog> crashesFiltered = Enumerable.Where(Enumerable.Select(systemAlerts, systemAlert => systemAlert.Alert), alert => string.Equals(alert.type().ToLowerInvariant(), "application_crash"));

        Tuple<string, IJsonDocument[]> _temp;

        // With no crashes the status is Healthy and the events are empty. Otherwise it is Warning
        // with one event per crash, for example 2 crashes among 5 alerts give Warning and 2
        // events.
        if (!crashesFiltered.Any())
        {
            _temp = new Tuple<string, IJsonDocument[]>("Healthy", new IJsonDocument[]{});
        }
        else
        {
            _temp = new Tuple<string, IJsonDocument[]>("Warning", Enumerable.Select(crashesFiltered, createEventJson).ToArray());
        }

        Tuple<string, IJsonDocument[]> _temp1 = _temp;

        string status = _temp1.Item1;

        IJsonDocument[] events = _temp1.Item2;

        // There is always exactly one status record, whatever the number of crashes; the crashes
        // themselves sit in its Events array.
        IJsonDocument[] alertJsons = new IJsonDocument[]{JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("Status",status), new Tuple<string, object>("Events",events)}, "")};

        IJsonDocument metaData = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber",0), new Tuple<string, object>("Source","PLACEHOLDER"), new Tuple<string, object>("Target","PLACEHOLDER"), new Tuple<string, object>("Version","PLACEHOLDER"), new Tuple<string, object>("MessageType","New"), new Tuple<string, object>("AckRequired",null), new Tuple<string, object>("SessionSignature",Guid.Empty)}, "");

        // alertJsons takes the place of DefaultJsonMessage.SystemEvents. The hardware scan message fills
        // the slot before it instead, so a swap between the two would send the data under a
        // different field.
        var outBoundMessage = new JsonMessage(FSharpOption<Guid>.Some(jobId), DefaultJsonMessage.MessageID, DefaultJsonMessage.Command, DefaultJsonMessage.CorrelationID, DefaultJsonMessage.Message, DefaultJsonMessage.Duration, DefaultJsonMessage.Script, DefaultJsonMessage.Scripts, DefaultJsonMessage.DiagCategories, DefaultJsonMessage.TestsCompleted, DefaultJsonMessage.TestsRunning, DefaultJsonMessage.TestsQueued, DefaultJsonMessage.FullResultsLocation, DefaultJsonMessage.FilteredResultsLocation, DefaultJsonMessage.Devices, DefaultJsonMessage.Notifications, DefaultJsonMessage.StepInformation, DefaultJsonMessage.TestLog, DefaultJsonMessage.SystemScans, alertJsons, DefaultJsonMessage.SystemChanges, DefaultJsonMessage.NotificationId, DefaultJsonMessage.Result, DefaultJsonMessage.DateTime, DefaultJsonMessage.JobStatus, DefaultJsonMessage.Extension4, DefaultJsonMessage.BSODs);
        IJsonDocument transformedMessage = transformJsonMessage(outBoundMessage);

        // Only Command sets this apart from the hardware scan header.
        IJsonDocument messageHeader = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID","SystemHistory"), new Tuple<string, object>("Command","AppCrashDetails"), new Tuple<string, object>("ErrorDetails",null), new Tuple<string, object>("Status",null), new Tuple<string, object>("Progress",null), new Tuple<string, object>("Message",FSharpOption<IJsonDocument>.Some(transformedMessage))}, "");
        IJsonDocument[] messageDetails = new IJsonDocument[]{};

        return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData",metaData), new Tuple<string, object>("MessageHeader",messageHeader), new Tuple<string, object>("MessageDetails",messageDetails)}, "");
    }
    /// <summary>
    /// Same envelope and AppCrashDetails header as createAppCrashMessage, with SystemEvents and
    /// every other slot at its default.
    /// </summary>
    internal static IJsonDocument createEmptyAppCrashMessage (Guid jobId, Unit unitVar)
    {
        IJsonDocument metaData = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber",0), new Tuple<string, object>("Source","PLACEHOLDER"), new Tuple<string, object>("Target","PLACEHOLDER"), new Tuple<string, object>("Version","PLACEHOLDER"), new Tuple<string, object>("MessageType","New"), new Tuple<string, object>("AckRequired",null), new Tuple<string, object>("SessionSignature",Guid.Empty)}, "");

        var outBoundMessage = new JsonMessage(FSharpOption<Guid>.Some(jobId), DefaultJsonMessage.MessageID, DefaultJsonMessage.Command, DefaultJsonMessage.CorrelationID, DefaultJsonMessage.Message, DefaultJsonMessage.Duration, DefaultJsonMessage.Script, DefaultJsonMessage.Scripts, DefaultJsonMessage.DiagCategories, DefaultJsonMessage.TestsCompleted, DefaultJsonMessage.TestsRunning, DefaultJsonMessage.TestsQueued, DefaultJsonMessage.FullResultsLocation, DefaultJsonMessage.FilteredResultsLocation, DefaultJsonMessage.Devices, DefaultJsonMessage.Notifications, DefaultJsonMessage.StepInformation, DefaultJsonMessage.TestLog, DefaultJsonMessage.SystemScans, DefaultJsonMessage.SystemEvents, DefaultJsonMessage.SystemChanges, DefaultJsonMessage.NotificationId, DefaultJsonMessage.Result, DefaultJsonMessage.DateTime, DefaultJsonMessage.JobStatus, DefaultJsonMessage.Extension4, DefaultJsonMessage.BSODs);
        IJsonDocument transformedMessage = transformJsonMessage(outBoundMessage);

        IJsonDocument messageHeader = JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID","SystemHistory"), new Tuple<string, object>("Command","AppCrashDetails"), new Tuple<string, object>("ErrorDetails",null), new Tuple<string, object>("Status",null), new Tuple<string, object>("Progress",null), new Tuple<string, object>("Message",FSharpOption<IJsonDocument>.Some(transformedMessage))}, "");
        IJsonDocument[] messageDetails = new IJsonDocument[]{};

        return JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData",metaData), new Tuple<string, object>("MessageHeader",messageHeader), new Tuple<string, object>("MessageDetails",messageDetails)}, "");
    }
    /// <summary>
    /// Follows the same steps as getHardwareScansAsync, but reads system events and builds the app
    /// crash message, with no converters of its own.
    /// </summary>
    public static FSharpFunc<AutoCancelAgent<JobProcessorInfo<object>>, SydeVel.Workers.Helpers.RegistrationResponse> 
        getAppCrash (FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, bool isInternalJob, DateTime dateTime)
    {
        Logger.Log.Debug("getAppCrash");

        Guid jobId = Guid.NewGuid();

        FSharpAsync<Unit> workerWorkflow =
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay
            (
                FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter
                (
                    unitVar =>
                        {
                            Logger.Log.Info("GetAppCrash async worker started");

                            // All alerts from dateTime are fetched here; narrowing them to crashes
                            // happens in createAppCrashMessage.
                            IEnumerable<SystemInformationRecords.SystemAlert> systemEvents = phobos.GetSystemEvents(dateTime);

                            torritixSender.Invoke(createAppCrashMessage(systemEvents, jobId, null));

                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);
                        }
                )
            );

        // Same construction as the hardware scans job, apart from the job type.
        var job = new ZENRILINJob
        (
            jobId,
            null,
            new System.Threading.CancellationTokenSource(),
            isInternalJob,
            JobProcessor.JobType.SystemHistoryGetAppCrash,
            workerWorkflow
        );

        // As above, the job is registered only when this function is applied to a processor.
        return FSharpFunc<AutoCancelAgent<JobProcessorInfo<object>>, SydeVel.Workers.Helpers.RegistrationResponse>.FromConverter(jobProcessor => SydeVel.Workers.Helpers.registerJob(job, jobProcessor));
    }
}
