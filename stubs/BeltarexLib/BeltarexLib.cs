// Stand-in for the native CBeltarexLib tuning library (C++) that 019's BrineTo wrapper was statically
// linked with: the native object and the entry points the wrapper calls through Module1. The tuning
// engine itself is not rebuilt: the object keeps its working path and the paths it was initialised
// with, and Init checks that the library and tuning-bin files are there.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>The native library object (fixed-size, lives on the native heap).</summary>
public unsafe struct CBeltarexLib
{
    public const int MaxPath = 260;
    public fixed char WorkingPath[MaxPath];
    public fixed char DllPath[MaxPath];
    public fixed char TuningBinPath[MaxPath];
    public int Initialised;
}

/// <summary>The library's entry points as the wrapper calls them (operator new/delete, constructor,
/// destructor, SetWorkingPath, Init).</summary>
public static unsafe class Module1
{
    private static int _liveObjects;

    /// <summary>Objects constructed and not yet destroyed (a leak check).</summary>
    public static int LiveObjects => _liveObjects;

    /// <summary>operator new.</summary>
    public static void* @new(uint size) => Marshal.AllocHGlobal((int)size).ToPointer();

    /// <summary>operator delete.</summary>
    public static void delete(void* p) => Marshal.FreeHGlobal((IntPtr)p);

    /// <summary>CBeltarexLib::CBeltarexLib().</summary>
    public static CBeltarexLib* ha(CBeltarexLib* lib)
    {
        *lib = default(CBeltarexLib);
        Interlocked.Increment(ref _liveObjects);
        return lib;
    }

    /// <summary>CBeltarexLib::~CBeltarexLib().</summary>
    public static void hb(CBeltarexLib* lib)
    {
        *lib = default(CBeltarexLib);
        Interlocked.Decrement(ref _liveObjects);
    }

    /// <summary>SetWorkingPath(path, count): copies count characters, the last being the terminating null.</summary>
    public static void hg(CBeltarexLib* lib, char* path, int count)
    {
        if (lib == null)
            throw new NullReferenceException();
        if (path == null || count <= 0 || count > CBeltarexLib.MaxPath)
            return;
        for (int i = 0; i < count - 1; i++)
            lib->WorkingPath[i] = path[i];
        lib->WorkingPath[count - 1] = '\0';
    }

    /// <summary>Init(dll path, tuning-bin path): 0 when both files are found (relative paths against the
    /// working path), -1 for a missing path, -2 for a missing file.</summary>
    public static int hf(CBeltarexLib* lib, char* dllPath, char* tuningBinPath)
    {
        if (lib == null)
            throw new NullReferenceException();
        if (dllPath == null || tuningBinPath == null)
            return -1;
        string workingPath = new string(lib->WorkingPath);
        string dll = Resolve(workingPath, new string(dllPath));
        string bin = Resolve(workingPath, new string(tuningBinPath));
        if (!File.Exists(dll) || !File.Exists(bin))
            return -2;
        Copy(dll, lib->DllPath);
        Copy(bin, lib->TuningBinPath);
        lib->Initialised = 1;
        return 0;
    }

    private static string Resolve(string workingPath, string path)
    {
        return workingPath.Length == 0 || Path.IsPathRooted(path) ? path : Path.Combine(workingPath, path);
    }

    private static void Copy(string value, char* target)
    {
        int n = Math.Min(value.Length, CBeltarexLib.MaxPath - 1);
        for (int i = 0; i < n; i++)
            target[i] = value[i];
        target[n] = '\0';
    }
}
