// Stand-in for the ServiceController constructors and Start, and the SessionChangeReason enum of
// System.ServiceProcess (used by the agent core, 033), over the service files of ServiceStore.
namespace System.ServiceProcess
{
    public partial class ServiceController
    {
        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        /// <summary>Starts the service: its file then reads Running. Throws when it is not installed.</summary>
        public void Start()
        {
            string file = ServiceStore.ServiceFile(ServiceName);
            ServiceStore.Record("Start", ServiceName);
            IO.File.WriteAllText(file, ServiceControllerStatus.Running.ToString());
        }
    }

    /// <summary>
    /// Why a session changed (the values of the Windows WTS_* session notifications).
    /// </summary>
    public enum SessionChangeReason
    {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        SessionRemoteControl = 9
    }
}
