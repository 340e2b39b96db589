/*
 * Tests UIWebClient in two ways. The first test hosts a local HttpListener on a free port,
 * registers a WebApiClient for it in a Unity container, and checks the path and JSON body of two
 * calls and the reply returned. The second test runs a copy of /bin/sleep named SupportAssistUI
 * and describes it in a WMI repository file named by WMI_REPOSITORY. It then checks that processes
 * are counted and judged visible by the /LaunchMode in their command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Impersonation;
using Unity;
using Xunit;

namespace SupportAssistUtilities.Tests
{
    public class UIWebClientTests
    {
        [Fact]
        public void ForwardsTheCallThroughTheRegisteredWebApiClient_AndReturnsTheReply()
        {
            int port;
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // so HttpListener can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The agent's local web API, answering on this machine.
            var received = new List<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task server = Task.Run(() =>
                {
                    // The server answers exactly two requests, one for each call below, and then
                    // its task ends.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            // Each request is recorded as its path followed by its body.
                            received.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                        }
                        // The reply is a JSON string literal, and GetSessionInfo is expected to
                        // return it without the quotes.
                        byte[] reply = Encoding.UTF8.GetBytes("\"session-7\"");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });

                var container = new UnityContainer();
                container.RegisterInstance<IWebApiClient>(new WebApiClient(null, "127.0.0.1", port.ToString()));

                Assert.Equal("session-7", UIWebClient.GetSessionInfo(container, "GetSessionInfo"));
                UIWebClient.RedirectCommandToCore(container, "HandleUIInstance", new List<string> { "ActivateUI" });
                // Waits up to 30 seconds for the server to finish both requests before the
                // listener is disposed.
                Assert.True(server.Wait(TimeSpan.FromSeconds(30)));
            }

            // GetSessionInfo is expected to send an empty JSON array; RedirectCommandToCore sends
            // its arguments as a JSON array to /api/ plus the command name.
            Assert.Equal(new[] { "/api/GetSessionInfo []", "/api/HandleUIInstance [\"ActivateUI\"]" }, received);
            // A null container gives an empty string.
            Assert.Equal(string.Empty, UIWebClient.GetSessionInfo(null, "GetSessionInfo"));
        }

        [Fact]
        public void CountsAndChecksRunningUIProcessesByTheirCommandLine()
        {
            string directory = Path.Combine(Path.GetTempPath(), "saui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            string program = Path.Combine(directory, "SupportAssistUI");
            // Copying sleep under the name SupportAssistUI gives a real process with that name,
            // which runs for 60 seconds.
            File.Copy("/bin/sleep", program);
            Process ui = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false });
            try
            {
                string repository = Path.Combine(directory, "wmi.xml");
                // The path is handed over through WMI_REPOSITORY, a process-wide variable that is
                // reset in finally.
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", repository);

                WriteProcess(repository, ui.Id, @"C:\Program Files\SupportAssist\SupportAssistUI.exe /LaunchMode=Notify");
                // " notify " is expected to match /LaunchMode=Notify despite the spaces and the
                // different case.
                Assert.Equal(1, UIWebClient.GetSAUIProcessCountInLaunchMode(" notify "));
                Assert.Equal(0, UIWebClient.GetSAUIProcessCountInLaunchMode("Scan"));
                // A UI in Notify mode is not counted as visible; the same process in Home mode is.
                Assert.False(UIWebClient.CheckIfSAUIIsVisible());

                WriteProcess(repository, ui.Id, @"C:\Program Files\SupportAssist\SupportAssistUI.exe /LaunchMode=Home");
                Assert.True(UIWebClient.CheckIfSAUIIsVisible());

                // WMI gives a null CommandLine for a process of another user.
                WriteProcess(repository, ui.Id, null);
                // A null command line is not counted in any mode.
                Assert.Equal(0, UIWebClient.GetSAUIProcessCountInLaunchMode("Notify"));
            }
            finally
            {
                // Clearing the variable keeps later tests from reading this repository.
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
                ui.Kill();
                ui.WaitForExit(10000);
                Directory.Delete(directory, true);
            }
        }

        private static void WriteProcess(string repository, int processId, string commandLine)
        {
            // Writes a single Win32_Process instance in which Handle is the key property; a null
            // command line is written as a property marked null="true".
            File.WriteAllText(repository,
                "<repository><namespace name=\"root\\CIMV2\"><class name=\"Win32_Process\"><instance>" +
                "<property name=\"Handle\" type=\"string\" key=\"true\">" + processId + "</property>" +
                "<property name=\"ProcessId\" type=\"uint32\">" + processId + "</property>" +
                (commandLine == null ? "<property name=\"CommandLine\" type=\"string\" null=\"true\"/>"
                    : "<property name=\"CommandLine\" type=\"string\">" + SecurityElementEscape(commandLine) + "</property>") +
                "</instance></class></namespace></repository>");
        }

        /// <summary>
        /// Escapes XML special characters in the command line, such as &amp;, &lt; and quotes.
        /// </summary>
        private static string SecurityElementEscape(string text) => System.Security.SecurityElement.Escape(text);
    }
}
