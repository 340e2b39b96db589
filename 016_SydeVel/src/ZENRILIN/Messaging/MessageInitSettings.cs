/*
 * Holds one shared init Settings value whose every field is marked as not specified, built once
 * when the class is first used, alongside a static integer State.
 */
using System;
using SydeVel;
using static SydeVel.MessageTypeHelpers;


namespace SydeVel
{
    public static partial class MessageInitSettings
    {
        /// <summary>
        /// Readonly, so after the static constructor assigns it, this reference cannot be replaced.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly internal static SydeVel.MessageTypeHelpers.Validated.Incoming.Init.Settings DefaultSettings;

        /// <summary>
        /// Has no initializer, so it starts at zero and any internal code may change it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int State; 

        static MessageInitSettings()
        {
            // All fourteen arguments are NotSpecified, and each generic type must match the
            // constructor's parameter in that position.
            DefaultSettings = new Validated.Incoming.Init.Settings(JsonHelper.JsonSetting<String>.NotSpecified, 
                JsonHelper.JsonSetting<String>.NotSpecified, JsonHelper.JsonSetting<MessageProxyType>.NotSpecified, 
                JsonHelper.JsonSetting<int>.NotSpecified, JsonHelper.JsonSetting<String>.NotSpecified, JsonHelper.JsonSetting<String>.NotSpecified, 
                JsonHelper.JsonSetting<String>.NotSpecified, JsonHelper.JsonSetting<bool>.NotSpecified, JsonHelper.JsonSetting<bool>.NotSpecified, JsonHelper.JsonSetting<bool>.NotSpecified, JsonHelper.JsonSetting<bool>.NotSpecified, JsonHelper.JsonSetting<bool>.NotSpecified,
                JsonHelper.JsonSetting<string>.NotSpecified, JsonHelper.JsonSetting<string>.NotSpecified);
        }
    }
}
