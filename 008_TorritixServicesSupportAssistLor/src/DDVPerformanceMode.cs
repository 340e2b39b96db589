/*
 * Wraps a DDV collector COM object to generate summaries, find the summary folder and switch
 * performance mode on or off, and decides from stored settings whether performance mode is still
 * in force. The DDVComAPI getter creates the COM object lazily and reuses it. Each COM call casts
 * it to the interface it needs and turns any failure into a log entry and a neutral return value
 * instead of an exception.
 */
using Torritix.Services.SupportAssist.DomainModel;
using System;
using Logger = Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.LormeNo
{
    public class DDVPerformanceMode : IDDVPerformanceMode
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DDVPerformanceMode));
        private object dDVComInterface2Class = null;
        /// <summary>
        /// Passed unchanged to both the turn-on and the turn-off call.
        /// </summary>
        private const string performanceModeApplicationName = "SupportAssist";

        public DDVPerformanceMode()
        { }

        public object DDVComAPI
        {
            get
            {
                try
                {
                    // Construction is retried on each get until it succeeds. On failure null is
                    // returned, so the callers' casts yield null and their calls fail inside their
                    // own try blocks.
                    if (dDVComInterface2Class == null)
                    {
                        dDVComInterface2Class = new global::DDVCollectorSvcApiLib2.DDVComInterface2Class();
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error($"Error while initializing DDVComInterface2Class. {exception.Message}");
                }

                return dDVComInterface2Class;
            }

            set
            {
                // Replaces the cached instance; assigning null makes the next get construct a new
                // one.
                dDVComInterface2Class = value;
            }
        }

        public void GenerateSummary()
        {
            try
            {
                ((DDVCollectorSvcApiLib2.IDDVGenSummary2)DDVComAPI).GenerateSummary();
            }
            catch (Exception exception)
            {
                Logger.Error($"Error while generating DDV summary file: {exception.Message}");
            }
        }

        public string GetSummaryFilePath()
        {
            try
            {
                return ((DDVCollectorSvcApiLib2.IDDVInfo2)DDVComAPI).GetSummaryFolder();
            }
            catch (Exception exception)
            {
                Logger.Error($"Error while getting DDV summary path: {exception.Message}");
            }

            // Reached only when the COM call throws.
            return string.Empty;
        }

        /// <summary>
        /// This method is used to set DDV Performance Mode values.
        /// </summary>
        /// <param name="isEnabled">Enter true to enable DDV performance Mode value.</param>
        /// <returns>true if the performance mode was set, otherwise false</returns>
        public bool SetDDVPerformanceMode(bool isEnabled)
        {
            // Starts true and is cleared only by an exception, so true means the COM call returned
            // without throwing.
            bool isSuccess = true;
            try
            {
                if (isEnabled)
                {
                    ((DDVCollectorSvcApiLib2.IDDVConfig2)DDVComAPI).TurnOnPerformanceMode(performanceModeApplicationName);
                }
                else
                {
                    ((DDVCollectorSvcApiLib2.IDDVConfig2)DDVComAPI).TurnOffPerformanceMode(performanceModeApplicationName);
                }

                Logger.Info($"DDV performance mode enabled = {isEnabled.ToString()}");
            }
            catch (Exception exception)
            {
                isSuccess = false;
                Logger.Error($"Error occured while setting DDV performance mode to : {isEnabled.ToString()}");
                Logger.Error(exception.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// This method is used to check whether performance mode is enabled.
        /// </summary>
        /// <returns>true, if performance mode is enabled. false, if performance mode is disabled.</returns>
        public bool IsDDVPerformanceModeEnabled(DDVPerfSettings ddvPerformanceSttingsInfo)
        {
            if (ddvPerformanceSttingsInfo == null)
            {
                return false;
            }

            if (ddvPerformanceSttingsInfo.PerformanceModeEnabled == false)
            {
                return false;
            }

            bool isEnabled = false;
            // A period of zero or less means no expiry: the mode counts as enabled for as long as
            // the settings flag is on.
            if (ddvPerformanceSttingsInfo.PeriodInWeek <= 0)
            {
                isEnabled = true;
            }
            else
            {
                // Expiry is SettingUpdatedOn plus seven days per week, compared with DateTime.Now.
                // A setting updated 10 days ago with PeriodInWeek 2 expires in 4 days and gives
                // true; with PeriodInWeek 1 it expired 3 days ago and gives false.
                int noOfDays = 7 * Convert.ToInt32(ddvPerformanceSttingsInfo.PeriodInWeek);
                var performanceModeExpiresOn = ddvPerformanceSttingsInfo.SettingUpdatedOn.AddDays(noOfDays);
                var timeSpan = performanceModeExpiresOn.Subtract(DateTime.Now);
                if (timeSpan.TotalHours > 0)
                {
                    isEnabled = true;
                }
            }

            return isEnabled;
        }
    }
}
