/*
 * Drives the service over its pipe with an authenticated PipeClient per test. Each command is sent
 * and its ack read with ReadUntil by message id and command, and for jobs the ack's JobID is
 * matched against later status or result messages. Some checks read service state directly: the
 * init-settings agent through PostAndReply, the app-state datastore through Stored, and telemetry.
 * Error numbers are checked per case: 20001 for a missing or unknown body value, 20004 for an
 * unknown script, 20005 for a job that is gone. The service belongs to the "service" collection,
 * so these tests share one running service and its state.
 */
using System;
using System.Linq;
using FSharp.Data;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using SydeVel;
using Xunit;
using InitSettings = SydeVel.MessageTypeHelpers.Validated.Incoming.Init.Settings;

/// <summary>
/// One test a message kind: JSON commands sent on the service's pipe (behind the licence check),
/// the service's replies read back.
/// </summary>
[Collection("service")]
public class JobTests
{
    private readonly ServiceFixture service;
    public JobTests(ServiceFixture service) { this.service = service; }

    /// <summary>
    /// Every test here connects as licensed; the unlicensed case is covered in ProtocolTests.
    /// </summary>
    private PipeClient Client() => new PipeClient(service, authenticated: true);

    /// <summary>
    /// Checks the ack succeeded and returns its JobID; Guid.Parse throws if the id is not a GUID,
    /// which fails the test.
    /// </summary>
    private static Guid AckedJob(JsonValue ack)
    {
        Assert.True(PipeClient.Status(ack));
        return Guid.Parse(PipeClient.Body(ack).GetProperty("JobID").AsString());
    }

    /// <summary>
    /// Asks the init-settings agent for its current settings. The C# lambda is wrapped as an F#
    /// function that builds a GetSettings message around the reply channel, and the null timeout is
    /// F# None, so PostAndReply waits with no limit.
    /// </summary>
    private InitSettings Settings() => service.State.jobInitSettings.PostAndReply(
        FSharpFunc<FSharpAsyncReplyChannel<InitSettings>, MessageInitSettings.InitSettingsData>.FromConverter(rc => MessageInitSettings.InitSettingsData.NewGetSettings(rc)), null);

    /// <summary>
    /// Looks up one key in the app-state datastore; Single throws unless exactly one entry comes
    /// back, and an entry without a value gives null.
    /// </summary>
    private string Stored(string key) => service.Phobos.AppStateDatastoreEntryQuery(new[] { key }).Single().Item2?.Value;

    [Fact]
    public void Init_ack_settings_are_kept_stored_and_tracked()
    {
        using (var client = Client())
        {
            // The settings arrive as an Ack envelope rather than a command and are applied
            // asynchronously, hence the waits.
            client.SendRaw(PipeClient.Envelope("Init", "PcDr", "{\"Context\":\"SYSTEM\",\"Locale\":\"en\",\"ProxyType\":\"Direct\",\"Upload\":true,\"Download\":false}", type: "Ack"));
            Assert.True(Wait.Until(() => Settings().Download.Equals(JsonHelper.JsonSetting<bool>.NewValue(false))));
            Assert.Equal(JsonHelper.JsonSetting<string>.NewValue("en"), Settings().Locale);
            // The Download setting is stored under the zenrilin.settings prefix as the text
            // "false".
            Assert.True(Wait.Until(() => Stored("zenrilin.settings.Download") == "false"));
            Assert.True(Wait.Until(() => !service.Telemetry.InitAckSettings.IsEmpty));
        }
    }

    [Fact]
    public void Terminate_is_acked_and_ends_the_connection()
    {
        using (var client = Client())
        {
            client.Send("Terminate", "Session", "{\"Reason\":\"done\"}");
            JsonValue ack = client.Read();
            Assert.Equal("Terminate", PipeClient.Header(ack, "MessageID"));
            Assert.True(PipeClient.Status(ack));
            // A null read after the ack means the service closed the pipe.
            Assert.Null(client.Read());
            // The test posts StopCountdown to terminationTTL after the session ends, since the
            // whole collection shares the service.
            service.State.terminationTTL.Post(Termination.PhobosCacheEnumeration.StopCountdown);
        }
    }

    [Fact]
    public void PcDrSettings_Set_stores_the_settings_and_other_commands_are_refused()
    {
        using (var client = Client())
        {
            client.Send("PcDrSettings", "Set", "{\"Entitlement\":\"Premium\"}");
            JsonValue ack = client.Read();
            Assert.Equal("Set", PipeClient.Header(ack, "Command"));
            Assert.True(PipeClient.Status(ack));
            Assert.Equal("Premium", Stored("zenrilin.settings.Entitlement"));
            // Check is not a command PcDrSettings accepts, and it comes back with 20000.
            client.Send("PcDrSettings", "Check");
            JsonValue refused = client.Read();
            Assert.False(PipeClient.Status(refused));
            Assert.Equal(20000, PipeClient.ErrorNumber(refused));
        }
    }

    [Fact]
    public void HwDeviceList_enumerates_the_devices_and_refuses_an_unknown_type()
    {
        using (var client = Client())
        {
            client.Send("HwDeviceList", "GetSysInfo", "{\"Type\":\"Complete\"}");
            // The JobID from the ack must reappear in the GetSysInfoStatus result.
            Guid job = AckedJob(client.ReadUntil("HwDeviceList", "GetSysInfo"));
            JsonValue result = client.ReadUntil("HwDeviceList", "GetSysInfoStatus");
            JsonValue body = PipeClient.Body(result);
            Assert.Equal(job.ToString(), body.GetProperty("JobID").AsString());
            Assert.Equal("Scan done", body.GetProperty("Message").AsString());
            JsonValue root = body.GetProperty("Devices").AsArray().Single();
            Assert.Equal("Laptop", root.GetProperty("Name").AsString());
            Assert.Contains(root.GetProperty("Devices").AsArray(), d => d.GetProperty("Name").AsString() == "CPU");
            // FullResultsLocation must name a file that exists on disk.
            Assert.True(System.IO.File.Exists(body.GetProperty("FullResultsLocation").AsString()));

            // An unknown Type value is refused with 20001.
            client.Send("HwDeviceList", "GetSysInfo", "{\"Type\":\"Everything\"}");
            Assert.Equal(20001, PipeClient.ErrorNumber(client.ReadUntil("HwDeviceList", "")));
        }
    }

    [Fact]
    public void HwDiagList_lists_the_scripts_and_localized_categories()
    {
        using (var client = Client())
        {
            client.Send("HwDiagList", "GetDiagsInfo");
            AckedJob(client.ReadUntil("HwDiagList", "GetDiagsInfo"));
            JsonValue body = PipeClient.Body(client.ReadUntil("HwDiagList", "GetDiagsInfoStatus"));
            Assert.Contains(body.GetProperty("Scripts").AsArray(), s => s.GetProperty("Key").AsString() == "quickTest");
            Assert.Contains(body.GetProperty("DiagCategories").AsArray(), c => c.GetProperty("Category").AsString() == "Processors");
        }
    }

    [Fact]
    public void HardwareTest_runs_the_script_to_its_result_and_refuses_an_unknown_script()
    {
        using (var client = Client())
        {
            client.Send("HardwareTest", "RunDiags", "{\"Script\":\"quickTest\"}");
            Guid job = AckedJob(client.ReadUntil("HardwareTest", "RunDiags"));
            JsonValue last;
            // Reads progress messages until the header's CurrValue reaches 100; that last message
            // carries the script's result.
            do { last = client.ReadUntil("HardwareTest", "RunDiagsProgress"); }
            while (last.GetProperty("MessageHeader").GetProperty("Progress").GetProperty("CurrValue").AsInteger() < 100);
            JsonValue body = PipeClient.Body(last);
            Assert.Equal(job.ToString(), body.GetProperty("JobID").AsString());
            Assert.Equal("Passed", body.GetProperty("Script").GetProperty("Result").AsString());

            client.Send("HardwareTest", "RunDiags", "{\"Script\":\"noSuchTest\"}");
            // An unknown script name is refused with 20004 on the RunDiags reply.
            Assert.Equal(20004, PipeClient.ErrorNumber(client.ReadUntil("HardwareTest", "RunDiags")));
        }
    }

    [Fact]
    public void A_running_job_reports_its_status_and_is_cancelled()
    {
        using (var client = Client())
        {
            client.Send("HardwareTest", "RunDiags", "{\"Script\":\"stressTest\"}");
            Guid job = AckedJob(client.ReadUntil("HardwareTest", "RunDiags"));
            // Waiting for the first progress message makes sure the job is running before its
            // status is asked.
            client.ReadUntil("HardwareTest", "RunDiagsProgress");
            client.Send("JobStatus", "Get", "{\"JobID\":\"" + job + "\"}");
            Assert.Equal("Running", PipeClient.Body(client.ReadUntil("JobStatus", "Get")).GetProperty("JobStatus").AsString());

            client.Send("CancelJob", "Stop", "{\"JobID\":\"" + job + "\"}");
            Assert.True(PipeClient.Status(client.ReadUntil("CancelJob", "Stop")));
            // Cancel answers twice, Stop to acknowledge and Complete when done; after that the job
            // id is no longer known, giving 20005.
            Assert.True(PipeClient.Status(client.ReadUntil("CancelJob", "Complete")));
            client.Send("JobStatus", "Get", "{\"JobID\":\"" + job + "\"}");
            Assert.Equal(20005, PipeClient.ErrorNumber(client.ReadUntil("JobStatus", "Get")));
        }
    }

    [Fact]
    public void ScheduledScan_Check_reports_whether_the_system_is_idle()
    {
        using (var client = Client())
        {
            client.Send("ScheduledScan", "Check");
            AckedJob(client.ReadUntil("ScheduledScan", "Check"));
            // After the ack, a Ready message with a true status reports the system idle.
            Assert.True(PipeClient.Status(client.ReadUntil("ScheduledScan", "Ready")));
        }
    }

    [Fact]
    public void BSOD_Analyze_reports_the_crashes_and_needs_a_time()
    {
        using (var client = Client())
        {
            client.Send("BSOD", "Analyze", "{\"DateTime\":\"2024-01-01T00:00:00Z\"}");
            AckedJob(client.ReadUntil("BSOD", "Analyze"));
            JsonValue crash = PipeClient.Body(client.ReadUntil("BSOD", "Details")).GetProperty("BSODs").AsArray().Single();
            Assert.Equal("Stop error", crash.GetProperty("Title").AsString());
            client.Send("BSOD", "Analyze", "{}");
            // An Analyze without DateTime is refused with 20001.
            Assert.Equal(20001, PipeClient.ErrorNumber(client.ReadUntil("BSOD", "Analyze")));
        }
    }

    [Fact]
    public void SystemHistory_reports_scans_in_utc_crashes_and_changes()
    {
        using (var client = Client())
        {
            client.Send("SystemHistory", "GetHardwareScans", "{\"DateTime\":\"2024-01-01T00:00:00Z\"}");
            AckedJob(client.ReadUntil("SystemHistory", "GetHardwareScans"));
            JsonValue scan = PipeClient.Body(client.ReadUntil("SystemHistory", "HardwareScansDetails")).GetProperty("SystemScans").AsArray().Single();
            // The scan time comes back in UTC, written with a Z suffix.
            Assert.Equal("2024-02-01T10:05:00Z", scan.GetProperty("DateTime").AsString());
            Assert.Equal("Failure", scan.GetProperty("Scans").AsArray().Single().GetProperty("OverallResult").AsString());

            client.Send("SystemHistory", "GetAppCrash", "{\"DateTime\":\"2024-01-01T00:00:00Z\"}");
            AckedJob(client.ReadUntil("SystemHistory", "GetAppCrash"));
            JsonValue events = PipeClient.Body(client.ReadUntil("SystemHistory", "AppCrashDetails")).GetProperty("SystemEvents").AsArray().Single();
            Assert.Equal("Warning", events.GetProperty("Status").AsString());
            Assert.Equal("Editor", events.GetProperty("Events").AsArray().Single().GetProperty("EventTitle").AsString());

            client.Send("SystemHistory", "GetSystemChanges", "{\"DateTime\":\"2024-01-01T00:00:00Z\"}");
            AckedJob(client.ReadUntil("SystemHistory", "GetSystemChanges"));
            JsonValue changes = PipeClient.Body(client.ReadUntil("SystemHistory", "SystemChangesDetails")).GetProperty("SystemChanges").AsArray().Single();
            Assert.Equal("updater", changes.GetProperty("StartupProgramsChanges").AsArray().Single().GetProperty("ProgramName").AsString());
        }
    }

    [Fact]
    public void Notifications_Get_sends_the_list_and_needs_a_type()
    {
        using (var client = Client())
        {
            client.Send("Notifications", "Get", "{\"Type\":\"Default\"}");
            Guid job = AckedJob(client.ReadUntil("Notifications", "Get"));
            Assert.Equal(job.ToString(), PipeClient.Body(client.ReadUntil("Notifications", "Response")).GetProperty("JobID").AsString());
            client.Send("Notifications", "Get", "{}");
            Assert.Equal(20001, PipeClient.ErrorNumber(client.ReadUntil("Notifications", "Get")));
        }
    }

    [Fact]
    public void SAASettings_ack_feeds_the_out_of_band_telemetry_parameters()
    {
        using (var client = Client())
        {
            client.SendRaw(PipeClient.Envelope("SAASettings", "Set", "{\"Version\":\"4.1\",\"Download\":\"false\",\"WarrantyEndDate\":\"2030-01-01T00:00:00Z\"}", type: "Ack"));
            // outOfBandParameters is global state, so the test waits for the sv key before reading
            // the rest. Version maps to sv, Download to dl, and WarrantyEndDate only has to
            // produce a wr key.
            Assert.True(Wait.Until(() => global::Telemetry.TelemetryHelper.outOfBandParameters.parameters().ContainsKey("sv")));
            var parameters = global::Telemetry.TelemetryHelper.outOfBandParameters.parameters();
            Assert.Equal("4.1", parameters["sv"]);
            Assert.Equal("false", parameters["dl"]);
            Assert.True(parameters.ContainsKey("wr"));
        }
    }
}
