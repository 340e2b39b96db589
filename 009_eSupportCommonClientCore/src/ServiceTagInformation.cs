/*
 * Reads BIOS, computer system, time zone and operating system data through WMI. GetServiceTag
 * returns the BIOS serial number. GetSystemInformation builds one self-closing SysInfo XML element
 * from four WMI classes plus the Version argument. Both return "" on any exception. Each loop
 * overwrites its values, so when a class has several instances the last one wins.
 */
using System;
using System.Management;
using System.Text;
namespace eSupport.Common.Client.Core
{
  public class ServiceTagInformation
  {
    /// <summary>
    /// Returns "" when no Win32_Bios instance exists. If the serial number value is null, ToString
    /// throws and the catch also returns "".
    /// </summary>
    public static string GetServiceTag()
    {
      try
      {
        string serviceTag = string.Empty;
        using (ManagementClass managementClass = new ManagementClass("Win32_Bios"))
        {
          foreach (ManagementObject instance in managementClass.GetInstances())
            serviceTag = instance.Properties["Serialnumber"] != null ? instance.Properties["Serialnumber"].Value.ToString().Trim() : string.Empty;
        }
        return serviceTag;
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// Attributes appear in this order: STag, SMBIOSMajVer, SMBIOSMinVer, SMBIOSBIOSVer,
    /// SMBIOSPresent, Rel_Date, DSDVersion, Vendor, PName, Ident_Num, TimeZone, OSName. Values are
    /// inserted without XML escaping. A failure in any one of the four queries discards the whole
    /// element and returns "", so ErrorLog reports then carry no system details.
    /// </summary>
    public static string GetSystemInformation(string Version)
    {
      try
      {
        StringBuilder stringBuilder = new StringBuilder();
        // The element is opened here and closed with "/>" at the end. Each attribute in between is
        // written as a space, the name, =" , the value and a closing quote.
        stringBuilder.Append("<SysInfo");
        using (ManagementClass managementClass = new ManagementClass("Win32_Bios"))
        {
          string STag = string.Empty;
          string SMBIOSMajVer = string.Empty;
          string SMBIOSMinVer = string.Empty;
          string SMBIOSBIOSVer = string.Empty;
          string SMBIOSPresent = string.Empty;
          string Rel_Date = string.Empty;
          foreach (ManagementObject instance in managementClass.GetInstances())
          {
            STag = instance.Properties["Serialnumber"] != null ? instance.Properties["Serialnumber"].Value.ToString().Trim() : string.Empty;
            SMBIOSMajVer = instance.Properties["SMBIOSMajorVersion"] != null ? instance.Properties["SMBIOSMajorVersion"].Value.ToString().Trim() : string.Empty;
            SMBIOSMinVer = instance.Properties["SMBIOSMinorVersion"] != null ? instance.Properties["SMBIOSMinorVersion"].Value.ToString().Trim() : string.Empty;
            SMBIOSBIOSVer = instance.Properties["SMBIOSBIOSVersion"] != null ? instance.Properties["SMBIOSBIOSVersion"].Value.ToString().Trim() : string.Empty;
            SMBIOSPresent = instance.Properties["SMBIOSPresent"] != null ? instance.Properties["SMBIOSPresent"].Value.ToString().Trim() : string.Empty;
            Rel_Date = instance.Properties["ReleaseDate"] != null ? instance.Properties["ReleaseDate"].Value.ToString().Trim() : string.Empty;
          }
          // Attributes are written even when no instance was found, in which case their values are
          // empty.
          stringBuilder.Append(" STag=\"");
          stringBuilder.Append(STag);
          stringBuilder.Append("\"");
          stringBuilder.Append(" SMBIOSMajVer=\"");
          stringBuilder.Append(SMBIOSMajVer);
          stringBuilder.Append("\"");
          stringBuilder.Append(" SMBIOSMinVer=\"");
          stringBuilder.Append(SMBIOSMinVer);
          stringBuilder.Append("\"");
          stringBuilder.Append(" SMBIOSBIOSVer=\"");
          stringBuilder.Append(SMBIOSBIOSVer);
          stringBuilder.Append("\"");
          stringBuilder.Append(" SMBIOSPresent=\"");
          stringBuilder.Append(SMBIOSPresent);
          stringBuilder.Append("\"");
          stringBuilder.Append(" Rel_Date=\"");
          stringBuilder.Append(Rel_Date);
          stringBuilder.Append("\"");
          // Version goes into DSDVersion; ErrorLog passes its Version field, taken from
          // DorreRaConfig.SAClientVersion.
          stringBuilder.Append(" DSDVersion=\"");
          stringBuilder.Append(Version);
          stringBuilder.Append("\"");
        }
        using (ManagementClass managementClass = new ManagementClass("Win32_ComputerSystem"))
        {
          string Vendor = string.Empty;
          string PName = string.Empty;
          string Ident_Num = string.Empty;
          foreach (ManagementObject instance in managementClass.GetInstances())
          {
            Vendor = instance.Properties["Manufacturer"] != null ? instance.Properties["Manufacturer"].Value.ToString().Trim() : string.Empty;
            PName = instance.Properties["Model"] != null ? instance.Properties["Model"].Value.ToString().Trim() : string.Empty;
            // Name in Win32_ComputerSystem is the computer name, written out as Ident_Num.
            Ident_Num = instance.Properties["Name"] != null ? instance.Properties["Name"].Value.ToString().Trim() : string.Empty;
          }
          stringBuilder.Append(" Vendor=\"");
          stringBuilder.Append(Vendor);
          stringBuilder.Append("\"");
          stringBuilder.Append(" PName=\"");
          stringBuilder.Append(PName);
          stringBuilder.Append("\"");
          stringBuilder.Append(" Ident_Num=\"");
          stringBuilder.Append(Ident_Num);
          stringBuilder.Append("\"");
        }
        using (ManagementClass managementClass = new ManagementClass("Win32_TimeZone"))
        {
          string TZ = string.Empty;
          foreach (ManagementObject instance in managementClass.GetInstances())
            TZ = instance.Properties["Caption"] != null ? instance.Properties["Caption"].Value.ToString().Trim() : string.Empty;
          stringBuilder.Append(" TimeZone=\"");
          stringBuilder.Append(TZ);
          stringBuilder.Append("\"");
        }
        using (ManagementClass managementClass = new ManagementClass("Win32_OperatingSystem"))
        {
          string OSName = string.Empty;
          foreach (ManagementObject instance in managementClass.GetInstances())
            OSName = instance.Properties["Caption"] != null ? instance.Properties["Caption"].Value.ToString().Trim() : "Others";
          stringBuilder.Append(" OSName=\"");
          stringBuilder.Append(OSName);
          stringBuilder.Append("\"");
        }
        stringBuilder.Append("/>");
        return stringBuilder.ToString();
      }
      catch
      {
        return "";
      }
    }
  }
}
