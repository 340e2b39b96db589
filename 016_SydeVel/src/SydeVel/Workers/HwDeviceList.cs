/*
 * Turns device enumeration results into JSON messages and runs a hardware device list job that
 * sends them through a caller-supplied sender. createHwDeviceListAsync builds a deferred worker
 * and returns a function that registers it with a job processor. When the worker runs, enumeration
 * progress is posted to an agent, which turns each update into a progress message through
 * buildHwDeviceList_SysInfoProgress_Response. When enumeration ends, the worker sends a single
 * final message from buildHwDeviceList_Response. That message carries the device tree, which the
 * two transform methods build recursively. EnumerationState is a union of reply and control
 * messages with structural equality.
 */
namespace SydeVel.Workers
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;
    using System.Threading;
    using FSharp.Data;
    using FSharp.Data.Runtime;
    using FSharp.Data.Runtime.BaseTypes;
    using FSharpx.Control;
    using EnumerationObserverResults = Phobos.Reaver.EnumerationObserver.EnumerationObserverResults;

    public static partial class HwDeviceList
    {
        /// <summary>
        /// Converts one device property, and recursively all of its nested properties, into a JSON
        /// record with the fields Key, Name, Value and Properties.
        /// </summary>
        public static FSharp.Data.Runtime.BaseTypes.IJsonDocument transformFromProtobufDevPropToTorritixJsonDevProp(DeviceAndTestRecords.DeviceProperty property)
        {
            // Recursion goes depth first. Nested properties are not filtered on LocalizedName
            // here, unlike the top-level filter in the device transform, so every nested level is
            // kept.
            var properties = property.Properties.Select(prop => transformFromProtobufDevPropToTorritixJsonDevProp(prop)).Select(x => x.JsonValue).ToArray();

            // This sequence is lazy. It is enumerated only when the property has no nested
            // properties.
            var values = property.Values.Select(v => v.LocalizedString);

            // Value and Properties exclude each other. A property with two nested properties gives
            // Value [] and two Properties records. A leaf with values "a" and "b" gives Value
            // ["a","b"] and Properties [].
            return JsonRuntime.CreateRecord(new[]
                                            {
                                                new Tuple<string, object>("Key", property.Key),
                                                new Tuple<string, object>("Name", property.LocalizedName),
                                                new Tuple<string, object>("Value", properties.Length > 0 ? new string[0] : values.ToArray()),
                                                new Tuple<string, object>("Properties", properties)
                                            }, "");
        }

        /// <summary>
        /// Converts a device and, recursively, its whole child tree into a JSON record. Children
        /// end up under "Devices", so the output keeps the shape of the input tree.
        /// </summary>
        public static FSharp.Data.Runtime.BaseTypes.IJsonDocument transformFromProtobufDeviceToTorritixJsonDevice(DeviceAndTestRecords.Device device)
        {
            // Top-level properties with a null LocalizedName are dropped before they are
            // converted.
            var properties = device.Properties.Where(property => property.LocalizedName != null).Select(property => transformFromProtobufDevPropToTorritixJsonDevProp(property)).ToArray();
            // The PPID is looked up only when a capability name matches "OEMInfo" or "Battery"
            // exactly, using an ordinal, case-sensitive comparison. In every other case the field
            // is None.
            FSharpOption<string> PPID = device.Capabilities.Any(cap => string.Equals(cap.Name, "OEMInfo") || string.Equals(cap.Name, "Battery"))
                                            ? DeviceConcepts.getPpidFromDevice(device)
                                            : FSharpOption<string>.None;

            // Each child is converted with this same method, so the depth of the output equals the
            // depth of the input tree.
            var childDevices = device.Children.Select(child => transformFromProtobufDeviceToTorritixJsonDevice(child)).Select(x => x.JsonValue).ToArray();

            var capabilities = device.Capabilities.Select(cap => cap.Name).ToArray();

            // Model and manufacturer are always looked up, whatever the capabilities. Any absence
            // handling is done by DeviceConcepts.
            var modelNumber = DeviceConcepts.getModelFromDevice(device);
            var manufacturer = DeviceConcepts.getManufacturerFromDevice(device);

            // The Capabilities field holds only the capability names, in their original order.
            return JsonRuntime.CreateRecord(new[]
                                            {
                                                new Tuple<string, object>("Name", device.Name),
                                                new Tuple<string, object>("Type", device.DeviceType.Name),
                                                new Tuple<string, object>("Description", device.Description),
                                                new Tuple<string, object>("Capabilities", capabilities),
                                                new Tuple<string, object>("DeviceID", device.Guid),
                                                new Tuple<string, object>("Model", modelNumber),
                                                new Tuple<string, object>("Manufacturer", manufacturer),
                                                new Tuple<string, object>("PPID", PPID),
                                                new Tuple<string, object>("Properties", properties),
                                                new Tuple<string, object>("Devices", childDevices)
                                            }, "");
        }

        /// <summary>
        /// Builds an in-progress status envelope for the job. It holds a fixed metadata header, a
        /// payload message that carries only the job id and the localized text, and a progress
        /// record scaled from 0 to 100.
        /// </summary>
        public static FSharp.Data.Runtime.BaseTypes.IJsonDocument buildHwDeviceList_SysInfoProgress_Response(string localizedMessage, Guid jobId, uint percentComplete)
        {
            // Sequence number, source, target and version are fixed values here. The session
            // signature is Guid.Empty.
            var messageHeader = JsonRuntime.CreateRecord(new[]
                                                         {
                                                             new Tuple<string, object>("SequenceNumber", 0),
                                                             new Tuple<string, object>("Source", "PLACEHOLDER"),
                                                             new Tuple<string, object>("Target", "PLACEHOLDER"),
                                                             new Tuple<string, object>("Version", "PLACEHOLDER"),
                                                             new Tuple<string, object>("MessageType", "New"),
                                                             new Tuple<string, object>("AckRequired", null),
                                                             new Tuple<string, object>("SessionSignature", Guid.Empty)
                                                         }, "");

            // Every field except JobID and the message text is taken from DefaultJsonMessage.
            // Argument order must match the JsonMessage constructor, so the position of each
            // argument matters when fields are added.
            var payload = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(
                    new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
                          new FSharpOption<Guid>(jobId),
                                            MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID,
                                                               new FSharpOption<string>(localizedMessage),
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Duration,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs
                        ));

            // CurrValue is the caller's percentage cast to int. The only caller in this code
            // passes values below 100, so MaxValue 100 means the job is not yet finished.
            var progress = JsonRuntime.CreateRecord(new[]
                                                    {
                                                        new Tuple<string, object>("MaxValue", 100),
                                                        new Tuple<string, object>("CurrValue", (int)percentComplete)
                                                    }, "");

            // MessageID and Command are the same ones the final response uses. A receiver tells
            // progress from completion by the Progress values and the payload contents.
            var statusMessage =
                JsonRuntime.CreateRecord(new[]
                                         {
                                             new Tuple<string, object>("MessageID", "HwDeviceList"),
                                             new Tuple<string, object>("Command", "GetSysInfoStatus"),
                                             new Tuple<string, object>("ErrorDetails", null),
                                             new Tuple<string, object>("Status", null),
                                             new Tuple<string, object>("Progress", FSharpOption<IJsonDocument>.Some(progress)),
                                             new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(payload))
                                         }, "");
            // MessageDetails is always sent as an empty array.
            IJsonDocument[] messageDetails = { };

            // The "MetaData" key holds the header record built above, and the "MessageHeader" key
            // holds the status record.
            return JsonRuntime.CreateRecord(new[]
                                            {
                                                new Tuple<string, object>("MetaData", messageHeader),
                                                new Tuple<string, object>("MessageHeader", statusMessage),
                                                new Tuple<string, object>("MessageDetails", messageDetails)
                                            }, "");
        }

        /// <summary>
        /// Builds the final envelope once enumeration is complete. It uses the same layout as the
        /// progress message, but the payload also carries duration, the full and filtered XML file
        /// paths and the device tree, and progress is fixed at 100 of 100.
        /// </summary>
        public static FSharp.Data.Runtime.BaseTypes.IJsonDocument buildHwDeviceList_Response(SystemInformationRecords.FullSysInfo sysInfo, string localizedMessage, Guid jobId, int duration, string fullXmlFile, string filteredXmlFile)
        {
            FSharp.Data.Runtime.BaseTypes.IJsonDocument[] deviceTree;
            // A null DeviceTree, which is how an absent F# option is represented, leaves the
            // device list empty instead of failing. So the Devices array holds either one root
            // device or none.
            if (sysInfo.DeviceTree != null)
            {
                var rootDevice = sysInfo.DeviceTree.Value;
                deviceTree = new[] { transformFromProtobufDeviceToTorritixJsonDevice(rootDevice) };
            }
            else
            {
                // An empty tree is logged but still sent as a normal completed response, not as an
                // error message.
                Logger.Log.Error("System information returned no root device.");
                deviceTree = new FSharp.Data.Runtime.BaseTypes.IJsonDocument[] { };
            }

            var messageHeader =
                JsonRuntime.CreateRecord(new[]
                                         {
                                             new Tuple<string, object>("SequenceNumber", 0),
                                             new Tuple<string, object>("Source", "PLACEHOLDER"),
                                             new Tuple<string, object>("Target", "PLACEHOLDER"),
                                             new Tuple<string, object>("Version", "PLACEHOLDER"),
                                             new Tuple<string, object>("MessageType", "New"),
                                             new Tuple<string, object>("AckRequired", null),
                                             new Tuple<string, object>("SessionSignature", Guid.Empty)
                                         }, "");

            // Compared with the progress payload, this payload fills in Duration,
            // FullResultsLocation, FilteredResultsLocation and Devices from the arguments. Both
            // file paths are wrapped in Some even if they are null or empty.
            var payload = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(
                    new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
                          new FSharpOption<Guid>(jobId),
                                                                MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID,
                                                               new FSharpOption<string>(localizedMessage),
                                                               new FSharpOption<int>(duration),
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued,
                                                                  new FSharpOption<string>(fullXmlFile),
                                                                  new FSharpOption<string>(filteredXmlFile),
                                                                  deviceTree,
                                                               MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4,
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs
                        ));

            // Progress is hard-coded to complete. The progress loop never sends 100 itself, so
            // this message is the one that marks the end of the job.
            var progress = JsonRuntime.CreateRecord(new[]
                                                    {
                                                        new Tuple<string, object>("MaxValue", 100),
                                                        new Tuple<string, object>("CurrValue", 100)
                                                    }, "");

            // Status and ErrorDetails stay null even when the device tree is missing.
            var statusMessage =
                JsonRuntime.CreateRecord(new[]
                                         {
                                             new Tuple<string, object>("MessageID", "HwDeviceList"),
                                             new Tuple<string, object>("Command", "GetSysInfoStatus"),
                                             new Tuple<string, object>("ErrorDetails", null),
                                             new Tuple<string, object>("Status", null),
                                             new Tuple<string, object>("Progress", new FSharpOption<IJsonDocument>(progress)),
                                             new Tuple<string, object>("Message", new FSharpOption<IJsonDocument>(payload))
                                         }, "");

            IJsonDocument[] messageDetails = { };

            // The same envelope shape as the progress message, so a receiver can parse both
            // messages the same way.
            return JsonRuntime.CreateRecord(new[]
                                            {
                                                new Tuple<string, object>("MetaData", messageHeader),
                                                new Tuple<string, object>("MessageHeader", statusMessage),
                                                new Tuple<string, object>("MessageDetails", messageDetails)
                                            }, "");
        }

        /// <summary>
        /// The body of the progress agent. It waits for an enumeration update, sends a progress
        /// message if the job is below 100%, then waits for the next update. The loop has no exit
        /// of its own, so T is never produced. It stops only when the agent's cancellation ends the
        /// pending receive.
        /// </summary>
        internal static FSharpAsync<T> receiveEnumerationProgress<T>(FSharpFunc<FSharp.Data.Runtime.BaseTypes.IJsonDocument, Microsoft.FSharp.Core.Unit> torritixSender, Guid jobId, string localizedMessageProgress, FSharpMailboxProcessor<EnumerationObserverResults> inbox)
        {
            // Delay means nothing runs until the agent starts the computation. Receive with None
            // waits with no timeout.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<T>>.FromConverter(unitVar =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(FSharpOption<int>.None), FSharpFunc<EnumerationObserverResults, FSharpAsync<T>>.FromConverter(results =>
                {
                    // Item1 is used as the total and Item2 as the number done.
                    uint denominator = results.Item.Item1;
                    uint numerator = results.Item.Item2;

                    // A zero total gives 0% instead of dividing by zero. Otherwise the result is
                    // truncated, so 3 of 8 gives 37.5, which becomes 37. If the count done exceeds
                    // the total, the result is above 100, for example 9 of 8 gives 112.
                    uint percComplete = denominator == 0 ? 0 : (uint)((double)numerator / (double)denominator * 100);

                    FSharpAsync<Microsoft.FSharp.Core.Unit> progressStep;
                    // Updates at 100% or more send nothing, so the final response is the only
                    // message that reports 100. A 0% update, including one with a zero total, is
                    // still sent.
                    if (percComplete < 100)
                    {
                        torritixSender.Invoke(buildHwDeviceList_SysInfoProgress_Response(localizedMessageProgress, jobId, percComplete));
                        progressStep = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else
                    {
                        progressStep = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }

                    // The recursive call is wrapped in Delay, so the next receive is built only
                    // after this step has run.
                    FSharpAsync<T> nextReceive = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<T>>.FromConverter(nextUnitVar =>
                        receiveEnumerationProgress<T>(torritixSender, jobId, localizedMessageProgress, inbox)));
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Combine(progressStep, nextReceive);
                }))));
        }

        /// <summary>
        /// Starts the progress agent with the receive loop above. The caller owns the returned
        /// agent and ends the loop by disposing it.
        /// </summary>
        public static AutoCancelAgent<EnumerationObserverResults> enumerationMBP(FSharpFunc<FSharp.Data.Runtime.BaseTypes.IJsonDocument, Microsoft.FSharp.Core.Unit> torritixSender, Guid jobId, string localizedMessageProgress)
        {
            return AutoCancelAgent<EnumerationObserverResults>.Start(FSharpFunc<FSharpMailboxProcessor<EnumerationObserverResults>, FSharpAsync<Microsoft.FSharp.Core.Unit>>.FromConverter(inbox =>
                receiveEnumerationProgress<Microsoft.FSharp.Core.Unit>(torritixSender, jobId, localizedMessageProgress, inbox)));
        }

        /// <summary>
        /// Returns the localized text of a lookup result. It returns "" when the entry is None or
        /// when localizedTextOf yields None, so callers never get null from an absent entry.
        /// </summary>
        internal static string localizedStringOrEmpty(FSharpOption<PhobosInterface.LocalizationRecord> entry)
        {
            return OptionModule.DefaultValue("", OptionModule.Bind(FSharpFunc<PhobosInterface.LocalizationRecord, FSharpOption<string>>.FromConverter(localizedTextOf), entry));
        }

        /// <summary>
        /// Prepares a hardware device list job without starting it. The returned function registers
        /// the job with whatever job processor it is given, and the worker runs only when that
        /// processor starts it.
        /// </summary>
        public static FSharpFunc<AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>, Helpers.RegistrationResponse> createHwDeviceListAsync(FSharpFunc<FSharp.Data.Runtime.BaseTypes.IJsonDocument, Microsoft.FSharp.Core.Unit> torritixSender, PhobosInterface.IPhobos phobos, bool isInternalJob, PhobosInterface.PhobosEnumerationType enumType, FSharpOption<string> sessionContext, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Microsoft.FSharp.Core.Unit> telemetrySend, AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
        {
            Logger.Log.Debug("createHwDeviceListAsync");
            // The job id is fixed when this method runs. The job record, every progress message
            // and the final response all share it, which lets a receiver match them up.
            Guid jobId = Guid.NewGuid();

            // Delay keeps this body from running here. The logging, the localization lookups and
            // the enumeration all happen only when the job is executed.
            FSharpAsync<Microsoft.FSharp.Core.Unit> worker = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<Microsoft.FSharp.Core.Unit>>.FromConverter(unitVar =>
            {
                Logger.Log.Info("HwDeviceList async worker started");
                // The progress text is resolved before the agent is created, because the agent
                // captures it once for every progress message.
                FSharpOption<PhobosInterface.LocalizationRecord> progressEntry = Helpers.queryLocalizedString(phobos, "LocalizedString.enumeration.progress");
                string localizedMessageProgress = localizedStringOrEmpty(progressEntry);

                // Using disposes the progress agent after the inner computation finishes, whether
                // it completes or fails. Disposal cancels the agent's otherwise endless receive
                // loop. Any late progress posts are not turned into messages after that.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using(enumerationMBP(torritixSender, jobId, localizedMessageProgress), FSharpFunc<AutoCancelAgent<EnumerationObserverResults>, FSharpAsync<Microsoft.FSharp.Core.Unit>>.FromConverter(progressAgent =>
                {
                    FSharpOption<PhobosInterface.LocalizationRecord> completedEntry = Helpers.queryLocalizedString(phobos, "LocalizedString.enumeration.completed");
                    string localizedMessageCompleted = localizedStringOrEmpty(completedEntry);

                    // The enumeration helper reports progress through this callback. The callback
                    // only posts to the agent, so sending progress messages happens on the agent
                    // and does not block enumeration.
                    FSharpAsync<Helpers.SystemEnumerationResults> enumeration = Helpers.systemEnumerationHelper(phobos, enumType, sessionContext, telemetrySend, enumTTL, FSharpFunc<EnumerationObserverResults, Microsoft.FSharp.Core.Unit>.FromConverter(progressResults =>
                    {
                        progressAgent.Post(progressResults);
                        // The callback returns unit, which is represented as null.
                        return null;
                    }));

                    // The final response is sent only after the enumeration async completes. If it
                    // throws, no final message is sent and the failure propagates out of the
                    // worker.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(enumeration, FSharpFunc<Helpers.SystemEnumerationResults, FSharpAsync<Microsoft.FSharp.Core.Unit>>.FromConverter(enumerationResults =>
                    {
                        Logger.Log.Info("Enumeration request complete");
                        // The completed text, duration and both XML paths all come from the
                        // enumeration results and the lookups made before enumeration started.
                        torritixSender.Invoke(buildHwDeviceList_Response(enumerationResults.SysInfo, localizedMessageCompleted, jobId, enumerationResults.Duration, enumerationResults.FullXmlFile, enumerationResults.FilteredXmlFile));
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Microsoft.FSharp.Core.Unit>(null);
                    }));
                }));
            }));

            // The token source is handed to the job record. Cancelling it is the job processor's
            // concern and is not handled in this method.
            var cancellation = new CancellationTokenSource();
            var job = new JobProcessor.ZENRILINJob(jobId, null, cancellation, isInternalJob, JobProcessor.JobType.HwDeviceList, worker);

            // Registration is deferred to the caller. Invoking the function more than once would
            // register the same job object, with the same id, more than once.
            return FSharpFunc<AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>, Helpers.RegistrationResponse>.FromConverter(jobProcessor => Helpers.registerJob(job, jobProcessor));
        }

        /// <summary>
        /// A three-case union: EnumerationFinished (tag 0), GetEnumerationState (tag 1), which
        /// carries a reply channel expecting a bool, and TerminateMBP (tag 2). The two cases
        /// without data are shared singletons, and equality compares the tag first and then the
        /// reply channel.
        /// </summary>
        [Serializable]
        public abstract class EnumerationState : IEquatable<EnumerationState>, IStructuralEquatable
        {
            /// <summary>
            /// Single shared instances for the cases without data. The static properties below
            /// return these, so every EnumerationFinished value and every TerminateMBP value is the
            /// same object.
            /// </summary>
            internal static readonly EnumerationState _unique_EnumerationFinished = new EnumerationState._EnumerationFinished();

            internal static readonly EnumerationState _unique_TerminateMBP = new EnumerationState._TerminateMBP();

            internal EnumerationState()
            {
            }

            /// <summary>
            /// Formats with the F# "%+A" printer, which renders the case name and its field.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<EnumerationState, string>, Unit, string, string, EnumerationState>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hashes by case. TerminateMBP gives 2 and EnumerationFinished gives 0.
            /// GetEnumerationState mixes the comparer's hash of its reply channel: -1640531527 +
            /// hash + ((1 &lt;&lt; 6) + (1 &gt;&gt; 2)), which is -1640531527 + hash + 64.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is EnumerationState.GetEnumerationState)
                    {
                        EnumerationState.GetEnumerationState getEnumerationState = (EnumerationState.GetEnumerationState)this;
                        num = 1;
                        return -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, getEnumerationState.item) + ((num << 6) + (num >> 2));
                    }

                    if (this is EnumerationState._TerminateMBP)
                    {
                        return 2;
                    }

                    if (this is EnumerationState.GetEnumerationState)
                    {
                        return 1;
                    }

                    return 0;
                }

                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer so that it agrees with the structural Equals.
            /// </summary>
            public override sealed int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality through a supplied comparer. A value that is not an
            /// EnumerationState is unequal, different tags are unequal, and two GetEnumerationState
            /// values are compared by their reply channels through the comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (!(obj is EnumerationState enumerationState))
                    {
                        return false;
                    }

                    // The case is mapped to the same tag numbers as the Tag property, so comparing
                    // the numbers compares the cases.
                    int num;
                    if (this is EnumerationState._TerminateMBP)
                    {
                        num = 2;
                    }
                    else if (this is EnumerationState.GetEnumerationState)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 0;
                    }

                    int num2;
                    if (enumerationState is EnumerationState._TerminateMBP)
                    {
                        num2 = 2;
                    }
                    else if (enumerationState is EnumerationState.GetEnumerationState)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }

                    if (num != num2)
                    {
                        return false;
                    }

                    // After the tag check, only GetEnumerationState has data to compare. The two
                    // cases without data are equal as soon as their tags match.
                    if (this is EnumerationState.GetEnumerationState getEnumerationState)
                    {
                        EnumerationState.GetEnumerationState getEnumerationState2 = (EnumerationState.GetEnumerationState)enumerationState;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, getEnumerationState.item, getEnumerationState2.item);
                    }

                    return true;
                }

                return obj == null;
            }

            /// <summary>
            /// The typed overload: a null argument is unequal, and reply channels are compared with
            /// F#'s ER equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(EnumerationState obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        if (this is EnumerationState._TerminateMBP)
                        {
                            num = 2;
                        }
                        else if (this is EnumerationState.GetEnumerationState)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }

                        int num2;
                        if (obj is EnumerationState._TerminateMBP)
                        {
                            num2 = 2;
                        }
                        else if (obj is EnumerationState.GetEnumerationState)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }

                        if (num != num2)
                        {
                            return false;
                        }

                        if (this is EnumerationState.GetEnumerationState getEnumerationState)
                        {
                            EnumerationState.GetEnumerationState getEnumerationState2 = (EnumerationState.GetEnumerationState)obj;
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(getEnumerationState.item, getEnumerationState2.item);
                        }

                        return true;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// Non-union arguments, including null, give false. Everything else goes to the typed
            /// overload.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                if (obj is EnumerationState enumerationState)
                {
                    return this.Equals(enumerationState);
                }

                return false;
            }

            /// <summary>
            /// Returns the shared singleton, so no new instance is created per use.
            /// </summary>
            public static EnumerationState EnumerationFinished
            {
                get
                {
                    return EnumerationState._unique_EnumerationFinished;
                }
            }

            public bool IsEnumerationFinished
            {
                get
                {
                    return this is EnumerationState._EnumerationFinished;
                }
            }

            /// <summary>
            /// The only way to create the data-carrying case from outside, since its constructor is
            /// internal.
            /// </summary>
            public static EnumerationState NewGetEnumerationState(FSharpAsyncReplyChannel<bool> item)
            {
                return new EnumerationState.GetEnumerationState(item);
            }

            public bool IsGetEnumerationState
            {
                get
                {
                    return this is EnumerationState.GetEnumerationState;
                }
            }

            public static EnumerationState TerminateMBP
            {
                get
                {
                    return EnumerationState._unique_TerminateMBP;
                }
            }

            public bool IsTerminateMBP
            {
                get
                {
                    return this is EnumerationState._TerminateMBP;
                }
            }

            /// <summary>
            /// The numeric case index: 0 for EnumerationFinished, 1 for GetEnumerationState and 2
            /// for TerminateMBP. Equality and hashing rely on the same numbering.
            /// </summary>
            public int Tag
            {
                get
                {
                    int tag;
                    if (this is EnumerationState._TerminateMBP)
                    {
                        tag = 2;
                    }
                    else if (this is EnumerationState.GetEnumerationState)
                    {
                        tag = 1;
                    }
                    else
                    {
                        tag = 0;
                    }

                    return tag;
                }
            }

            [Serializable]
            internal class _EnumerationFinished : EnumerationState
            {
                internal _EnumerationFinished()
                {
                }
            }

            /// <summary>
            /// The case that carries a reply channel. The sender supplies the channel, and a bool
            /// is sent back through it.
            /// </summary>
            [Serializable]
            public class GetEnumerationState : EnumerationState
            {
                /// <summary>
                /// The reply channel, set once in the constructor and exposed read-only through
                /// Item.
                /// </summary>
                internal readonly FSharpAsyncReplyChannel<bool> item;

                internal GetEnumerationState(FSharpAsyncReplyChannel<bool> item)
                {
                    this.item = item;
                }

                public FSharpAsyncReplyChannel<bool> Item
                {
                    get
                    {
                        return this.item;
                    }
                }
            }

            [Serializable]
            internal class _TerminateMBP : EnumerationState
            {
                internal _TerminateMBP()
                {
                }
            }
        }
    }

}
