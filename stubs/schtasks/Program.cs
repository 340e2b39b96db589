// Stand-in for schtasks.exe (the Windows Task Scheduler's command line), which Linux lacks.
// /Create, /Query and /Delete of a task named by /tn. Each task is a file holding the arguments it
// was created with, in the folder SCHTASKS_STUB_DIR names (default: <temp>/schtasks-stub); every
// call is appended to calls.log there. Exit code 0 on success, 1 on failure, as schtasks does.
using System;
using System.IO;
using System.Linq;

namespace SchtasksStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string dir = Environment.GetEnvironmentVariable("SCHTASKS_STUB_DIR") ?? Path.Combine(Path.GetTempPath(), "schtasks-stub");
            Directory.CreateDirectory(dir);
            string line = string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            File.AppendAllLines(Path.Combine(dir, "calls.log"), new[] { line });

            string verb = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            int tn = Array.FindIndex(args, a => a.Equals("/tn", StringComparison.OrdinalIgnoreCase));
            if (tn < 0 || tn + 1 >= args.Length)
            {
                Console.Error.WriteLine("ERROR: Invalid syntax.");
                return 1;
            }
            string taskFile = Path.Combine(dir, args[tn + 1].TrimStart('\\').Replace('\\', '_') + ".task");
            bool exists = File.Exists(taskFile);
            switch (verb)
            {
                case "/create":
                    if (exists && !args.Any(a => a.Equals("/f", StringComparison.OrdinalIgnoreCase)))
                    {
                        Console.Error.WriteLine("ERROR: Cannot create a file when that file already exists.");
                        return 1;
                    }
                    File.WriteAllText(taskFile, line);
                    Console.WriteLine("SUCCESS: The scheduled task \"{0}\" has successfully been created.", args[tn + 1]);
                    return 0;
                case "/query":
                case "/delete":
                    if (!exists)
                    {
                        Console.Error.WriteLine("ERROR: The system cannot find the file specified.");
                        return 1;
                    }
                    if (verb == "/delete")
                    {
                        File.Delete(taskFile);
                        Console.WriteLine("SUCCESS: The scheduled task \"{0}\" was successfully deleted.", args[tn + 1]);
                    }
                    else
                    {
                        Console.WriteLine(File.ReadAllText(taskFile));
                    }
                    return 0;
                default:
                    Console.Error.WriteLine("ERROR: Invalid argument/option - '{0}'.", verb);
                    return 1;
            }
        }
    }
}
