// Stand-in for msiexec.exe (Windows Installer), which Linux lacks. It installs nothing: each call is appended
// to calls.log in the folder MSIEXEC_STUB_DIR names (default: <temp>/msiexec-stub), and the package named after
// /i (install) or /p (patch) must exist. Exit code 0, 1619 (ERROR_INSTALL_PACKAGE_OPEN_FAILED) when the
// package is missing, 1639 (ERROR_INVALID_COMMAND_LINE) when no package is named.
using System;
using System.IO;
using System.Linq;

namespace MsiexecStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string dir = Environment.GetEnvironmentVariable("MSIEXEC_STUB_DIR") ?? Path.Combine(Path.GetTempPath(), "msiexec-stub");
            Directory.CreateDirectory(dir);
            File.AppendAllLines(Path.Combine(dir, "calls.log"), new[] { string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)) });

            int option = Array.FindIndex(args, a => a.Equals("/i", StringComparison.OrdinalIgnoreCase) || a.Equals("/p", StringComparison.OrdinalIgnoreCase));
            if (option < 0 || option + 1 >= args.Length)
            {
                Console.Error.WriteLine("Invalid command line: no package named.");
                return 1639;
            }
            if (!File.Exists(args[option + 1]))
            {
                Console.Error.WriteLine("This installation package could not be opened: {0}", args[option + 1]);
                return 1619;
            }
            return 0;
        }
    }
}
