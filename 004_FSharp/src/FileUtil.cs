/*
 * Reads a whole file as text, returning Some with the contents, or None (a null option) if reading
 * throws any exception.
 */
using Microsoft.FSharp.Core;
using System;
using System.IO;

[CompilationMapping(SourceConstructFlags.Module)]
public static class FileUtil
{
    public static FSharpOption<string> ReadAllText(string path)
    {
        try
        {
            return FSharpOption<string>.Some(File.ReadAllText(path));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
