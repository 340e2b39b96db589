using System;

namespace eSupport.Common.Client.OSInformation
{
    /// <summary>
    /// The operating system as the catalogs name it: OS code (e.g. "W764"), locale (e.g. "en-US")
    /// and architecture ("x64" or "x32").
    /// </summary>
    [Serializable]
    public class OSInfoModel
    {
        public string Code { get; set; }
        public string Locale { get; set; }
        public string Architecture { get; set; }
    }
}
