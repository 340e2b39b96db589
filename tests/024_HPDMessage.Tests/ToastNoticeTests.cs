/*
 * Starts the message program and checks the toasts it logs. Started with no arguments and no
 * companion package, it shows the toast under a dummy Start-menu shortcut. The test polls the .lnk
 * bytes for the dummy app ID while the process runs, then expects the shortcut gone, one toast
 * line with that ID, the two resource texts and the logo path. With the companion package
 * installed, the shutter-closed notice is logged under LC_APP_ID and no Start-menu folder is
 * created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

public class AirplaneToastTests
{
    [Fact]
    public void Airplane_WithoutCompanionApp_ShowsTheToastUnderADummyShortcutThatIsRemovedAfter()
    {
        string dummyId = NoticeRun.Const("DUMMY_SHORTCUT_APPID");
        using (var run = new NoticeRun())
        using (var process = run.Start())
        {
            // The shortcut is there, with the app id, while the program waits for the shell to take it.
            byte[] id = Encoding.Unicode.GetBytes(dummyId + "\0");
            var watch = Stopwatch.StartNew();
            bool seen = false;
            // Polls every 100 ms for up to 15 s, only while the shortcut may exist.
            while (!seen && watch.ElapsedMilliseconds < 15000)
            {
                try
                {
                    string lnk = Directory.Exists(run.StartMenu) ? Directory.GetFiles(run.StartMenu, "*.lnk").FirstOrDefault() : null;
                    byte[] data = lnk != null ? File.ReadAllBytes(lnk) : new byte[0];
                    // Compares the ID at every offset. Math.Max keeps the range empty when the
                    // file is shorter than the ID: 10 data bytes and a 12-byte ID give a count of
                    // 0, so the result is false.
                    seen = Enumerable.Range(0, Math.Max(0, data.Length - id.Length + 1)).Any(i => data.Skip(i).Take(id.Length).SequenceEqual(id));
                }
                catch (IOException)
                {
                    // still being written
                }
                Thread.Sleep(100);
            }
            Assert.True(seen, "no Start-menu shortcut with the dummy app id");
            Assert.True(process.WaitForExit(60000), "HPDMessage did not end");

            // The folder stays after exit but must be empty, so the shortcut was deleted.
            Assert.Empty(Directory.GetFiles(run.StartMenu));
            string toast = Assert.Single(NoticeRun.Lines(run.Toasts));
            Assert.StartsWith(dummyId + "\t<toast ", toast);
            Assert.Contains(">" + NoticeRun.Text("UserPresenceTitle") + "</text>", toast);
            Assert.Contains(">" + NoticeRun.Text("UserPresenceMessage") + "</text>", toast);
            string exeDir = Path.GetDirectoryName(typeof(HPDMessage.HPDToastMessage).Assembly.Location);
            // The logo source is the executable's folder joined with a backslash, and the file
            // must really exist there.
            Assert.Contains("src=\"" + exeDir + "\\HPDToastLogo.png\"", toast);
            Assert.True(File.Exists(Path.Combine(exeDir, "HPDToastLogo.png")));
        }
    }
}

public class ShutterToastTests
{
    [Fact]
    public void ShutterClosed_WithCompanionApp_ShowsTheToastUnderTheCompanionApp()
    {
        using (var run = new NoticeRun(NoticeRun.Const("VANTAGE_PFN")))
        {
            run.Run("HPD_CAMERA_SHUTTER_CLOSED");
            // With the companion app present, the Start-menu folder is never created.
            Assert.False(Directory.Exists(run.StartMenu));
            string toast = Assert.Single(NoticeRun.Lines(run.Toasts));
            Assert.StartsWith(NoticeRun.Const("LC_APP_ID") + "\t<toast ", toast);
            Assert.Contains(">" + NoticeRun.Text("CameraShutterClosedMessage") + "</text>", toast);
        }
    }
}
