/*
 * Contract for binding a KeysChecker hotkey to a callback, with a property that switches hotkey
 * handling on or off.
 */
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Hotkeys;
using System;


namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.HotKeys
{
    public interface IHotkeyWrapper
    {
        void RegisterKey(KeysChecker hotKeys, Action actionMethod);

        bool EnableHotKeys { get; set; }

    }
}
