using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    /// <summary>
    /// The outside programs the agent's handlers talk to, started as the agent finds them already running
    /// (launching them needs their signed executables): a stand-in of stubs/ run by a copy of the mono runtime
    /// that bears the engine's file name, so that its process has the engine's name and file.
    /// </summary>
    public sealed class Engine : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// Runs the stand-in (an assembly of the agent's folder) as the file given, with the arguments the agent
        /// would give it: language, certificate, the agent's websocket, session signature, debug flag.
        /// </summary>
        public Engine(Agent agent, string file, string standIn, Dictionary<string, string> variables = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Copy(Process.GetCurrentProcess().MainModule.FileName, file);
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            var start = new ProcessStartInfo(file, "\"" + Path.Combine(agent.App, standIn) + "\" en-US \"\" 127.0.0.1:" + agent.WssPort + " " + Guid.NewGuid() + " False")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (KeyValuePair<string, string> variable in variables ?? new Dictionary<string, string>())
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            process = Process.Start(start);
            process.OutputDataReceived += Keep;
            process.ErrorDataReceived += Keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// What the stand-in printed: the messages it received, one a line.
        /// </summary>
        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public bool HasExited => process.HasExited;

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit(10000);
            process.Dispose();
        }

        private void Keep(object sender, DataReceivedEventArgs e)
        {
            lock (output)
            {
                output.AppendLine(e.Data);
            }
        }
    }
}
