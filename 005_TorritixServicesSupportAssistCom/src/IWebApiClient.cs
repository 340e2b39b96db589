namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// Http client service interface 
    /// </summary>
    public interface IWebApiClient
    {
        /// <summary>
        /// Invokes Web API
        /// </summary>
        /// <param name="webApiCommand">Holds information regarding API invokation</param>
        /// <param name="isRetry">Identifies Web call is retry or not</param>
        string InvokeWebAPI(SAWebApiCommand webApiCommand, bool isRetry = false);
    }
}
