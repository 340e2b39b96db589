namespace IXVEVO.TouchpointAnalyticsClient.API.DataGeneration
{
    /// <summary>
    /// Method signature for a Mutex
    /// </summary>
    public delegate void MutexFunction();
}
