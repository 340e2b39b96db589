namespace IXVEVO.TouchpointAnalyticsClient.API.Cloud.Amazon
{
    /// <summary>
    /// Amazon Properties interace to hold needed information for connecting to Amazon Kinesis
    /// </summary>
    public interface IAmazonProperties
    {
        /// <summary>
        /// Identity pool used to obtain credentials for Kinesis; the interface only reads it, so
        /// implementers supply it.
        /// </summary>
        string AwsCognitoIdentityPool
        {
            get;
        }
        /// <summary>
        /// Region endpoint name paired with the identity pool; both must name the same region.
        /// </summary>
        string AwsRegionEndpoint
        {
            get;
        }
    }
}
