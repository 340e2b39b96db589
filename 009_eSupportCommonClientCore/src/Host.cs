using System.Net;
using System.Net.Sockets;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// The address of this machine, sent with the remote error log.
    /// </summary>
    public class Host
    {
        /// <summary>First IPv4 address of the host name, or "" when it has none.</summary>
        public static string GetMyIpAddress()
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return address.ToString();
                }
            }
            catch (SocketException)
            {
            }
            return string.Empty;
        }
    }
}
