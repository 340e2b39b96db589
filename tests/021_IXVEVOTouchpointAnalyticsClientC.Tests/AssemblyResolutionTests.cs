using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Core.Tests
{
    public class AssemblyResolutionTests
    {
        /// <summary>
        /// Runs in an application domain of its own: the client's handlers (which end the process on
        /// a fatal error) are set up there, and an assembly is asked for by name.
        /// </summary>
        public sealed class ClientDomain : MarshalByRefObject
        {
            public string[] Resolve(string assemblyName)
            {
                var memory = new MemoryAppender();
                // Logging is configured inside this domain because the messages are read back from
                // here.
                BasicConfigurator.Configure(memory);
                Type main = Type.GetType("IXVEVO.TouchpointAnalyticsClient.Core.TouchpointAnalyticsClientMain, TouchpointAnalyticsClient", true);
                // This runs the static constructor that sets up the client's handlers, without
                // starting the client.
                RuntimeHelpers.RunClassConstructor(main.TypeHandle);
                try
                {
                    // The Guid name exists only as the two copies outside normal probing, so the
                    // client's handlers are asked for it.
                    Assembly.Load(assemblyName);
                    return new[] { "loaded" };
                }
                catch (FileNotFoundException)
                {
                    // Load fails once both copies are refused, and the log shows which files were
                    // tried.
                    return memory.GetEvents().Select(e => e.RenderedMessage).ToArray();
                }
            }
        }

        [Fact]
        public void PluginAssembliesAreLoadedOnlyPastTheSignatureCheck()
        {
            string name = "Test" + Guid.NewGuid().ToString("N") + "Provider";
            string appBase = AppDomain.CurrentDomain.BaseDirectory;
            string providers = Path.Combine(appBase, "Providers", name + ".dll");
            // The second location depends on process bitness: x64 or Win32.
            string architecture = Path.Combine(appBase, Environment.Is64BitProcess ? "x64" : "Win32", name + ".dll");
            foreach (string file in new[] { providers, architecture })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Copy(Path.Combine(appBase, "TouchpointAnalyticsClientBatteryProvider.dll"), file);
            }
            // ApplicationBase is this folder so the new domain finds the client and test
            // assemblies.
            AppDomain domain = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = appBase });
            try
            {
                var client = (ClientDomain)domain.CreateInstanceAndUnwrap(typeof(ClientDomain).Assembly.FullName, typeof(ClientDomain).FullName);

                string[] log = client.Resolve(name);

                // The Providers folder comes first, then the architecture folder. The message has
                // no space before the path.
                Assert.Equal(new[]
                {
                    "LoadHPSignedFrom: VerifyFileSignature Fail for assembly file" + providers,
                    "LoadHPSignedFrom: VerifyFileSignature Fail for assembly file" + architecture
                }, log.Where(m => m.StartsWith("LoadHPSignedFrom")).ToArray());
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(providers);
                File.Delete(architecture);
            }
        }
    }
}
