using System;
using System.IO;
using System.Net;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.DownloadManager
{
    /// <summary>
    /// Downloads one file at a time over HTTP(S) (or file://), reporting its progress; StopDownload ends the
    /// running download.
    /// </summary>
    public static class DownloadManager
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DownloadManager));

        private const int BlockSize = 81920;

        private static volatile bool _isStopRequested;

        private static volatile WebRequest _request;

        /// <summary>
        /// Writes the file at url to filePath through the proxy (null: the system's), calling progress with
        /// the percentage done and the length. False when the download failed or was stopped (a partial file
        /// is removed); isNetworkError is set when no server answered.
        /// </summary>
        public static bool DownloadFile(string url, string filePath, IWebProxy proxy, Action<int, int> progress, out bool isNetworkError)
        {
            isNetworkError = false;
            _isStopRequested = false;
            try
            {
                WebRequest request = WebRequest.Create(url);
                if (proxy != null)
                {
                    request.Proxy = proxy;
                }
                _request = request;
                using (WebResponse response = request.GetResponse())
                using (Stream source = response.GetResponseStream())
                using (FileStream target = File.Create(filePath))
                {
                    long length = response.ContentLength;
                    long done = 0;
                    byte[] block = new byte[BlockSize];
                    int read;
                    while (!_isStopRequested && (read = source.Read(block, 0, block.Length)) > 0)
                    {
                        target.Write(block, 0, read);
                        done += read;
                        progress?.Invoke(length > 0 ? (int)(done * 100 / length) : 0, (int)length);
                    }
                }
                if (_isStopRequested)
                {
                    Logger.Info("Download stopped: " + url);
                    File.Delete(filePath);
                    return false;
                }
                return true;
            }
            catch (WebException ex)
            {
                isNetworkError = ex.Response == null && ex.Status != WebExceptionStatus.RequestCanceled;
                Logger.Error(string.Format("Download of {0} failed: {1}", url, ex.Message));
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Download of {0} failed: {1}", url, ex.Message));
            }
            finally
            {
                _request = null;
            }
            try { File.Delete(filePath); } catch (Exception) { }
            return false;
        }

        public static void StopDownload()
        {
            _isStopRequested = true;
            _request?.Abort();
        }
    }
}
