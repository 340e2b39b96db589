/*
 * Keeps a static, process-wide record of the last five key presses and turns them into strings of
 * key names. Inititaize must run before the other methods, since KeyStrokes starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Hotkeys
{

    public static class KeysTracker
    {

        public static List<System.Windows.Forms.Keys> KeyStrokes { get; set; }

        public static System.Windows.Forms.Keys PreviousKey { get; set; }

        public static System.Windows.Forms.Keys CurrentKey { get; set; }

        public static System.DateTime LastKeyStrokeTime { get; set; }

        public static void Inititaize()
        {
            if (KeyStrokes == null)
            {
                KeyStrokes = new List<System.Windows.Forms.Keys>();
            }
        }

        public static void AddKey(System.Windows.Forms.Keys key)
        {
            // A sliding window of five: adding a sixth key drops the oldest first.
            if (KeyStrokes.Count >= 5)
                KeyStrokes.RemoveAt(0);

            KeyStrokes.Add(key);
        }
        public static string GetRecordedKeys()
        {
            if (KeyStrokes.Count <= 0)
                return "";

            StringBuilder keyString = new StringBuilder();
            foreach (Keys k in KeyStrokes)
            {
                keyString.Append(k.ToString());

            }
            return keyString.ToString();
        }
        public static void ClearKeyStrokes()
        {
            // Assigns a new list instead of clearing, so any reference to the old list keeps its
            // keys.
            KeyStrokes = new List<System.Windows.Forms.Keys>();
        }

        /// <summary>
        /// Returns the names of the last count keys in press order, so S then A with count 2 gives
        /// "SA"; an empty list or fewer than count keys gives an empty string.
        /// </summary>
        public static string GetLastKeysStroke(int count)
        {
            if (KeyStrokes.Count <= 0)
                return "";
            if (KeyStrokes.Count < count)
                return "";
            StringBuilder keyString = new StringBuilder();
            for (int i = KeyStrokes.Count - count; i < KeyStrokes.Count; i++)
            {
                keyString.Append(KeyStrokes[i]);

            }
            return keyString.ToString();
        }

    }

}
