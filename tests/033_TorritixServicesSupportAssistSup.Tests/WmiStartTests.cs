/*
 * Checks the commercial service start against a machine made of files: a WMI repository XML giving
 * when the WMI service's process was created, and a folder with one file per collector service
 * holding its state. Machine points the WMI_REPOSITORY and SERVICE_STUB_DIR environment variables
 * at them, the probe runs the service start's WMI subscription inside the agent, and Started reads
 * which services the stub was asked to start. The variables are put back after the test.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The WMI stand-in and the service stand-in are pointed at by process-wide environment variables:
    /// these tests run alone.
    /// </summary>
    [CollectionDefinition("Process environment", DisableParallelization = true)]
    public class ProcessEnvironmentCollection
    {
    }

    /// <summary>
    /// The commercial service start: when WMI (re)started a short while ago, the DDV collector's services
    /// that are stopped are started again.
    /// </summary>
    [Collection("Process environment")]
    public class WmiStartTests : IClassFixture<CommercialAgent>
    {
        private readonly CommercialAgent agent;

        public WmiStartTests(CommercialAgent agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// The Winmgmt service's ProcessId 812 leads to the Win32_Process instance with Handle 812,
        /// whose CreationDate, written in UTC as a CIM datetime, is the WMI start time.
        /// </summary>
        private string Machine(DateTime wmiStarted)
        {
            string wmi = Path.Combine(agent.Root, "wmi.xml");
            File.WriteAllText(wmi,
                "<repository><namespace name=\"root\\CIMV2\">" +
                "<class name=\"Win32_Service\"><instance><property name=\"Name\" type=\"string\" key=\"true\">Winmgmt</property><property name=\"ProcessId\" type=\"uint32\">812</property></instance></class>" +
                "<class name=\"Win32_Process\"><instance><property name=\"Handle\" type=\"string\" key=\"true\">812</property><property name=\"ProcessId\" type=\"uint32\">812</property>" +
                $"<property name=\"CreationDate\" type=\"datetime\">{wmiStarted.ToUniversalTime():yyyyMMddHHmmss}.000000+000</property></instance></class>" +
                "</namespace></repository>");
            // A new folder per call keeps an earlier run's calls.log out of the next check.
            string services = Path.Combine(agent.Root, "services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(services);
            // Of the three states, Stopped and StopPending are expected to be started and Running
            // left alone.
            File.WriteAllText(Path.Combine(services, "DDVCollectorSVCAPi"), "Stopped");
            File.WriteAllText(Path.Combine(services, "DDVRulesProcessor"), "Running");
            File.WriteAllText(Path.Combine(services, "DDVDATACollector"), "StopPending");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
            Environment.SetEnvironmentVariable("SERVICE_STUB_DIR", services);
            return services;
        }

        /// <summary>
        /// No calls.log means no service was started.
        /// </summary>
        private static string[] Started(string services)
        {
            string calls = Path.Combine(services, "calls.log");
            return File.Exists(calls) ? File.ReadAllLines(calls) : new string[0];
        }

        [Fact]
        public void AWmiStartOfTheLastFiveMinutesRestartsTheStoppedCollectorServices()
        {
            // Saves the previous values so finally can restore them for whatever runs next in the
            // process.
            string wmi = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            string serviceDir = Environment.GetEnvironmentVariable("SERVICE_STUB_DIR");
            try
            {
                DateTime started = DateTime.Now.AddMinutes(-2);
                string services = Machine(started);
                DateTime read = agent.Run(probe => probe.SubscribeForWMIStart());
                // The repository keeps whole seconds only, so the time read back may differ from
                // started by up to a second.
                Assert.InRange((read - started).TotalSeconds, -1, 1);
                Assert.Equal(new[] { "Start DDVCollectorSVCAPi", "Start DDVDATACollector" }, Started(services));
                Assert.All(new[] { "DDVCollectorSVCAPi", "DDVRulesProcessor", "DDVDATACollector" }, name => Assert.Equal("Running", File.ReadAllText(Path.Combine(services, name)).Trim()));

                // A start longer ago is not this one: nothing is touched.
                services = Machine(DateTime.Now.AddMinutes(-30));
                agent.Run(probe => probe.SubscribeForWMIStart());
                Assert.Empty(Started(services));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
                Environment.SetEnvironmentVariable("SERVICE_STUB_DIR", serviceDir);
            }
        }
    }
}
