using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Contract for checking if the device has entitlement for the respective service flow.
    /// </summary>
    public interface IEntitlementChecker
    {
        /// <summary>
        /// Determines whether [is service entitled] [the specified flowstep].
        /// </summary>
        /// <param name="stepType">The flowstep.</param>
        /// <param name="launchContext">Launch Context</param>
        /// <returns>
        /// <c>true</c> if the service is entitled; otherwise, <c>false</c>.
        /// </returns>
        bool IsServiceEntitled(StepType stepType, LaunchContext launchContext);
    }
}
