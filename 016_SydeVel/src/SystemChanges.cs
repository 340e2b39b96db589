/*
 * Collects the system changes a phobos source reports between a start time and the moment the job
 * runs, and turns them into one JSON response that goes out through a caller-supplied sender.
 * createSystemChangesAsync builds a delayed async body, wraps it in a job, and returns a function
 * that registers that job with a job processor, so nothing is queried until the processor starts
 * the body. Inside the body, the per-item builders in this class turn each hardware,
 * startup-program, service and software change into a record. buildSystemChanges_Response then
 * wraps those records in the MetaData/MessageHeader/MessageDetails envelope. The job id made at
 * creation is captured by the body, so the job and its response message carry the same id.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using System.Threading;
using FSharpx.Control;
using FSharp.Data.Runtime;
using JobProcessor;
using PhobosInterface;
using static SystemInformationRecords;
using ValidatedOutgoing = SydeVel.MessageTypeHelpers.Validated.Outgoing;
using IJsonDocument = FSharp.Data.Runtime.BaseTypes.IJsonDocument;

public static partial class SystemChanges {
    /// <summary>
    /// Builds the full response envelope from three parts: fixed MetaData, a MessageHeader carrying
    /// progress and the message body, and an empty MessageDetails array. The caller supplies only
    /// the job id, the localized text and the change records; every other field is constant or a
    /// default.
    /// </summary>
    public static IJsonDocument buildSystemChanges_Response(Guid jobId, string localizedMessage, IJsonDocument[] systemChanges) {
        // A null FSharpOption is F# None, so AckRequired is written as absent rather than as true
        // or false.
        FSharpOption<bool> ackRequired = null;
        var MetaData = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("SequenceNumber", 0),
            new Tuple<string, object>("Source", "PLACEHOLDER"),
            new Tuple<string, object>("Target", "PLACEHOLDER"),
            new Tuple<string, object>("Version", "PLACEHOLDER"),
            new Tuple<string, object>("MessageType", "New"),
            new Tuple<string, object>("AckRequired", ackRequired),
            new Tuple<string, object>("SessionSignature", Guid.Empty)
        }, "");

        // The JsonMessage constructor takes its arguments by position. Only three slots differ
        // from DefaultJsonMessage: the job id (first), the localized message (fifth) and the
        // change records in the SystemChanges slot. Moving an argument would put a value into the
        // wrong field.
        var Message = ValidatedOutgoing.transformJsonMessage(new ValidatedOutgoing.JsonMessage(
            FSharpOption<Guid>.Some(jobId),
            ValidatedOutgoing.DefaultJsonMessage.MessageID,
            ValidatedOutgoing.DefaultJsonMessage.Command,
            ValidatedOutgoing.DefaultJsonMessage.CorrelationID,
            FSharpOption<string>.Some(localizedMessage),
            ValidatedOutgoing.DefaultJsonMessage.Duration,
            ValidatedOutgoing.DefaultJsonMessage.Script,
            ValidatedOutgoing.DefaultJsonMessage.Scripts,
            ValidatedOutgoing.DefaultJsonMessage.DiagCategories,
            ValidatedOutgoing.DefaultJsonMessage.TestsCompleted,
            ValidatedOutgoing.DefaultJsonMessage.TestsRunning,
            ValidatedOutgoing.DefaultJsonMessage.TestsQueued,
            ValidatedOutgoing.DefaultJsonMessage.FullResultsLocation,
            ValidatedOutgoing.DefaultJsonMessage.FilteredResultsLocation,
            ValidatedOutgoing.DefaultJsonMessage.Devices,
            ValidatedOutgoing.DefaultJsonMessage.Notifications,
            ValidatedOutgoing.DefaultJsonMessage.StepInformation,
            ValidatedOutgoing.DefaultJsonMessage.TestLog,
            ValidatedOutgoing.DefaultJsonMessage.SystemScans,
            ValidatedOutgoing.DefaultJsonMessage.SystemEvents,
            systemChanges,
            ValidatedOutgoing.DefaultJsonMessage.NotificationId,
            ValidatedOutgoing.DefaultJsonMessage.Result,
            ValidatedOutgoing.DefaultJsonMessage.DateTime,
            ValidatedOutgoing.DefaultJsonMessage.JobStatus,
            ValidatedOutgoing.DefaultJsonMessage.Extension4,
            ValidatedOutgoing.DefaultJsonMessage.BSODs));

        // MaxValue and CurrValue are both 100, so the response always reports progress as complete
        // (100 of 100).
        var Progress = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("MaxValue", 100),
            new Tuple<string, object>("CurrValue", 100)
        }, "");

        // Both options are None, so the header carries no error details and no status value.
        FSharpOption<IJsonDocument> errorDetails = null;
        FSharpOption<bool> status = null;
        var MessageHeader = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("MessageID", "SystemHistory"),
            new Tuple<string, object>("Command", "SystemChangesDetails"),
            new Tuple<string, object>("ErrorDetails", errorDetails),
            new Tuple<string, object>("Status", status),
            new Tuple<string, object>("Progress", FSharpOption<IJsonDocument>.Some(Progress)),
            new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(Message))
        }, "");
        // The envelope needs a MessageDetails field, but this response places all of its data in
        // MessageHeader.Message, so the array is empty.
        var MessageDetails = new IJsonDocument[0];

        return JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("MetaData", MetaData),
            new Tuple<string, object>("MessageHeader", MessageHeader),
            new Tuple<string, object>("MessageDetails", MessageDetails)
        }, "");
    }

    /// <summary>
    /// Returns None when prop.Values is empty. Otherwise it returns Some record built from the
    /// first value only. For values [a, b], Value is a.LocalizedString and b is ignored, while Key
    /// and Name always come from the property itself.
    /// </summary>
    public static FSharpOption<IJsonDocument> buildProperty4(DeviceAndTestRecords.DeviceProperty prop) {
        return Microsoft.FSharp.Core.OptionModule.Map(
            FSharpFunc<DeviceAndTestRecords.Value, IJsonDocument>.FromConverter(onlyOne => JsonRuntime.CreateRecord(new[] {
                new Tuple<string, object>("Key", prop.Key),
                new Tuple<string, object>("Name", prop.LocalizedName),
                new Tuple<string, object>("Value", onlyOne.LocalizedString)
            }, "")),
            Microsoft.FSharp.Collections.SeqModule.TryHead<DeviceAndTestRecords.Value>(prop.Values));
    }
    
    /// <summary>
    /// Flattens one DeviceChange into a hardware record. The Devices field is always an empty
    /// array, so no child devices are nested. Manufacturer and model come from the DeviceConcepts
    /// helpers rather than from fields on the device.
    /// </summary>
    public static IJsonDocument buildHardwareDeviceFromPB(DeviceChange hw)
    {
        var capabilities = hw.Device.Capabilities;
        // Only the capability names are kept, so Capabilities becomes a plain string array.
        var capString = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceAndTestRecords.DeviceCapability, string>.FromConverter(c => c.Name), capabilities).ToArray();
        var manufacturer = SydeVel.DeviceConcepts.getManufacturerFromDevice(hw.Device);
        var model = SydeVel.DeviceConcepts.getModelFromDevice(hw.Device);
        // Each property is turned into a record by buildProperty3. ToArray forces the lazy map
        // here, so the records exist before the JSON is built.
        var properties = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceAndTestRecords.DeviceProperty, IJsonDocument>.FromConverter(v => buildProperty3(v)), hw.Device.Properties).ToArray();
        // T and Z are literal characters in this custom format, so the value is written exactly as
        // DiffDateTime holds it. No time-zone conversion is applied.
        var dateTimeString = hw.DiffDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");

        var newObj = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("DateTime", dateTimeString),
            new Tuple<string, object>("Name", hw.Device.Name),
            new Tuple<string, object>("Type", hw.Device.DeviceType.Name),
            new Tuple<string, object>("Description", hw.Device.Description),
            new Tuple<string, object>("Capabilities", capString),
            new Tuple<string, object>("DeviceID", hw.Device.Guid),
            new Tuple<string, object>("Manufacturer", manufacturer),
            new Tuple<string, object>("Model", model),
            new Tuple<string, object>("Properties", properties),
            new Tuple<string, object>("Devices", new IJsonDocument[0])
        }, "");
        return newObj;
    }

    /// <summary>
    /// Copies the program name, status and change time into a three-field record. Added and removed
    /// startup programs share this shape, so the record alone does not show which list an entry
    /// came from.
    /// </summary>
    public static IJsonDocument buildStartupProgramChange(StartupChange startupChange) {
        var programName = startupChange.ProgramName;
        var programStatus = startupChange.ProgramStatus;
        var dateTimeString = startupChange.DiffDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");

        var newObj = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("ProgramName", programName),
            new Tuple<string, object>("ProgramStatus", programStatus),
            new Tuple<string, object>("DateTime", dateTimeString)
        }, "");

        return newObj;
    }

    /// <summary>
    /// Description is an option. null is F# None, and in that case the record gets an empty string
    /// instead of omitting the field. Both branches produce the same three fields.
    /// </summary>
    public static IJsonDocument buildServiceChange(ServiceChange service) {
        if (service.Description == null) {
            var serviceName = service.ServiceName;
            var dateTimeString = service.DiffDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");

            return JsonRuntime.CreateRecord(new[] {
                new Tuple<string, object>("ServiceName", serviceName),
                new Tuple<string, object>("Description", ""),
                new Tuple<string, object>("DateTime", dateTimeString)
            }, "");
        }
        else {
            var serviceName = service.ServiceName;
            // Reached only when Description is Some, so reading Value cannot meet None here.
            var serviceDescription = service.Description.Value;
            var dateTimeString = service.DiffDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");

            return JsonRuntime.CreateRecord(new[] {
                new Tuple<string, object>("ServiceName", serviceName),
                new Tuple<string, object>("Description", serviceDescription),
                new Tuple<string, object>("DateTime", dateTimeString)
            }, "");
        }
    } 

    /// <summary>
    /// Builds a software program record from an added or removed DeviceChange. Properties go
    /// through buildProperty2, which keeps the same shape as the changed-program records built from
    /// a DeviceDiff.
    /// </summary>
    public static IJsonDocument buildSoftwareChangeProgramFromDeviceChange(DeviceChange sw) {
        var properties = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceAndTestRecords.DeviceProperty, IJsonDocument>.FromConverter(p => buildProperty2(p)), sw.Device.Properties).ToArray();
        var dateTimeString = "";
        // If formatting throws, DateTime falls back to an empty string, so one bad timestamp does
        // not stop the whole record from being built.
        try {
            dateTimeString = sw.DiffDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
        catch (Exception ex) {
            dateTimeString = String.Empty;
        }
        var name = sw.Device.Name;
        // OfObj turns a null name into None and DefaultValue turns that into "", so ProgramName is
        // never null in the JSON.
        var programName = Microsoft.FSharp.Core.OptionModule.DefaultValue("", Microsoft.FSharp.Core.OptionModule.OfObj(name));
        
        var newObj = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("ProgramName", programName),
            new Tuple<string, object>("DateTime", dateTimeString),
            new Tuple<string, object>("Properties", properties)
        }, "");

        return newObj;
    }

    /// <summary>
    /// Same record shape as the DeviceChange version, but only the NewDevice side of the diff is
    /// read. The changed program is reported with its post-change properties and time, and the old
    /// device state does not appear.
    /// </summary>
    public static IJsonDocument buildSoftwareChangeProgramFromDeviceDiff(DeviceDiff sw) { 
        var properties = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceAndTestRecords.DeviceProperty, IJsonDocument>.FromConverter(p => buildProperty2(p)), sw.NewDevice.Device.Properties).ToArray();
        var dateTimeString = "";
        try {
            dateTimeString = sw.NewDevice.DiffDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");            
        }
        catch (Exception ex) {
            dateTimeString = String.Empty;
        }
        var name = sw.NewDevice.Device.Name;
        var programName = Microsoft.FSharp.Core.OptionModule.DefaultValue("", Microsoft.FSharp.Core.OptionModule.OfObj(name));
        
        var newObj = JsonRuntime.CreateRecord(new[] {
            new Tuple<string, object>("ProgramName", programName),
            new Tuple<string, object>("DateTime", dateTimeString),
            new Tuple<string, object>("Properties", properties)
        }, "");

        return newObj;
    }

    /// <summary>
    /// Returns a registration function rather than running the job. Each call makes a new job id
    /// and cancellation source. The phobos query, the JSON building and the send all happen later,
    /// when the processor runs the registered async body.
    /// </summary>
    public static FSharpFunc<AutoCancelAgent<JobProcessorInfo<object>>, SydeVel.Workers.Helpers.RegistrationResponse> createSystemChangesAsync(
        FSharpFunc<IJsonDocument, Unit> torritixSender,
        IPhobos phobos,
        bool isInternalJob,
        DateTime fromTime
    ) {
        Logger.Log.Debug("createSystemChangesAsync");
        var jobId = Guid.NewGuid();
        // Delay keeps the body from running until the async is started, so creating the job has no
        // side effects on phobos or the sender.
        var async = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>>.FromConverter(unitVar => {
            Logger.Log.Info("GetSytemChanges async worker started");
            // DateTime.Now is read when the body runs, not when the job was created. The window
            // therefore ends when the processor actually starts the job.
            var systemChanges = phobos.GetSystemChanges(fromTime, DateTime.Now);
            Logger.Log.Info("ZENRILIN received {0} HardwareChanges Added", Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.HardwareChanges.HardwareAdded));
            Logger.Log.Info("ZENRILIN received {0} HardwareChanges Removed", Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.HardwareChanges.HardwareRemoved));

            // The hardware section is None when nothing was added or removed, so an empty section
            // is left out instead of being sent as two empty arrays.
            FSharpOption<IJsonDocument> recordHardwareChanges;
            IJsonDocument[] hardwareChangesAdded = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceChange, IJsonDocument>.FromConverter(hw => buildHardwareDeviceFromPB(hw)), systemChanges.HardwareChanges.HardwareAdded).ToArray();
            IJsonDocument[] hardwareChangesRemoved = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceChange, IJsonDocument>.FromConverter(hw => buildHardwareDeviceFromPB(hw)), systemChanges.HardwareChanges.HardwareRemoved).ToArray();
            if ((hardwareChangesAdded.Length == 0) && (hardwareChangesRemoved.Length == 0)) {
                recordHardwareChanges = null;
            }
            else {
                recordHardwareChanges = FSharpOption<IJsonDocument>.Some(JsonRuntime.CreateRecord(new[] {
                    new Tuple<string, object>("HardwareAdded", hardwareChangesAdded),
                    new Tuple<string, object>("HardwareRemoved", hardwareChangesRemoved)
                }, ""));
            }
            
            // These counts are used only for logging. The records below map the same sequences
            // again.
            var startupProgramChangesAdded = Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.PerformanceChanges.StartupProgramsAdded);
            var startupProgramChangesRemoved = Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.PerformanceChanges.StartupProgramsRemoved);

            Logger.Log.Info("ZENRILIN received {0} StartupProgram Added", startupProgramChangesAdded);
            Logger.Log.Info("ZENRILIN received {0} StartupProgram Removed", startupProgramChangesRemoved);

            var startupProgramsAdded = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<StartupChange, IJsonDocument>.FromConverter(startupChange => buildStartupProgramChange(startupChange)), systemChanges.PerformanceChanges.StartupProgramsAdded);
            var startupProgramsRemoved = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<StartupChange, IJsonDocument>.FromConverter(startupChange => buildStartupProgramChange(startupChange)), systemChanges.PerformanceChanges.StartupProgramsRemoved);
            // Removed entries come before added ones in the single startup array. For 2 removed
            // and 3 added, the array holds 5 records with the removed pair first.
            var starupProgramChanges = Microsoft.FSharp.Collections.SeqModule.Append(startupProgramsRemoved, startupProgramsAdded);
            var startupProgramChangesReturn = Microsoft.FSharp.Collections.SeqModule.ToArray(starupProgramChanges);

            var servicesAdded = Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.PerformanceChanges.ServicesAdded);
            var servicesRemoved = Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.PerformanceChanges.ServicesRemoved);
            var servicesChanged = Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.PerformanceChanges.ServicesChanged);

            Logger.Log.Info("ZENRILIN received {0} Services added", servicesAdded);
            Logger.Log.Info("ZENRILIN received {0} Services removed", servicesRemoved);
            Logger.Log.Info("ZENRILIN received {0} Services changed", servicesChanged);

            var servicesAddedReturn = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<ServiceChange, IJsonDocument>.FromConverter(service => buildServiceChange(service)), systemChanges.PerformanceChanges.ServicesAdded);
            var servicesRemovedReturn = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<ServiceChange, IJsonDocument>.FromConverter(service => buildServiceChange(service)), systemChanges.PerformanceChanges.ServicesRemoved);
            var servicesChangedReturn = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<ServiceChange, IJsonDocument>.FromConverter(service => buildServiceChange(service)), systemChanges.PerformanceChanges.ServicesChanged);

            // The nesting gives the order changed, then removed, then added, all in one
            // ServiceChanges array with no marker of which list each entry came from.
            var servicesChangeAll = Microsoft.FSharp.Collections.SeqModule.Append(servicesChangedReturn, Microsoft.FSharp.Collections.SeqModule.Append(servicesRemovedReturn, servicesAddedReturn));
            var servicesChanges = Microsoft.FSharp.Collections.SeqModule.ToArray(servicesChangeAll);

            Logger.Log.Info("ZENRILIN received {0} SoftwareChanges Added", Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.SoftwareChanges.SoftwareAdded));
            Logger.Log.Info("ZENRILIN received {0} SoftwareChanges Removed", Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.SoftwareChanges.SoftwareRemoved));
            Logger.Log.Info("ZENRILIN received {0} SoftwareChanges Changed", Microsoft.FSharp.Collections.SeqModule.Length(systemChanges.SoftwareChanges.SoftwareChanged));

            FSharpOption<IJsonDocument> recordSoftwareChanges;
            var softwareChangesAdded = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceChange, IJsonDocument>.FromConverter(sw => buildSoftwareChangeProgramFromDeviceChange(sw)), systemChanges.SoftwareChanges.SoftwareAdded).ToArray();
            var softwareChangesRemoved = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceChange, IJsonDocument>.FromConverter(sw => buildSoftwareChangeProgramFromDeviceChange(sw)), systemChanges.SoftwareChanges.SoftwareRemoved).ToArray();
            var softwareChangesChanged = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<DeviceDiff, IJsonDocument>.FromConverter(sw => buildSoftwareChangeProgramFromDeviceDiff(sw)), systemChanges.SoftwareChanges.SoftwareChanged).ToArray();
            // As with hardware, the software section is None only when all three lists are empty.
            // A single entry in any one of them makes all three arrays present, with the empty
            // ones as [].
            if ((softwareChangesAdded.Length == 0) && (softwareChangesRemoved.Length == 0) && (softwareChangesChanged.Length == 0)) {
                recordSoftwareChanges = null;
            }
            else {
                recordSoftwareChanges = FSharpOption<IJsonDocument>.Some(JsonRuntime.CreateRecord(new[] {
                    new Tuple<string, object>("ProgramsAdded", softwareChangesAdded),
                    new Tuple<string, object>("ProgramsRemoved", softwareChangesRemoved),
                    new Tuple<string, object>("ProgramsChanged", softwareChangesChanged)
                }, ""));
            }
            // There are two option levels. A null outer result and a None inner value both become
            // an empty string, so the response message is never null.
            var localized = SydeVel.Workers.Helpers.queryLocalizedString(phobos, "LocalizedString.enumeration.completed");
            var obtained_string = localized == null ? "" : Microsoft.FSharp.Core.OptionModule.DefaultValue("", localized.Value.Value);
            // One-element array holding every section. The startup and service arrays are always
            // present, possibly empty, while the software and hardware sections may be None.
            var sys_attrs = new[] { JsonRuntime.CreateRecord(new[] {
                new Tuple<string, object>("Status", "information"),
                new Tuple<string, object>("StartupProgramsChanges", startupProgramChangesReturn),
                new Tuple<string, object>("ServiceChanges", servicesChanges),
                new Tuple<string, object>("SoftwareChanges", recordSoftwareChanges),
                new Tuple<string, object>("HardwareChanges", recordHardwareChanges)
            }, "")};
            // The jobId captured from the enclosing method ties the response to the job registered
            // below.
            var json = buildSystemChanges_Response(jobId, obtained_string, sys_attrs);
            // The response is handed to the sender inside the body, so it is sent only once, after
            // all the sections are built.
            torritixSender.Invoke(json);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);
        }));
        // The token source goes into the job so the job processor can cancel it. The body itself
        // does not check the token between steps.
        var cancellationTokenSource = new CancellationTokenSource();
        var job = new ZENRILINJob(jobId, null, cancellationTokenSource, isInternalJob, JobType.SystemHistoryGetSystemChanges, async);
        // Registration happens only when the returned function is invoked with a processor.
        // Calling createSystemChangesAsync alone neither queues nor runs anything.
        return FSharpFunc<AutoCancelAgent<JobProcessorInfo<object>>, SydeVel.Workers.Helpers.RegistrationResponse>.FromConverter(
            jobProcessor => SydeVel.Workers.Helpers.registerJob(job, jobProcessor));
    }
}
