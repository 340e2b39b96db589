using System;


namespace IXVEVO.TouchpointAnalyticsClient.API.Cloud
{
    /// <summary>
    /// Enum of valid ENPs.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Members number from zero in order; inserting before INVALID shifts every later value.
        /// </summary>
        AMAZON_KINESIS,
        AMAZON_S3,
        APOLLO,
        HP_CLOUD,
        HDFS,
        INVALID
    };
}
