/*
 * Decides whether a diagnostic step may run on this system and logs the outcome. Each step type is
 * mapped to a feature, and the injected DataAccess is asked whether that feature is available for
 * the entitlement. When the launch context is a scheduled scan, the scheduled variant of the
 * feature is checked. Unity fills DataAccess through property injection, so it must be set before
 * IsServiceEntitled is called.
 */
using System;
using Unity;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class EntitlementChecker : IEntitlementChecker
    {
        /// <summary>
        /// One static logger is shared by every instance of the checker.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(EntitlementChecker), "");

        /// <summary>
        /// Unity sets this through property injection after construction. Without the container it
        /// stays null, and any step except PrepStep would then throw a NullReferenceException.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Checks if the system is entitled for the requested step type
        /// </summary>
        /// <param name="stepType">Step Type</param>
        /// <param name="launchContext">Launch Context</param>
        /// <returns>
        /// Returns true if the system is entitled for the requested step type
        /// </returns>
        public bool IsServiceEntitled(StepType stepType, LaunchContext launchContext)
        {
            Logger.Info(String.Format("Checking entitlement for {0}", stepType.ToString()));

            // Starts as false, so a step type with no case in the switch is reported as not
            // entitled.
            bool isEntitled = false;

            switch (stepType)
            {
                // PrepStep is always allowed and never consults DataAccess.
                case StepType.PrepStep:
                    isEntitled = true;
                    break;

                // Each flow case below follows the same pattern. If
                // HandlerUtility.IsScheduleScanContext returns true, the Scheduled feature is
                // checked, otherwise the interactive one. For example, CleanFilesScanFlow in a
                // scheduled launch checks ScheduledCleanFilesScan, and in any other launch checks
                // CleanFilesScan.
                case StepType.CleanFilesScanFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledCleanFilesScan) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.CleanFilesScan);
                    break;

                case StepType.CleanFilesFixFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledCleanFilesFix) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.CleanFilesFix);
                    break;

                case StepType.TunePerformanceScanFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledTunePerformanceScan) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformanceScan);
                    break;

                case StepType.TunePerformanceFixFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledTunePerformanceFix) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformanceFix);
                    break;

                case StepType.OptimizeNetworkScanFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledOptimizeNetworkScan) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeNetworkScan);
                    break;

                case StepType.OptimizeNetworkFixFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledOptimizeNetworkFix) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeNetworkFix);
                    break;

                case StepType.SecurityScanFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledSecurityScan) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecurityScan);
                    break;

                case StepType.SecurityFixFlow:
                    isEntitled = HandlerUtility.IsScheduleScanContext(launchContext) ? DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ScheduledSecurityFix) : DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecurityFix);
                    break;
            }

            // Both outcomes are logged with the step name before the result is returned.
            if (!isEntitled)
            {
                Logger.Info(String.Format("This system is not entitled to run {0}", stepType.ToString()));
                return false;
            }

            Logger.Info(String.Format("This system is entitled to run {0}", stepType.ToString()));
            return true;
        }
    }
}
