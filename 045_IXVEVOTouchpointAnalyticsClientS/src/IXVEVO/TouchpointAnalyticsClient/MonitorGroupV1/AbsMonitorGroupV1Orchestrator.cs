/*
 * Blocks the calling thread until the next clock boundary chosen by an aggregation type: the next
 * full hour, the next half hour, or the start of the next minute for NotAligned. Subclasses supply
 * the logger used for progress and failure messages.
 */
using System;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation;

namespace IXVEVO.TouchpointAnalyticsClient.MonitorGroupV1
{
    public abstract class AbsMonitorGroupV1Orchestrator
    {
        protected abstract log4net.ILog LOG { get; }

        protected void AddDelayForAlignedAggregationType(AggregationType aggregationType, out bool isNotAligned)
        {
            isNotAligned = aggregationType == AggregationType.NotAligned;
            int delayInMillisec = 0;

            switch (aggregationType)
            {
                case AggregationType.NotAligned:
                    delayInMillisec = this.AddDelayInMillisec(1, true);
                    break;
                case AggregationType.Hour:
                    delayInMillisec = this.AddDelayInMillisec(60);
                    break;
                case AggregationType.HalfHour:
                    delayInMillisec = this.AddDelayInMillisec(30);
                    break;
                // Any other aggregation type keeps a zero delay, so the method returns without
                // waiting.
                default:
                    break;
            }

            Thread.Sleep(delayInMillisec);
        }

        /// <summary>
        /// Returns milliseconds until the next start, or 0 if the calculation throws; the value is
        /// never negative and at most one interval, so the int cast fits.
        /// </summary>
        protected int AddDelayInMillisec(int timeInMinutes, bool isNotAligned = false)
        {
            int delayTimeInMillisec = 0;
            try
            {
                DateTime toBeStartedTime = default(DateTime);
                var currentTime = DateTime.Now;
                var differentialTime = System.TimeSpan.FromMinutes(timeInMinutes);

                if (!isNotAligned)
                {
                    // Rounds ticks up to a multiple of the interval, e.g. 10:20 with 30 minutes
                    // gives 10:30 (600000 ms); an exact boundary gives zero delay.
                    toBeStartedTime = new DateTime(((currentTime.Ticks + differentialTime.Ticks - 1) / differentialTime.Ticks) * differentialTime.Ticks);
                }
                else
                {
                    // Adds the interval, then drops seconds and milliseconds, so 10:20:45.300 with
                    // 1 minute starts at 10:21:00.
                    DateTime unAlignedFutureDateTime = currentTime.AddMinutes(timeInMinutes);
                    unAlignedFutureDateTime = unAlignedFutureDateTime.AddSeconds(-currentTime.Second);
                    unAlignedFutureDateTime = unAlignedFutureDateTime.AddMilliseconds(-currentTime.Millisecond);
                    toBeStartedTime = new DateTime(unAlignedFutureDateTime.Ticks);
                }

                LOG.Info("Task will be delayed in [" + differentialTime + "] minutes. It will start around [" + toBeStartedTime + "]");

                delayTimeInMillisec = (int)(toBeStartedTime - currentTime).TotalMilliseconds;
            }
            catch (Exception e)
            {
                LOG.Warn("Not able to Add Delay : Reason : " + e);
            }

            return delayTimeInMillisec;
        }
    }
}
