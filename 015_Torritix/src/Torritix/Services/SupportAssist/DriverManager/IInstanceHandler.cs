using Torritix.Obviria.UpdateClient;
using System;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// When callers omit tryCount, three attempts are allowed; pass 1 to allow only one.
    /// </summary>
    public interface IInstanceHandler
	{
        /// <summary>
        /// Executes the specified action that accepts an UpdateClient instance.
        /// </summary>
        /// <param name="action">The Action method to execute</param>
        /// <param name="tryCount">Number of attempts to try within the lifetime scope</param>
        void ExecuteClient(Action<UpdateClient> action, int tryCount = 3);
	}
}
