using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller.CustomActions
{
    /// <summary>
    /// Responsible for driving custom actions
    /// </summary>
    internal class CustomActionManager
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Run all of the custom actions in the current assembly
        ///   in priority order
        /// </summary>
        /// <param name="info">An instance of UninstallerInfo</param>
        /// <returns>If all custom actions return true, true.
        ///   If any one do not return true, false</returns>
        public static bool RunCustomActions(UninstallerInfo info)
        {
            // All stops at the first action that returns false, so later actions never run. An
            // exception thrown inside an action comes out of Invoke wrapped in
            // TargetInvocationException.
            Log.Trace("RunCustomActions");

            // Execute each function and return if they all return true
            return CollectCustomActions().All(m => (bool)m.Invoke(null, new object[] { info }));
        }

        /// <summary>
        /// Return all of the custom actions in the current assembly that have been tagged
        ///   with the CustomAction attribute in priority order.
        /// <br/>
        /// If two functions share the same Priority, their order is not guaranteed.
        /// </summary>
        /// <returns>The collection of MethodInfos targeting CustomAction tagged functions</returns>
        private static IEnumerable<MethodInfo> CollectCustomActions()
        {
            Log.Trace("CollectCustomActions");

            // ToList runs the reflection scan once, so the count, the log lines and the
            // invocations all see the same list. GetMethods returns public methods only, so an
            // action must be public. It must also be static, take one UninstallerInfo and return
            // bool, because it is invoked with a null target and its result is cast to bool.
            var customActionFuncs = GetLoadableTypes() // Get all types
                .SelectMany(t => t.GetMethods()) // Convert Types to a collection of their MethodInfos
                .Where(m => m.GetCustomAttributes(typeof(CustomAction), false).Length > 0) // Select only those with the CustomAction attr
                .OrderByDescending(m => ((CustomAction)m.GetCustomAttribute(typeof(CustomAction))).Priority) // Order by the priority of the CustomAction attr
                .ToList(); // Write the results to a list

            // Push an Action Discovery telemetry record for our count
            TelemetryHelper.PushUninstallRecord(TelemetryEvent.ActionDiscovery,
                string.Format("Found {0} actions",
                    customActionFuncs.Count
                )
            );

            // Print a log message "Found x uninstall actions to perform, ordered by priority:"
            Log.Info("Found {0} uninstall actions to perform, ordered by priority:", customActionFuncs.Count);

            // For each action found for this function, print a log message "  Action: '<Action Name>'"
            foreach (var method in customActionFuncs)
            {
                Log.Info("  Action: '{0}'", method.Name);
            }

            return customActionFuncs;
        }

        /// <summary>
        /// All types of this assembly. Where WPF is missing (Mono), App and MainWindow cannot load and
        /// GetTypes throws; the custom actions are among the types that did load.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
