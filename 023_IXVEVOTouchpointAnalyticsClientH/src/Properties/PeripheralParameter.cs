/*
 * Nine lookup parameters, numbered explicitly from 1 to 9, each carrying its match text in a
 * Description attribute. These texts are class names such as Monitor and AudioEndpoint, device IDs
 * and audio device names. The verbatim strings keep their backslashes as single characters.
 */
using System.ComponentModel;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    public enum PeripheralParameter
    {
        [Description("Monitor")]
        Monitor =1,

        [Description(@"MONITOR\HPN3567")]
        MonitorID=2,

        [Description("vid_03f0&pid_0e67")]
        USBingestHidDevice = 3,

        [Description("AudioEndpoint")]
        AudioEndpoint = 4,

        [Description(@"SWD\MMDEVAPI\{0.0.1.00000000}.")]
        MicrophoneDeviceID = 5,

        [Description(@"SWD\MMDEVAPI\{0.0.0.00000000}.")]
        SpeakerDeviceID = 6,

        [Description("Headphones")]
        Headphones = 7,

        [Description("Headset")]
        Headset = 8,

        [Description("Microphone")]
        ExternalMicrophone = 9
    };

}
