/*
 * Defines recovery actions None, Restart and RunCommand with explicit values 0, 1 and 3; casting 2
 * to this enum gives a value with no name.
 */
using System.Security.Permissions;
using System.ServiceProcess;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;

// ReSharper disable once CheckNamespace
namespace ServiceExtensions
{
    public enum RecoverAction
    {
        None = 0,
        Restart = 1,
        RunCommand = 3
    }
}
