/*
 * Supplies a hard-coded room state as JSON text for use when no live state can be obtained. The
 * one method builds two verbatim JSON literals. The first is shaped like MTR_DeviceSlot, with
 * systemInfo, status, devices and settings. The second is shaped like MTR_RegisterResponse or
 * MTR_SubscribeResponse: an id and a response whose data.currentState holds status, settings and
 * devices. On the normal path the method returns the second literal, and the first is returned
 * only from the catch block. The class also keeps a public static MTR_SubscribeResponse that every
 * caller shares.
 */
using Newtonsoft.Json;
using log4net;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTR_ConnectionFailure
    {
        /// <summary>
        /// One instance, created when the type initializes and shared by all code in the process.
        /// Its responseID and response start null. The field is public and not readonly, so any
        /// code can replace it.
        /// </summary>
        public static MTR_SubscribeResponse _Response = new MTR_SubscribeResponse();
        /// <summary>
        /// Returns JSON text rather than an object, so the caller deserializes it into whichever
        /// model it needs. The second literal fits MTR_SubscribeResponse, whose response maps to
        /// MTRResponseStatus, whose data maps to MTRData_Response, and whose data.currentState maps
        /// to MTR_CurrentState.
        /// </summary>
        public static string MTR_ConnectionFailureFallbackSettings()
        {
            // Starts empty so the catch block has a defined value to return even if the assignment
            // below never ran.
            string MTR_ConnectionFailureSettings = "";
            try
            {

                // In this verbatim string each doubled quote becomes one quote character and
                // backslashes pass through unchanged. The JSON parser then reads a doubled
                // backslash as one, so the C# text USB\\VID_046D&PID_085E&MI_00\\8&1db1c242&0&0000
                // yields an instance ID with single backslashes. The four top-level keys match the
                // JsonProperty names on MTR_DeviceSlot. Its devices block fills every
                // MTRPeripherals field: the ingest HID device, displayCount 3, the three default
                // audio entries, both cameras, and two entries in each connected list.
                MTR_ConnectionFailureSettings = @"{
                ""systemInfo"":{

                    ""deviceId"":""34670af40acdabc0954731aed4644cfc66d9fe2074c95a5cfcfc2bc0dac91452"",
					""appVersion"":""4.7.19.0"",
					""cpuModel"":""Intel(R) Core(TM) i5-7400T CPU @ 2.40GHz""
                },
               ""status"":{
                  ""sfbSignedIn"":true,
                  ""teamsSignedIn"":true,
                  ""exchangeSignedIn"":false,
                  ""appState"":""SfbMeeting""
               },
               ""devices"":{
                  ""ingestHidDevice"":""vid_046d&pid_0863"",
                  ""displayCount"":3,
                  ""defaultCommunicationMicrophone"":{
                     ""name"":""Echo Cancelling Speakerphone (Lenovo Hub 500 Audio)"",
                     ""instanceId"":""Echo Cancelling Speakerphone (Lenovo Hub 500 Audio)"",
                     ""deviceId"":""VID_01e7&PID_0020"" 
                  },
                  ""deafultCommunicationSpeaker"":{
                     ""name"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                     ""instanceId"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                     ""deviceId"":""VID_01e7&PID_0020""
                  },
                  ""defaultSpeaker"":{
                     ""name"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                     ""instanceId"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                     ""deviceId"":""VID_01e7&PID_0020""
                  },
                  ""roomCamera"":{
                     ""name"":""Logitech Meetup"",
                     ""instanceId"":""USB\\VID_0123&PID_0456&MI_00\\8&1db1c242&0&0000"",
                     ""deviceId"":""VID_0123&PID_0456""
                  },
                  ""contentCamera"":{
                     ""name"":""Logitech BRIO"",
                     ""instanceId"":""USB\\VID_046D&PID_085E&MI_00\\8&1db1c242&0&0000"",
                     ""deviceId"":""VID_046D&PID_085E""
                  },
                  ""connectedMicrophones"":[
                     {
                        ""name"":""Echo Cancelling Speakerphone (Lenovo Hub 500 Audio)"",
                        ""instanceId"":""Echo Cancelling Speakerphone (Lenovo Hub 500 Audio)"",
                        ""deviceId"":""VID_01e7&PID_0020""
                     },
                     {
                        ""name"":""Internal Microphone (Other)"",
                        ""instanceId"":""Internal Microphone (Other)"",
                        ""deviceId"":""VID_01e7&PID_0001""
                     }
                  ],
                  ""connectedSpeakers"":[
                     {
                        ""name"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                        ""instanceId"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                        ""deviceId"":""VID_01e7&PID_0020""
                     },
                     {
                        ""name"":""Internal Speaker (Other)"",
                        ""instanceId"":""Internal Speaker (Other)"",
                        ""deviceId"":""VID_01e7&PID_0001""
                     }
                  ],
                  ""connectedCameras"":[
                     {
                        ""name"":""Logitech Meetup"",
                        ""instanceId"":""USB\\VID_0123&PID_0456&MI_00\\8&1db1c242&0&0000"",
                        ""deviceId"":""VID_0123&PID_0456""
                     },
                     {
                        ""name"":""Logitech BRIO"",
                        ""instanceId"":""USB\\VID_046D&PID_085E&MI_00\\8&1db1c242&0&0000"",
                        ""deviceId"":""VID_046D&PID_085E""
                     }
                  ]
               },
               ""settings"":{
                  ""teamsMeetingsEnabled"":false,
                  ""isTeamsDefaultClient"":false,
                  ""modernAuthExchangeEnabled"":false,
                  ""audioCaptureCommunicationsDevice"":""Echo Cancelling Speakerphone (Lenovo Hub 500 Audio)"",
                  ""audioRenderCommunicationsDevice"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                  ""audioRenderDefaultDevice"":""Internal Speaker (Lenovo Hub 500 Audio)"",
                  ""autoScreenShare"":true,
                  ""hideMeetingNames"":false,
                  ""bluetoothAdvertisementEnabled"":true,
                  ""noOfFrontOfRoomDisplays"":2,
                  ""displayOrder"":0,
                  ""contentCameraId"":""USB\\VID_046D&PID_085E&MI_00\\8&1db1c242&0&0000"",
                  ""contentCameraEnhancementEnabled"":true,
                  ""contentCameraInverted"":false,
                  ""allowSendLogs"":true,
                  ""theme"":""Default"",
                  ""byomAutoAcceptEnabled"":true,
                  ""autoExitMeetingEnabled"":false,
                  ""duplicateIngestDefault"":true
               }
            }";

                // Fallback reply in the register/subscribe shape, with id 54321 and
                // response.status Success. Within currentState.devices the three default audio
                // entries are JSON null, the contentCamera object carries only instanceId, and no
                // connected lists are present. After deserializing into MTRPeripherals, those
                // default properties and the three arrays are therefore null, and contentCamera
                // has a null name and deviceId. Code reading this fallback state must check each
                // device field for null.
                string MTRConfigFallbackSettings = @"{
   ""id"":""54321"",
   ""response"":{
      ""status"":""Success"",
      ""data"":{
         ""currentState"":{
            ""status"":{
               ""exchangeSignedIn"":true,
               ""sfbSignedIn"":true,
               ""teamsSignedIn"":true,
               ""appState"":""Idle"",
               ""teamsVersionState"":""Supported"",
               ""teamsRing"":""general""
            },
            ""settings"":{
               ""teamsMeetingsEnabled"":true,
               ""isTeamsDefaultClient"":true,
               ""webexMeetingsEnabled"":true,
               ""zoomMeetingsEnabled"":true,
               ""useThirdPartyMeetingGuestInfo"":true,
               ""thirdPartyMeetingGuestName"":""Alex Sample"",
               ""thirdPartyMeetingEmail"":""guest@mail.example"",
               ""modernAuthExchangeEnabled"":false,
               ""audioCaptureCommunicationsDevice"":""Microphone (IXVEVO Bang & Olufsen Audio Module)"",
               ""audioRenderCommunicationsDevice"":""Speakers (IXVEVO Bang & Olufsen Audio Module)"",
               ""audioRenderDefaultDevice"":""Speakers (IXVEVO Bang & Olufsen Audio Module)"",
               ""audioRenderCommunicationDeviceVolume"":41,
               ""audioRenderDefaultDeviceVolume"":41,
               ""autoScreenShare"":true,
               ""autoExitMeetingEnabled"":true,
               ""hideMeetingNames"":false,
               ""bluetoothAdvertisementEnabled"":true,
               ""noOfFrontOfRoomDisplays"":1,
               ""displayOrder"":0,
               ""duplicateIngestDefault"":true,
               ""contentCameraId"":""USB\\VID_046D&PID_085E&MI_00\\6&14ca2e5b&0&0000"",
               ""contentCameraEnhancementEnabled"":true,
               ""contentCameraInverted"":true,
               ""allowSendLogs"":false,
               ""theme"":""Purple Paradise"",
               ""byomAutoAcceptEnabled"":true,
               ""disableTacCommunication"":false,
               ""coordinatedMeetings"":{
                  ""default"":true,
                  ""trustedAccounts"":[
                     """"
                  ],
                  ""settings"":{
                     ""audio"":{
                        ""default"":true,
                        ""enabled"":true
                     },
                     ""video"":{
                        ""default"":true,
                        ""enabled"":true
                     },
                     ""whiteboard"":{
                        ""default"":true,
                        ""enabled"":true
                     }
                  }
               },
               ""disableTeamsAudioSharing"":false,
               ""cortanaDeviceSettingEnabled"":false,
               ""cortanaWakeWordSettingEnabled"":false,
               ""disableSafelinkSupport"":false,
               ""enableSfbSignInError"":false,
               ""disableExchangeRoomInformation"":false
            },
            ""devices"":{
               ""roomCamera"":{
                  ""instanceId"":""Microsoft?? LifeCam Studio(TM)"",
                  ""deviceId"":""Microsoft?? LifeCam Studio(TM)"",
                  ""name"":""Microsoft?? LifeCam Studio(TM)""
               },
               ""ingestHidDevice"":""vid_03f0&pid_0e67"",
               ""displayCount"":2,
               ""defaultCommunicationMicrophone"":null,
               ""defaultCommunicationSpeaker"":null,
               ""defaultSpeaker"":null,
               ""contentCamera"":{
                  ""instanceId"":""USB\\VID_046D&PID_085E&MI_00\\6&14ca2e5b&0&0000""
               }
            }
         }
      }
   }
}";
                // Guards only the first literal: if it were blank it is normalized to an empty
                // string, which is then what the catch path returns. The second literal is
                // returned without such a check.
                if (string.IsNullOrEmpty(MTR_ConnectionFailureSettings) || string.IsNullOrWhiteSpace(MTR_ConnectionFailureSettings))
                {
                    MTR_ConnectionFailureSettings = string.Empty;
                }

                // Every run that reaches this line returns the second literal, whatever the first
                // one holds.
                return MTRConfigFallbackSettings;
            }
            catch (Exception ex)
            {
                // A failure is only logged at Debug level; the caller gets the first literal, or
                // an empty string, instead of an exception.
                LOG.Debug("Exception::" + ex.Message);
                return MTR_ConnectionFailureSettings;
            }
        }

        /// <summary>
        /// Declared after the method that uses it. This works because static initializers run
        /// before the class's static members are first used.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTR_ConnectionFailure));

    }

}
