/*
 * Converts the engine's optional wrappers to F# options: a present value becomes Some, and an
 * absent one becomes None, represented as null.
 */
using Microsoft.FSharp.Core;

namespace Phobos
{
    /// <summary>Native optionals to F# options.</summary>
    public static class Helper
    {
        public static FSharpOption<Common.VectorUint8> optionalVectorUint8ToOption(reaver.optionalVectorUint8 value) =>
            value.isPresent() ? FSharpOption<Common.VectorUint8>.Some(value.get()) : null;

        public static FSharpOption<reaver.Version> optionalVersionToOption(reaver.optionalVersion value) =>
            value.isPresent() ? FSharpOption<reaver.Version>.Some(value.get()) : null;
    }
}
