using System.ServiceProcess;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    //This enum can be used to open the commands when using sc.exe with the TouchpointAnalyticsClientService  from an elevated CMD window (#sc control TouchpointAnalyticsClientService <commandvalue>)
    public enum TaServiceCommand : int { PrintNextExection = 150, CleanAndExecuteNow = 200, ExecuteNow = 201, DownloadConfigAndUploadFailedFiles = 202 }
}
