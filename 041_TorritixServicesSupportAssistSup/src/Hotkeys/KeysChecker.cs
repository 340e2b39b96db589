namespace Torritix.Services.SupportAssist.SupportAssistUI.Hotkeys
{
    /// <summary>
    /// Object specifing Keys to become value for the Key Pressed Events
    /// </summary>
    public class KeysChecker
    {
        /// <summary>
        /// True if Alt needs to be pressed
        /// </summary>
        public bool AltKeyModifier { get; set; }

        /// <summary>
        /// True if any of the Ctrl Key Pressed
        /// </summary>
        public bool CtrlKeyModifier { get; set; }

        /// <summary>
        /// Holds a char value of what needed to be Sent
        /// </summary>
        public string Keys { get; set; }
    }

}
