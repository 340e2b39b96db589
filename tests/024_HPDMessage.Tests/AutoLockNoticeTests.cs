/*
 * Checks where the HPD_AUTOLOCK notice is queued. It goes to the enterprise package when that is
 * installed, otherwise to the companion package. Nothing is queued when neither package is
 * installed or when the notice name's case differs. Package names and message IDs are read from
 * HPDToastMessage's private constants, so the expectations follow them.
 */
using Xunit;

public class AutoLockNoticeTests
{
    [Fact]
    public void AutoLock_IsQueuedToTheEnterpriseApp_WhenPresent_ElseToTheCompanionApp()
    {
        string companion = NoticeRun.Const("VANTAGE_PFN"), enterprise = NoticeRun.Const("ENTERPRISE_PFN");
        using (var run = new NoticeRun(companion, enterprise))
        {
            run.Run("HPD_AUTOLOCK");
            // Each queue line holds the message ID, a tab, the package name and a trailing tab.
            Assert.Equal(new[] { NoticeRun.Const("TOAST_MESSAGE_ID_LE") + "\t" + enterprise + "\t" }, NoticeRun.Lines(run.Queue));
        }
        using (var run = new NoticeRun(companion))
        {
            run.Run("HPD_AUTOLOCK");
            Assert.Equal(new[] { NoticeRun.Const("TOAST_MESSAGE_ID") + "\t" + companion + "\t" }, NoticeRun.Lines(run.Queue));
        }
    }

    [Fact]
    public void AutoLock_WithoutCompanionApps_AndAnUnknownNotice_DoNothing()
    {
        using (var run = new NoticeRun())
        {
            run.Run("HPD_AUTOLOCK");
            Assert.Empty(NoticeRun.Lines(run.Queue));
        }
        using (var run = new NoticeRun(NoticeRun.Const("VANTAGE_PFN")))
        {
            run.Run("hpd_autolock");                       // names are case-sensitive
            Assert.Empty(NoticeRun.Lines(run.Queue));
            // No toast is shown either, so the unknown name is ignored altogether.
            Assert.Empty(NoticeRun.Lines(run.Toasts));
        }
    }
}
