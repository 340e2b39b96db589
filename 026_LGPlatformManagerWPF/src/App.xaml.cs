/*
 * Enforces a single running instance by trying to take ownership of a named system mutex at
 * startup. The first instance continues with normal WPF startup. A later instance finds the
 * already-open window by its title, sends it a custom message, brings it to the foreground and
 * exits the process. The mutex is stored in a field so the reference lives as long as the
 * application. Any exception during this check is shown in a message box, and the application then
 * shuts down.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace LGPlatformManagerWPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex _mutex = null;

        private const int WM_USER = 1024;
        /// <summary>
        /// Custom message number above the WM_USER base, 1024 + 350 = 1374, sent to the window of
        /// the running instance.
        /// </summary>
        private const int WM_WINDOWNORMAL = (1024 + 350);

        private const int SW_HIDE = 0x00000000;
        private const int SW_RESTORE = 0x00000009;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);
        protected override void OnStartup(StartupEventArgs e)
        {
            string mutexName = "LGPlatformManagerWPF";
            bool createdNew;
            try
            {
                // Requesting initial ownership makes createdNew true only for the process that
                // created the named mutex, so a second launch gets false while the first instance
                // still holds it.
                _mutex = new Mutex(true, mutexName, out createdNew);

                if (createdNew)
                {
                    base.OnStartup(e);
                }
                else
                {
                    // Searches top-level windows by title alone (null class name), so if no window
                    // has exactly this title, nothing is signalled and the process just exits.
                    IntPtr ipWindowHandle = FindWindow(null, "SELSALIO PlatformManagerWPF");

                    if (ipWindowHandle != IntPtr.Zero)
                    {
                        // SendMessage blocks until the target window has processed the message,
                        // and only then is focus requested.
                        SendMessage((int)ipWindowHandle, (WM_WINDOWNORMAL), 1, 0);
                        SetForegroundWindow(ipWindowHandle);
                    }

                    // Ends the duplicate process at once, so normal startup never runs for it.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace + "\n\nApplication Existing...", "Exception thrown");
                Current.Shutdown();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }
    }
}
