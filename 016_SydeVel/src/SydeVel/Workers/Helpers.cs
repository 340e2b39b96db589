using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using EnumerationObserverResults = Phobos.Reaver.EnumerationObserver.EnumerationObserverResults;

namespace SydeVel.Workers
{
    /// <summary>
    /// What the workers share: ack status, job registration with the job processor, localized
    /// strings, the idle check and the system enumeration.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Helpers
    {
        /// <summary>The status of an ack: Good, or Bad with the error details.</summary>
        [Serializable]
        public abstract class AckStatus
        {
            internal AckStatus(int tag) { Tag = tag; }
            public int Tag { get; }
            public static AckStatus Good { get; } = new GoodCase();
            public static AckStatus NewBad(MessageErrorDetails.FullErrorDetails item) => new Bad(item);
            public bool IsGood => Tag == 0;
            public bool IsBad => Tag == 1;

            internal sealed class GoodCase : AckStatus { internal GoodCase() : base(0) { } }

            public sealed class Bad : AckStatus
            {
                internal Bad(MessageErrorDetails.FullErrorDetails item) : base(1) { Item = item; }
                public MessageErrorDetails.FullErrorDetails Item { get; }
            }
        }

        /// <summary>The header's Status and ErrorDetails for an ack status: (Some true, None) or (Some false, Some error).</summary>
        public static Tuple<FSharpOption<bool>, FSharpOption<IJsonDocument>> getStatusErrorAck(AckStatus status)
        {
            if (status is AckStatus.Bad bad)
            {
                return Tuple.Create(FSharpOption<bool>.Some(false), FSharpOption<IJsonDocument>.Some(MessageErrorDetails.buildJSONError(bad.Item)));
            }
            return Tuple.Create(FSharpOption<bool>.Some(true), (FSharpOption<IJsonDocument>)null);
        }

        /// <summary>
        /// The job processor's answer to a registration: registered (the job id); registered but
        /// waiting for a blocking job (the blocking job's id, the job id), started when that one
        /// ends; or refused (the blocking job's id, the reason).
        /// </summary>
        [Serializable]
        public abstract class RegistrationResponse
        {
            internal RegistrationResponse(int tag) { Tag = tag; }
            public int Tag { get; }
            public static RegistrationResponse NewRegistrationSuccess(Guid item) => new RegistrationSuccess(item);
            public static RegistrationResponse NewRegistrationSuccessDelayed(Tuple<Guid, Guid> item) => new RegistrationSuccessDelayed(item);
            public static RegistrationResponse NewRegistrationError(Tuple<Guid, string> item) => new RegistrationError(item);

            public sealed class RegistrationSuccess : RegistrationResponse
            {
                internal RegistrationSuccess(Guid item) : base(0) { Item = item; }
                public Guid Item { get; }
            }

            public sealed class RegistrationSuccessDelayed : RegistrationResponse
            {
                internal RegistrationSuccessDelayed(Tuple<Guid, Guid> item) : base(1) { Item = item; }
                public Tuple<Guid, Guid> Item { get; }
            }

            public sealed class RegistrationError : RegistrationResponse
            {
                internal RegistrationError(Tuple<Guid, string> item) : base(2) { Item = item; }
                public Tuple<Guid, string> Item { get; }
            }

            public override string ToString() => GetType().Name;
        }

        /// <summary>Registers the job with the job processor and returns its answer.</summary>
        public static RegistrationResponse registerJob(JobProcessor.ZENRILINJob job, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
        {
            return jobProcessor.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<RegistrationResponse>, JobProcessor.JobProcessorInfo<object>>.FromConverter(
                rc => JobProcessor.JobProcessorInfo<object>.NewRegisterJob(job, rc)), null);
        }

        /// <summary>The engine's text for the string id; None when the engine returns nothing.</summary>
        public static FSharpOption<PhobosInterface.LocalizationRecord> queryLocalizedString(PhobosInterface.IPhobos phobos, string stringId)
        {
            var localized = phobos.LocalizeString(new[] { new PhobosInterface.LocalizationRecord(stringId, false, null) });
            var first = localized?.FirstOrDefault();
            return first == null ? null : FSharpOption<PhobosInterface.LocalizationRecord>.Some(first);
        }

        /// <summary>Whether the engine reports the system idle.</summary>
        public static FSharpAsync<bool> asyncIdleCheck(PhobosInterface.IPhobos phobos)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Return(phobos.RequestSystemIdleCheck())));
        }

        /// <summary>What an enumeration produced: the system information, its duration in seconds and the two XML files written.</summary>
        [Serializable]
        public sealed class SystemEnumerationResults
        {
            public SystemEnumerationResults(SystemInformationRecords.FullSysInfo sysInfo, int duration, string fullXmlFile, string filteredXmlFile)
            {
                SysInfo = sysInfo;
                Duration = duration;
                FullXmlFile = fullXmlFile;
                FilteredXmlFile = filteredXmlFile;
            }

            public SystemInformationRecords.FullSysInfo SysInfo { get; }
            public int Duration { get; }
            public string FullXmlFile { get; }
            public string FilteredXmlFile { get; }
        }

        /// <summary>
        /// Enumerates the system through the engine: progress goes to the callback, the full and the
        /// filtered system information are written to XML files in the service's cache folder, and
        /// the enumeration TTL (when the engine gives one) starts counting.
        /// </summary>
        public static FSharpAsync<SystemEnumerationResults> systemEnumerationHelper(PhobosInterface.IPhobos phobos, PhobosInterface.PhobosEnumerationType enumType,
            FSharpOption<string> sessionContext, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend,
            AutoCancelAgent<LifetimeState.TTLAction> enumTTL, FSharpFunc<EnumerationObserverResults, Unit> progress)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<SystemEnumerationResults>>.FromConverter(_ =>
            {
                Logger.Log.Info("Enumeration of type {0} requested (session context: {1})", enumType, sessionContext == null ? "none" : sessionContext.Value);
                telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create("start_enumeration", FSharpOption<string>.Some(enumType.ToString()), sessionContext)));
                var timer = Stopwatch.StartNew();
                string cacheFolder = Path.Combine(Common.Utilities.FSharp.AppPath.appDataDirectory, "cache");
                Directory.CreateDirectory(cacheFolder);
                string fullXmlFile = Path.GetFullPath(Path.Combine(cacheFolder, "sysinfo.xml"));
                string filteredXmlFile = Path.GetFullPath(Path.Combine(cacheFolder, "filtered_sysinfo.xml"));

                phobos.RegisterEnumObserver(new Phobos.Reaver.EnumerationObserver.EnumerationProgressObserver(progress));
                phobos.ApplyXmlDiagLoggerWithFilter(new SystemInformationRecords.XMLDiagLoggerFilter(null, null, fullXmlFile, true));
                phobos.ApplyXmlDiagLoggerWithFilter(new SystemInformationRecords.XMLDiagLoggerFilter(null, null, filteredXmlFile, false));
                bool present = phobos.CheckSystemInformationPresent();
                Logger.Log.Info("System information present: {0}", present);
                phobos.FlushXmlDiagLoggers();
                phobos.RemoveAllXmlDiagLoggers();
                SystemInformationRecords.FullSysInfo sysInfo = phobos.RequestFullSysInfo();
                if (sysInfo.EnumTTL != null)
                {
                    enumTTL.Post(LifetimeState.TTLAction.NewStart(sysInfo.EnumTTL.Value));
                }
                int duration = (int)Math.Ceiling(timer.Elapsed.TotalSeconds);
                telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create(present ? "complete_enumeration" : "failure_enumeration", FSharpOption<string>.Some(enumType.ToString()), sessionContext)));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(new SystemEnumerationResults(sysInfo, duration, fullXmlFile, filteredXmlFile));
            }));
        }
    }
}
