namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// Key provider of the encrypted application settings (server addresses kept encrypted in AppSettings).
    /// The 256-bit key is read from the program's configuration, appSettings "CodeAccessKey" (Base64). No key
    /// ships with the code: without the setting Key stays null and decryption of a set value refuses.
    /// </summary>
    public class CodeAccessProvider : IKeyProvider
    {
        /// <summary>
        /// Name of the appSettings entry holding the key
        /// </summary>
        public const string KeySetting = "CodeAccessKey";

        /// <summary>
        /// Initializes a new instance of the CodeAccessProvider class with the configured key
        /// </summary>
        public CodeAccessProvider()
        {
            this.Key = SupportAssistKeyProvider.ReadKey(KeySetting);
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
    }
}
