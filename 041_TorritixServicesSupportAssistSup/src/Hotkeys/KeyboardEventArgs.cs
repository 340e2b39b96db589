/*
 * Carries one key press and which modifiers were down, as read by OnKeyDown in HotKeyWrapper. Each
 * modifier is stored per side, and the combined properties OR the two sides together.
 */
using System.Windows.Forms;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Hotkeys
{
    /// <summary>
    /// Class containing the main key and the key states for modifiers.
    /// </summary>
    public class KeyboardEventArgs
    {
        /// <summary>
        /// Each flag sets both sides of its modifier.
        /// </summary>
        internal KeyboardEventArgs(bool isControlPressed, Keys pressedKey, bool isAltPressed = false, bool isShiftPressed = false, bool isWinPressed = false)
        {
            Key = pressedKey;
            isLCtrlPressed = isControlPressed;
            isRCtrlPressed = isControlPressed;
            isLAltPressed = isRAltPressed = isAltPressed;
            isLShiftPressed = isRShiftPressed = isShiftPressed;
            isLWinPressed = isRWinPressed = isWinPressed;
        }

        public Keys Key { get; private set; }
        /// <summary>
        /// Not captured at construction: every read asks KeysTracker for its current recording, so
        /// two reads can differ.
        /// </summary>
        public string KeyStrokes => KeysTracker.GetRecordedKeys();

        /// <summary>
        /// Because the constructor sets both sides from one flag, each combined value equals the
        /// flag passed in.
        /// </summary>
        public bool isAltPressed => isLAltPressed || isRAltPressed;
        public bool isLAltPressed { get; private set; }
        public bool isRAltPressed { get; private set; }

        public bool isCtrlPressed => isLCtrlPressed || isRCtrlPressed;
        public bool isLCtrlPressed { get; private set; }
        public bool isRCtrlPressed { get; private set; }

        public bool isShiftPressed => isLShiftPressed || isRShiftPressed;
        public bool isLShiftPressed { get; private set; }
        public bool isRShiftPressed { get; private set; }

        public bool isWinPressed => isLWinPressed || isRWinPressed;
        public bool isLWinPressed { get; private set; }
        public bool isRWinPressed { get; private set; }
    }
}
