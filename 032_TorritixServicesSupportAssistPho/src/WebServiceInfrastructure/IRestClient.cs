using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// JSON over HTTP: the body and the answer are data contracts.
    /// </summary>
    public interface IRestClient
    {
        /// <summary>
        /// Sends the request with the verb and headers given and reads the answer.
        /// </summary>
        TResponse PerformAction<TRequest, TResponse>(HttpRestVerb verb, string url, Dictionary<string, string> headers, TRequest request);

        /// <summary>
        /// GETs the url with the headers given and reads the answer.
        /// </summary>
        T GetResponse<T>(string url, Dictionary<string, string> headers);
    }
}
