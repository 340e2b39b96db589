/*
 * Holds one shared FSharpx Option MaybeBuilder, created once by the static constructor, for maybe
 * computation expressions over FSharpOption values; both fields are hidden from the debugger.
 */
using System;
using Microsoft.FSharp.Core;

namespace Builders
{
    internal static class MaybeBuilders
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::FSharpx.Option.MaybeBuilder maybe;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int init;
        static MaybeBuilders()
        {
            maybe = new global::FSharpx.Option.MaybeBuilder();
        }
    }
}
