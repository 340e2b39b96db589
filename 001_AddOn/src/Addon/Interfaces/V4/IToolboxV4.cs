using Addon.Interfaces.V3;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace Addon.Interfaces.V4
{
    /// <summary>
    /// The V3 toolbox notification loaded with the V4 parameters.
    /// </summary>
    public interface IToolboxCustomNotificationV4 : IDisposable
    {
        string Id { get; }
        int Version { get; }
        string ToastTitle { get; }
        string ToastDescription { get; }
        string Title { get; }
        string ShortDescription { get; }
        string HTML { get; }
        string Status { get; }
        string Level { get; }
        string Category { get; }
        DateTime DisplayDate { get; }
        int Rank { get; }
        Tuple<bool, string> Load(LoadParametersV4 loadParameters);
        FSharpAsync<Unit> HandleCallbackAsync(string eventName, IEnumerable<Tuple<string, string>> parameters);
    }

    /// <summary>
    /// The V3 realtime add-on loaded with the V4 parameters; it sees the same V3 device changes.
    /// </summary>
    public interface IToolboxRealtimeAddonV4 : IDisposable
    {
        string Id { get; }
        int Version { get; }
        Tuple<bool, string> Load(LoadParametersV4 loadParameters);
        FSharpAsync<Unit> CheckRealtimeEvent(RealtimeMsgsV3 realtimeEvent);
        bool IsPolling();
        FSharpAsync<Unit> RunAsync();
    }

    /// <summary>
    /// The remote-authentication client the host may hand a V4 add-on; no member of it is called
    /// in this code base.
    /// </summary>
    public interface IRemoteAuthClientV4
    {
    }
}
