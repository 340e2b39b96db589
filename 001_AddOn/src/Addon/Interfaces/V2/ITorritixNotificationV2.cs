using AddOn.Interfaces.V1;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace Addon.Interfaces.V2
{
    /// <summary>
    /// The V1 notification loaded with the V2 parameters (which add the host settings).
    /// </summary>
    public interface ITorritixNotificationV2 : IDisposable
    {
        string Id { get; }
        int Version { get; }
        string Category { get; }
        Tuple<NotificationCriticalityV1, string> Load(LoadParametersV2 loadParameters);
        string Html();
        string Title();
        string ShortText();
        FSharpAsync<Unit> HandleCallbackAsync(IEnumerable<Tuple<string, string>> callbackParams);
    }
}
