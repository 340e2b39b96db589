/*
 * Declares Win32 interop types for keyboard hooks: a struct matching the native low-level keyboard
 * hook record and the hook kinds accepted by SetWindowsHookEx.
 */
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Hotkeys
{
    #region Struct
    /// <summary>
    /// Field order and types follow the native KBDLLHOOKSTRUCT layout; reordering them would break
    /// marshalling.
    /// </summary>
    public struct KBDLLHOOKSTRUCT
    {
        public uint vkCode;
        public uint scanCode;
        public uint flags;
        public uint time;
        public IntPtr extraInfo;
    }
    #endregion

    #region Enum
    public enum HookType
    {
        WH_JOURNALRECORD = 0,
        WH_JOURNALPLAYBACK = 1,
        WH_KEYBOARD = 2,
        WH_GETMESSAGE = 3,
        WH_CALLWNDPROC = 4,
        WH_CBT = 5,
        WH_SYSMSGFILTER = 6,
        WH_MOUSE = 7,
        WH_HARDWARE = 8,
        WH_DEBUG = 9,
        WH_SHELL = 10,
        WH_FOREGROUNDIDLE = 11,
        WH_CALLWNDPROCRET = 12,
        WH_KEYBOARD_LL = 13,
        WH_MOUSE_LL = 14
    }
    #endregion

}
