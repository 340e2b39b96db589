// Stand-in for ServiceController.WaitForStatus over the service files of ServiceStore.
using System.Threading;

namespace System.ServiceProcess
{
    public partial class ServiceController
    {
        /// <summary>Polls the service's status until it is the one asked for; throws when the time runs out
        /// (the real one throws System.ServiceProcess.TimeoutException) or the service is not installed.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException(string.Format("Time out has expired and the operation has not been completed ({0} did not reach {1}).", ServiceName, desiredStatus));
                }
                Thread.Sleep(250);
            }
        }
    }
}
