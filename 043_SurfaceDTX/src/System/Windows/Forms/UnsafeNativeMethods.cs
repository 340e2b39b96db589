/*
 * Declares user32 and shell32 entry points for posting window messages, managing the
 * notification-area icon, reading the cursor position and raising a window. HandleRef arguments
 * keep their owning object alive until the native call returns.
 */
namespace System.Windows.Forms
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// The native methods our application is exposing.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Both overloads bind the same PostMessage export. This one takes pointer-sized parameters
        /// and returns true once the message is queued.
        /// </summary>
        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, EntryPoint = "PostMessage")]
        public static extern bool PostMessage(HandleRef hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Overload for callers that pass plain int values.
        /// </summary>
        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, EntryPoint = "PostMessage")]
        public static extern IntPtr PostMessage(HandleRef hwnd, int msg, int wparam, int lparam);

        /// <summary>
        /// The message argument chooses whether the icon is added, modified or removed, and a
        /// nonzero result means success.
        /// </summary>
        [DllImport(ExternDll.Shell32, CharSet = CharSet.Unicode, EntryPoint = "Shell_NotifyIcon")]
        [SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "NOTIFYICONDATA.szInfo")]
        [SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "NOTIFYICONDATA.szTip")]
        [SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "NOTIFYICONDATA.szInfoTitle")]
        public static extern int Shell_NotifyIcon(int message, NativeMethods.NOTIFYICONDATA pnid);

        /// <summary>
        /// Reports the cursor position in screen coordinates through pt.
        /// </summary>
        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos([In, Out] NativeMethods.POINT pt);

        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(HandleRef hWnd);
    }
}
