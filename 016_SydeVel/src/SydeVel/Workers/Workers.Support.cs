using System;
using System.Linq;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Core;

namespace SydeVel.Workers
{
    public static partial class HwDeviceList
    {
        internal static FSharpOption<string> localizedTextOf(PhobosInterface.LocalizationRecord record) => record.Value;
    }

    public static partial class HwDiagList
    {
        /// <summary>Tells the client the diagnostics list cannot be made: there is no system information.</summary>
        internal static void sendSystemInformationMissing(FSharpFunc<IJsonDocument, Unit> torritixSender, Guid jobId, Unit unitVar)
        {
            torritixSender.Invoke(buildHwDiagList_Error_Response(jobId, MessageErrorDetails.FullErrorDetails.NewErrorDesc(
                MessageErrorDetails.ErrorNumber.InvalidState, "No system information is present, cannot list the diagnostics.", true)));
        }
    }
}

public static partial class SystemChanges
{
    /// <summary>A hardware property: its key, name and all its values.</summary>
    public static IJsonDocument buildProperty3(DeviceAndTestRecords.DeviceProperty prop) =>
        JsonRuntime.CreateRecord(new[]
        {
            new Tuple<string, object>("Key", prop.Key),
            new Tuple<string, object>("Name", prop.LocalizedName),
            new Tuple<string, object>("Value", prop.Values.Select(v => v.LocalizedString).ToArray())
        }, "");

    /// <summary>A program property: its key, name and first value ("" when it has none).</summary>
    public static IJsonDocument buildProperty2(DeviceAndTestRecords.DeviceProperty prop) =>
        JsonRuntime.CreateRecord(new[]
        {
            new Tuple<string, object>("Key", prop.Key),
            new Tuple<string, object>("Name", prop.LocalizedName),
            new Tuple<string, object>("Value", prop.Values.Select(v => v.LocalizedString).FirstOrDefault() ?? "")
        }, "");
}
