/*
 * Declares user32 entry points for registering a window message and showing a popup menu.
 * SuppressUnmanagedCodeSecurity skips the runtime permission stack walk on each call.
 */
namespace System.Windows.Forms
{
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        [DllImport(ExternDll.User32, CharSet = CharSet.Unicode, EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string msg);

        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "TrackPopupMenuEx")]
        public static extern bool TrackPopupMenuEx(HandleRef hmenu, int fuFlags, int x, int y, HandleRef hwnd, NativeMethods.TPMPARAMS tpm);
    }
}
