/*
 * Holds one shared MaybeBuilder and a static integer counter, both hidden from debugger variable
 * windows.
 */
namespace Bootstrap
{
    using static FSharpx.Option;
    using System.Diagnostics;

    internal static class MaybeHolder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MaybeBuilder Maybe = new MaybeBuilder();
        /// <summary>
        /// Mutable static field starting at zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int Counter;
    }
}
