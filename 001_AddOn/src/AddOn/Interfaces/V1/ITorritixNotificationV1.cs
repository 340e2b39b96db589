using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace AddOn.Interfaces.V1
{
    /// <summary>
    /// NotLoad keeps the notification out; the graded levels load it.
    /// </summary>
    public enum NotificationCriticalityV1
    {
        NotLoad = 0,
        Low,
        Medium,
        High
    }

    /// <summary>
    /// A notification page: Load grades it, the page text is read when it is shown, and the page's
    /// callbacks (name/value pairs) come back through HandleCallbackAsync; the host disposes it when
    /// it cancels the add-ons.
    /// </summary>
    public interface ITorritixNotificationV1 : IDisposable
    {
        string Id { get; }
        int Version { get; }
        string Category { get; }
        Tuple<NotificationCriticalityV1, string> Load(LoadParametersV1 loadParameters);
        string Html();
        string Title();
        string ShortText();
        FSharpAsync<Unit> HandleCallbackAsync(IEnumerable<Tuple<string, string>> callbackParams);
    }
}
