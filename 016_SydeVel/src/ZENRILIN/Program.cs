/*
 * Parses the command line with Argu and turns it into one action and a process exit code:
 * installing or uninstalling the Windows service through the .NET installer, running the service
 * in the console, or handing it to Windows' service control. Argument errors end with
 * Invalid_Argument before any action runs. The install, uninstall and service-control paths go
 * through run, which turns an exception into that path's own failure code.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using Argu;
using Microsoft.FSharp.Core;
using ZENRILIN.WindowsService;

namespace ZENRILIN
{
    /// <summary>The command line (parsed by Argu): install or uninstall the service, or run it in the console.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Arguments : IArgParserTemplate
    {
        /// <summary>
        /// One shared instance per case; each tag here matches the UnionCase number on its property
        /// below.
        /// </summary>
        private static readonly Arguments install = new Case(0), uninstall = new Case(1), console = new Case(2);

        internal Arguments(int tag) { Tag = tag; }

        public int Tag { get; }

        public static Arguments Install { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => install; }
        public static Arguments Uninstall { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => uninstall; }
        public static Arguments Console { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => console; }

        /// <summary>
        /// Any tag other than 0 or 1 gets the console text.
        /// </summary>
        string IArgParserTemplate.Usage =>
            Tag == 0 ? "install the Windows service." : Tag == 1 ? "uninstall the Windows service." : "run the service in this console (until the input ends).";

        [Serializable]
        internal sealed class Case : Arguments { internal Case(int tag) : base(tag) { } }
    }

    public static class Program
    {
        /// <summary>
        /// --install / --uninstall the Windows service; --console runs the service here (also the
        /// default outside Windows); with no argument Windows' service control runs it.
        /// </summary>
        public static int Main(string[] argv)
        {
            Logger.initializeLogger();
            // The agents block on one another's replies; enough pool threads keep them from waiting
            // for the pool to grow.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            ParseResults<Arguments> results;
            try
            {
                // A parse error prints Argu's message to standard error and exits with
                // Invalid_Argument.
                results = ArgumentParser.Create<Arguments>("ZENRILIN", null, null, null, null).ParseCommandLine(argv, null, null, null);
            }
            catch (ArguException ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                return (int)Helper.returnCode.Invalid_Argument;
            }
            string program = Assembly.GetExecutingAssembly().Location;
            // Install is tested first, so with both --install and --uninstall only the install
            // runs, and --console is ignored whenever either is given.
            if (results.Contains(Arguments.Install))
            {
                return run(Helper.returnCode.Service_Install_Error, () =>
                {
                    // Running ZENRILIN processes are stopped before installing; the callback drops
                    // every telemetry message it gets.
                    Helper.killValidZENRILINProcesses(FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit>.FromConverter(_ => null));
                    ManagedInstallerClass.InstallHelper(new[] { program });
                });
            }
            if (results.Contains(Arguments.Uninstall))
            {
                return run(Helper.returnCode.Service_Uninstall_Error, () => ManagedInstallerClass.InstallHelper(new[] { "/u", program }));
            }
            var service = new TorritixWindowsService();
            // Outside Windows the console path is taken even without --console.
            if (results.Contains(Arguments.Console) || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return (int)service.runInConsole();
            }
            // With no argument on Windows, ServiceBase.Run hands the service to Windows' service
            // control.
            return run(Helper.returnCode.Service_Run_Error, () => ServiceBase.Run(service));
        }

        /// <summary>
        /// Returns Success when the action finishes; otherwise logs the exception with the given
        /// code, prints its message and returns that code.
        /// </summary>
        private static int run(Helper.returnCode failure, Action action)
        {
            try
            {
                action();
                return (int)Helper.returnCode.Success;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, "{0}", failure);
                System.Console.Error.WriteLine(ex.Message);
                return (int)failure;
            }
        }
    }

    internal static class ParseResultsExtensions
    {
        /// <summary>
        /// Matches by Tag rather than by reference, so any instance of the same case counts as
        /// given.
        /// </summary>
        internal static bool Contains(this ParseResults<Arguments> results, Arguments argument)
        {
            foreach (Arguments given in results.GetAllResults(null))
            {
                if (given.Tag == argument.Tag) return true;
            }
            return false;
        }
    }
}
