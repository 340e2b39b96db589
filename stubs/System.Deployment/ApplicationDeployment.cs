// Stand-in for ClickOnce's ApplicationDeployment (System.Deployment.Application): a program run here was
// never installed by ClickOnce, so IsNetworkDeployed is false and CurrentDeployment throws as it does for
// such a program.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed => false;

        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidOperationException("Application identity is not set.");

        /// <summary>The address the program's updates come from.</summary>
        public Uri UpdateLocation => null;
    }
}
