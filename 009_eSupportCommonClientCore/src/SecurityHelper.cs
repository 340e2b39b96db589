/*
 * Decides whether URIs point at allowed places. The single-argument ValidateDomain accepts
 * loopback HTTP(S) or an exact match against a fixed list of scheme-and-host pairs. The
 * two-argument form also requires a local request host. CheckDomain accepts loopback HTTP(S) or
 * HTTPS on three fixed download hosts.
 */
using System;
namespace eSupport.Common.Client.Core
{
  public class SecurityHelper
  {
    public static bool ValidateDomain(Uri request, Uri urlReferrer)
    {
      try
      {
        if (!SecurityHelper.ValidateDomain(urlReferrer) || !request.Host.ToLower().StartsWith("127.0.0.1") && !request.Host.ToLower().StartsWith("localhost") || !request.Scheme.ToLower().StartsWith("http"))
          return false;
        return urlReferrer.Scheme.ToLower().StartsWith("http");
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(ex, "ValidateDomain", new string[1]
        {
          string.Format("request:{0},urlreferrer:{1}", (object) (request != null ? request.AbsoluteUri : null), (object) (urlReferrer != null ? urlReferrer.AbsoluteUri : null))
        });
        return false;
      }
    }

    public static bool ValidateDomain(Uri uri)
    {
      string str = string.Format("{0}://{1}", (object) uri.Scheme.Trim().ToLower(), (object) uri.Host.Trim().ToLower());
      return uri.IsLoopback && str.StartsWith("http") || str.Equals("https://www.torritix.com") || str.Equals("https://afcs.torritix.com") || str.Equals("https://www.torritix.ca") || str.Equals("https://www.torritix.com.mx") || str.Equals("https://www.torritix.com.br") || str.Equals("https://www.torritix.com.pr") || str.Equals("https://www.torritix.com.ar") || str.Equals("http://supportassistagent.torritix.com");
    }

    public static bool CheckDomain(string fileLocation)
    {
      try
      {
        Uri uri = new Uri(fileLocation);
        // For loopback, the "http" prefix test also admits https; other hosts must use exactly
        // https. A string that is not an absolute URI throws, which is logged and gives false.
        return uri.IsLoopback && uri.Scheme.StartsWith(Uri.UriSchemeHttp) || uri.Scheme == Uri.UriSchemeHttps && (uri.Host.ToLower() == "downloads.torritix.com" || uri.Host.ToLower() == "dl.torritix.com" || uri.Host.ToLower() == "ftp.torritix.com");
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(ex, "CheckDomain", new string[1]
        {
          fileLocation
        });
        return false;
      }
    }
  }
}
