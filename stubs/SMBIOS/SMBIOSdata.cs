// Stand-in for the vendor SMBIOS SDK (SmbiosSDK.dll): answers the SMBIOS fields the code asks for from the
// kernel's decoded DMI attributes, one file per field, in the folder SMBIOS_DMI_DIR names (default
// /sys/class/dmi/id). Only the System Information table (type 1) Manufacturer field is asked for.
using System;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Config
{
    /// <summary>SMBIOS structure types.</summary>
    public enum SMBIOSRawTable
    {
        SystemInformation = 1
    }

    /// <summary>Fields of the System Information structure, by their offset in it.</summary>
    public enum SystemInformation
    {
        Manufacturer = 4
    }

    public class SMBIOSdata
    {
        public const string VariableName = "SMBIOS_DMI_DIR";

        /// <summary>Returns the field's text, or null when the table holds no such field.</summary>
        public string GetSMBIOSPropertyInfo(int table, int property)
        {
            string file = null;
            if (table == (int)SMBIOSRawTable.SystemInformation && property == (int)SystemInformation.Manufacturer)
                file = "sys_vendor";
            if (file == null)
                return null;

            string dir = Environment.GetEnvironmentVariable(VariableName);
            string path = Path.Combine(string.IsNullOrEmpty(dir) ? "/sys/class/dmi/id" : dir, file);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
