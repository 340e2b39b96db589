using System;

namespace IXVEVO.TouchpointAnalyticsClient.API.Cloud
{
    /// <summary>
    /// Enum to hold the different connection policies
    /// </summary>
    public enum ConnectionPolicy
    {
        /// <summary>
        /// Without explicit values each member's number is its position, so reordering changes
        /// stored or sent values.
        /// </summary>
        AMAZON_KINESIS,
        APOLLO,
        HADOOP
    }
}
