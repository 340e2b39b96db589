/*
 * Turns Windows device arrivals and removals, plus a periodic timer tick, into PnPEntityModel
 * events sent through the base class's PublishEvent. The JSON in the setting's Arguments is
 * deserialized once in the constructor. It supplies the class-GUID filter, the WMI polling
 * intervals and the timer period in hours. RegisterEvent creates and starts any missing WMI
 * watcher on Win32_PnPEntity creation or deletion and starts the timer. UnRegisterEvent stops and
 * disposes the watchers and resets them to null, so the two calls can alternate repeatedly. Device
 * events whose class GUID fails the filter are dropped.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;
using log4net;
using Newtonsoft.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.PnpMonitor.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Publisher
{
    public class PnPDeviceChangedPublisher : EventMonitorPublisher
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPDeviceChangedPublisher));
        /// <summary>
        /// Created in the constructor; RegisterEvent and UnRegisterEvent only start and stop it.
        /// </summary>
        private Commons.Utils.TimerActionUtils _stateTimer = null;
        /// <summary>
        /// Null until RegisterEvent creates it and again after unregistering; the null check in
        /// RegisterEvent relies on this.
        /// </summary>
        private Win32PnPDeviceEventWatcher _deviceAddedWatcher = null;
        private Win32PnPDeviceEventWatcher _deviceRemovedWatcher = null;
        /// <summary>
        /// Used when the Events setting is empty; RegisterEvent looks for the substrings "detected"
        /// and "removed".
        /// </summary>
        private const string DefaultArgs = "removed,detected";
        /// <summary>
        /// Timer period in hours when UpdateFrequency is not positive.
        /// </summary>
        private const int DefaultFrequency = 24;
        /// <summary>
        /// Seconds placed in the WQL WITHIN clause, the interval at which WMI polls for instance
        /// events.
        /// </summary>
        private const int DefaultEventPollingFrequencySec = 10;
        private const string TIMER_EVENT = "timetriggered";
        private readonly DeviceChangedSettingArgs _serializedSetting;
        private const string _parentPropertyKey = "DEVPKEY_Device_Parent";

        public PnPDeviceChangedPublisher(PublisherSetting setting)
        {
            Setting = setting;
            // Arguments must hold JSON text; every other member reads the resulting settings
            // object.
            _serializedSetting = JsonConvert.DeserializeObject<DeviceChangedSettingArgs>(Setting.Arguments?.ToString());
            RegisterTimer();
        }
        internal override string Name => typeof(PnPDeviceChangedPublisher).Name;

        /// <summary>
        /// An empty or missing GUID list lets every device class through. Example: with GUIDs {A},
        /// a device of class A passes and one of class B is dropped.
        /// </summary>
        private bool ShouldCollectGuid(Guid guid)
        {
            var guids = _serializedSetting.GUIDs;
            if (guids == null || guids.Length == 0)
            {
                return true;
            }
            else if (guids.Contains(guid))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void RegisterTimer()
        {
            // Example: UpdateFrequency 0 gives a 24-hour period, while 6 gives 6 hours.
            var frequency = _serializedSetting.UpdateFrequency > 0 ? _serializedSetting.UpdateFrequency : DefaultFrequency;
            _stateTimer = new TimerActionUtils(TimeSpan.FromHours(frequency), TimerNotification);
            LOG.Info("Timer started");
        }

        private void TimerNotification()
        {
            // Timer events carry only a type and a time, with no device message and no DataSource.
            var info = new PnPEntityModel()
            {
                 EventType  = TIMER_EVENT,
                EventTime = DateTime.Now
            };
            LOG.Info("Time triggered notification ...");
            PublishEvent(info);
        }

        /// <summary>
        /// A deletion is published as "missing" only when the device passed the GUID filter and
        /// reading its properties did not throw.
        /// </summary>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            var data = new PnPEntityModel()
            {
                DataSource = Name,
                EventType = "missing"
            };
            try
            {
                data.Message = GetDeviceMsg(e.NewEvent);
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception getting properties : " + ex.Message);
            }
            if (data.Message != null)
            {
                PublishEvent(data);
            }
        }

        private ManagementBaseObject GetDeviceMsg(ManagementBaseObject v)
        {
            // For WMI instance creation and deletion events, TargetInstance is the affected
            // Win32_PnPEntity object.
            var info = (ManagementBaseObject)v["TargetInstance"];

            // A missing ClassGuid passes null to the Guid constructor, which throws; the calling
            // handler catches this, and the event is dropped.
            Guid guid = new System.Guid(info.GetPropertyValue("ClassGuid")?.ToString());
            if (ShouldCollectGuid(guid))
            {
                return info;
            }
            return null;
        }
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            var data = new PnPEntityModel()
            {
                DataSource = Name,
                EventType = "detected"
            };
            try
            {
                data.Message = GetDeviceMsg(e.NewEvent);
                // If the parent lookup throws, Message is already set, so the event is still
                // published without a parent.
                data.DeviceParentParent = GetDeviceProperty(data.Message);
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception getting properties : " + ex.Message);
            }
            if (data.Message != null)
            {
                PublishEvent(data);
            }
        }
        private Win32PnPDeviceEventWatcher ResgiterDeviceAddedWatcher()
        {
            Win32PnPDeviceEventWatcher watcher = null;
            try
            {
                // Example: DetectedEventPollingInterval 0 produces "WITHIN 10".
                var frequency = _serializedSetting.DetectedEventPollingInterval > 0 ? _serializedSetting.DetectedEventPollingInterval : DefaultEventPollingFrequencySec;
                watcher = new Win32PnPDeviceEventWatcher(new WqlEventQuery($"SELECT * FROM __InstanceCreationEvent WITHIN {frequency} WHERE TargetInstance ISA 'Win32_PnPEntity'"));
                // The returned status is only logged.
                var status = watcher.RegisterEvent(DeviceInsertedEvent);
                LOG.Debug($"Device Add wmi watcher registered..?? :: [{status}]");
            }
            catch (Exception e)
            {
                var msg = "WMI watcher failed to start for INSERT - " + e.Message;
                LOG.Info(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.EventMonitorError, typeof(PnPDeviceChangedPublisher).Name);
            }
            // Returns null if construction throws. RegisterEvent then throws on StartEvent, and
            // its catch ends that registration before the later steps run.
            return watcher;
        }
        private Win32PnPDeviceEventWatcher ResgiterDeviceRemovedWatcher()
        {
            Win32PnPDeviceEventWatcher watcher = null;
            try
            {
                var frequency = _serializedSetting.RemoveEventPollingInterval > 0 ? _serializedSetting.RemoveEventPollingInterval : DefaultEventPollingFrequencySec;
                watcher = new Win32PnPDeviceEventWatcher(new WqlEventQuery($"SELECT * FROM __InstanceDeletionEvent WITHIN {frequency} WHERE TargetInstance ISA 'Win32_PnPEntity'"));
                watcher.RegisterEvent(DeviceRemovedEvent);
            }
            catch (Exception e)
            {
                var msg = "WMI watcher failed to start for INSERT - " + e.Message;
                LOG.Info(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.EventMonitorError, typeof(PnPDeviceChangedPublisher).Name);
            }
            return watcher;
        }

        /// <summary>
        /// Unsubscribes the handler, stops and disposes the watcher, and clears the field. Returns
        /// false when there was no watcher or when a step threw.
        /// </summary>
        private bool UnResgiterDeviceAddedWatcher()
        {
            try
            {
                if (_deviceAddedWatcher == null)
                {
                    return false;
                }

                var status = _deviceAddedWatcher.UnRegisterEvent(DeviceInsertedEvent);
                _deviceAddedWatcher.StopEvent();
                _deviceAddedWatcher.Dispose();
                _deviceAddedWatcher = null;
                return status;
            }
            catch (Exception e)
            {
                var msg = "WMI watcher failed to start for INSERT - " + e.Message;
                LOG.Info(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.EventMonitorError, typeof(PnPDeviceChangedPublisher).Name);
            }
            return false;
        }
        private bool UnResgiterDeviceRemovedWatcher()
        {
            try
            {
                if (_deviceRemovedWatcher == null)
                {
                    return false;
                }

                var status = _deviceRemovedWatcher.UnRegisterEvent(DeviceRemovedEvent);
                _deviceRemovedWatcher.StopEvent();
                _deviceRemovedWatcher.Dispose();
                _deviceRemovedWatcher = null;
                return status;
            }
            catch (Exception e)
            {
                var msg = "WMI watcher failed to start for INSERT - " + e.Message;
                LOG.Info(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Warning, WindowsEventCodes.EventMonitorError, typeof(PnPDeviceChangedPublisher).Name);
            }
            return false;
        }

        /// <summary>
        /// Reads the device's parent through the helper and returns an empty string when the
        /// property is absent.
        /// </summary>
        public static string GetDeviceProperty(ManagementBaseObject obj)
        {
            var device = string.Empty;
            var keys = new string[] { _parentPropertyKey };
            var attachedDevices = PnPMonitorHelper.GetDeviceProperties(obj, keys);
            if (attachedDevices != null && attachedDevices.Count > 0)
            {
                if (attachedDevices.ContainsKey(_parentPropertyKey))
                {
                    device = attachedDevices[_parentPropertyKey].ToString();
                }
            }
            return device;
        }
        /// <summary>
        /// Watchers are torn down first and the timer stopped last; any exception is swallowed, so
        /// callers always see success.
        /// </summary>
        public override void UnRegisterEvent()
        {
            try
            {
                UnResgiterDeviceAddedWatcher();
                UnResgiterDeviceRemovedWatcher();
                _stateTimer.Stop();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// When Events is empty, the default list is searched. Otherwise the whole raw Arguments
        /// text is searched, so "detected" or "removed" appearing anywhere in it enables the
        /// matching watcher.
        /// </summary>
        public override void RegisterEvent()
        {
            try
            {
                var args = string.IsNullOrEmpty(_serializedSetting.Events) ? DefaultArgs : Setting.Arguments.ToString();
                if (!string.IsNullOrEmpty(args))
                {
                    LOG.Info("Registering Device Add/Remove watcher..!!");
                    // The null check makes repeated calls keep an existing watcher instead of
                    // creating another.
                    if (args.Contains("detected") && _deviceAddedWatcher == null)
                    {
                        _deviceAddedWatcher = ResgiterDeviceAddedWatcher();
                        _deviceAddedWatcher.StartEvent();
                    }
                    if (args.Contains("removed") && _deviceRemovedWatcher == null)
                    {
                        _deviceRemovedWatcher = ResgiterDeviceRemovedWatcher();
                        _deviceRemovedWatcher.StartEvent();
                    }
                    // The timer is started on every call, even when both watchers already existed.
                    _stateTimer.Start();
                    LOG.Info("Started watchers for : " + string.Join(",", new[] { args }));
                }
                else
                {
                    LOG.Info("No events to look for");
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error : {ex}");
            }
        }
    }
}
