namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// The agent service's (033) registry locations.
    /// </summary>
    public static partial class FactoryConstant
    {
        /// <summary>
        /// The key under HKLM holding the agent's random "key" value (readable by administrators and SYSTEM only).
        /// </summary>
        public const string RegistrySAASecureKey = @"SOFTWARE\Torritix\SupportAssistAgent\Secure";
    }
}
