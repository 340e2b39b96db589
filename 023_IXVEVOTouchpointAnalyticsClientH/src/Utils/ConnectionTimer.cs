/*
 * Runs two independent System.Timers.Timer loops that retry pipe connections in the background.
 * The one-minute timer keeps trying the event pipe. Once a tick finds that pipe running, it
 * replays the pending real-time events through the failure handler and stops itself. The
 * three-minute timer keeps opening or refreshing the MTR pipe and then recomputes the peripheral
 * slots. AutoReset is left at its default, so Elapsed handlers repeat on thread-pool threads until
 * stopped.
 */
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.EventProcessing;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils
{
    public class ConnectionTimer
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(ConnectionTimer));
        /// <summary>
        /// Drives OnTimer; started by StartTimer and stopped by StopTimer or by OnTimer itself.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Drives On_Configtimer; only StartMTRConfigTimer and StopMTRConfigTimer touch it.
        /// </summary>
        private System.Timers.Timer _Configtimer;


        /// <summary>
        /// Both timers are created idle and without handlers, so nothing fires until one of the
        /// Start methods wires a handler and starts its timer.
        /// </summary>
        public ConnectionTimer()
        {
            _timer = new System.Timers.Timer();
            _Configtimer = new System.Timers.Timer();
        }
        public void StartTimer()
        {
            try
            {
                LOG.Info("Starting timer");
                SetTimerForJobTriggerInterval();


            }
            catch (Exception ex)
            {
                LOG.Error("Error during  StartTimer(). Error message:" + ex.Message);
            }
        }
        /// <summary>
        /// Stop pauses the timer but leaves the handler attached and keeps the timer object.
        /// </summary>
        public void StopTimer()
        {
            try
            {
                LOG.Info("Stopping Timer");
                _timer.Stop();
            }
            catch (Exception ex)
            {
                LOG.Error("Error while StopTimer(). Error message:" + ex.Message);
            }
            
        }

       

        public void StartMTRConfigTimer()
         {
            try
            {
                LOG.Info("Starting MTRConfigTimer");
                SetTimerForConfigRead();
            }
            catch (Exception ex)
            {    
                LOG.Error("Error during  StartTimer(). Error message:" + ex.Message);
            }
        }

        public void StopMTRConfigTimer()
        {
            try
            {          
                LOG.Info("Stopping Timer");
                _Configtimer.Stop();
            }
            catch (Exception ex)
            {
                LOG.Error("Error while StopMTRConfigTimer(). Error message:" + ex.Message);
            }
            
        }

        private void SetTimerForJobTriggerInterval()
        {
            try
            {
                LOG.Info("SetTimerForJobTriggerInterval(): Begin.");
                // The handler is attached before Start so no tick arrives unhandled, and the first
                // tick comes one full interval after Start.
                _timer.Elapsed += new ElapsedEventHandler(OnTimer);
                _timer.Interval = 60000; // set to 1 minute
                _timer.Start();
                LOG.Info("SetTimerForJobTriggerInterval(): End.");
            }
            catch (Exception ex)
            {
                LOG.Error("Error during SetTimerForJobTriggerInterval(). Error Message: " + ex.ToString());
            }
        }

        private void SetTimerForConfigRead()
        {
            try
            {
                LOG.Info("SetTimerForConfigRead(): Begin.");
                _Configtimer.Elapsed += new ElapsedEventHandler(On_Configtimer);
                _Configtimer.Interval = 60000*3; // set to 3 minutes
                _Configtimer.Start();
                LOG.Info("SetTimerForConfigRead(): End.");
            }
            catch (Exception ex)
            {
                LOG.Error("Error during SetTimerForConfigRead(). Error Message: " + ex.ToString());
            }
        }
        public void On_Configtimer(Object sender, ElapsedEventArgs args)
        {
            try
            {
                LOG.Info("On_Configtimer(): Begin.");
                // If the MTR pipe is down and reconnecting fails, the tick ends before the slot
                // refresh and tries again three minutes later. A live pipe is refreshed instead of
                // reopened.
                if (!MTRPipeClientRunner.IsRunning())
                {
                    if (MTRPipeClientRunner.GenerateMTRConnectionForEvent().ToString() != AnalyticsResult.Success.ToString())
                    {
                        LOG.Warn("still MTR is not connected. Using default one.");
                        return;
                    }
                }
                else
                {
                    MTRPipeClientRunner.RefreshtheMTRConnection();
                }
               //the data is fetach from the standby configuration
                PeripheralInfo.PeripheralsSlot();
            }
            catch (Exception ex)
            {
                LOG.Error("Error during On_Configtimer() Tolerance time. Error Message: " + ex.ToString());
            }
            LOG.Info("On_Configtimer(): End.");
        }

        public void OnTimer(Object sender, ElapsedEventArgs args)
        {
            try
            {
                LOG.Info("OnTimer(): Begin.");
                // A tick that has to open the connection does nothing else. Pending events are
                // replayed only on a later tick that finds IsRunning already true.
                if (!TechPulsePipeClientRunner.IsRunning())
                {
                    if (TechPulsePipeClientRunner.GenerateConnectionForEvent().ToString() != AnalyticsResult.Success.ToString())
                    {
                        LOG.Warn("TM is not connected.");
                        return;
                    }
                }
                else
                {
                    //Process all failure events
                    LOG.Warn("Connection restored processing the pending events.");
                    List<PnPDeviceDataClass> payloadData = new List<PnPDeviceDataClass>();
                    // A null result throws at Count and lands in the catch before StopTimer, so
                    // the timer keeps ticking and tries again next minute.
                    payloadData = EventProcessor.ProcessRealtimeEvents();
                    if (payloadData.Count > 0)
                    {
                        EventProcessor.FailureHandle(payloadData);
                    }
                    // Within this class, this is the only place the one-minute timer stops itself;
                    // failed connection attempts keep it running.
                    StopTimer();//the processing is happening in the realtime event processor the connection manager needs to stop the tm
                    LOG.Warn("Timer is stopped.");
                }
            }
            catch (Exception ex)
            {
                LOG.Error("Error during OnTimer() Tolerance time. Error Message: " + ex.ToString());
            }
        }
    }
}
