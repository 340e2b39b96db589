/*
 * Declares an empty static class that F# code sees as a module.
 */
using Microsoft.FSharp.Core;
using System.Runtime.CompilerServices;

namespace MessageTypeHelpers
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class BasePaths
    {
    }
}
