/*
 * Sends one peripheral event over the event pipe, opening the connection first when it is not
 * running. If that attempt does not report success, a retry timer is started and false is returned
 * without sending; any exception also yields false.
 */
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Payload
{
    public class EventPayloadCreator
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(EventPayloadCreator));
        
        public static bool GeneratePayload(PnPDeviceDataClass payloadData)
        {
            try
            {
                LOG.Info("GeneratePayload(): Begin.");
                LOG.Warn(string.Format("Payload {0} ", payloadData));

                if (!TechPulsePipeClientRunner.IsRunning())
                {
                    // Results are compared by enum name, so any result named Success counts as
                    // connected. On failure a new ConnectionTimer ticks every minute until a later
                    // tick finds the pipe running and stops it.
                    if (TechPulsePipeClientRunner.GenerateConnectionForEvent().ToString() != AnalyticsResult.Success.ToString())
                    {
                        ConnectionTimer connectionTimer = new ConnectionTimer();
                        connectionTimer.StartTimer();
                        return false;
                    }
                }

                return TechPulsePipeClientRunner.SendEvent(payloadData);
             }
            catch (Exception ex)
            {
                LOG.Error("Error during OnTimer() Tolerance time. Error Message: " + ex.ToString());
            }
            return false;
        }
    }
}
