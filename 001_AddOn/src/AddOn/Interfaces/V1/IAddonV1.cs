using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;

namespace AddOn.Interfaces.V1
{
    /// <summary>
    /// An add-on the host creates by reflection: Load decides whether it runs (with the reason for
    /// telemetry), RunAsync does its work.
    /// </summary>
    public interface IAddonV1
    {
        string Id { get; }
        int Version { get; }
        Tuple<bool, string> Load(LoadParametersV1 loadParameters);
        FSharpAsync<Unit> RunAsync();
    }
}
