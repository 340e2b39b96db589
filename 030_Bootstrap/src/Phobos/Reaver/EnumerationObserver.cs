using System;
using Microsoft.FSharp.Core;

namespace Phobos.Reaver.EnumerationObserver
{
    /// <summary>Enumeration progress: Item is (total, done).</summary>
    [Serializable]
    public sealed class EnumerationObserverResults
    {
        public EnumerationObserverResults(Tuple<uint, uint> item) { Item = item; }
        public Tuple<uint, uint> Item { get; }
    }

    /// <summary>Hands the engine's enumeration progress (percent of 100) to a callback.</summary>
    public sealed class EnumerationProgressObserver : reaver.IEnumerationObserver
    {
        private readonly FSharpFunc<EnumerationObserverResults, Unit> callback;
        public EnumerationProgressObserver(FSharpFunc<EnumerationObserverResults, Unit> callback) { this.callback = callback; }
        public override void enumerationProgress(uint percentComplete) => callback.Invoke(new EnumerationObserverResults(Tuple.Create(100u, percentComplete)));
    }
}

namespace PhobosLogger
{
    /// <summary>The host's log under the name the notification web server uses.</summary>
    public static class PhobosLogger
    {
        public static NLog.Logger Log => global::Logger.Log;
    }
}
