// Start of the TouchpointCloud stand-in as a program: TouchpointCloud.exe <folder> [port] serves the folder on
// 127.0.0.1 until the process is stopped (Ctrl+C).
using System;
using System.Threading;

namespace TouchpointCloud
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: TouchpointCloud.exe <folder> [port]");
                return 2;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (var server = new TouchpointCloudServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0).Start())
            {
                Console.WriteLine($"Serving {server.Root} at {server.BaseAddress}/");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
