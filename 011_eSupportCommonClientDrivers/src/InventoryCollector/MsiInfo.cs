/*
 * Lists installed Windows Installer products with their upgrade codes. Scan first reads the
 * Installer UpgradeCodes registry key, whose subkey and value names are packed GUIDs, and builds a
 * map from product code to upgrade code. It then walks the Uninstall keys and keeps only entries
 * whose key name is a GUID found in that map. An IOException on default registry access makes the
 * scan run once more through WOW6432Registry with the KEY_WOW64_32KEY option. Other errors are
 * logged unless isTriggeredBySA is set, and the list gathered so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using eSupport.Common.Client.Core;
using Microsoft.Win32;
using System.IO;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    [Serializable]
    public class MsiInfo
    {
        public string ID;
        public string UpgradeCode;
        public string Vendor;
        public string Name;
        public string Version;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern int MsiGetProductInfo(string product, string property,
        [Out] StringBuilder valueBuf, ref Int32 len);

        [DllImport("msi.dll", SetLastError = true)]
        static extern Int32 MsiEnumProducts(Int32 iProductIndex, StringBuilder lpProductBuf);
    
        /// <summary>
        /// Unpacks a 32-character packed GUID by reversing blocks of 8, 4 and 4 characters and then
        /// each of the eight character pairs. For example, "87654321DCBA10FE32547698BADCFE10"
        /// becomes "12345678-ABCD-EF01-2345-6789ABCDEF01". Null or any other length gives an empty
        /// string.
        /// </summary>
        private static string DecompressGuid(string pGUID)
        {
           string guidString = string.Empty;
           if(!string.IsNullOrEmpty(pGUID)&&(pGUID.Length==32)){
            char[] GUID = pGUID.ToCharArray();
            int[] shift = {8,4,4,2,2,2,2,2,2,2,2};
            int j=0;
            for(int i=0;i<shift.Length;i++){
                Array.Reverse(GUID,j,shift[i]);
                j += shift[i];
             }
            guidString = new Guid(new string(GUID)).ToString().ToUpper();
           }
            return guidString;
        }

        /// <summary>
        /// Applies the same block reversals after removing hyphens. The transform is its own
        /// inverse, so it turns the output of DecompressGuid back into the packed form, in upper
        /// case.
        /// </summary>
        private static string CompressGuid(string pGUID)
        {
            char[] GUID = pGUID.Replace("-","").ToCharArray();
            int[] shift = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
            int j = 0;
            for (int i = 0; i < shift.Length; i++)
            {
                Array.Reverse(GUID, j, shift[i]);
                j += shift[i];
            }
            return new string(GUID).ToUpper();
        }

        public static List<MsiInfo> Scan(bool isTriggeredBySA,bool canCall64_32 = false)
        {
            List<MsiInfo> oData = new List<MsiInfo>();
            try
            {
                Dictionary<string, string> dicUpgradeCode = new Dictionary<string, string>();
                string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes";
                RegistryKey regKey = (!canCall64_32) ? Registry.LocalMachine.OpenSubKey(keyName) :
                    WOW6432Registry.OpenSubKey(Registry.LocalMachine, keyName, false,
                        WOW6432Registry.RegWow64Options.KEY_WOW64_32KEY);

                if (regKey != null && regKey.SubKeyCount > 0)
                {
                    foreach (string guid in regKey.GetSubKeyNames())
                    {
                        var code = regKey.OpenSubKey(guid).GetValueNames();

                        string upgradeCode = DecompressGuid(guid);
                        foreach (string product in code)
                        {
                            string productID = DecompressGuid(product);
                            // If a product appears under more than one upgrade code, the first one
                            // read is kept.
                            if (!dicUpgradeCode.ContainsKey(productID))
                                dicUpgradeCode.Add(productID, upgradeCode);
                        }
                    }
                    regKey.Close();
                }

                List<String> list = new List<String>();
                list.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                // In a 64-bit process the Wow6432Node copy is read as well; a product listed in
                // both places is added twice.
                if (IntPtr.Size == 8)
                    list.Add(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");

                foreach (string keyTemplate in list)
                {
                    regKey = (!canCall64_32) ? Registry.LocalMachine.OpenSubKey(keyTemplate) :
                        WOW6432Registry.OpenSubKey(Registry.LocalMachine, keyTemplate, false,
                        WOW6432Registry.RegWow64Options.KEY_WOW64_32KEY);

                    if (regKey != null && regKey.SubKeyCount > 0)
                    {
                        foreach (string guid in regKey.GetSubKeyNames())
                        {
                            Guid ID = Guid.Empty;
                            // Subkey names that do not parse as a GUID are skipped.
                            try { ID = new Guid(guid); }
                            catch (Exception) { continue; }

                            MsiInfo info = new MsiInfo();
                            // Normalised to the same uppercase hyphenated form that DecompressGuid
                            // produces, so the dictionary lookup below can match.
                            info.ID = ID.ToString().ToUpper();

                            RegistryKey key = regKey.OpenSubKey(guid);
                            info.Vendor = key.GetValue("Publisher") as string;
                            info.Version = key.GetValue("DisplayVersion") as string;
                            info.Name = key.GetValue("DisplayName") as string;

                            // Uninstall entries with no upgrade code mapping are left out of the
                            // result.
                            if (dicUpgradeCode.ContainsKey(info.ID))
                            {
                                info.UpgradeCode = dicUpgradeCode[info.ID];
                                oData.Add(info);
                            }
                            key.Close();
                        }
                        regKey.Close();
                    }
                }
            }
            catch (IOException ex)
            {
                // The retry passes canCall64_32 = true, and that call does not retry again; its
                // result replaces any partial list.
                if (!canCall64_32)
                    oData = MsiInfo.Scan(isTriggeredBySA, true);
                else if (!isTriggeredBySA)
                    ErrorLog.WriteLog(ex, "MsiInfo.Scan", new string[] { "canCall64_32=" + canCall64_32.ToString() });
            }
            catch (Exception ex)
            {
                if (!isTriggeredBySA)
                    ErrorLog.WriteLog(ex, "MsiInfo.Scan", new string[] { "canCall64_32=" + canCall64_32.ToString() });
            }

            return oData;
        }
    }
}
