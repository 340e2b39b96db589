using AddOn.Interfaces.V1;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace Addon.Interfaces.V3
{
    /// <summary>
    /// A toolbox notification: the toast and page it shows, and the page's named callbacks.
    /// </summary>
    public interface IToolboxCustomNotificationV3 : IDisposable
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
        Tuple<bool, string> Load(LoadParametersV3 loadParameters);
        FSharpAsync<Unit> HandleCallbackAsync(string eventName, IEnumerable<Tuple<string, string>> parameters);
    }

    /// <summary>
    /// A realtime add-on: it sees each device change, may poll, and runs hidden when launched.
    /// </summary>
    public interface IToolboxRealtimeAddonV3 : IDisposable
    {
        string Id { get; }
        int Version { get; }
        Tuple<bool, string> Load(LoadParametersV3 loadParameters);
        FSharpAsync<Unit> CheckRealtimeEvent(RealtimeMsgsV3 realtimeEvent);
        bool IsPolling();
        FSharpAsync<Unit> RunAsync();
    }

    /// <summary>
    /// What a realtime add-on asks of the host, by its id and version.
    /// </summary>
    public interface IRealtimeAdapterV3
    {
        void ShowRealtimeNotification(string id, int version);
        void LaunchHiddenRealtime(string id, int version);
        void RemoveFromRealtimeSet(string id, int version);
    }
}
