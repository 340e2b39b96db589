/*
 * Holds one shared FSharpx maybe-computation builder for reuse elsewhere.
 */
namespace Bootstrap
{
    internal static class StaticBuilders
    {
        internal static readonly FSharpx.Option.MaybeBuilder Maybe = new FSharpx.Option.MaybeBuilder();
    }
}
