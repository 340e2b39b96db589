using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SurfaceDTX.Native;

namespace SurfaceDTX.Utility
{
    /// <summary>
    /// A process that keeps the base from detaching, as the process-list driver names it by id. Owned and Elevated
    /// are read from the process's token when first asked.
    /// </summary>
    public class ProcessInfo
    {
        private Tuple<bool, bool> m_token;

        public ProcessInfo(uint pid)
        {
            Id = (int)pid;
            try
            {
                Process = Process.GetProcessById(Id);
            }
            catch (ArgumentException)
            {
                // Already ended: Process stays null.
            }
        }

        public int Id { get; }

        public Process Process { get; }

        /// <summary>
        /// True when the process runs as the current user; false also when its token can't be read.
        /// </summary>
        public bool Owned => Token.Item1;

        /// <summary>
        /// True when the process runs with an elevated token.
        /// </summary>
        public bool Elevated => Token.Item2;

        public string FullPath => Process?.MainModule.FileName;

        /// <summary>
        /// The current title of the main window (read anew each time).
        /// </summary>
        public string MainWindowTitle
        {
            get
            {
                Process?.Refresh();
                return Process?.MainWindowTitle;
            }
        }

        /// <summary>
        /// Restores the main window if minimized and brings it to the front.
        /// </summary>
        public void PopToForeground()
        {
            IntPtr window = Process == null ? IntPtr.Zero : Process.MainWindowHandle;
            if (window != IntPtr.Zero)
            {
                if (NativeMethods.IsIconic(window))
                {
                    NativeMethods.ShowWindow(window, NativeMethods.SW_RESTORE);
                }
                System.Windows.Forms.UnsafeNativeMethods.SetForegroundWindow(new HandleRef(this, window));
            }
        }

        /// <summary>
        /// Asks the process to close its main window, as the user would.
        /// </summary>
        public void CloseProcess() => IgnoreGone(() => Process?.CloseMainWindow());

        public void TerminateProcess() => IgnoreGone(() => Process?.Kill());

        /// <summary>
        /// Ends the process with this id; nothing happens when none runs or it can't be ended.
        /// </summary>
        public static void TerminateProcess(int id) => IgnoreGone(() => Process.GetProcessById(id).Kill());

        private static void IgnoreGone(Action action)
        {
            try
            {
                action();
            }
            catch (ArgumentException)
            {
                // No process with this id.
            }
            catch (InvalidOperationException)
            {
                // The process has ended.
            }
            catch (Win32Exception)
            {
                // Access denied, or the process is ending.
            }
        }

        private Tuple<bool, bool> Token => m_token ?? (m_token = ReadToken());

        private Tuple<bool, bool> ReadToken()
        {
            IntPtr process = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, Id);
            if (process == IntPtr.Zero)
            {
                return Tuple.Create(false, false);
            }
            try
            {
                IntPtr token;
                if (!NativeMethods.OpenProcessToken(process, NativeMethods.TOKEN_QUERY, out token))
                {
                    return Tuple.Create(false, false);
                }
                try
                {
                    bool owned;
                    using (var identity = new WindowsIdentity(token))
                    using (var current = WindowsIdentity.GetCurrent())
                    {
                        owned = identity.User == current.User;
                    }
                    int elevation, size;
                    bool elevated = NativeMethods.GetTokenInformation(token, NativeMethods.TokenElevation, out elevation, sizeof(int), out size) && elevation != 0;
                    return Tuple.Create(owned, elevated);
                }
                finally
                {
                    NativeMethods.CloseHandle(token);
                }
            }
            finally
            {
                NativeMethods.CloseHandle(process);
            }
        }
    }
}
