namespace System.Windows.Forms
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The structures that SafeNativeMethods and UnsafeNativeMethods pass to user32 and shell32 (classes, so they go
    /// by reference), and the notification-area constants.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// NIM_* choose the Shell_NotifyIcon action, and NIF_* flag which NOTIFYICONDATA fields are
        /// valid.
        /// </summary>
        public const int NIM_ADD = 0x0;
        public const int NIM_MODIFY = 0x1;
        public const int NIM_DELETE = 0x2;
        public const int NIF_MESSAGE = 0x1;
        public const int NIF_ICON = 0x2;
        public const int NIF_TIP = 0x4;
        public const int WM_USER = 0x0400;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_RBUTTONUP = 0x0205;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class NOTIFYICONDATA
        {
            /// <summary>
            /// The marshaled size, so the shell can tell which fields this layout carries. Adding,
            /// removing or reordering fields changes both this value and the layout the shell
            /// reads.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(NOTIFYICONDATA));
            public IntPtr hWnd;
            public int uID;
            public int uFlags;
            public int uCallbackMessage;
            public IntPtr hIcon;
            /// <summary>
            /// SizeConst counts characters, which CharSet.Unicode makes UTF-16, and it must match
            /// the shell's fixed buffers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szTip;
            public int dwState;
            public int dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szInfo;
            public int uTimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInfoTitle;
            public int dwInfoFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class TPMPARAMS
        {
            public int cbSize = Marshal.SizeOf(typeof(TPMPARAMS));
            public int rcExclude_left;
            public int rcExclude_top;
            public int rcExclude_right;
            public int rcExclude_bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class POINT
        {
            public int x;
            public int y;
        }
    }
}
