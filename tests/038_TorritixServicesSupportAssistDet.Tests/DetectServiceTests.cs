/*
 * Drives the detect service running in this process over HTTP through DetectHost.Get and checks
 * each reply by substring or exact text. Several tests first set the process-wide flags the
 * service reads before answering (ResponseEventHandler.WebsocketStarted and KatanaStarted,
 * ApplicationConstant.isBootstrapperLoaded and IsFullPackageInstalled). Each flag goes back to
 * false in a finally block, so the other tests, which share the same host and statics, start from
 * the unset state. The first Get of any test starts the host, and the tests after it reuse it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.DetectAdminService.Helper;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.DetectAdminService.Tests
{
    /// <summary>
    /// The support page's requests to the detect service's diagnostics half. The agent's workflow engine
    /// (Bootstrapper.dll) is never reached here: its signature check can't pass under Mono, so every job that
    /// hands a request to it gets the reply the page gets when the core returned no code (1).
    /// </summary>
    public class DetectServiceTests
    {
        [Fact]
        public void SystemInfoOnceTheAgentsWebsocketRunsAnswersWithTheCoresCode()
        {
            // As the agent's start leaves them: its websocket server up, its bootstrapper loaded.
            ResponseEventHandler.WebsocketStarted = true;
            // Set together with WebsocketStarted, as the agent's start leaves them; with only one
            // of the two set, this test no longer shows the state it names.
            ApplicationConstant.isBootstrapperLoaded = true;
            try
            {
                string reply = DetectHost.Get("GetSystemInfo?lang=en-US");

                Assert.Contains("<Command>GetSystemInfo</Command>", reply);
                Assert.Contains("<SysInfoRetCode>1</SysInfoRetCode>", reply);
            }
            finally
            {
                ResponseEventHandler.WebsocketStarted = false;
                ApplicationConstant.isBootstrapperLoaded = false;
            }
        }

        [Fact]
        public void DiagnosisNeedsInternetExplorer10AndTheAgentsWebServer()
        {
            // The same job is requested twice, first with no Internet Explorer version in the
            // registry and KatanaStarted unset, then with both in place, so only that state
            // changes the reply.
            const string job = "StartDiagnosisFlow?hardware=Memory&software=&lang=de-DE&browserPId=4242";
            string refused = DetectHost.Get(job);
            // Before either requirement is met, the reply carries code 102 instead of a
            // RunDiagnostics command.
            Assert.Contains("<SysInfoRetCode>102</SysInfoRetCode>", refused);

            // The Get above has already started the host, which pointed MONO_REGISTRY_PATH at the
            // run's temp folder, so this key is written there; it is not removed, so later
            // requests in the run see it too.
            using (RegistryKey ie = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
            {
                ie.SetValue("svcVersion", "11.0.19041.1");
            }
            // Stands for the agent's web server being up; it is reset in finally.
            ResponseEventHandler.KatanaStarted = true;
            try
            {
                string reply = DetectHost.Get(job);

                Assert.Contains("<Command>RunDiagnostics</Command>", reply);
                Assert.Contains("<SysInfoRetCode>1</SysInfoRetCode>", reply);
                Assert.Contains("<Arguments>/ClassifyAndRepair</Arguments>", reply);
            }
            finally
            {
                ResponseEventHandler.KatanaStarted = false;
            }
        }

        [Fact]
        public void SoftwareFixesAnswerWithTheFixArguments()
        {
            string reply = DetectHost.Get("ExecuteSoftwareFixes?issues=BSOD&browserPId=4242");

            Assert.Contains("<Command>RunSWDiagnostics</Command>", reply);
            Assert.Contains("<SysInfoRetCode>1</SysInfoRetCode>", reply);
            Assert.Contains("<Arguments>/fixsw</Arguments>", reply);
        }

        [Fact]
        public void CancelScanIsAcknowledged()
        {
            // The reply is the bare text true, with no XML around it.
            Assert.Equal("true", DetectHost.Get("CancelDiagScan"));
        }

        [Fact]
        public void InstallationStartsNoUnsignedInstallerAndSkipsAnInstalledAgent()
        {
            // No signed installer beside the service: nothing is started and the page is told it failed.
            Assert.Contains("<ReturnCode>" + (int)ApplicationConstant.ExitCode.GenericFailure + "</ReturnCode>",
                DetectHost.Get("PerformInstallation?browserPId=4242"));

            // With the full package marked installed, the same request returns NoUpdate instead of
            // GenericFailure.
            ApplicationConstant.IsFullPackageInstalled = true;
            try
            {
                Assert.Contains("<ReturnCode>" + (int)ApplicationConstant.ExitCode.NoUpdate + "</ReturnCode>",
                    DetectHost.Get("PerformInstallation?browserPId=4242"));
            }
            finally
            {
                ApplicationConstant.IsFullPackageInstalled = false;
            }
        }

        [Fact]
        public void StaticRepliesAnswerAtOnce()
        {
            // Exact equality, spaces inside the JSON included: any change to these fixed replies
            // breaks the test.
            Assert.Equal("{\"TipData\" : \"\" }", DetectHost.Get("ExecuteTip?tipGuid=42"));
            Assert.Equal("{ \"Launch\" : \" Done \" }", DetectHost.Get("LaunchTool?tool=Cleanup&language=en"));
            Assert.Equal("{ \"Reboot\" : \" Done \" }", DetectHost.Get("RebootSystem?sessionId=1"));
            string alerts = DetectHost.Get("GetAlertsAndNotifications?lang=en");
            Assert.Contains("<Command>ReadAlertsOnExit</Command>", alerts);
            Assert.Contains("<Arguments>/getalerts</Arguments>", alerts);
            string crash = DetectHost.Get("GetSystemInfoWithAppCrashInfo?lang=en");
            // Unlike the jobs handed to the engine, this reply carries code 0.
            Assert.Contains("<SysInfoRetCode>0</SysInfoRetCode>", crash);
            Assert.Contains("<Arguments>/Read_System_Info /iscrash</Arguments>", crash);
        }

        [Fact]
        public void CultureLookUpGivesTheLanguagesDefaultCulture()
        {
            // A full culture or a bare language maps to its language's default culture; an unknown
            // one gives an empty string.
            Assert.Equal("de-DE", DetectUtility.CultureLookUp("de-AT"));
            Assert.Equal("pt-BR", DetectUtility.CultureLookUp("pt"));
            Assert.Equal(string.Empty, DetectUtility.CultureLookUp("xx-YY"));
        }

        [Fact]
        public void TheLoggerQueueReachesTheLogFile()
        {
            // A fresh GUID as the tool name makes the log line unique, so a line left in the logs
            // folder by an earlier run can't satisfy the check.
            string tool = Guid.NewGuid().ToString("N");
            DetectHost.Get("LaunchTool?tool=" + tool + "&language=en");

            // The logs are under this test's base directory, not under DetectHost.Root.
            string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ApplicationLogs");
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            // The line is written from a queue after the reply has gone out, so the folder is
            // polled every 200 ms until a match appears or 30 s have passed.
            while (!(Directory.Exists(logs) && Directory.GetFiles(logs, "*.log").Any(file => Read(file).Contains("/toolName=" + tool))))
            {
                Assert.True(DateTime.UtcNow < end, "The queued log line was not written.");
                Thread.Sleep(200);
            }
        }

        private static string Read(string file)
        {
            // ReadWrite and Delete sharing let the file open while the logger still holds it for
            // writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
