/*
 * Names the native DLLs that the DllImport attributes load from.
 */
namespace System
{
    internal static class ExternDll
    {
        public const string Shell32 = "shell32.dll";
        public const string User32 = "user32.dll";
    }
}
