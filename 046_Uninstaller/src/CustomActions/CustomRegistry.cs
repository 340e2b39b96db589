using System;
using System.Linq;
using Microsoft.Win32;
using NLog;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller.CustomActions
{
    /// <summary>
    /// A collection of Custom Actions that are unnamed and generic in nature
    /// </summary>
    class CustomRegistry
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true if the provided key and all children (recursively)
        ///   have no values.
        ///   
        /// This shall not modify the registry.
        /// </summary>
        /// <param name="key">The Registry Key to check</param>
        /// <returns>True if there are no values in any keys, else false</returns>
        private static bool CheckRegistryTreeHasNoValues(RegistryKey key)
        {
            // Check that this key has no values, terminate if it does
            if (key.GetValueNames().Length > 0)
            {
                return false;
            }

            // Check for a sub-key, if there is no subkey, return true
            String[] subKeyNames = key.GetSubKeyNames();
            if (subKeyNames == null || subKeyNames.Length == 0)
            {
                return true;
            }

            // For each subkey, recurse down the registry and determine whether there is a value further down
            return subKeyNames.All(subKeyName =>
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    return CheckRegistryTreeHasNoValues(subKey);
                }
            });
        }

        private static void DeleteRegistryTreeWithNoValues(RegistryHive hive, string key)
        {
            // Example: "Software\Microsoft\SystemCertificates\PelviMex, Inc." gives parent
            // "Software\Microsoft\SystemCertificates" and child "PelviMex, Inc.". Only the parent
            // is opened writable, because DeleteSubKeyTree is called on it.
            String[] args = key.Split('\\');
            string parentKey = string.Join("\\", args.Take(args.Length-1).ToArray());
            string childKeyName = args.Last();

            // Only CurrentUser and LocalMachine are handled; any other hive does nothing. These
            // use the process's default registry view, while DeleteRegistryKeyIfEmpty opens the
            // 64-bit view explicitly.
            switch (hive)
            {
                case RegistryHive.CurrentUser:
                    using (RegistryKey childKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
                    using (RegistryKey parentKeyHandle = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(parentKey, true))
                    {
                        // If either key is missing, nothing is deleted and no error is raised.
                        if (childKey != null && parentKeyHandle != null)
                        {
                            // The whole tree is removed only if no key in it holds a value.
                            if (CheckRegistryTreeHasNoValues(childKey))
                            {
                                Log.Info("RegistryKeyTree: HKCU\\'{0}' was determined to be empty, deleting...", key);
                                parentKeyHandle.DeleteSubKeyTree(childKeyName);
                            }
                        }
                    }
                    break;
                case RegistryHive.LocalMachine:
                    using (RegistryKey childKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                    using (RegistryKey parentKeyHandle = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(parentKey, true))
                    {
                        if (childKey != null && parentKeyHandle != null)
                        {
                            if (CheckRegistryTreeHasNoValues(childKey))
                            {
                                Log.Info("RegistryKeyTree: HKLM\\'{0}' was determined to be empty, deleting...", key);
                                parentKeyHandle.DeleteSubKeyTree(childKeyName);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Returns true if the provided key and has no values or sub-keys.
        /// 
        /// This shall not modify the registry.
        /// </summary>
        /// <param name="key">The Registry Key to check</param>
        /// <returns>True if there are no values and no sub-keys, else false</returns>
        private static bool CheckRegistryKeyEmpty(RegistryKey key)
        {
            return key.GetValueNames().Length == 0 && key.GetSubKeyNames().Length == 0;
        }

        /// <summary>
        /// Determines if the provided key has any values or sub-keys, deleting it if not.
        /// </summary>
        /// <param name="key">The registry key to check.</param>
        private static void DeleteRegistryKeyIfEmpty(string key)
        {
            using (RegistryKey regKeyBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey regKey = regKeyBase.OpenSubKey(key, true))
            {
                // The emptiness check comes first because DeleteSubKey throws if the key still has
                // sub-keys.
                if (regKey != null && CheckRegistryKeyEmpty(regKey))
                {
                    Console.WriteLine("RegistryKey: '{0}' was determined to be empty, deleting...", key);
                    regKeyBase.DeleteSubKey(key);
                }
            }
        }

        /// <summary>
        /// Cleanup any registry keys from the installation
        /// </summary>
        /// <param name="unusedArg">An instance of UninstallerInfo</param>
        /// <returns>True on success, false if an exception occurred</returns>
        [CustomAction(priority: 0)]
        public static bool RegistryCleanup(UninstallerInfo unusedArg)
        {
            // Any exception stops the remaining deletions and returns false, which also stops the
            // actions that would run after this one.
            try
            {
                Log.Info("Removing registry keys...");

                // Remove any registry keys
                using (RegistryKey regKeyBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey regKey = regKeyBase.OpenSubKey(@"Software\PelviMex\PelviMex for Windows", true))
                {
                    // Remove CustID if it is there
                    if (regKey != null && regKey.GetValue("CustID", false) != null)
                    {
                        regKey.DeleteValue("CustID", false);
                    }
                }
                // The child key is handled before its parent so that removing it can leave the
                // parent empty for the next call.
                DeleteRegistryKeyIfEmpty(@"Software\PelviMex\PelviMex for Windows");
                
                // Remove base PelviMex key if empty
                DeleteRegistryKeyIfEmpty(@"Software\PelviMex");


                // This is the constant used to identify LocalMachine
                int HKCU_Override = -2147483646;


                // Nuke some registry keys that pelvimex added - these don't have any other
                //   entries so we can nuke them
                DeleteRegistryTreeWithNoValues(RegistryHive.CurrentUser, @"Software\Microsoft\SystemCertificates\PelviMex, Inc.");
                // The cast value equals RegistryHive.LocalMachine, so this call and the three
                // below take the HKLM branch.
                DeleteRegistryTreeWithNoValues((RegistryHive)HKCU_Override, @"Software\Microsoft\EnterpriseCertificates\PelviMex, Inc.");
                DeleteRegistryTreeWithNoValues((RegistryHive)HKCU_Override, @"Software\WOW6432Node\Microsoft\EnterpriseCertificates\PelviMex, Inc.");
                DeleteRegistryTreeWithNoValues((RegistryHive)HKCU_Override, @"Software\Policies\Microsoft\SystemCertificates\PelviMex, Inc.");
                DeleteRegistryTreeWithNoValues((RegistryHive)HKCU_Override, @"Software\WOW6432Node\Policies\Microsoft\SystemCertificates\PelviMex, Inc.");
            }
            catch(Exception ex)
            {
                Log.Error(ex, "An exception occured while trying to remove registry keys");
                TelemetryHelper.PushExceptionRecord(ex, "Exception during registry key removal");
                return false;
            }
            return true;
        }
    }
}
