/*
 * Holds one shared FSharpx EitherBuilder, created once at class initialization, and a static
 * counter, both hidden from debugger variable views.
 */
namespace Bootstrap {
    static class EitherBuilders
    {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::FSharpx.Choice.EitherBuilder Builder =
          new global::FSharpx.Choice.EitherBuilder();
        /// <summary>
        /// Starts at zero, the default for a static int field.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int Count;
    }
}
