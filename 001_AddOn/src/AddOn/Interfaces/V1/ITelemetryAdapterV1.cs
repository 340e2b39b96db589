/*
 * Declares a telemetry contract for add-ons, plus the two enums it uses to classify add-on records
 * and determinations. Optional fields use F# option types, and metadata is passed as an F# map of
 * string pairs wrapped in an option, so a caller may omit it entirely.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace AddOn.Interfaces.V1
{
    public enum TelemetryAddonRecordTypeV1
    {
        /// <summary>
        /// UNKNOWN is pinned to zero, so a default-initialized value of this enum reads as UNKNOWN,
        /// and the later members count up from one.
        /// </summary>
        UNKNOWN = 0,
        TARGET,
        TRIGGER,
        DOWNLOAD
    }

    public enum TelemetryAddonDeterminationTypeV1
    {
        /// <summary>
        /// DETERMINATION_FALSE is zero and is the default value, and the rest number 1 to 5 in
        /// order, so HIGH is 5.
        /// </summary>
        DETERMINATION_FALSE = 0,
        DETERMINATION_TRUE,
        NONE,
        LOW,
        MEDIUM,
        HIGH
    }

    public interface ITelemetryAdapterV1
    {
        void TrackAddon
        (
            string trackingId,
            Int32 version,
            TelemetryAddonRecordTypeV1 record,
            TelemetryAddonDeterminationTypeV1 determination,
            FSharpOption<string> reason
        );

        void TrackAddonAction
        (
            string trackingId,
            Int32 version,
            string action,
            FSharpOption<string> details,
            FSharpOption<FSharpMap<string, string>> metadata
        );

        void TrackClick
        (
            string objectId,
            string parentId,
            FSharpOption<string> trackingId,
            FSharpOption<Int32> addonVersion,
            string action,
            FSharpOption<string> description,
            FSharpOption<FSharpMap<string, string>> metadata
        );

        void TrackException(Exception e, string details);

        void TrackView
        (
            string objectId,
            FSharpOption<string> trackingId,
            FSharpOption<Int32> addonVersion,
            FSharpOption<string> parentId
        );
    }
}
