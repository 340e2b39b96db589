/*
 * Watches Windows PnP device arrivals, removals and changes through three WMI event watchers and
 * hands each relevant one to EventProcessor as a peripheral status event. When the MTR pipe is
 * connected, a device counts if its name matches the listed peripherals; otherwise its WMI
 * properties decide, and centre-of-room console hubs always pass. Start either begins watching the
 * Zoom Rooms INI file or, when the MTR pipe is already up, seeds fixed default slots. It then
 * takes the MTR baseline, connects the event pipe and replays pending states. All slot and
 * baseline state lives in the static PeripheralInfo.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.PnpMonitor.Helper;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.EventProcessing;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.ZoomRooms;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.WMI
{
    public class PeripheralsChangeEvent : IPeripheralsChangeEvent
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(PeripheralsChangeEvent));

        /// <summary>
        /// Each watcher is built once and kept after StopEvent, so the null checks in
        /// RegisterWmiWatcher turn repeat registration into a no-op.
        /// </summary>
        private Win32PnPDeviceEventWatcher _deviceAddedWatcher;
        private Win32PnPDeviceEventWatcher _deviceRemovedWatcher;
        private Win32PnPDeviceEventWatcher _deviceModifiedWatcher;

        /// <summary>
        /// Non-null only while a Zoom Rooms INI watch runs; it is reset to null when the INI folder
        /// is missing so a later Start can try again.
        /// </summary>
        private ZoomRoomsWatchDog _zoomRoomsWatchDog;


        //initializer
        public PeripheralsChangeEvent()
        {   
           
        }

        public string Name
        {
            get { return "PeripheralsProvider"; }
        }

        /// <summary>
        /// Each watcher has its own try block, so one that throws does not stop the other two from
        /// being registered. Failures are only logged at Warn.
        /// </summary>
        public void RegisterWmiWatcher()
        {
            LOG.Info("Registering WMIEventWatchers");

              //Register device insert event
            try
            {
                 if (_deviceAddedWatcher == null)
                {
                    // WITHIN 10 makes WMI poll for new Win32_PnPEntity instances every 10 seconds,
                    // so an insert can be reported up to about 10 seconds late.
                    string eventString = "SELECT * FROM __InstanceCreationEvent WITHIN 10 WHERE TargetInstance ISA 'Win32_PnPEntity'";
                    _deviceAddedWatcher = new Win32PnPDeviceEventWatcher(eventString);
                    // If RegisterEvent returns false, the watcher stays assigned but unstarted,
                    // and later calls skip it because the field is no longer null.
                    if (_deviceAddedWatcher.RegisterEvent(DeviceInsertedEvent))
                    {
                        _deviceAddedWatcher.StartEvent();
                    }
                 }

             }
            catch (Exception ex)
            {
                LOG.Warn("WMI watcher failed to start for INSERT - " + ex.Message);

            }
            //Register device remove event
            try
            {
                if (_deviceRemovedWatcher == null)
                {
                    // Deletion events carry the removed entity in TargetInstance, which
                    // DeviceRemovedEvent reads for Name and DeviceID.
                    string eventString = "SELECT * FROM __InstanceDeletionEvent WITHIN 10 WHERE TargetInstance ISA 'Win32_PnPEntity'";
                    _deviceRemovedWatcher = new Win32PnPDeviceEventWatcher(eventString);
                    if (_deviceRemovedWatcher.RegisterEvent(DeviceRemovedEvent))
                    {
                        _deviceRemovedWatcher.StartEvent();
                    }

                }

            }
            catch (Exception ex)
            {
                LOG.Warn("WMI watcher failed to start for REMOVE - " + ex.Message);

            }

             //Register device modify event
            try
            {
                if (_deviceModifiedWatcher == null)
                {
                    // Modification events fire for any property change on a PnP entity, and every
                    // one that passes the filter is reported with error status.
                    string eventString = "SELECT * FROM __InstanceModificationEvent WITHIN 10 WHERE TargetInstance ISA 'Win32_PnPEntity'";
                    _deviceModifiedWatcher = new Win32PnPDeviceEventWatcher(eventString);
                    if (_deviceModifiedWatcher.RegisterEvent(DeviceModifiedEvent))
                    {
                        _deviceModifiedWatcher.StartEvent();
                    }

                }

            }
            catch (Exception ex)
            {

                LOG.Warn("WMI watcher failed to start for INSERT - " + ex.Message);
            }

            LOG.Info("Started watchers for CaaS Peripherals add and remove events");
        }

        /// <summary>
        /// Teardown stops each watcher under its own guard, then deletes the baseline snapshot file
        /// and stops the MTR config reader. The ?. calls tolerate watchers that were never created.
        /// </summary>
        public void UnRegisterWmiWatcher()
        {
            LOG.Info("UnRegistering WMIEventWatchers");
            try
            {
                _deviceAddedWatcher?.StopEvent();
            }
            catch (Exception ex)
            {
                LOG.Warn("WMI watcher failed to start for INSERT - " + ex.Message);
            }
            try
            {
                _deviceRemovedWatcher?.StopEvent();
            }
            catch (Exception ex)
            {
                LOG.Warn("WMI watcher failed to start for REMOVE - " + ex.Message);
            }
            try
            {
                _deviceModifiedWatcher?.StopEvent();
            }
            catch (Exception ex)
            {
                LOG.Warn("WMI watcher failed to start for INSERT - " + ex.Message);
            }
            LOG.Debug("Removing sample snapshot file on Wmi event UnRegister");
            // The file helper is a static on EventProcessor and may be null, in which case no file
            // is deleted.
            EventProcessing.EventProcessor._filehelper?.DeleteBaseLine();
            MTRPipeClientRunner.StopConfigReader();
            LOG.Info("Stop watchers for CaaS Peripherals add and remove events");
        }

        /// <summary>
        /// Seeds five slot types with fixed default device names, then recomputes the slots from
        /// them. Being private, it is reached only from the MTR branch of DefaultSlotInitializer.
        /// </summary>
        private void InitialisePeripheralSlot()
        {
            PeripheralInfo.UpdateDictonary(PeripheralType.Microphone, "Microphone (IXVEVO Bang & Olufsen Audio Module)");
            PeripheralInfo.UpdateDictonary(PeripheralType.ConfSpeaker, "Speakers (IXVEVO Bang & Olufsen Audio Module)");
            PeripheralInfo.UpdateDictonary(PeripheralType.Speaker, "Speakers (IXVEVO Elite Slice HD Audio)");
            PeripheralInfo.UpdateDictonary(PeripheralType.Camera, "Microsoft LifeCam Studio");
            PeripheralInfo.UpdateDictonary(PeripheralType.CenterOfRoomConsole, "Generic PnP Monitor");
            LOG.Info("Iitial Slot...");
            PeripheralInfo.PeripheralsSlot();
        }

        /// <summary>
        /// Zoom Rooms takes priority: a Zoom Room device with Zoom Rooms enabled never gets the MTR
        /// defaults. The MTR branch reads bIsMTRConnected before Start's own connection attempt, so
        /// if the pipe is not yet up, nothing is seeded and no config reader starts.
        /// </summary>
        public void DefaultSlotInitializer()
        {
            if (PeripheralInfo.IsZoomRoomDevice() && SliceLoader.IsZoomRoomEnabled())
            {
                LOG.Warn("This is a Zoom Room Device. ZoomRoomsInitializer needs to be start.");
                ZoomRoomsInitializer();
            }
            else if(MTRPipeClientRunner.bIsMTRConnected)
            {
                //If , MTR is Running at the time of Slice init.
                //Slice Initialiser will be called
                InitialisePeripheralSlot();
                LOG.Warn("This is a Microsoft Team Room supported Device. Configuration reader Timer needs to be start.");
                MTRPipeClientRunner.StartConfigReader();
            }

        }
        /// <summary>
        /// Order matters: slots are seeded first, then the MTR baseline is taken, and then pending
        /// peripheral states are processed. Every exception is swallowed, so a failed start leaves
        /// the agent running with no log entry. Seeding and baseline are one step under the slots'
        /// lock, so a WMI event arriving meanwhile is classified against the baseline, not the seed.
        /// </summary>
        public void Start()
        {
            try
            {
                lock (PeripheralInfo.DefaultPeripherals)
                {
                DefaultSlotInitializer();
                
                //MTR Connection Generator
                //Attempt to the Connection with MTR api to verify the configuration on the corrosponding device.
                if (!PeripheralInfo.IsZoomRoomDevice() || !SliceLoader.IsZoomRoomEnabled())
                {
                    // The connect result is ignored; the baseline is taken from the subscribe
                    // response only when the connected flag ends up set.
                    MTRPipeClientRunner.GenerateMTRConnectionForEvent();
                    if (MTRPipeClientRunner.bIsMTRConnected)
                        PeripheralInfo.SetPeripheralBaseline(MTRPipeClientRunner._SubscribeResponse);
                }
                }
                //Attempt to the Connection with TP api to verify the authentication
                TechPulsePipeClientRunner.GenerateConnectionForEvent();
                //Get the realtime custom peripherals state information using WMIC and processing 
                List<PnPDeviceDataClass> payloadData = EventProcessor.ProcessRealtimeEvents() ?? new List<PnPDeviceDataClass>();
                // The ?? turns a null from ProcessRealtimeEvents into an empty list, so nothing is
                // replayed and nothing throws. Only a non-empty list goes to FailureHandle.
                if (payloadData.Count > 0)
                {
                    EventProcessor.FailureHandle(payloadData);
                }
            }
            catch (Exception) { }
        }

        /*
         * zoom rooms init
         */
        private void ZoomRoomsInitializer()
        {
            // Creates at most one watchdog. OnINIFileChange is passed to InitWatchDog before the
            // INI folder is checked, and a missing folder discards the watchdog so a later call
            // retries.
            LOG.Info("Initialize ZoomRooms Initializer");
            //init zoom room watchdog
            if (_zoomRoomsWatchDog == null)
            {
                _zoomRoomsWatchDog = new ZoomRoomsWatchDog();
                _zoomRoomsWatchDog.InitWatchDog(OnINIFileChange);
                if (!Directory.Exists(_zoomRoomsWatchDog.ZoomRoomsINIPath))
                {
                   LOG.Info("Inexistent ZoomRooms " + _zoomRoomsWatchDog.ZoomRoomsINIPath + "viper.ini");
                   _zoomRoomsWatchDog = null;
                   return;
                }

                LOG.Info("Initiating new ZoomRooms WatchDog");
                //task to watch the ini file
                _zoomRoomsWatchDog.RunWatchTask = new Task(() => _zoomRoomsWatchDog.TaskToWatchINIFile());
                _zoomRoomsWatchDog.RunWatchTask.Start();

            }
            
        }

        //on change to ini file
        private void OnINIFileChange()
        {
            // Each queued MIC value, then each SPK value, is applied as a baseline in order. Each
            // list is then cleared so the next change does not re-apply it, and the slots are
            // recomputed even with no watchdog.
            if (_zoomRoomsWatchDog != null)
            {
                LOG.Info("Events to viper.ini file received");
                _zoomRoomsWatchDog.ZoomRoomsINIMICEvents.ForEach(PrintMICEvents);
                _zoomRoomsWatchDog.ZoomRoomsINIMICEvents.Clear();

                _zoomRoomsWatchDog.ZoomRoomsINISPKEvents.ForEach(PrintSPKEvents);
                _zoomRoomsWatchDog.ZoomRoomsINISPKEvents.Clear();
            }

            PeripheralInfo.PeripheralsSlot();
        }

        //print MIC events
        private void PrintMICEvents(string sVal)
        {
           LOG.Warn(" MIC \t: " + sVal);
           PeripheralInfo.SetPeripheralZoomRoomsBaseline(PeripheralType.Microphone, sVal);
        }

        //print SPK events
        private void PrintSPKEvents(string sVal)
        {
            LOG.Warn(" SPK \t: " + sVal);
            // Speaker values set the Speaker type, not ConfSpeaker.
            PeripheralInfo.SetPeripheralZoomRoomsBaseline(PeripheralType.Speaker, sVal);
        }
        /// <summary>
        /// Stop does nothing; the watchers are stopped only through UnRegisterWmiWatcher.
        /// </summary>
        public void Stop()
        {
        }
        //Function to get message on Device Inserted event
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            // A new EventProcessor is made per event. Any failure, including a missing
            // TargetInstance, is logged at Warn and the event is dropped.
            EventProcessing.EventProcessor eventProcessor = new EventProcessing.EventProcessor();
            try
            {
                ManagementBaseObject instance = GetDeviceMsg(e.NewEvent);
                LOG.Info("Collecting peripheral information Message For inserted event: ");
                LOG.Info("Name of inserted device: " + instance.GetPropertyValue("Name")?.ToString());
                LOG.Info("DevicePnPID of inserted device: " + instance.GetPropertyValue("DeviceID")?.ToString());
                string PeripheralName = instance.GetPropertyValue("Name")?.ToString();
                bool IsCORUsbHub = false;
                PeripheralType _PeripheralType = PeripheralType.NotListed;
                // With MTR connected, the type comes from matching Name against the listed
                // peripherals; otherwise it is derived from the whole WMI instance.
                if (MTRPipeClientRunner.bIsMTRConnected)
                {
                    _PeripheralType = PeripheralInfo.IsPeripheralListed(PeripheralName);
                }
                else
                {
                    _PeripheralType = PeripheralInfo.GetPeripheralType(instance);
                }
                // The console check always uses the instance-based type. A console hub therefore
                // passes the filter even when the name lookup returns NotListed, and is then
                // reported with type NotListed.
                if (PeripheralInfo.GetPeripheralType(instance) == PeripheralType.CenterOfRoomConsole) 
                { 
                   IsCORUsbHub = true; 
                }
                if ((PeripheralType.NotListed != _PeripheralType) || IsCORUsbHub)
                {
                    LOG.Info("WMI started for Inserted of peripheral : " + PeripheralName + " with type :" + _PeripheralType.ToString());
                    // Insert maps to detected, remove to missing and modify to error; the three
                    // handlers differ only in this status and their log text.
                    eventProcessor.ProcessWMIResult(instance, PeripheralStatus.detected, _PeripheralType);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception getting properties while DeviceInsertedEvent: " + ex.Message);
            }

        }
        //Function to get message on Device Deleted Event
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            EventProcessing.EventProcessor eventProcessor = new EventProcessing.EventProcessor();
            try
            {
                ManagementBaseObject instance = GetDeviceMsg(e.NewEvent);
                LOG.Info("Collecting peripheral information Message For Removed event: ");
                LOG.Info("Name of Removed device: " + instance.GetPropertyValue("Name")?.ToString());
                LOG.Info("DevicePnPID of Removed device: " + instance.GetPropertyValue("DeviceID")?.ToString());
                string PeripheralName = instance.GetPropertyValue("Name")?.ToString();

                bool IsCORUsbHub = false;
                PeripheralType _PeripheralType = PeripheralType.NotListed;
                if (MTRPipeClientRunner.bIsMTRConnected)
                {
                    _PeripheralType = PeripheralInfo.IsPeripheralListed(PeripheralName);
                }
                else
                {
                    _PeripheralType = PeripheralInfo.GetPeripheralType(instance);
                }
                if (PeripheralInfo.GetPeripheralType(instance) == PeripheralType.CenterOfRoomConsole) 
                { 
                   IsCORUsbHub = true; 
                }
                if ((PeripheralType.NotListed != _PeripheralType) || IsCORUsbHub)
                {
                    LOG.Info("WMI started for Removed of peripheral : " + PeripheralName + " with type :" + _PeripheralType.ToString());
                    eventProcessor.ProcessWMIResult(instance, PeripheralStatus.missing, _PeripheralType);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception getting properties while DeviceRemovedEvent : " + ex.Message);
            }

        }

        private void DeviceModifiedEvent(object sender, EventArrivedEventArgs e)
        {
            EventProcessing.EventProcessor eventProcessor = new EventProcessing.EventProcessor();
            try
            {
                ManagementBaseObject instance = GetDeviceMsg(e.NewEvent);
                LOG.Info("Collecting peripheral information Message For modified event: ");
                LOG.Info("Name of modified device: " + instance.GetPropertyValue("Name")?.ToString());
                LOG.Info("DevicePnPID of modified device: " + instance.GetPropertyValue("DeviceID")?.ToString());
                string PeripheralName = instance.GetPropertyValue("Name")?.ToString();
                bool IsCORUsbHub = false;
                PeripheralType _PeripheralType = PeripheralType.NotListed;
                if (MTRPipeClientRunner.bIsMTRConnected)
                {
                    _PeripheralType = PeripheralInfo.IsPeripheralListed(PeripheralName);
                }
                else
                {
                    _PeripheralType = PeripheralInfo.GetPeripheralType(instance);
                }
                if (PeripheralInfo.GetPeripheralType(instance) == PeripheralType.CenterOfRoomConsole) 
                { 
                   IsCORUsbHub = true; 
                }
                if ((PeripheralType.NotListed != _PeripheralType)|| IsCORUsbHub)
                {
                    LOG.Info("WMI started for Modify of peripheral : " + PeripheralName + " with type :" + _PeripheralType.ToString());
                    // Any property change on a matched device is reported as error, whatever the
                    // change was.
                    eventProcessor.ProcessWMIResult(instance, PeripheralStatus.error, _PeripheralType);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception getting properties DeviceModifiedEvent: " + ex.Message);
            }

        }


        //Function to fetach target instance from event packet
        private ManagementBaseObject GetDeviceMsg(ManagementBaseObject v)
        {
            // WMI intrinsic events wrap the affected Win32_PnPEntity in TargetInstance. A missing
            // or differently typed value throws here, and the calling handler's catch drops the
            // event. The object returned is always that TargetInstance.
            ManagementBaseObject obj =(ManagementBaseObject) (v)["TargetInstance"];
            PropertyData property = obj.Properties["ClassGuid"];
            if (null == property)
            {
                return obj;
            }
            object value = property.Value;
            if (null == value)
            {
                return obj;
            }
            string pptValue = value.ToString();
            return obj;
        }
    }
}
