/*
 * Reports whether a network is up, and turns later changes in network availability into calls of
 * two actions the caller supplies. NetworkUtils answers once, when asked. NetwrokActionUtils
 * subscribes in its constructor to the framework's static NetworkAvailabilityChanged event, and on
 * each raise it runs the connect action or the disconnect action.
 */
using System;
using System.Net.NetworkInformation;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class NetworkUtils
    {
        /// <summary>
        /// True when a network interface other than loopback is up.
        /// </summary>
        public static bool InternetConnectionAvailable
        {
            get
            {
                try
                {
                    return NetworkInterface.GetIsNetworkAvailable();
                }
                catch (Exception)
                {
                    // An exception from the framework query is reported as no connection, so
                    // callers get false instead of an error.
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Calls onConnect / onDisconnect when the network comes up or goes down.
    /// </summary>
    public sealed class NetwrokActionUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(NetwrokActionUtils));
        private readonly Action _onConnect;
        private readonly Action _onDisconnect;

        public NetwrokActionUtils(Action onConnect, Action onDisconnect)
        {
            _onConnect = onConnect;
            _onDisconnect = onDisconnect;
            try
            {
                // If subscribing fails, the instance still exists but its actions are never
                // called; the failure is only logged.
                NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChanged;
            }
            catch (Exception ex)
            {
                LOG.Debug($"Network changes can't be watched :: {ex.Message}");
            }
        }

        private void OnAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Either action may be null and is then skipped. An exception from the action is
            // logged here, so it never escapes into the code that raised the event.
            try
            {
                (e.IsAvailable ? _onConnect : _onDisconnect)?.Invoke();
            }
            catch (Exception ex)
            {
                LOG.Debug($"Network change action failed :: {ex.Message}");
            }
        }
    }
}
