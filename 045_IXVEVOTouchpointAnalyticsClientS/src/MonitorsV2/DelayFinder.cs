/*
 * Computes how long to wait before starting aggregation or transfer, from the current local time
 * or from a random draw.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Enums;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2
{
    internal class DelayFinder
    {
        private static readonly Random _random = new Random();

        public static TimeSpan ForAggregationType(AggregationType aggregationType)
        {
            var now = DateTime.Now;
            switch (aggregationType)
            {
                case AggregationType.HourByHour:
                    return TimeSpan.Zero;

                case AggregationType.HourGroup:
                    // Time until the next full hour. At 14:20 this is 40 minutes, and at 23:10 it
                    // is 50 minutes to midnight of the next day. Exactly on the hour it is a full
                    // 60 minutes.
                    return now.Date.AddHours(now.Hour + 1) - now;

                case AggregationType.HalfHourGroup:
                    // Waits until the next half-hour mark: at 14:20 that is 10 minutes to 14:30,
                    // and at 14:45 it is 15 minutes to 15:00.
                    return now.Minute < 30 ?
                        now.Date.AddHours(now.Hour).AddMinutes(30) - now
                        : now.Date.AddHours(now.Hour + 1) - now;

                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown AggregationType: {0}", aggregationType));
            }
        }

        public static TimeSpan ForTransferType(TransferType transferType)
        {
            var now = DateTime.Now;

            switch (transferType)
            {
                case TransferType.Immediate:
                    return TimeSpan.Zero;

                case TransferType.Randomly:
                    // A random delay from zero up to just under one hour, since Next excludes its
                    // upper bound of 3,600,000 milliseconds.
                    return TimeSpan.FromMilliseconds(
                        _random.Next(Convert.ToInt32(Math.Floor(TimeSpan.FromHours(1).TotalMilliseconds))
                        ));

                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown TransferType: {0}", transferType));
            }
        }
    }
}
