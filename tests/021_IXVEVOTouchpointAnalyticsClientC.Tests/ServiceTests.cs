/*
 * Starts the service host in console mode under Mono. ProgramFiles points at an installation whose
 * client is a shell script, and the host runs until the script has run and the service log shows
 * the CaaS orchestrator's check. The assertions then read the console output, the script's run
 * file and the log. Together these show that one service start launched the orchestrators, ran the
 * client once, and stopped again cleanly.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Core.Tests
{
    [Collection("Client")]
    public class ServiceTests
    {
        private readonly ClientMachine _machine;

        public ServiceTests(ClientMachine machine)
        {
            _machine = machine;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the log be read while the service still holds it open for
        /// writing. A default read could fail on a sharing violation.
        /// </summary>
        private static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void TheServiceStartRunsTheOrchestratorsTheCaaSOneAndTheClientsSchedule()
        {
            // An installation whose client program only notes that it was started.
            string programFiles = Path.Combine(_machine.Root, "service-pf");
            // The client is placed under the ProgramFiles value that is handed to the host below,
            // which is where the host is expected to find it.
            string install = Path.Combine(programFiles, "IXVEVO", "IXVEVO Touchpoint Analytics Client");
            string runs = Path.Combine(_machine.Root, "client-runs.txt");
            Directory.CreateDirectory(install);
            string client = Path.Combine(install, TouchpointAnalyticsClientConstants.ExeName);
            File.WriteAllText(client, "#!/bin/sh\necho run >> '" + runs + "'\n");
            // The script needs its execute bit before the host starts it. WaitForExit ensures
            // chmod has finished first.
            Process.Start("chmod", "+x \"" + client + "\"").WaitForExit();
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TouchpointAnalyticsClientServiceHost.exe");

            string log = Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Logs", "TouchpointAnalyticsClientService.log");
            // The predicate checks the run file, then the log's existence, then its text.
            // Short-circuiting means ReadShared is only called once the log exists, so it cannot
            // throw FileNotFoundException.
            ClientMachine.Run run = ClientMachine.Mono(host, "--console",
                () => File.Exists(runs) && File.Exists(log) && ReadShared(log).Contains("Is Slice Device"), ("ProgramFiles", programFiles));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("TouchpointAnalyticsClientService running", run.Output);
            // Exactly one "run" line means the service started the client once and did not repeat
            // it.
            Assert.Equal(new[] { "run" }, File.ReadAllLines(runs));
            string text = ReadShared(log);
            Assert.Contains("Starting the service's orchestrators.", text);
            Assert.Contains("CaaSOrchestrator - Is Slice Device..?? :: [False]", text);
            Assert.Contains("MonitorGroupV2Orchestrator", text);
            // The stopping line shows the orchestrators were shut down before the host exited with
            // code 0.
            Assert.Contains("Stopping the service's orchestrators.", text);
        }
    }
}
