using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class InteractiveProcess
    {
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// The session attached to the physical console (0xFFFFFFFF when there is none).
        /// </summary>
        public static uint GetActiveSessionId()
        {
            return WTSGetActiveConsoleSessionId();
        }
    }

    /// <summary>
    /// A Win32 token handle, closed with CloseHandle.
    /// </summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle() : base(true)
        {
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        protected override bool ReleaseHandle()
        {
            return CloseHandle(handle);
        }
    }
}
