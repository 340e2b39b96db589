/*
 * Holds one fixed table of operating systems for the whole process, each pairing a short OS code
 * with an architecture and major and minor version strings.
 */
using System;
using System.Collections.Generic;
 
namespace eSupport.Common.Client.Drivers
{
    public static class OperatingSystemsMap
    {
        private static readonly List<OperatingSystem> _operatingSystems;
 
        static OperatingSystemsMap()
        {
            // Built once by the static constructor; entries keep this order, and versions are
            // stored as strings, not numbers.
            _operatingSystems = new List<OperatingSystem>
                {
                    new OperatingSystem("WXPX", "x64", "5", "1"),
                    new OperatingSystem("WW1P6", "IA64", "5", "1"),
                    new OperatingSystem("WNET", "x86", "5", "2"),
                    new OperatingSystem("Wx64", "x64", "5", "2"),
                    new OperatingSystem("WLH", "x86", "6", "0"),
                    new OperatingSystem("WV64", "x64", "6", "0"),
                    new OperatingSystem("W732", "x86", "6", "1"), //Windows 7.
                    new OperatingSystem("W764", "x64", "6", "1"), //Windows 7.
                    new OperatingSystem("W832", "x32", "6", "2"), // Windows Server 2012.
                    new OperatingSystem("W864", "x64", "6", "2") //Windows Server 2012.
                };
        }
 
        /// <summary>
        /// Returns the same List instance on every call, so any change one caller makes is seen by
        /// all others.
        /// </summary>
        public static List<OperatingSystem> OperatingSystems
        {
            get { return _operatingSystems; }
        }
    }
 
 
    /// <summary>
    /// Values are set only by the constructor; the private setters keep them read-only outside the
    /// class.
    /// </summary>
    public class OperatingSystem
    {
        public OperatingSystem(string osCode, string architecture, string majorVersion, string minorVersion)
        {
            OSCode = osCode;
            Architecture = architecture;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }
 
        public string OSCode { get; private set; }
        public string Architecture { get; private set; }
        public string MajorVersion { get; private set; }
        public string MinorVersion { get; private set; }
    }
}
