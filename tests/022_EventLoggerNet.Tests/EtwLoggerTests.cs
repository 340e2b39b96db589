/*
 * Sends one Error entry and one Verbose entry through EtwLogger to a temp file named by
 * EVENTLOGGER_LOG. Only the error may appear, formatted with its argument and prefixed by "1 1"
 * and the app-domain name.
 */
using System;
using System.IO;
using EventLogger.Net;
using Xunit;

public class EtwLoggerTests
{
    [Fact]
    public void WriteLog_WritesUpToInfoThroughTheNativeWriter()
    {
        string log = Path.Combine(Path.GetTempPath(), "etw-" + Guid.NewGuid() + ".log");
        Environment.SetEnvironmentVariable("EVENTLOGGER_LOG", log);

        EtwLogger.WriteLog(EtwLogger.Level.Error, "disk {0} failed", 2);
        EtwLogger.WriteLog(EtwLogger.Level.Verbose, "not written");

        string[] lines = File.ReadAllLines(log);
        Assert.Single(lines);
        Assert.Equal("1 1 " + AppDomain.CurrentDomain.FriendlyName + ": disk 2 failed", lines[0]);
    }
}
