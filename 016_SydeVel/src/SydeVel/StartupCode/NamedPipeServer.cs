/*
 * Holds one shared instance each of the option and result builders, plus a mutable integer state
 * field.
 */
using static FSharpx.Option;

namespace SydeVel.StartupCode
{
    internal static class NamedPipeServer
    {
        internal static readonly MaybeBuilder Maybe = new MaybeBuilder();
        internal static readonly ResultBuilder.Builder Result = new ResultBuilder.Builder();
        /// <summary>
        /// Not readonly, and starts at zero as a static int.
        /// </summary>
        internal static int InitializationState;
    }
}
