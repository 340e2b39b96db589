using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Hotkeys
{
    /// <summary>
    /// The last five keys pressed, as KeyBoardHooker records them (the UI's copy of the agent core's tracker).
    /// </summary>
    public static class KeysTracker
    {
        private static readonly object Lock = new object();
        private static readonly List<Keys> KeyStrokes = new List<Keys>();

        public static void AddKey(Keys key)
        {
            lock (Lock)
            {
                if (KeyStrokes.Count >= 5)
                {
                    KeyStrokes.RemoveAt(0);
                }
                KeyStrokes.Add(key);
            }
        }

        public static string GetRecordedKeys()
        {
            lock (Lock)
            {
                var keyString = new StringBuilder();
                foreach (Keys key in KeyStrokes)
                {
                    keyString.Append(key.ToString());
                }
                return keyString.ToString();
            }
        }
    }
}
