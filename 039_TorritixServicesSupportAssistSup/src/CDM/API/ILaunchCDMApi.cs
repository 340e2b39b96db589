/*
 * Declares two parameterless checks, each reporting its outcome only as a bool.
 */
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    public interface ILaunchCDMApi
    {
        bool LaunchCDMProcess();

        bool IsCDMEXERunning();
    }
}
