/*
 * Watches keystrokes through a KeyBoardHooker and runs a registered action when Ctrl is held and
 * the last two recorded keys read "SA". The hook starts disabled; callers register the action with
 * RegisterKey and then set EnableHotKeys, which toggles the hooker flag that OnKeyDown checks
 * first.
 */
using System;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.HotKeys;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Hotkeys
{
    public class KeysChecker
    {
        public bool ShiftKeyModifier { get; set; }
        public bool CtrlKeyModifier { get; set; }
        public string Keys { get; set; }
    }
    public class HotKeyWrapper : IHotkeyWrapper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HotKeyWrapper));

        private KeyBoardHooker _KeyBoardHooker;
        private Action _actionMethod;
        private KeysChecker _hotKeys;

        public HotKeyWrapper(string hookerName)
        {
            _KeyBoardHooker = new KeyBoardHooker(hookerName);
            // Starts disabled so no action fires before RegisterKey and EnableHotKeys are called.
            _KeyBoardHooker.EnableHook = false;
            _KeyBoardHooker.KeyDown += OnKeyDown;


        }
        void OnKeyDown(KeyboardEventArgs e)
        {
            if (!_KeyBoardHooker.EnableHook)
                return;

            string lastKeyStrokes = e.GetLastKeysStroke(2);
            // Modifiers are joined in a fixed order, so Ctrl with Shift gives "CtrlShift" and is
            // not matched; only Ctrl alone reaches the case below.
            string modiferEvent = (e.isCtrlPressed ? "Ctrl" : string.Empty) +
                               (e.isAltPressed ? "Alt" : string.Empty) +
                               (e.isShiftPressed ? "Shift" : string.Empty);

            switch (modiferEvent)
            {
                case "Ctrl":
                    {
                        if (lastKeyStrokes!=null && lastKeyStrokes== "SA")
                        {
                            Logger.Info("Ctrl+ SA is pressed.");
                            this._actionMethod.Invoke();
                        }
                        break;
                    }
            }
        }
        public bool EnableHotKeys
        {
            get
            {
                return this._KeyBoardHooker.EnableHook;
            }
            set
            {
                this._KeyBoardHooker.EnableHook = value;
            }
        }
        public void RegisterKey(KeysChecker hotKeys, Action actionMethod)
        {
            _hotKeys = hotKeys;
            // A later call replaces the earlier action; each wrapper holds one action.
            _actionMethod = actionMethod;
        }
    }
}
