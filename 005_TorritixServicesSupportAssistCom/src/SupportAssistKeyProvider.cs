namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Key provider of the SupportAssist agent's own data (data store, UI). The 256-bit key is read from
    /// the program's configuration, appSettings "SupportAssistKey" (Base64). No key ships with the code:
    /// without the setting Key stays null and encryption refuses.
    /// </summary>
    public class SupportAssistKeyProvider : IKeyProvider
    {
        /// <summary>
        /// Name of the appSettings entry holding the key
        /// </summary>
        public const string KeySetting = "SupportAssistKey";

        /// <summary>
        /// Initializes a new instance of the SupportAssistKeyProvider class with the configured key
        /// </summary>
        public SupportAssistKeyProvider()
        {
            this.Key = ReadKey(KeySetting);
        }

        /// <summary>
        /// Gets or sets the current time of the server
        /// </summary>
        public string CurrentTime { get; set; }

        /// <summary>
        /// Gets or sets the key
        /// </summary>
        public byte[] Key { get; set; }

        /// <summary>
        /// Gets the key size in bits
        /// </summary>
        public int KeySize
        {
            get { return 256; }
        }

        /// <summary>
        /// Reads a Base64 key from appSettings; null when the entry is absent or empty
        /// </summary>
        internal static byte[] ReadKey(string settingName)
        {
            string value = ConfigurationManager.AppSettings[settingName];
            return string.IsNullOrWhiteSpace(value) ? null : Convert.FromBase64String(value.Trim());
        }
    }
}
