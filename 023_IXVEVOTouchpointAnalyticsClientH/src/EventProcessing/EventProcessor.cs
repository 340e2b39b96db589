/*
 * Turns a WMI device notification into a PnPDeviceDataClass record, fills in its parent device ID,
 * and hands it to EventPayloadCreator.GeneratePayload. A record that fails to send is written as
 * JSON through a shared PnPMonitorHelper so that a later ProcessRealtimeEvents call can resend it;
 * FailureHandle writes back the records that fail again. A parent ID comes from a static cache
 * keyed by device ID, then from the device's own property query, then from records this instance
 * captured earlier. A constructor must run before SaveRTEntry can persist anything, because it
 * sets the static helper.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Payload;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.WMI;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.EventProcessing
{
    internal class EventProcessor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EventProcessor));
        /// <summary>
        /// Device property key that GetDeviceProperty and GetPropertyFromQuery use to read a
        /// device's parent ID.
        /// </summary>
        const string _parentPropertyKey = "DEVPKEY_Device_Parent";
        /// <summary>
        /// WMI method that GetPropertyFromQuery invokes on each query result.
        /// </summary>
        const string _wmiMethodName = "GetDeviceProperties";
        /// <summary>
        /// Per-instance list of records seen with no cached parent and either a detected status or
        /// a zero error code. It is created on first add, and GetMissingParent searches it and
        /// removes the record it returns.
        /// </summary>
        private List<IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers.PnPDeviceDataClass> _captured;
        /// <summary>
        /// Shared by all instances and never cleared. It maps a device ID to a non-empty parent ID,
        /// so later events for that device skip the property query.
        /// </summary>
        static Dictionary<string, string> ParentIds = new Dictionary<string, string>();
        private static string _hash;
        public static string Name
        {
            // Passed to both PnPMonitorHelper constructors in this class.
            get { return "CaaS"; }
        }

        /// <summary>
        /// Static, so each new EventProcessor replaces the helper that every SaveRTEntry call uses.
        /// Until a constructor has run it is null, and SaveRTEntry stores nothing.
        /// </summary>
        internal static PnPMonitorHelper _filehelper { get; private set; }

        public EventProcessor()
        {
            try
            {
                _filehelper = new PnPMonitorHelper(Name);


            }
            catch (Exception ex)
            {
                // The failure is logged by message only and rethrown as a new Exception that
                // carries just that message.
                string Message = "cannot start Event processing : " + ex.Message;
                LOG.Warn(Message);
                throw new Exception(Message);
            }
        }
     
        /// <summary>
        /// Returns true when a non-root device became a record that was either sent or saved for
        /// retry. Returns false for the root device ID, or when reading a property throws, as with
        /// a null DeviceID or HardwareID.
        /// </summary>
        public bool ProcessWMIResult(ManagementBaseObject device,PeripheralStatus status, PeripheralType PType)
        {
            PnPDeviceDataClass deviceDC = new PnPDeviceDataClass();
            try
            {
                // Compares against the root device ID from CaaSConstants. ToString on a missing
                // DeviceID throws, which ends in the catch below.
                if(CaaSConstants.PeripheralRootNull != device.GetPropertyValue("DeviceID").ToString())
                {
                   
                    // Fixed-width UTC stamp made of eight date digits, a literal T and six time
                    // digits, which keeps string comparison of records in time order.
                    deviceDC.DateTime = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss");
                    deviceDC.PeripheralType = (int)PType;
                    // Priority of the application type: ZR needs both the model check and the
                    // config flag, MTR needs an active pipe connection, and everything else is UC.
                    if (PeripheralInfo.IsZoomRoomDevice() && SliceLoader.IsZoomRoomEnabled())
                    {
                        deviceDC.ApplicationType = "ZR";
                    }
                    else if (IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner.MTRPipeClientRunner.bIsMTRConnected)
                    {
                        deviceDC.ApplicationType = "MTR";
                    }
                    else
                    {
                        deviceDC.ApplicationType = "UC";
                    }

                    
                    deviceDC.DevicePnPID = device.GetPropertyValue("DeviceID")?.ToString();       
                    deviceDC.Manufacturer = device.GetPropertyValue("Manufacturer")?.ToString();
                    deviceDC.DeviceName = device.GetPropertyValue("Name")?.ToString();
                    deviceDC.DeviceService = device.GetPropertyValue("Service")?.ToString();
                    deviceDC.ClassGuid = device.GetPropertyValue("ClassGuid")?.ToString();
                    // Convert.ToInt16 turns a missing error code into 0, which counts as no error
                    // in the capture check below.
                    deviceDC.DeviceConfigurationError = Convert.ToInt16(device.GetPropertyValue("ConfigManagerErrorCode"));
                    deviceDC.Detected = status.ToString();
                    deviceDC.DeviceStatus = device.GetPropertyValue("Status")?.ToString().ToLower();
                    // Only the first hardware ID is kept. A null or empty array throws, and the
                    // event is dropped with false.
                    string[] tmp = (string[])device["HardwareID"];
                    deviceDC.HardwareID = tmp[0].ToString();
                    deviceDC.PnPDeviceClass = device.GetPropertyValue("PnpClass")?.ToString();
               

                    // A cache hit skips both the property query and the capture list.
                    if (ParentIds.ContainsKey(deviceDC.DevicePnPID))
                    {
                        deviceDC.ParentPnPID = ParentIds[deviceDC.DevicePnPID];
                    }
                    else
                    {
                        // GetDeviceProperty returns an empty string when the query fails or has no
                        // parent key.
                        deviceDC.ParentPnPID = GetDeviceProperty(device, _parentPropertyKey);

                        //capture the parentPnPID from devices
                        if ((status == PeripheralStatus.detected) || (deviceDC.DeviceConfigurationError == 0))
                        {
                            if (_captured == null)
                            {
                                _captured = new List<PnPDeviceDataClass>();
                            }
                            // Either condition is enough, so a device reported missing is still
                            // captured when its error code is 0. The record is added by reference,
                            // so a later change to its ParentPnPID also shows in the list.
                            _captured.Add(deviceDC);
                        }
                        // Only a non-empty parent enters ParentIds. An empty one falls back to the
                        // capture list and is not cached, so the next event for this device
                        // queries again.
                        if (deviceDC.ParentPnPID.Length == 0)
                            deviceDC.ParentPnPID = GetMissingParent(deviceDC.DevicePnPID);
                        else
                            ParentIds.Add(deviceDC.DevicePnPID, deviceDC.ParentPnPID);
                    }
                    // When sending fails, the record is persisted for ProcessRealtimeEvents to
                    // retry, and the method still returns true.
                    if (!EventPayloadCreator.GeneratePayload(deviceDC))
                    {
                        SaveRTEntry(deviceDC);
                    }

                    return true;
                }
            }
            catch (Exception exp)
            {
                LOG.Warn("Exception getting properties : " + exp.Message);
                return false;
            }

            return false;
        }


        /// <summary>
        /// Serializes the record to JSON and stores it through the static helper. Errors are logged
        /// and swallowed, so callers get no sign that a save failed.
        /// </summary>
        public static void SaveRTEntry(PnPDeviceDataClass deviceDC)
        {
        
            try
            {
                string objJson = JsonConvert.SerializeObject(deviceDC);
                if (!string.IsNullOrEmpty(objJson))
                {
                    _filehelper?.SaveEntry(objJson);
                }
            }
            catch (Exception exp)
            {
                LOG.Error("error saving pnp notification : " + exp.Message);
            }

        }

        /// <summary>
        /// Reads persisted entries through a new helper with a daily format, resends each one and
        /// returns those that fail again; the caller passes that list to FailureHandle to store
        /// them back. An entry that does not deserialize is logged at debug level and left out of
        /// the result, so it is not retried.
        /// </summary>
        public static List<PnPDeviceDataClass> ProcessRealtimeEvents()
        {
            // Find previously saved entry and send it
            LOG.Info("getting persisted entries");
            List<PnPDeviceDataClass> FailureEventsList = new List<PnPDeviceDataClass>();
            IEnumerable<string> entries = new PnPMonitorHelper(Name, "yyyyMMdd").GetEntries(true);
            // A null result from GetEntries is treated as no entries.
            foreach (string item in entries ?? Enumerable.Empty<string>())
            {
                try
                {
                    PnPDeviceDataClass deviceDCLocal = JsonConvert.DeserializeObject<PnPDeviceDataClass>(item);
                    if (!EventPayloadCreator.GeneratePayload(deviceDCLocal))
                    {
                        // Failure send, then retain in events for next payload
                        FailureEventsList.Add(deviceDCLocal);
                    }
                }
                catch (Exception exp)
                {
                    LOG.Debug("Err deserializing" + exp.Message);
                }
            }
            
            if (FailureEventsList.Count > 0)
            {
                LOG.Warn(string.Format("Failed to sent [{0}] events. Stored into Provider data.", FailureEventsList.Count));
            }
            return FailureEventsList;
        }

        /// <summary>
        /// Handling failure payloads by retaining it in the provider file for next time
        /// </summary>
        /// <param name="FailureEventsList"></param>
        public static void FailureHandle(List<PnPDeviceDataClass> FailureEventsList)
        {
            try
            {
                // SaveRTEntry catches its own errors, so this outer catch mostly handles a null
                // list.
                foreach(PnPDeviceDataClass deviceDC in FailureEventsList)
                {
                    SaveRTEntry(deviceDC);
                }
            }
            catch (Exception exp)
            {
                LOG.Error("error saving pnp notification : " + exp.Message);
            }   
        }
        /// <summary>
        /// Finds the first captured record whose ID equals the argument, returns its parent ID and
        /// removes that record, so each captured record answers at most one lookup. Returns an
        /// empty string when nothing matches or nothing was captured.
        /// </summary>
        private string GetMissingParent(string pnpDeviceID)
        {
            string rtVal = string.Empty;
            //first try to see if found in the real-time data
            try
            {
                if (_captured != null)
                {
                    var mtchRTDev = _captured.Find(cp => cp.ID == pnpDeviceID);
                    if (mtchRTDev != null)
                    {
                        // found a match in the real-time captured data
                        rtVal = mtchRTDev.ParentPnPID;
                        _captured.Remove(mtchRTDev);
                        LOG.Debug(pnpDeviceID + " found in real-time, removing");
                    }
                }           
            }
            catch (Exception exp)
            {
                string Message = "cannot start subscriber : " + exp.Message;
                LOG.Info(Message);        
                // Any failure in the search is rethrown, and ProcessWMIResult catches it and
                // returns false.
                throw new Exception(Message);
            }
            LOG.Debug("Found parent " + rtVal);

            return rtVal;
        }
        /// <summary>
        /// Wraps the one property name in an array for PnPMonitorHelper.GetDeviceProperties and
        /// returns the value's string form. Returns an empty string when the result lacks the key
        /// or the query throws.
        /// </summary>
        public static string GetDeviceProperty(ManagementBaseObject obj, string property)
        {

            var properties = new string[] { property };
            var propValue = string.Empty;

            try
            {
                var result = PnPMonitorHelper.GetDeviceProperties(obj, properties);
                if (result != null && result.Count > 0 && result.ContainsKey(property))
                {
                    propValue = result[property].ToString();
                }
            }
            catch (Exception exp)
            {
                string exMsg = "Error while GetDeviceProperty: " + exp.Message;
                LOG.Warn(exMsg, exp);
                return "";
            }
            return propValue;
        }
        /// <summary>
        /// Runs a WMI query for the device ID and reads the parent key from each result in turn.
        /// Each result overwrites Parent, so the value from the last result is returned. Returns an
        /// empty string when the query throws or yields nothing.
        /// </summary>
        public static string GetParentID(string DevicePnPID)
        {
            string Parent = "";
            ProviderDataQuery wmiResult;

            try
            {
               
                wmiResult = IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.WMI.WMIQueries.GetWmiQueryResult(DevicePnPID);
                
            }
            catch (Exception exp)
            {
                string exMsg = "Error while fetching values from WMI: " + exp.Message;
                LOG.Warn(exMsg, exp);
                return "";
            }

            try
            {
                LOG.Warn("Enumerating all attached devices using WMI");
                while (wmiResult.MoveNext())
                {
                    try
                    {
                       
                        Parent = GetPropertyFromQuery(wmiResult, _parentPropertyKey);
                       
                    }
                    catch (Exception exp)
                    {
                        LOG.Warn("Could not parse PnP Device", exp);
                    }

                }
            }
            catch (Exception)
            {
                LOG.WarnFormat("Error ");
            }
            return Parent;
           
        }

        /// <summary>
        /// Calls the WMI method on the current query result with an argument array. A return code
        /// of 0 counts as success, and the Data value of the first output object is returned. A
        /// nonzero code or an error gives an empty string, and a null Data gives null.
        /// </summary>
        public static string GetPropertyFromQuery(ProviderDataQuery wmiResult, string property)
        {

            string EventValue = string.Empty;
            // Slot 0 holds the requested property names. Slot 1 starts null and is read back after
            // the call as the array of output objects.
            var inParams = new object[]
            {
                    new[] { property }, null
            };
            try
            {
                var res = (uint)wmiResult.InvokeMethod(_wmiMethodName, inParams);
                if (res == 0)
                {
                    EventValue = ((ManagementBaseObject[])inParams[1])[0].GetPropertyValue("Data")?.ToString();
                }
            }
            catch (Exception exp)
            {
                LOG.Warn("Error getting property value : " + exp.Message);
            }
            return EventValue;
            
        }

     
    }

    internal class List<T1, T2>
    {
        public List()
        {
           
        }
    }
}
