namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System.Collections.Generic;

    /// <summary>
    /// A call to the agent's local web API: the API's name and its arguments.
    /// </summary>
    public class SAWebApiCommand
    {
        /// <summary>
        /// Gets or sets the name of the API to invoke, e.g. "HandleUIInstance"
        /// </summary>
        public string ApiName { get; set; }

        /// <summary>
        /// Gets or sets the arguments of the call (null when there are none)
        /// </summary>
        public List<string> ApiArg { get; set; }
    }
}
