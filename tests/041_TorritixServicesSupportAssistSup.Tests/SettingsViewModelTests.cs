using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.SupportAssistUI.ViewModel;
using Xunit;

namespace SupportAssistUI.Tests
{
    /// <summary>
    /// Sharing the SupportAssistUI collection makes xUnit run these tests one after another with
    /// the probe tests, since ApplicationInfo is static.
    /// </summary>
    [Collection("SupportAssistUI")]
    public class SettingsViewModelTests
    {
        [Fact]
        public void LanguageListMarksTheCurrentLanguage_AndAnotherOneIsAskedOfThePage()
        {
            ApplicationInfo.Language = "de";
            ApplicationInfo.Culture = "DE";
            var window = new RecordingWindow();
            var settings = new SettingsViewModel(window);

            List<LanguageViewModel> languages = settings.DefaultCultureLookup.ToList();
            // Reading the list or the current language again changes nothing.
            Assert.Equal(languages.Select(l => l.Language + "-" + l.Culture), settings.DefaultCultureLookup.Select(l => l.Language + "-" + l.Culture));
            Assert.Equal("de-DE", settings.CurentLanguage);
            // Reading CurentLanguage twice gives the same value and leaves
            // ApplicationInfo.Language as it was.
            Assert.Equal("de-DE", settings.CurentLanguage);
            Assert.Equal("de", ApplicationInfo.Language);

            LanguageViewModel german = Assert.Single(languages, l => l.IsCurrentLanguage);
            Assert.Equal("de", german.Language);
            Assert.False(string.IsNullOrEmpty(german.DisplayText));
            // The language already in use cannot be chosen again.
            Assert.False(settings.LanguageCommand.CanExecute(german));

            LanguageViewModel french = languages.First(l => l.Language == "fr" && l.Culture == "FR");
            Assert.True(settings.LanguageCommand.CanExecute(french));
            // Choosing French is expected to ask the page to confirm through
            // ShowChangeLanguageAlert, without switching directly.
            settings.LanguageCommand.Execute(french);
            settings.SettingsCommand.Execute("privacy");

            Assert.Equal(new[] { "ShowChangeLanguageAlert fr-FR", "StateToGo privacy" }, window.Calls);
        }

        /// <summary>
        /// Records each call as its name followed by its arguments joined with commas, so a test
        /// can compare calls as plain strings.
        /// </summary>
        private sealed class RecordingWindow : ICustomWindow
        {
            public List<string> Calls { get; } = new List<string>();

            public void Navigate(string url) => Calls.Add("Navigate " + url);

            public void InvokeScript(string functionName) => Calls.Add(functionName);

            public void InvokeScript(string functionName, params object[] args) => Calls.Add(functionName + " " + string.Join(",", args));

            public void InvokeScriptSync(string functionName) => Calls.Add(functionName);

            public void StateToGo(string state) => Calls.Add("StateToGo " + state);
        }
    }
}
