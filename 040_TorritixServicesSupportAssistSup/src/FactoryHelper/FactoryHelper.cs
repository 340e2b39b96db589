using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// The product flavour the installer runs for: Consumer unless its second argument names another
    /// project type (033 sends "Premium", 039 "Commercial", 002's task "SupportAssistPCTool").
    /// </summary>
    public class FactoryHelper
    {
        private static readonly FactoryHelper Instance = new FactoryHelper();

        public static EProjectType ProjectType { get; set; } = EProjectType.Consumer;

        public bool IsConsumer
        {
            get { return ProjectType == EProjectType.Consumer; }
        }

        public static FactoryHelper GetInstance()
        {
            return Instance;
        }
    }
}
