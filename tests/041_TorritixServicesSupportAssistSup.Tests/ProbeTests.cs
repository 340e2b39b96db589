/*
 * Runs the UIProbe helper as a separate mono process for each case and parses the JSON it prints.
 * Launch arguments, the agent's web API port, the key and any extra settings reach the probe
 * through environment variables. Each run gets a fresh temporary HOME and Mono registry folder,
 * which is deleted afterwards. The launch test hosts an AgentEngine so a probe that finds a UI
 * already running can hand its request to the agent, which the test then reads back. The
 * notification test first starts a private Xvfb display and kills it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace SupportAssistUI.Tests
{
    /// <summary>
    /// The jobs that need a process of their own (command line, registry, display, process exit), run by the
    /// UIProbe program as SupportAssistUI's start runs them.
    /// </summary>
    [Collection("SupportAssistUI")]
    public class ProbeTests
    {
        [Fact]
        public void LaunchArgumentsAndCommandLineSetTheUIUp_AndARunningUIIsHandedOffThroughTheWebApi()
        {
            // The agent and the probe share these 32 random bytes; the probe receives them
            // base64-encoded as UIPROBE_KEY.
            var key = new byte[32];
            new Random().NextBytes(key);
            // The agent answers every web API call with Reply and queues each incoming request in
            // Received, where the test reads it back; it is disposed when the test ends.
            using (var agent = new AgentEngine(request => Reply(request), key))
            {
                // Platform is left empty; the probe is expected to report a filled-in platform
                // name instead.
                var launch = new LaunchArgs { IsUIRunning = "false", Language = "en-US", SessionSignature = "sig-1", WSPort = "9100", Platform = "" };
                // Command-line values override the launch arguments: Language=fr replaces en-US
                // and yields Language fr, Culture FR and UICulture fr-FR. referrer=Desktop yields
                // LaunchSource DESKTOP and Referrer desktop, and Mode=Maximized yields WindowState
                // maximized.
                JObject started = JObject.Parse(RunProbe(launch, agent.WebApiPort, key, "launch", "Action=Home", "Mode=Maximized", "Language=fr", "referrer=Desktop"));
                Assert.Equal("fr", (string)started["Language"]);
                Assert.Equal("FR", (string)started["Culture"]);
                Assert.Equal("fr-FR", (string)started["UICulture"]);
                Assert.Equal("Home", (string)started["LaunchAction"]);
                Assert.Equal("DESKTOP", (string)started["LaunchSource"]);
                Assert.Equal("maximized", (string)started["WindowState"]);
                Assert.Equal("desktop", (string)started["Referrer"]);
                Assert.Equal("sig-1", (string)started["GuidID"]);
                Assert.Equal("Torritix Inc", (string)started["Platform"]);
                // WSPort arrives as the string "9100" and comes back as a number.
                Assert.Equal(9100, (int)started["WSPort"]);

                // A UI is running: this start asks the agent to bring it up and ends without output.
                launch.IsUIRunning = "true";
                // Trim removes a trailing newline, so an empty result means the probe printed
                // nothing.
                Assert.Equal(string.Empty, RunProbe(launch, agent.WebApiPort, key, "launch", "Action=ScheduleScanConfirm").Trim());
                // Waits up to ten seconds for the request the probe sent through the web API.
                Assert.True(agent.Received.TryTake(out BaseModel request, TimeSpan.FromSeconds(10)));
                Assert.Equal(ClientSource.WebUI, request.MetaData.Source);
                // The call travels as JSON under the "ClientRequest" key, so it is turned back
                // into text and deserialized.
                ClientRequest call = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString());
                // Argument values are joined with commas, so exactly one argument, ActivateUI,
                // gives this string.
                Assert.Equal("HandleUIInstance ActivateUI", call.RequestType + " " + string.Join(",", call.RequestArguments.Select(a => a.Value)));

                // A restart (language change) sets up again even while a UI runs.
                launch.Language = "de-DE";
                // Language de-DE with Action=Restart is expected to give Language de and
                // LaunchSource LANGUAGECHANGE.
                JObject restarted = JObject.Parse(RunProbe(launch, agent.WebApiPort, key, "launch", "Action=Restart"));
                Assert.Equal("de", (string)restarted["Language"]);
                Assert.Equal("LANGUAGECHANGE", (string)restarted["LaunchSource"]);
                // An empty queue shows the restart did not hand anything to the agent.
                Assert.Equal(0, agent.Received.Count);
            }
        }

        /// <summary>
        /// Each case pairs an IE version string with the emulation value expected for it.
        /// </summary>
        [Theory]
        [InlineData("11.0.9600.19596", 11001)]
        [InlineData("9.0.8112.16421", 9999)]
        public void BrowserFeatureKeysOfTheHostedPageFollowTheInstalledIEVersion(string ieVersion, int emulationMode)
        {
            // The version comes in through UIPROBE_IEVERSION; this overload sets no UIPROBE_KEY,
            // and a null launch is serialized as JSON null.
            JObject keys = JObject.Parse(RunProbe(null, 1, new Dictionary<string, string> { { "UIPROBE_IEVERSION", ieVersion } }, "ie"));

            Assert.Equal(emulationMode, (int)keys["FEATURE_BROWSER_EMULATION"]);
            Assert.Equal(1, (int)keys["FEATURE_WEBSOCKET"]);
            Assert.Equal(1, (int)keys["FEATURE_SSLUX"]);
            Assert.Equal(1, (int)keys["FEATURE_SCRIPTURL_MITIGATION"]);
            // The zoom factor is expected to be written as 100000 whatever the IE version.
            Assert.Equal(100000, (int)keys["ZoomFactor"]);
        }

        [Fact]
        public void TrayNotificationShowsTheQueuedNotification_WithItsSnoozeAndPersistence()
        {
            // Windows Forms needs an X display to show the tray notification, so the probe gets
            // its own virtual display.
            string display = StartXvfb(out Process xvfb);
            try
            {
                // "Driver updates" contains a space; RunProbe quotes each argument so it stays one
                // argument.
                JObject shown = JObject.Parse(RunProbe(null, 1, new Dictionary<string, string> { { "DISPLAY", display } },
                    "notify", "Action=Notify", "queueid=42", "titleid=Driver updates", "descriptionid=New drivers are ready", "snoozingduration=1", "persistanceduration=3", "isshowntouser=false"));

                Assert.True((bool)shown["Shown"]);
                // StillShowing true means the notification was still up when the probe wrote its
                // report.
                Assert.True((bool)shown["StillShowing"]);
                Assert.Equal("42", (string)shown["Tag"]);
                Assert.Equal("Driver updates", (string)shown["BalloonTipTitle"]);
                Assert.Equal("New drivers are ready", (string)shown["BalloonTipText"]);
                Assert.Equal(1, (int)shown["SnoozingDuration"]);
                Assert.Equal(3, (int)shown["PersistanceDuration"]);
            }
            finally
            {
                // Killing Xvfb in finally keeps the display process from outliving a failed
                // assertion.
                xvfb.Kill();
                xvfb.WaitForExit(5000);
            }
        }

        /// <summary>
        /// Passes the key to the probe as base64 in UIPROBE_KEY and adds no other extra variables.
        /// </summary>
        private static string RunProbe(LaunchArgs launch, int katanaPort, byte[] key, params string[] args)
        {
            return RunProbe(launch, katanaPort, new Dictionary<string, string> { { "UIPROBE_KEY", Convert.ToBase64String(key) } }, args);
        }

        /// <summary>
        /// The agent's answer to a web API call (as 039's ClientRequestHandler gives it: an empty response).
        /// </summary>
        private static BaseModel Reply(BaseModel request)
        {
            // The reply echoes the request's MessageID, Command and SequenceNumber and targets its
            // Source, so the caller can match the response to its request.
            return new BaseModel
            {
                MetaData = new MetaData { MessageType = MessageType.Response, Target = request.MetaData.Source, SequenceNumber = request.MetaData.SequenceNumber },
                MessageHeader = new MessageHeader { MessageID = request.MessageHeader.MessageID, Command = request.MessageHeader.Command, Message = new Dictionary<string, object> { { "ClientRequest", new ClientRequest() } } }
            };
        }

        /// <summary>
        /// Runs UIProbe with a registry of its own (HOME and MONO_REGISTRY_PATH in a temp folder) and returns its
        /// output; fails when it fails or takes over a minute.
        /// </summary>
        private static string RunProbe(LaunchArgs launch, int katanaPort, Dictionary<string, string> environment, params string[] args)
        {
            // A GUID-named folder per run keeps one run's registry writes out of every other run.
            string folder = Path.Combine(Path.GetTempPath(), "saui-probe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // UIProbe.exe is started from the folder that holds the test assembly.
                string directory = Path.GetDirectoryName(typeof(ProbeTests).Assembly.Location);
                // Each argument is wrapped in double quotes, so a value with spaces reaches the
                // probe as a single argument.
                var start = new ProcessStartInfo("mono", "UIProbe.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
                {
                    WorkingDirectory = directory,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                // HOME and MONO_REGISTRY_PATH both point into the temporary folder, so Mono's
                // registry for both user and machine lives there.
                start.EnvironmentVariables["HOME"] = folder;
                start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "machine");
                start.EnvironmentVariables["UIPROBE_KATANAPORT"] = katanaPort.ToString();
                start.EnvironmentVariables["UIPROBE_LAUNCHARGS"] = JsonConvert.SerializeObject(launch);
                // The extra variables are applied last, so they can override any of the variables
                // set above.
                foreach (KeyValuePair<string, string> variable in environment)
                {
                    start.EnvironmentVariables[variable.Key] = variable.Value;
                }
                using (Process probe = Process.Start(start))
                {
                    // Output is read asynchronously before waiting for exit, so the probe cannot
                    // stall on a full output pipe while the test waits.
                    var output = probe.StandardOutput.ReadToEndAsync();
                    // The probe gets 60 seconds; after that it is killed and the test fails.
                    if (!probe.WaitForExit(60000))
                    {
                        probe.Kill();
                        Assert.Fail("UIProbe " + args[0] + " did not end");
                    }
                    // After exit, the test allows up to ten more seconds for the rest of the
                    // output to arrive.
                    Assert.True(output.Wait(10000));
                    // The failure message includes the output, to help explain a non-zero exit
                    // code.
                    Assert.True(probe.ExitCode == 0, "UIProbe " + args[0] + " exited with " + probe.ExitCode + ": " + output.Result);
                    return output.Result;
                }
            }
            finally
            {
                // Deleting recursively in finally removes the registry files even when an
                // assertion throws.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A virtual X display for Windows Forms (Debian package xvfb).
        /// </summary>
        private static string StartXvfb(out Process xvfb)
        {
            // Starts at a random display number from 200 to 899 and moves up past any number whose
            // socket or lock file already exists.
            int number = new Random().Next(200, 900);
            while (File.Exists("/tmp/.X11-unix/X" + number) || File.Exists("/tmp/.X" + number + "-lock"))
            {
                number++;
            }
            // -nolisten tcp keeps the display on its Unix socket only; the screen is 1024x768 at
            // 24-bit depth.
            xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + number + " -nolisten tcp -screen 0 1024x768x24") { UseShellExecute = false, RedirectStandardError = true });
            // Stderr is redirected and drained with an empty handler, so Xvfb cannot block on a
            // full error pipe.
            xvfb.ErrorDataReceived += (s, e) => { };
            xvfb.BeginErrorReadLine();
            // Polls up to 100 times at 100 ms intervals, about ten seconds, for the display's
            // socket to appear.
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + number); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists("/tmp/.X11-unix/X" + number), "Xvfb did not start");
            // Returns the ":N" form used as the DISPLAY value.
            return ":" + number;
        }
    }
}
