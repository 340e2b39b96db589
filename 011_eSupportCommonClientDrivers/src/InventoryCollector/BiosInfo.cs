/*
 * Collects BIOS facts over WMI in two passes. Win32_BIOS gives the version string and release
 * date. The raw SMBIOS table from root\WMI then gives the SMBIOS major and minor version and, when
 * a structure of type 208 is present, a hex SystemID. A ManagementException is wrapped in
 * WMIFailureException; any other error is logged unless isTriggeredBySA is set, and the partly
 * filled BiosInfo is returned.
 */
using System;
using System.Management;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Exceptions;
using eSupport.Common.Client.Drivers.Scan.Exceptions;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    [Serializable]
    public class BiosInfo
    {
        public string Version;
        public DateTime? Released { get; set; }
        public string SystemID;
        public int MajorVersion;
        public int MinorVersion;

        public static BiosInfo Scan(bool isTriggeredBySA)
        {
            BiosInfo oData = new BiosInfo();
            CustomManagementObjectSearcher searcher = null;
            try
            {
                //BIOSVersion,ReleaseDate
                searcher = new CustomManagementObjectSearcher(@"\root\CIMV2",
                    "SELECT SMBIOSBIOSVersion,ReleaseDate FROM Win32_BIOS");

                if (searcher != null)
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        oData.Version = (mo["SMBIOSBIOSVersion"] != null) ? mo["SMBIOSBIOSVersion"] as string : string.Empty;
                        oData.Released = ConvertToDateTime(mo["ReleaseDate"]);
                    }
                }

                // The first searcher is disposed here because the variable is reused; the finally
                // block only reaches the second one.
                if (searcher != null)
                    searcher.Dispose();

                searcher = new CustomManagementObjectSearcher(@"\root\WMI",
                    "SELECT * FROM MSSmBios_RawSMBiosTables");

                if (searcher != null)
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // The boxed uint8 values must be unboxed as byte before widening to int; a
                        // direct int cast on the boxed value would throw InvalidCastException.
                        oData.MajorVersion = (mo["SMBiosMajorVersion"] == null) ? 0 : (byte)mo["SMBiosMajorVersion"];
                        oData.MinorVersion = (mo["SMBiosMinorVersion"] == null) ? 0 : (byte)mo["SMBiosMinorVersion"];

                        byte[] bytes = (mo["SMBiosData"] != null) ? (byte[])mo["SMBiosData"] : null;

                        // Discover all structures and find type 208
                        for (int i = 0; bytes != null && i < bytes.Length; i += 2)
                        {
                            // Each SMBIOS structure starts with a type byte and a length byte. For
                            // other types, the loop jumps past the formatted area by that length
                            // and scans to the double zero that ends the structure's string set.
                            // The loop's i += 2 then lands on the next structure's type byte.
                            byte type = bytes[i];
                            byte size = bytes[i+1];
                            if (type == 208)
                            {
                                byte b1 = bytes[i + 6];
                                // Little-endian bytes 0x34, 0x12 at offset 8 give 0x1234 and
                                // SystemID "1234"; otherwise the single byte at offset 6 is padded
                                // to four digits, so 0x5A gives "005A".
                                if (b1 == 254)
                                {
                                    Int16 w1 = BitConverter.ToInt16(bytes, i + 8);
                                    oData.SystemID = w1.ToString("X4");
                                    break;
                                }
                                else
                                {
                                    oData.SystemID = b1.ToString("X4");
                                    break;
                                }
                            }
                            else
                            {
                                // Move to end of structure
                                i += size;

                                // Move until end of structure tags encountered
                                for (; (i < bytes.Length) && ((bytes[i] != 0) || (bytes[i + 1] != 0)); i++)
                                { }
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Method Name: ", "BiosInfo.Scan()");
                throw new WMIFailureException(ex);
            }
            catch (Exception ex)
            {
                if (!isTriggeredBySA)
                    ErrorLog.WriteLog(ex, "BiosInfo.Scan()");
            }
            finally { if (searcher != null) { searcher.Dispose(); } }

            return oData;
        }

        /// <summary>
        /// Parses the WMI datetime string, then formats and reparses it with the invariant M/d/yyyy
        /// pattern, which drops the time of day. A null or unparsable value yields
        /// default(DateTime), never null.
        /// </summary>
        private static DateTime? ConvertToDateTime(object date)
        {
            try
            {
                if (date != null)
                {
                    DateTime dt = ManagementDateTimeConverter.ToDateTime(date.ToString().Trim());
                    return DateTime.ParseExact(dt.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture), "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                return new DateTime();
            }
            catch
            {
                return new DateTime();
            }
        }
    }
}
