/*
 * Reports whether the device is enrolled by reading a string flag from the local machine registry.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public class DaasHelper
    {
        public static bool DeviceIsEnrolled
        {
            get
            {
                var isEnrolled = false;
                var key = "SOFTWARE\\MellaDor\\IXVEVO Touchpoint Manager\\Agent";

                // The 64-bit view is opened explicitly so a 32-bit process reads the same key
                // rather than a redirected one.
                using(var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry64))
                using (var exeKey = rootKey.OpenSubKey(key))
                {
                    if (exeKey != null &&
                        exeKey.GetValue("DeviceEnrolled") != null &&
                        exeKey.GetValueKind("DeviceEnrolled") == RegistryValueKind.String)
                    {
                        // Only a string value equal to "True", ignoring case, gives true; anything
                        // else gives false.
                        isEnrolled = String.Compare((string)exeKey.GetValue("DeviceEnrolled"), "True", true, CultureInfo.InvariantCulture) == 0;
                    }
                }
                return isEnrolled;
            }
        }
    }
}
