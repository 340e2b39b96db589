/*
 * Checks what the installer's view model takes from its start arguments, that the Unity container
 * gives the installer type the window needs, and that the download URL comes from the test
 * assembly's configuration. The argument cases change static state (process mode, UI visibility,
 * project type), so each case resets the project type first.
 */
using System.Globalization;
using Torritix.Services.SupportAssist.SupportAssistInstaller;
using Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationSettings;
using Torritix.Services.SupportAssist.SupportAssistInstaller.DependencyConfiguration;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
using Torritix.Services.SupportAssist.SupportAssistInstaller.ViewModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Xunit;
using ApplicationConstant = Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationConstant;
using FactoryHelper = Torritix.Services.SupportAssist.FactoryHelper.FactoryHelper;

namespace SupportAssistInstaller.Tests
{
    /// <summary>
    /// What App does at start before it opens the window: the arguments as the callers send them, the
    /// culture, the container.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The cases expect words to match in any letter case, a word in quotes to match with its
        /// quotes kept, a second word to set the project type, and an unknown word such as 2 to
        /// leave mode None with the UI shown.
        /// </summary>
        [Theory]
        [InlineData(new string[0], ApplicationConstant.ProcessArgument.None, true, EProjectType.Consumer)]
        [InlineData(new[] { "None" }, ApplicationConstant.ProcessArgument.None, true, EProjectType.Consumer)]
        [InlineData(new[] { "AUTOUPDATE" }, ApplicationConstant.ProcessArgument.autoUpdate, false, EProjectType.Consumer)]
        [InlineData(new[] { "HeartBeatAutoUpgrade" }, ApplicationConstant.ProcessArgument.autoUpdate, false, EProjectType.Consumer)]
        [InlineData(new[] { "AutoUpdate", "Premium" }, ApplicationConstant.ProcessArgument.autoUpdate, false, EProjectType.Premium)]
        [InlineData(new[] { "\"showui\"", "Commercial" }, ApplicationConstant.ProcessArgument.show, true, EProjectType.Commercial)]
        [InlineData(new[] { "esupport" }, ApplicationConstant.ProcessArgument.eSupport, true, EProjectType.Consumer)]
        [InlineData(new[] { "Silent" }, ApplicationConstant.ProcessArgument.silent, false, EProjectType.Consumer)]
        [InlineData(new[] { "Silentwithui" }, ApplicationConstant.ProcessArgument.silentWithUI, false, EProjectType.Consumer)]
        [InlineData(new[] { "2" }, ApplicationConstant.ProcessArgument.None, true, EProjectType.Consumer)]
        public void StartTakesTheWordsTheCallersSend(string[] args, ApplicationConstant.ProcessArgument mode, bool visible, EProjectType projectType)
        {
            // A case with a second word changes this static, so it is reset to keep the cases
            // independent.
            FactoryHelper.ProjectType = EProjectType.Consumer;

            new AppViewModel().SetInitialInformation(args);

            Assert.Equal(mode, ApplicationConstant.ProcessArgs);
            Assert.Equal(visible, ApplicationInfo.IsUIVisible);
            Assert.Equal(projectType, FactoryHelper.ProjectType);
            // IsConsumer must agree with the project type the arguments chose.
            Assert.Equal(projectType == EProjectType.Consumer, FactoryHelper.GetInstance().IsConsumer);
            // The window builds its culture from these two without a fallback of its own.
            new CultureInfo(ApplicationInfo.Language + "-" + ApplicationInfo.Culture);
        }

        [Fact]
        public void StartBuildsTheContainerTheWindowTakesItsFrameworkInstallerFrom()
        {
            // Configure fills the static container that the resolve below reads.
            DependencyConfig.Configure();

            Assert.IsType<InstallSupportAssist>(DependencyConfig.UnityContainer.Resolve<IInstaller>());
        }

        [Fact]
        public void DownloadServerComesFromTheConfigFile()
        {
            // The value comes from the test assembly's configuration file; no test sets it.
            Assert.Equal("http://127.0.0.1:9/SupportAssist/", ApplicationConfiguration.AppSettings.AutoUpdateSettings.FtpServerUrl);
        }
    }
}
