/*
 * Decides whether the scheduled scan should start now. It needs stored schedule details, skips a
 * day that already had a run, and checks the frequency against the skip count. Laptops then check
 * the power adapter, while other devices go through the readiness check. Any exception is logged
 * and ends the run.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Reflection;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class PromanageScheduledWorkflowTask : ScheduledWorkflowTaskBase
    {
        /// <summary>
        /// LogHelper object
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Method to process the scheduled task and decide whether to execute or skip
        /// </summary>
        public override void ProcessScheduledTask()
        {
            try
            {
                //Prevent executing Scheduled scan if already execuetd in same day.

                logger.Info("BEGIN - Schedule Scan Workflow Task");

                //Get the configuration set by the user.
                if (DataAccess.GetScheduledScanDetails() == null)
                {
                    logger.Warn("No schedule scan details set.");
                    return;
                }

                DateTime lastScheduledScanTimeStamp = GetLastScheduleScanTimeStamp();

                // Only day and month are compared, so any earlier timestamp on the same day and
                // month counts as already run today.
                if (lastScheduledScanTimeStamp.Day == DateTime.Now.Day && lastScheduledScanTimeStamp.Month == DateTime.Now.Month)
                {
                    logger.Info("Scheduled scan already triggered today.");
                    return;
                }

                // The skip count from the base is passed to the frequency rule, which decides
                // whether today's scan is due.
                int skipCount = GetSkipCount();
                if (!IsScheduleScanAllowedByFrequency(skipCount))
                {
                    logger.Info("No possible condition matched for triggering schedule scan");
                    return;
                }

                // Laptops get the power adapter check; other devices go straight to the readiness
                // check.
                if (IsLaptop())
                {
                    CheckPowerAdapterConnection();
                }
                else
                {
                    CheckScheduleScanReadiness();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while processeing scheduled task", ex);
            }
        }
    }
}
