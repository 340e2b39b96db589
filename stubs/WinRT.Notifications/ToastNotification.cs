// Stand-in for the Windows Runtime toasts (Windows.UI.Notifications). There is no action center here:
// ToastNotifier.Show appends "<app id><TAB><toast XML>" as one line to the file named by WINRT_TOAST_LOG
// (standard output when unset), and the toast is dismissed (Dismissed raised on a pool thread) after the
// banner time of a short toast.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }

        public DateTimeOffset? ExpirationTime { get; set; }

        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        internal void RaiseDismissed()
        {
            Dismissed?.Invoke(this, new ToastDismissedEventArgs());
        }
    }

    public sealed class ToastDismissedEventArgs
    {
    }

    public sealed class ToastFailedEventArgs
    {
    }

    public sealed class ToastNotifier
    {
        /// <summary>How long a short toast stays on screen.</summary>
        private static readonly TimeSpan BannerTime = TimeSpan.FromSeconds(7);
        private static readonly object g_fileLock = new object();
        private readonly string _applicationId;

        internal ToastNotifier(string applicationId)
        {
            _applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            string line = _applicationId + "\t" + notification.Content.GetXml();
            string path = Environment.GetEnvironmentVariable("WINRT_TOAST_LOG");
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine(line);
            }
            else
            {
                lock (g_fileLock)
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            Task.Delay(BannerTime).ContinueWith(_ => notification.RaiseDismissed());
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }
}
