// Rebuilt helper of the missing Torritix.Obviria.FrameworkCore assembly: only the members this part calls.
using System;
using Microsoft.Win32;

namespace Torritix.Obviria.FrameworkCore.Storage
{
	/// <summary>
	/// Registry access by one composite path HIVE\key\...\valueName, e.g.
	/// HKEY_CURRENT_USER\Software\App\Ui\Width.
	/// </summary>
	public static class Registry
	{
		/// <summary>
		/// The default comes back when the key or the value is missing.
		/// </summary>
		public static object GetValue(string compositePath, object defaultValue)
		{
			Split(compositePath, out var hive, out var subKey, out var valueName);
			// OpenSubKey gives null for a missing key, which becomes the default here; a missing
			// value gives the default through GetValue.
			using (var key = hive.OpenSubKey(subKey))
				return (key == null) ? defaultValue : key.GetValue(valueName, defaultValue);
		}

		public static void SetValue(string compositePath, object value, RegistryValueKind valueKind)
		{
			Split(compositePath, out var hive, out var subKey, out var valueName);
			// CreateSubKey opens the key for writing and creates every missing key along the path
			// first.
			using (var key = hive.CreateSubKey(subKey))
				key.SetValue(valueName, value, valueKind);
		}

		public static void DeleteValue(string compositePath)
		{
			Split(compositePath, out var hive, out var subKey, out var valueName);
			// Opened writable; a missing key is skipped through ?. and the false argument keeps a
			// missing value from throwing.
			using (var key = hive.OpenSubKey(subKey, true))
				key?.DeleteValue(valueName, false);
		}

		private static void Split(string compositePath, out RegistryKey hive, out string subKey, out string valueName)
		{
			// The first backslash ends the hive and the last one starts the value name, so at
			// least two are needed; with fewer, Substring throws.
			var hiveEnd = compositePath.IndexOf('\\');
			var nameStart = compositePath.LastIndexOf('\\');
			// Only full hive names match, case-sensitively; HKCU throws ArgumentException.
			switch (compositePath.Substring(0, hiveEnd))
			{
				case "HKEY_CURRENT_USER": hive = Microsoft.Win32.Registry.CurrentUser; break;
				case "HKEY_LOCAL_MACHINE": hive = Microsoft.Win32.Registry.LocalMachine; break;
				case "HKEY_CLASSES_ROOT": hive = Microsoft.Win32.Registry.ClassesRoot; break;
				case "HKEY_USERS": hive = Microsoft.Win32.Registry.Users; break;
				case "HKEY_CURRENT_CONFIG": hive = Microsoft.Win32.Registry.CurrentConfig; break;
				default: throw new ArgumentException($"Unknown registry hive in '{compositePath}'", nameof(compositePath));
			}
			// For HKEY_CURRENT_USER\Software\App\Ui\Width: hiveEnd is 17, subKey is
			// Software\App\Ui and valueName is Width.
			subKey = compositePath.Substring(hiveEnd + 1, nameStart - hiveEnd - 1);
			valueName = compositePath.Substring(nameStart + 1);
		}
	}
}
