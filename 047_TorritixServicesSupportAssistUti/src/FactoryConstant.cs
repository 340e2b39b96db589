namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// Registry locations of the agent shared by the agent service (033) and the installer (040). Partial:
    /// each part's members may stand in a file of their own.
    /// </summary>
    public static partial class FactoryConstant
    {
        /// <summary>
        /// The agent's key under HKLM.
        /// </summary>
        public const string RegistrySAAKey = @"SOFTWARE\Torritix\SupportAssistAgent";
    }
}
