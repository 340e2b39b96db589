using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Model
{
    /// <summary>
    /// The last known state of a component and when it was recorded.
    /// </summary>
    public class WorkingStatusInfo
    {
        public string Name { get; set; }

        public bool Status { get; set; }

        public DateTime RecordTime { get; set; }
    }

    public class ResponsibityHandlerRequest
    {
        public ResponsibityHandlerRequest(WorkingStatusInfo info)
        {
            Info = info;
        }

        public WorkingStatusInfo Info { get; }
    }

    /// <summary>
    /// A link of a chain of responsibility: answers, or hands the request to the next link.
    /// </summary>
    public abstract class WorkingStatusHandler
    {
        protected WorkingStatusHandler Next { get; private set; }

        public void SetHandler(WorkingStatusHandler next)
        {
            Next = next;
        }

        /// <summary>
        /// The answer, or null when no link could tell.
        /// </summary>
        public abstract bool? ProcessInformation(ResponsibityHandlerRequest request);
    }

    /// <summary>
    /// Working when the record is newer than the threshold; otherwise the next link decides.
    /// </summary>
    public sealed class WorkingStatusViaRecordTime : WorkingStatusHandler
    {
        private readonly int _thresholdInDays;

        public WorkingStatusViaRecordTime(int thresholdInDays)
        {
            _thresholdInDays = thresholdInDays;
        }

        public override bool? ProcessInformation(ResponsibityHandlerRequest request)
        {
            DateTime recordTime = request?.Info?.RecordTime ?? DateTime.MinValue;
            if (recordTime != DateTime.MinValue && DateTime.Now - recordTime <= TimeSpan.FromDays(_thresholdInDays))
                return true;
            return Next?.ProcessInformation(request);
        }
    }

    /// <summary>
    /// The previously recorded state.
    /// </summary>
    public sealed class WorkingStatusViaPreviousState : WorkingStatusHandler
    {
        public override bool? ProcessInformation(ResponsibityHandlerRequest request)
        {
            return request?.Info != null ? request.Info.Status : Next?.ProcessInformation(request);
        }
    }
}
