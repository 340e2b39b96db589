using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Delegate for a timeout callback; Register itself takes an Action.
    /// </summary>
    public delegate void TimeOutHandler();
    /// <summary>
    /// This used for to track time out message for each module
    /// </summary>
    public interface IMessageTracker
    {
        /// <summary>
        /// register tracker to start time out for each message
        /// </summary>
        /// <param name="messageTrackerKey"></param>
        /// <param name="timeOutCallBack"></param>
        /// <param name="trackingTimeInsceond"></param>
        void Register(MessageTrackerTimeOutKey messageTrackerKey, Action timeOutCallBack, int trackingTimeInsceond);
        /// <summary>
        /// Unregister tracker from time out
        /// </summary>
        /// <param name="messageTrackerKey"></param>
        void UnRegister(MessageTrackerTimeOutKey messageTrackerKey);
        /// <summary>
        /// Reset Time out for progress
        /// </summary>
        /// <param name="messageTrackerKey"></param>
        void ResetProgress(MessageTrackerTimeOutKey messageTrackerKey);
        /// <summary>
        /// To unregister all handle time out track by this tracker
        /// </summary>
        void UnregisterAll();
    }
}
