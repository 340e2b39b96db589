/*
 * Wraps ManagementObjectSearcher so that each caller gets the same connection settings on the
 * given namespace path: a 20-second timeout, impersonation and no extra privileges.
 */
using System;
using System.Management;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    public class CustomManagementObjectSearcher : ManagementObjectSearcher
    {

        public CustomManagementObjectSearcher(string path, string query)
            : base()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Timeout = new TimeSpan(0, 0, 20);
            options.Authentication = AuthenticationLevel.Unchanged;
            options.EnablePrivileges = false;
            options.Impersonation = ImpersonationLevel.Impersonate;
            ManagementScope scope = new ManagementScope(path);
            scope.Options = options;
            Scope = scope;
            // Connecting here means an unreachable namespace raises ManagementException from the
            // constructor, before any query runs.
            Scope.Connect();
            Query = new SelectQuery(query);
        }
    }
}
