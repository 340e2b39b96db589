/*
 * Five peripheral kinds, each with display text in its Description attribute; the values take the
 * default numbering 0 to 4.
 */
using System.ComponentModel;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties {
    public enum PeripheralName {
        [Description("Conference Microphone")]
        Microphone,

        [Description("Conference Speaker")]
        ConfSpeaker,

        [Description("Default Speaker")]
        Speaker,

        [Description("Center of Room Console")]
        CenterOfRoomConsole,

        [Description("Camera")]
        Camera
    };
}
