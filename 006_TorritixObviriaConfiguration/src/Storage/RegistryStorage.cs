/*
 * Connects RegistryStorageBase to the registry through FrameworkCore.Storage.Registry. Each hook
 * receives the composite path built by the base class and forwards it unchanged.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
//
using System.Diagnostics;


namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class RegistryStorage : RegistryStorageBase
    {
        static RegistryStorage()
        {
            Debug.Assert(true);
        }
        public RegistryStorage(string rootKey) : base(rootKey) { }

        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            return FrameworkCore.Storage.Registry.GetValue(compositePath, defaultValue);
        }

        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            // The cast works because LocalRegistryValueKind uses the same numbers as
            // Microsoft.Win32.RegistryValueKind, such as DWord 4 and MultiString 7.
            FrameworkCore.Storage.Registry.SetValue(compositePath, value, (Microsoft.Win32.RegistryValueKind)valueType);
        }

        protected override void DeleteRegistryValue(string compositePath)
        {
            FrameworkCore.Storage.Registry.DeleteValue(compositePath);
        }
    }
}
