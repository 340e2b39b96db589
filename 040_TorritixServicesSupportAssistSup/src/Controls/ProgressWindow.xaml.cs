/*
 * Fills the installer window's content with its localized texts. The constructor first builds the
 * XAML-declared controls, then sets each title, label and button caption in code from the
 * SAInstaller resources, so the texts are taken once, when the control is created.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Resources;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.Controls
{
    /// <summary>
    /// The installer window's content: the install status, the proxy form and the result grids.
    /// </summary>
    public partial class ProgressWindow : UserControl
    {
        public ProgressWindow()
        {
            // This must come first: the named controls assigned below exist only after the XAML is
            // loaded, and would be null before it.
            InitializeComponent();
            this.txtTitle.Text = SAInstaller.SupportAssistInstaller;
            this.btnCancel.Content = SAInstaller.Cancel;
            this.txtProxyMessage.Text = SAInstaller.InstallerProxyFinalMessage;
            this.lblAddress.Content = SAInstaller.InstallerProxySettings;
            this.lblPort.Content = SAInstaller.InstallerPort;
            this.lblUserName.Content = SAInstaller.InstallerUsername;
            this.lblPassword.Content = SAInstaller.InstallerPassword;
            this.btnRetry.Content = SAInstaller.InstallerNext;
            // The link text is appended to the link's inlines as a new Run rather than assigned.
            this.lnkProxy.Inlines.Add(new Run(SAInstaller.InstallerProxyLinkMessage));
            this.btnLaunch.Content = SAInstaller.Launch;
            this.btnFinish.Content = SAInstaller.Finish;
            this.btnOk.Content = SAInstaller.Ok;
        }
    }
}
