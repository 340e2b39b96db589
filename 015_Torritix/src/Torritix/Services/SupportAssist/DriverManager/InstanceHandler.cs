using System;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Channels;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Services.SupportAssist.Logger;
using System.ServiceModel;
using System.Threading;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Class to handle creation of TorritixUpdate Instance
    /// </summary>
    public sealed class InstanceHandler : IInstanceHandler
    {
        #region Private Members
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BradburyOperation));
        public readonly ApplicationInfo _applicationInfo;
        private UpdateClient _updateClient;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor to create an instance of TorritixUpdate
        /// </summary>
        /// <param name="applicationInfo"></param>
        public InstanceHandler(ApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
            _updateClient = new UpdateClient(_applicationInfo);
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Function to call TorritixUpdate TriggerDriverInstallUI method
        /// </summary>
        ///<param name="action">This parameter contains all the data which needs to sent to torritix service shel</param>
        ///<param name="tryCount">This parameter is used to perform the retry scenario if initial execution fails</param>
        public void ExecuteClient(Action<UpdateClient> action, int tryCount = 3)
        {
            // Every attempt builds and disposes its own client, so a channel faulted by a failed
            // attempt is never reused by the next one.
            Logger.Info("Creating TorritixUpdate Instance");
            // The interval grows by 5 seconds before each attempt, so with the default tryCount of
            // 3 the waits are 6, 11 and 16 seconds.
            var tryIntervalSeconds = 1;

            // A tryCount of zero or less runs the action zero times and returns without error.
            for (var tryNumber = 0; tryNumber < tryCount; tryNumber++)
            {
                tryIntervalSeconds += 5;
                var retryInterval = TimeSpan.FromSeconds(tryIntervalSeconds);
                try
                {
                    using (_updateClient = new UpdateClient(_applicationInfo))
                    {
                        action(_updateClient);
                    }
                }
                catch (EndpointNotFoundException exception)
                {
                    // Each communication failure is logged and then waits before the next attempt;
                    // once the last attempt fails the loop ends without rethrowing.
                    WaitForRetry(exception, retryInterval);
                    continue;
                }
                catch (UnexpectedCommunicationException unexpectedCommunicationException)
                {
                    WaitForRetry(unexpectedCommunicationException, retryInterval);
                    continue;
                }
                catch (ChannelException channelException)
                {
                    WaitForRetry(channelException, retryInterval);
                    continue;
                }
                catch (AggregateException aggregateException)
                {
                    // An aggregate whose inner exception is not a communication failure is
                    // rethrown from this call and escapes ExecuteClient.
                    AggregateExceptionhandling(aggregateException, retryInterval);
                    continue;
                }
                catch (Exception exception)
                {
                    // Any other exception is logged and rethrown to the caller without a retry.
                    Logger.Error("Exception Occurred.", exception);
                    throw;
                }

                // Reached only when the action succeeds, which stops the retry loop.
                break;
            }
        }
        /// <summary>
        /// Function to detrmine the retry for the Aggrogate exceptions
        /// </summary>
        private void AggregateExceptionhandling(AggregateException aggregateException, TimeSpan retryInterval)
        {
            // Only InnerException is checked, which is the first inner exception; the others in
            // the aggregate do not affect the retry decision.
            if (aggregateException.InnerException is UnexpectedCommunicationException ||
                aggregateException.InnerException is  EndpointNotFoundException ||
                aggregateException.InnerException is ChannelException)
            {
                WaitForRetry(aggregateException.InnerException, retryInterval);
            }
            else
            {
                Logger.Error(string.Format("Exception Occurred - {0}", aggregateException));
                throw aggregateException;
            }
        }
        /// <summary>
        /// Function to wait for retry
        /// </summary>
        private void WaitForRetry(Exception exception, TimeSpan retryInterval)
        {
            Logger.Error("Communication exception Occurred.", exception);
            // This blocks the calling thread for the whole interval.
            Thread.Sleep(retryInterval);
        }
        #endregion
    }
}
