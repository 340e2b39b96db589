using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace HPDMessage
{
    /// <summary>
    /// Start-menu shortcut (.lnk) to this program that carries an AppUserModelID: a desktop program's toasts
    /// are shown under an app id only while a Start-menu shortcut with that id is there. The file is written
    /// in the shell-link format: the header, the target path block and a property store holding
    /// System.AppUserModel.ID.
    /// </summary>
    internal static class Shortcut
    {
        private static readonly Guid ShellLinkClsid = new Guid("00021401-0000-0000-C000-000000000046");
        private static readonly Guid AppUserModelFormatId = new Guid("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3");
        private const int AppUserModelIdPropertyId = 5;
        private const int IsUnicode = 0x80, HasExpString = 0x200;

        /// <summary>
        /// Installs the shortcut to this program with the app id unless a shortcut of that name is there.
        /// </summary>
        public static bool CheckInstallShortcut(string lnkFileName, string appUserModelId)
        {
            string path = GetShortcutPath(lnkFileName);
            if (File.Exists(path))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, BuildLink(Assembly.GetEntryAssembly().Location, appUserModelId));
            return true;
        }

        /// <summary>
        /// Deletes the shortcut of that name if it carries the app id (a shortcut that is not this one stays).
        /// </summary>
        public static bool DeleteShortcut(string lnkFileName, string appUserModelId)
        {
            string path = GetShortcutPath(lnkFileName);
            if (!File.Exists(path))
                return false;
            byte[] data = File.ReadAllBytes(path), id = Encoding.Unicode.GetBytes(appUserModelId + "\0");
            if (!Enumerable.Range(0, Math.Max(0, data.Length - id.Length + 1)).Any(i => data.Skip(i).Take(id.Length).SequenceEqual(id)))
                return false;
            File.Delete(path);
            return true;
        }

        private static string GetShortcutPath(string lnkFileName)
        {
            string programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            if (programs.Length == 0)
                programs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs");
            return Path.Combine(programs, lnkFileName);
        }

        private static byte[] BuildLink(string targetPath, string appUserModelId)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // ShellLinkHeader (76 bytes): size, CLSID, flags, attributes, three times, size, icon, show, hot key.
            w.Write(0x4C);
            w.Write(ShellLinkClsid.ToByteArray());
            w.Write(IsUnicode | HasExpString);
            w.Write(0);
            w.Write(new byte[24]);
            w.Write(0);
            w.Write(0);
            w.Write(1);                                 // SW_SHOWNORMAL
            w.Write(new byte[12]);

            // EnvironmentVariableDataBlock: the target path, ANSI (260 bytes) and Unicode (520 bytes).
            w.Write(0x314);
            w.Write(unchecked((int)0xA0000001));
            w.Write(Fixed(Encoding.Default.GetBytes(targetPath), 260));
            w.Write(Fixed(Encoding.Unicode.GetBytes(targetPath), 520));

            // PropertyStoreDataBlock: one serialized property storage holding System.AppUserModel.ID (VT_LPWSTR).
            byte[] id = Encoding.Unicode.GetBytes(appUserModelId + "\0");
            int idPadded = (id.Length + 3) & ~3;
            int valueSize = 4 + 4 + 1 + 2 + 2 + 4 + idPadded;
            int storageSize = 4 + 4 + 16 + valueSize + 4;
            w.Write(4 + 4 + storageSize + 4);
            w.Write(unchecked((int)0xA0000009));
            w.Write(storageSize);
            w.Write(0x53505331);                        // "1SPS"
            w.Write(AppUserModelFormatId.ToByteArray());
            w.Write(valueSize);
            w.Write(AppUserModelIdPropertyId);
            w.Write((byte)0);
            w.Write((short)0x1F);                       // VT_LPWSTR
            w.Write((short)0);
            w.Write(appUserModelId.Length + 1);
            w.Write(Fixed(id, idPadded));
            w.Write(0);                                 // end of the property values
            w.Write(0);                                 // end of the property storages

            w.Write(0);                                 // TerminalBlock
            w.Flush();
            return stream.ToArray();
        }

        private static byte[] Fixed(byte[] bytes, int length)
        {
            var buffer = new byte[length];
            Array.Copy(bytes, buffer, Math.Min(bytes.Length, length - 2));
            return buffer;
        }
    }
}
