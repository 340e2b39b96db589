/*
 * Classifies WMI device objects into PeripheralType values and keeps the shared DefaultPeripherals
 * table, which maps each type to the device name currently configured for it. GetPeripheralType
 * matches on PNPClass and on substrings of the device ID and name, using strings read from
 * Description attributes on PeripheralParameter. The baseline setters fill the table through
 * UpdateDictonary, either from the subscription response held by MTRPipeClientRunner or from one
 * type and name. IsPeripheralListed then does a reverse lookup from a device name to its type, and
 * each access to the table locks on the dictionary itself.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.ZoomRooms;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    class PeripheralInfo
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PeripheralInfo));

        /// <summary>
        /// Returns the first Description attribute on the enum member, or else the member's name. A
        /// value with no matching field, such as an undefined number, makes GetField return null
        /// and yields an empty string through the catch.
        /// </summary>
        private static string GetEnumDescription(Enum value)
        {
            try
            {
                DescriptionAttribute[] attributes =
                    value.GetType().GetField(value.ToString())
                    .GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

                if (attributes != null && attributes.Any())
                    return attributes.First().Description;
                return value.ToString();
            }
            catch (Exception exp)
            {
                LOG.Warn("GetEnumDescription : " + exp.Message + " for Enum " + value.ToString());
            }
            return "";
        }
        /// <summary>
        /// The checks run in a fixed order and the first match wins: camera class, then monitor
        /// class, then audio endpoint subtypes. Any exception, such as a missing PNPClass, DeviceID
        /// or Name, ends in NotListed.
        /// </summary>
        public static PeripheralType GetPeripheralType(ManagementBaseObject device)
        {
            LOG.Info("Get Peripheral type-Begin");
            try
            {
                var devicePnPID = device.GetPropertyValue("DeviceID")?.ToString();
                var deviceName = device.GetPropertyValue("Name")?.ToString();
                LOG.Info("Device : " + deviceName);
                var AudioEndpoint = GetEnumDescription(PeripheralParameter.AudioEndpoint);
                var MicrophoneDeviceID = GetEnumDescription(PeripheralParameter.MicrophoneDeviceID);
                var SpeakerDeviceID = GetEnumDescription(PeripheralParameter.SpeakerDeviceID);
                var MonitorID = GetEnumDescription(PeripheralParameter.MonitorID);
                var Monitor = GetEnumDescription(PeripheralParameter.Monitor);
                var Headset = GetEnumDescription(PeripheralParameter.Headset);
                var Headphones = GetEnumDescription(PeripheralParameter.Headphones);
                var ExternalMicrophone = GetEnumDescription(PeripheralParameter.ExternalMicrophone);
                var PnpClass = device.GetPropertyValue("PNPClass").ToString();
                LOG.Info("PNPClass : " + PnpClass);
                // The camera test compares the class with the enum member's name, not with a
                // description.
                if (PeripheralName.Camera.ToString() == PnpClass)
                {
                    LOG.Warn("Peripheral Type: Camera");
                    return PeripheralType.Camera;
                }
                // A monitor-class device maps to CenterOfRoomConsole whatever its hardware ID; the
                // comparison only decides what is logged. If reading HardwareID throws, control
                // falls through to the audio check.
                if (Monitor == PnpClass)
                {
                    try
                    {
                        string[] tmp = (string[])device["HardwareID"];
                        string hardwareID = tmp[0].ToString();
                        LOG.Info("HardwareID : " + hardwareID);
                        if (hardwareID == MonitorID)
                        {
                            LOG.Warn("Peripheral Type: Monitor");
                            return PeripheralType.CenterOfRoomConsole;
                        }
                        else
                        {
                            return PeripheralType.CenterOfRoomConsole;
                        }
                    }
                    catch (Exception exp)
                    {
                        LOG.Warn("GetPeripheralType:HardwareID Exception: " + exp.Message);
                    }
                }
                if (AudioEndpoint == PnpClass)
                {
                    // Microphone markers are tested before headset and headphone names, so a
                    // device that matches both is reported as a microphone. All tests are
                    // case-sensitive substring matches.
                    if (devicePnPID.Contains(MicrophoneDeviceID) || deviceName.Contains(ExternalMicrophone))
                    {
                        LOG.Info("Peripheral Type: Microphone");
                        return PeripheralType.Microphone;
                    }
                    else if (deviceName.Contains(Headset) || deviceName.Contains(Headphones) || deviceName.Contains("(IXVEVO Bang & Olufsen Audio Module)"))
                    {
                        LOG.Info("Peripheral Type: Conference Speaker");
                        return PeripheralType.ConfSpeaker;
                    }
                    else if (devicePnPID.Contains(SpeakerDeviceID))
                    {
                        LOG.Info("Peripheral Type: Speaker");
                        return PeripheralType.Speaker;
                    }

                }
            }
            catch (Exception exp)
            {
                LOG.Warn("GetPeripheralType : " + exp.Message);
            }
            return PeripheralType.NotListed;
        }
        /// <summary>
        /// True when the system model name contains a fixed model string. False on any error,
        /// including a null model name.
        /// </summary>
        public static bool IsZoomRoomDevice()
        {
            try
            {
                if (SliceLoader.GetModelNameFromSystemInfo().Contains("IXVEVO EliteDesk 800 G6 Desktop Mini PC"))
                {
                    LOG.Warn("IsZoomRoomDevice : true...");
                    return true;
                }
                else
                {
                    LOG.Warn("IsZoomRoomDevice : false...");
                    return false;
                }
            }
            catch (Exception exp)
            {
                LOG.Error("Exception while Invoking IsZoomRoomDevice ...: " + exp.Message);
            }
            LOG.Warn("IsZoomRoomDevice : false...");
            return false;
        }

        // Please note it considered both MTR & Zoom rooms
        public static PeripheralType IsPeripheralListed(string PeripheralName)
        {
            LOG.Info("IsPeripheralLIsted -Begin");
            try
            {
                // With no braces, the lock covers the foreach that follows, including the early
                // return.
                lock (DefaultPeripherals)
                foreach (KeyValuePair<PeripheralType, string> item in PeripheralInfo.DefaultPeripherals)
                {
                    LOG.Info(" " + item.ToString());
                    if (item.Value.Contains(PeripheralName))
                    {
                        return item.Key;
                    }
                }
            }
            catch (Exception exp)
            {
                LOG.Warn("IsPeripheralLIsted : " + exp.Message);
            }
            return PeripheralType.NotListed;
        }


        //This new Method to write current slots during the Ta Startup.
        public static void PeripheralsSlot()
        {
            LOG.Warn("Current Slot details:");
            try
            {
                lock (DefaultPeripherals)
                foreach (KeyValuePair<PeripheralType, string> item in PeripheralInfo.DefaultPeripherals)
                {
                    LOG.Warn(item.Key.ToString() + " : " + item.Value.ToString());
                }
            }
            catch (Exception exp)
            {
                LOG.Warn("PeripheralsSlot : " + exp.Message);
            }
        }

        //This method update the MTRPeripheral percall request, currently it updates only
        // camera, speaker, microphone, conf_speaker but this again scalleble
        public static bool SetPeripheralBaseline(MTR_SubscribeResponse device)
        {
            LOG.Info("SetPeripheralBaseline -Begin");

            try
            {
               if(MTRPipeClientRunner._SubscribeResponse == null)
                {
                    LOG.Error("SetPeripheralBaseline: _SubscribeResponse is empty.");
                    return false;
                }
                if (MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.audioRenderCommunicationsDevice != null)
                {
                    UpdateDictonary(PeripheralType.ConfSpeaker, MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.audioRenderCommunicationsDevice);
                }
                else
                {
                    UpdateDictonary(PeripheralType.ConfSpeaker, "");
                }
                if (MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.audioRenderDefaultDevice != null)
                {
                    UpdateDictonary(PeripheralType.Speaker, MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.audioRenderDefaultDevice);
                }
                else
                {
                    UpdateDictonary(PeripheralType.Speaker, "");
                }
                if (MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.audioCaptureCommunicationsDevice != null)
                {
                    UpdateDictonary(PeripheralType.Microphone, MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.audioCaptureCommunicationsDevice);
                }
                else
                {
                    UpdateDictonary(PeripheralType.Microphone, "");
                }
                ///Camera camerID should be mapped with respective Friendly name firstly.
                if(MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.contentCameraId != null)
                {
                    // The camera setting holds an ID, so it is mapped to a friendly name before
                    // storage, since lookups compare device names.
                    ZoomRoomsWatchDog CWD = new ZoomRoomsWatchDog();
                    string value = CWD.MapIDwithFriendlyName(MTRPipeClientRunner._SubscribeResponse.response.data.currentState.settings.contentCameraId);
                    UpdateDictonary(PeripheralType.Camera, value);
                }
                else //BugID : 30949364 - We should not send, if the contentCameraId is null.
                {
                    UpdateDictonary(PeripheralType.Camera, "");
                    LOG.Error("Camera is not selected in the settings. Getting null values for camera.");
                }
               


                if(!PeripheralType.CenterOfRoomConsole.ToString().Contains("Generic PnP Monitor"))
                {
                    UpdateDictonary(PeripheralType.CenterOfRoomConsole, "Generic PnP Monitor");
                }

            }
            catch (Exception exp)
            {
                LOG.Error("Exception while SetPeripheralBaseline : " + exp.Message);
                return false;
            }
            LOG.Info("SetPeripheralBaseline : End");
            return true;
        }

        /// <summary>
        /// Sets one slot. A Speaker name is also copied into the ConfSpeaker slot, so both speaker
        /// types resolve to the same device.
        /// </summary>
        public static bool SetPeripheralZoomRoomsBaseline(PeripheralType type, string sDeviceName)
        {
            LOG.Info("SetPeripheralZoomRoomsBaseline : Begin");

            try
            {
                UpdateDictonary(type, sDeviceName);
                if (type == PeripheralType.Speaker)
                {
                    UpdateDictonary(PeripheralType.ConfSpeaker, sDeviceName);
                }
            }
            catch (Exception exp)
            {
                LOG.Error("Exception while SetPeripheralBaseline : " + exp.Message);
                return false;
            }
            LOG.Info("SetPeripheralZoomRoomsBaseline : End");
            return true;
        }

        //Update the content with tracking Peripherals for both ZR and MTR.
        public static void UpdateDictonary(PeripheralType type, string peripheral)
        {
            try
            {
                string value;
                // The lock covers only the if/else statement that follows.
                lock (DefaultPeripherals)
                if (DefaultPeripherals.TryGetValue(type, out value))
                {	
                    if (peripheral.Equals(value))
                    return;
                    DefaultPeripherals[type] = peripheral;
                    LOG.Error($"Peripheral Type {type} is changed from {value} to {peripheral}");
                }
                else
                {
                    DefaultPeripherals.Add(type, peripheral);
                }
            }
            catch (Exception exp)
            {
                LOG.Warn("Exception while UpdateDictonary : " + exp.Message);
            }
        }
        /// <summary>
        /// Empty until a baseline is set. Until then, IsPeripheralListed returns NotListed for
        /// every name. Read by the WMI event threads while a start or the config timer sets the
        /// baseline, so every use locks it.
        /// </summary>
        public static Dictionary<PeripheralType, string> DefaultPeripherals = new Dictionary<PeripheralType, string>();
    }
}
