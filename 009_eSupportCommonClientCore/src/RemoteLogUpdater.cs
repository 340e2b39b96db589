/*
 * Sends log entries to the configured Post URL on background threads. Update checks that logging
 * is ON and that the per-process count is below DsdLogLimit (default 25). It then builds form
 * fields with an encrypted UTC timestamp and starts a thread running uploadData, which posts
 * through each proxy in turn until one succeeds.
 */
using System;
using System.Collections.Specialized;
using System.Threading;

namespace eSupport.Common.Client.Core
{
  public class RemoteLogUpdater
  {
    /// <summary>
    /// Counts uploads started in this process. It is never decreased, so once it reaches the limit
    /// every later Update sends nothing; failed uploads still count.
    /// </summary>
    private static int CanUpload = 0;
    private static readonly object lockUpdater = new object();
    private static readonly object lockUpload = new object();

    public static void Update(string serviceTag, string logType, string data)
    {
      lock (RemoteLogUpdater.lockUpdater)
      {
        try
        {
          if (!DorreRaConfig.CanLog.ToUpper().Equals("ON"))
            return;
          string dsdLogLimit = DorreRaConfig.DsdLogLimit;
          // A non-numeric limit makes int.Parse throw, the empty catch absorbs it, and nothing is
          // sent.
          int num = string.IsNullOrEmpty(dsdLogLimit) ? 25 : int.Parse(dsdLogLimit);
          if (RemoteLogUpdater.CanUpload < num)
          {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            // The UTC time, formatted as yyyyMMddHHmmss, is encrypted with CryptoHelper.encrypt
            // and a fixed key to form the Signature field.
            string signature = CryptoHelper.encrypt(now.ToString("yyyyMMddHHmmss"), "SIGNATURE-KEY-PLACEHOLDER");
            NameValueCollection urlParams = new NameValueCollection();
            urlParams.Add("Signature", signature);
            urlParams.Add("Tag", serviceTag);
            urlParams.Add("Type", logType);
            // Scan logs whose type contains "scanresultic" are URL-escaped, and other scan types
            // go raw. Non-scan data is cut to its first 32500 characters before escaping.
            if (logType.ToLower().Contains("scan"))
              urlParams.Add("Data", logType.ToLower().Contains("scanresultic") ? Uri.EscapeDataString(data) : data);
            else
              urlParams.Add("Data", data.Length < 32500 ? Uri.EscapeDataString(data) : Uri.EscapeDataString(data.Substring(0, 32500)));
            ++RemoteLogUpdater.CanUpload;
            Thread uploadThread = new Thread(new ParameterizedThreadStart(RemoteLogUpdater.uploadData));
            uploadThread.Start((object) urlParams);
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// lockUpload makes uploads run one at a time. Nothing is posted if the Post URL fails
    /// ValidateDomain. After a proxy fails, the loop waits one second and tries the next; it stops
    /// after the first success.
    /// </summary>
    private static void uploadData(object parms)
    {
      lock (RemoteLogUpdater.lockUpload)
      {
        NameValueCollection data = parms as NameValueCollection;
        string post = DorreRaConfig.Post;
        Utility.ResetProxy();
        if (!SecurityHelper.ValidateDomain(new Uri(post)))
          return;
        foreach (byte proxy in Utility.GetProxies())
        {
          CustomWebClient webClient = (CustomWebClient) null;
          try
          {
            webClient = Utility.GetWebClient(proxy, 0, 0, false);
            webClient.UploadValues(post, data);
            if (webClient != null)
            {
              webClient.Dispose();
            }
            break;
          }
          catch (Exception)
          {
            if (webClient != null)
              webClient.Dispose();
            Thread.Sleep(1000);
          }
        }
      }
    }
  }
}
