/*
 * Calls each MetricsDeliveryClass send method with TELEMETRY_LOG pointing at a fresh temp file. It
 * then compares the single line written there with the expected event name, type and JSON payload.
 * A path whose folder does not exist must make the send report false.
 */
using System;
using System.IO;
using MetricsDelivery;
using Xunit;

// One class: the telemetry stand-in writes to the file named by a process-wide variable.
public class MetricsDeliveryTests
{
    /// <summary>
    /// Points TELEMETRY_LOG at a new unique file and runs send. It returns the log text with
    /// trailing whitespace trimmed, or null if no file was written, and deletes the file; the
    /// variable stays set afterwards.
    /// </summary>
    private static string SendTo(Func<bool> send, out bool sent)
    {
        string log = Path.Combine(Path.GetTempPath(), "telemetry-" + Guid.NewGuid() + ".log");
        Environment.SetEnvironmentVariable("TELEMETRY_LOG", log);
        sent = send();
        // TrimEnd removes the trailing newline so the expected strings can be written without it.
        string text = File.Exists(log) ? File.ReadAllText(log).TrimEnd() : null;
        File.Delete(log);
        return text;
    }

    [Fact]
    public void ZeroTouchLockMetrics_SendsTheLockEvent()
    {
        string line = SendTo(MetricsDeliveryClass.ZeroTouchLockMetrics, out bool sent);
        Assert.True(sent);
        Assert.Equal("UserEngagedEvents.ZeroTouchLock 0.0.0.0 ZeroTouchLock {\"engagementResult\":\"success\"," +
            "\"engagementTrigger\":\"UserNotPresenceDetected\",\"engagementContent\":\"Intelligent Sensing: device lock is triggered\"}", line);
    }

    [Fact]
    public void ZeroTouchLoginMetrics_SendsTheWakeEvent()
    {
        string line = SendTo(MetricsDeliveryClass.ZeroTouchLoginMetrics, out bool sent);
        Assert.True(sent);
        Assert.Equal("UserEngagedEvents.ZeroTouchLogin 0.0.0.0 ZeroTouchLogin {\"engagementResult\":\"success\"," +
            "\"engagementTrigger\":\"UserApproachDetected\",\"engagementContent\":\"Intelligent Sensing: device wakeup is triggered\"}", line);
    }

    [Fact]
    public void VideoPlayBackMetrics_SendsThePlaybackEvent()
    {
        string line = SendTo(MetricsDeliveryClass.VideoPlayBackMetrics, out bool sent);
        Assert.True(sent);
        Assert.Equal("UserEngagedEvents.ZeroTouchVideoPlayback 0.0.0.0 VideoPlayBack {\"engagementResult\":\"success\"," +
            "\"engagementTrigger\":\"UserNotPresenceDetected\",\"engagementContent\":\"Intelligent Sensing: Video playback pause/resume is triggered\"}", line);
    }

    [Fact]
    public void AFailedSend_ReturnsFalse()
    {
        // The path goes through a directory that does not exist, so the write cannot succeed and
        // the method must return false.
        Environment.SetEnvironmentVariable("TELEMETRY_LOG", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "none", "t.log"));
        Assert.False(MetricsDeliveryClass.ZeroTouchLockMetrics());
    }
}
