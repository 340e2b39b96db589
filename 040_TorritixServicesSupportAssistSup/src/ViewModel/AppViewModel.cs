using System;
using System.Globalization;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.ViewModel
{
    /// <summary>
    /// Takes the process arguments at start: the run mode (first argument, in the words the callers send),
    /// the project type (second argument, e.g. "Premium"), whether the window shows, and the culture.
    /// </summary>
    public class AppViewModel : IAppViewModel
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AppViewModel));

        public void SetInitialInformation(string[] args)
        {
            args = args ?? new string[0];
            ApplicationConstant.ProcessArgs = ApplicationConstant.ToProcessArgument(args.Length > 0 ? args[0] : null);
            EProjectType projectType;
            if (args.Length > 1 && Enum.TryParse(args[1].Trim().Trim('"'), true, out projectType) && Enum.IsDefined(typeof(EProjectType), projectType))
            {
                FactoryHelper.FactoryHelper.ProjectType = projectType;
            }

            // Silent, silent-then-UI and auto-update runs install without the window; it shows on failure.
            ApplicationInfo.IsUIVisible = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.None
                || ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.show
                || ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.eSupport;

            // The window takes the user's culture; one it can't build (e.g. the invariant one) falls back to en-US.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string[] parts = culture.Name.Split('-');
            ApplicationInfo.Language = parts[0];
            ApplicationInfo.Culture = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
            try
            {
                new CultureInfo(ApplicationInfo.Language + "-" + ApplicationInfo.Culture);
            }
            catch (Exception)
            {
                ApplicationInfo.Language = "en";
                ApplicationInfo.Culture = "US";
            }
            Logger.Info(string.Format("Installer started: {0}, {1}, {2}-{3}", ApplicationConstant.ProcessArgs, FactoryHelper.FactoryHelper.ProjectType, ApplicationInfo.Language, ApplicationInfo.Culture));
        }
    }
}
