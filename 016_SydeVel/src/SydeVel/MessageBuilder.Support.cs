/*
 * Supports message building and handling with four pieces: a holder for the dependencies a BSOD
 * analysis continuation needs, ordering and hashing for warranty records, ordering for warranty
 * errors, and a telemetry event naming where an accepted message came from. The warranty
 * comparison chains field comparisons, so the first non-zero result decides. The hash folds every
 * field, fetch date included, into one running value. The source report reads the message id from
 * the JSON header and sends it together with the source name.
 */
using System;
using System.Collections;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Core;

namespace SydeVel
{
    public static partial class MessageBuilder
    {
        internal sealed partial class BsodAnalyzeContinuation
        {
            /// <summary>
            /// Public mutable fields that the constructor fills once with the sender, the Phobos
            /// interface and the job-processing agent.
            /// </summary>
            public FSharpFunc<IJsonDocument, Unit> torritixSender;
            public PhobosInterface.IPhobos phobos;
            public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;

            internal BsodAnalyzeContinuation(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
            {
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.jobProcessor = jobProcessor;
            }
        }

        /// <summary>WarrantyType after FetchDate: ShipDate, LOB, MachineDescription, LOBFriendlyName (ordinal), then the SLC data.</summary>
        internal static int CompareWarrantyTypeRest(WarrantyType @this, WarrantyType obj, Unit unitVar) =>
            CompareWarrantyTypeRestWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

        /// <summary>
        /// Each step runs only while all earlier steps tied (c == 0). The strings compare
        /// ordinally, so case matters and a null ranks below any non-null value.
        /// </summary>
        internal static int CompareWarrantyTypeRestWithComparer(IComparer comp, WarrantyType @this, WarrantyType obj, Unit unitVar)
        {
            int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.shipDate, obj.shipDate);
            if (c == 0) c = string.CompareOrdinal(@this.lob, obj.lob);
            if (c == 0) c = string.CompareOrdinal(@this.machineDescription, obj.machineDescription);
            if (c == 0) c = string.CompareOrdinal(@this.lobFriendlyName, obj.lobFriendlyName);
            if (c == 0) c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.slcDataItems, obj.slcDataItems);
            return c;
        }

        internal static int HashWarrantyType(IEqualityComparer comp, WarrantyType @this, Unit unitVar)
        {
            int num = 0;
            // Fields fold from last to first, starting from num = 0, each as num = -1640531527 +
            // (fieldHash + (num << 6) + (num >> 2)), so the result depends on field order. A null
            // string contributes 0. FetchDate is folded in last, so records that differ only in
            // FetchDate usually hash differently.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.slcDataItems) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((@this.lobFriendlyName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((@this.machineDescription?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((@this.lob?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.shipDate) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.fetchDate) + ((num << 6) + (num >> 2)));
            return num;
        }

        /// <summary>By case (FailureJsonMsg first), then error number, then text (ordinal).</summary>
        internal static int CompareWarrantyErrorDetails(WarrantyErrorDetails @this, WarrantyErrorDetails obj, Unit unitVar) =>
            CompareWarrantyErrorDetailsWithComparer(@this, obj, unitVar);

        internal static int CompareWarrantyErrorDetailsWithComparer(WarrantyErrorDetails @this, WarrantyErrorDetails obj, Unit unitVar)
        {
            // Maps each case to (rank, number, text). FailureJsonMsg gets rank 0, and any other
            // value is cast to FailureWarrantyCheck and gets rank 1. Example: a FailureJsonMsg
            // numbered 5 sorts before a FailureWarrantyCheck numbered 1, because the rank is
            // compared first.
            Tuple<int, int, string> key(WarrantyErrorDetails e) => e is WarrantyErrorDetails.FailureJsonMsg json
                ? Tuple.Create(0, (int)json.item1, json.item2)
                : Tuple.Create(1, (int)((WarrantyErrorDetails.FailureWarrantyCheck)e).item1, ((WarrantyErrorDetails.FailureWarrantyCheck)e).item2);
            Tuple<int, int, string> a = key(@this), b = key(obj);
            int c = a.Item1.CompareTo(b.Item1);
            if (c == 0) c = a.Item2.CompareTo(b.Item2);
            if (c == 0) c = string.CompareOrdinal(a.Item3, b.Item3);
            return c;
        }
    }

    public static partial class MessageHandler
    {
        /// <summary>The source of each accepted message goes to telemetry ("message_source", its source and message id).</summary>
        internal static void ReportMessageSource(IJsonDocument root, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, MessageTypeHelpers.MessageSource messageSource)
        {
            // ConvertString returns an option, so a missing MessageID gives None rather than a
            // string, and that option goes into the event unchanged.
            var messageId = JsonRuntime.ConvertString("", JsonRuntime.TryGetPropertyUnpacked(JsonRuntime.GetPropertyPacked(root, "MessageHeader"), "MessageID"));
            telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create("message_source", FSharpOption<string>.Some(messageSource.ToString()), messageId)));
        }
    }
}
