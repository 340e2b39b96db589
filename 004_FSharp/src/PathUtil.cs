/*
 * Joins two, three or four path segments with Path.Combine and wraps the result in Some; any
 * exception, such as one from a null segment, becomes None instead of reaching the F# caller.
 */
using Microsoft.FSharp.Core;
using System;
using System.IO;

[CompilationMapping(SourceConstructFlags.Module)]
public static class PathUtil
{
    public static FSharpOption<string> Combine(string path1, string path2)
    {
        try
        {
            return FSharpOption<string>.Some(Path.Combine(path1, path2));
        }
        catch (Exception)
        {
            // A null FSharpOption is F#'s None, so callers match on the option rather than
            // catching exceptions.
            return null;
        }
    }

    public static FSharpOption<string> Combine(string path1, string path2, string path3)
    {
        try
        {
            return FSharpOption<string>.Some(Path.Combine(path1, path2, path3));
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static FSharpOption<string> Combine(string path1, string path2, string path3, string path4)
    {
        try
        {
            return FSharpOption<string>.Some(Path.Combine(path1, path2, path3, path4));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
