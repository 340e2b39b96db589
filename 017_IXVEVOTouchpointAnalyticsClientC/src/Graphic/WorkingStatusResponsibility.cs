using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Graphic
{
    /// <summary>
    /// Decides whether the client is working, using a chain of checks: first the record time
    /// against a threshold in days, then the previous recorded state.
    /// </summary>
    public sealed class WorkingStatusResponsibility
    {
        private readonly string _classTypeName;

        private readonly bool _status;

        private readonly DateTime _recordTime;

        private readonly int _thresholdInDays;

        /// <summary>
        /// Parameter less constructor are prohibited.
        /// </summary>
        public WorkingStatusResponsibility(string classTypeName, WorkingStatusInfo workingStatusInfo, int thresholdInDays)
        {
            _classTypeName = classTypeName;

            // A null workingStatusInfo throws a NullReferenceException here.
            _status = workingStatusInfo.Status;

            _recordTime = workingStatusInfo.RecordTime;

            _thresholdInDays = thresholdInDays;
        }

        /// <summary>
        /// Method used to predict whether analytics client is alive or not by looking record time of log file else look previous state
        /// of client.
        /// </summary>
        public bool ProcessInformation()
        {
            ResponsibityHandlerRequest responsibityHandlerRequest = new ResponsibityHandlerRequest(new WorkingStatusInfo
            {
                Name = _classTypeName,
                Status = _status,
                RecordTime = _recordTime
            });

            WorkingStatusViaRecordTime recordTime = new WorkingStatusViaRecordTime(_thresholdInDays);

            WorkingStatusViaPreviousState previousState = new WorkingStatusViaPreviousState();

            // The record-time check is first in the chain and hands off to the previous-state
            // check.
            recordTime.SetHandler(previousState);

            return Convert.ToBoolean(recordTime.ProcessInformation(responsibityHandlerRequest));
        }
    }
}
