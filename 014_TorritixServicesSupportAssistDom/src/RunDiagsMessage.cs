/*
 * Describes a diagnostics run by its job id and the tests running in it, each naming its device,
 * test name and test key.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    #region LaunchDiags Class
    public class RunDiagsMessage
    {
        public string JobId { get; set; }

        public List<RunningTestDevice> TestsRunning { get; set; }
    }

    public class RunningTestDevice
    {
        public string DeviceID { get; set; }

        public string TestName { get; set; }

        public string TestKey { get; set; }
    } 
    #endregion
}
