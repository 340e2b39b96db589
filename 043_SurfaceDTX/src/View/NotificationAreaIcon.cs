/*
 * Registers a notification-area icon through Shell_NotifyIcon once a window's HwndSource is handed
 * to StartTrayBackgroundWatcher; until then, changes to Icon and Text are only stored. Show sends
 * NIM_ADD on its first call and NIM_MODIFY afterwards, and m_added records which one applies. The
 * window hook adds the icon again after the taskbar is re-created, and turns the shell's mouse
 * callbacks into the bubbling MouseClick event. Each Icon change creates a native icon handle that
 * this element owns and destroys once it is replaced, and disposing the source deletes the icon
 * from the shell.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SurfaceDTX.View
{
    /// <summary>
    /// The application's icon in the notification area (shell32 Shell_NotifyIcon), placed in the window: shows Icon
    /// with Text as its tip, raises MouseClick when clicked, adds itself again when the taskbar is re-created
    /// (explorer restart) and goes away with the window's HwndSource.
    /// </summary>
    public class NotificationAreaIcon : FrameworkElement
    {
        /// <summary>
        /// Callback message id the shell posts to the window for mouse activity on the icon;
        /// offsetting from WM_USER keeps it out of the range of system messages.
        /// </summary>
        private const int WM_TRAYMOUSEMESSAGE = NativeMethods.WM_USER + 1024;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so the
        /// shell's broadcast after a taskbar restart can be matched against msg.
        /// </summary>
        private static readonly int WM_TASKBARCREATED = SafeNativeMethods.RegisterWindowMessage("TaskbarCreated");

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(ImageSource), typeof(NotificationAreaIcon), new PropertyMetadata(null, OnIconChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(NotificationAreaIcon), new PropertyMetadata(null, (d, e) => ((NotificationAreaIcon)d).Show()));

        public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent(
            nameof(MouseClick), RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotificationAreaIcon));

        private HwndSource m_source;
        private IntPtr m_iconHandle;
        private bool m_added;

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public event MouseButtonEventHandler MouseClick
        {
            add => AddHandler(MouseClickEvent, value);
            remove => RemoveHandler(MouseClickEvent, value);
        }

        /// <summary>
        /// Adds the icon with the window as the receiver of its mouse messages and of the taskbar's re-creation.
        /// </summary>
        public void StartTrayBackgroundWatcher(HwndSource source)
        {
            m_source = source;
            source.AddHook(WndProc);
            // Remove also clears m_source, so later Icon or Text changes no longer reach the
            // shell.
            source.Disposed += (sender, e) => Remove();
            Show();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_TASKBARCREATED)
            {
                // The new taskbar holds no icon for this window, so NIM_MODIFY would find nothing;
                // clearing m_added makes Show send NIM_ADD instead.
                m_added = false;
                Show();
            }
            else if (msg == WM_TRAYMOUSEMESSAGE)
            {
                // With the default callback version, lParam holds the mouse message itself; only
                // left and right button-up raise MouseClick, while every tray message is still
                // marked handled.
                int mouseMessage = lParam.ToInt32();
                if (mouseMessage == NativeMethods.WM_LBUTTONUP || mouseMessage == NativeMethods.WM_RBUTTONUP)
                {
                    var button = mouseMessage == NativeMethods.WM_LBUTTONUP ? MouseButton.Left : MouseButton.Right;
                    RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, button) { RoutedEvent = MouseClickEvent });
                }
                handled = true;
            }
            return IntPtr.Zero;
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (NotificationAreaIcon)d;
            // The old handle is destroyed only after Show has passed the new one to the shell, so
            // the shell is never left holding a destroyed handle.
            IntPtr old = icon.m_iconHandle;
            icon.m_iconHandle = ToIconHandle(e.NewValue as BitmapSource);
            icon.Show();
            if (old != IntPtr.Zero)
            {
                DestroyIcon(old);
            }
        }

        private void Show()
        {
            // Without a window there is no hWnd to register, so the stored Icon and Text wait for
            // the first Show after the watcher starts.
            if (m_source == null)
            {
                return;
            }
            var data = new NativeMethods.NOTIFYICONDATA
            {
                hWnd = m_source.Handle,
                uFlags = NativeMethods.NIF_MESSAGE | NativeMethods.NIF_ICON | NativeMethods.NIF_TIP,
                uCallbackMessage = WM_TRAYMOUSEMESSAGE,
                hIcon = m_iconHandle,
                szTip = Text ?? string.Empty
            };
            UnsafeNativeMethods.Shell_NotifyIcon(m_added ? NativeMethods.NIM_MODIFY : NativeMethods.NIM_ADD, data);
            m_added = true;
        }

        private void Remove()
        {
            if (m_added)
            {
                // NIM_DELETE identifies the icon by hWnd and uID; uID stays at its default in both
                // Show and here, so they match.
                UnsafeNativeMethods.Shell_NotifyIcon(NativeMethods.NIM_DELETE, new NativeMethods.NOTIFYICONDATA { hWnd = m_source.Handle });
                m_added = false;
            }
            m_source = null;
        }

        /// <summary>
        /// The image as an icon handle for the shell (through a PNG copy), or zero without an image.
        /// </summary>
        private static IntPtr ToIconHandle(BitmapSource image)
        {
            // A null image, or one that is not a BitmapSource, yields zero, and Show then passes a
            // zero hIcon.
            if (image == null)
            {
                return IntPtr.Zero;
            }
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                // GetHicon creates a separate handle that outlives the disposed bitmap;
                // OnIconChanged destroys it with DestroyIcon when it is replaced.
                using (var bitmap = new System.Drawing.Bitmap(stream))
                {
                    return bitmap.GetHicon();
                }
            }
        }

        [DllImport(ExternDll.User32)]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
