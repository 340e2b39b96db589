/*
 * Peripheral kinds numbered from 1. The Description texts differ from the member names for all
 * three audio members, so code that reads the descriptions gets other strings than the names.
 */
using System.ComponentModel;


namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    public enum PeripheralType
    {
        [Description("ConferenceMicrophone")]
        Microphone = 1,
        [Description("ConferenceSpeaker")]
        ConfSpeaker = 2,
        [Description("DefaultSpeaker")]
        Speaker = 3,
        [Description("Camera")]
        Camera = 4,
        [Description("CenterOfRoomConsole")]
        CenterOfRoomConsole = 5,
        [Description("")]
        NotListed = 6


    }
}
