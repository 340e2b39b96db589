/*
 * Parses the process's command-line arguments into a dictionary keyed by upper-case names,
 * validates them, and stores the chosen action and factory value in ApplicationInfo. Assigning
 * Args builds ValidArgs, so it must happen before InitializeArguments. InitializeArguments then
 * reads ACTION and FACTORY through the indexer; on a failure it sets an ApplicationInfo exit code
 * and returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SupportAssistDeployment.Utility
{
    /// <summary>
    /// The CommandArg type.
    /// </summary>
    public class CommandLineArgs
    {
        #region Member Variables

        /// <summary>
        /// The _args
        /// </summary>
        private string[] _args;

        /// <summary>
        /// The factory value used when none is specified
        /// </summary>
        private const int DefaultFactoryValue = 0;

        #endregion

        #region Public Properties
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommandLineArgs));

        public string[] Args
        {
            get { return _args; }
            // ValidArgs is rebuilt only for a non-null array; assigning null keeps the previous
            // dictionary.
            set
            {
                _args = value;
                if (_args != null)
                {
                    BuildArgDictionary();
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="string"/>.
        /// </summary>
        /// <param name="key">The key<see cref="string"/>.</param>
        public string this[CommandLineArgsName key] => ValidArgs.ContainsKey(key.ToString().ToUpper()) ? ValidArgs[key.ToString().ToUpper()] : null;

        #endregion

        /// <summary>
        /// Gets the valid arg.
        /// </summary>
        public Dictionary<string, string> ValidArgs { get; private set; } = new Dictionary<string, string>();

        #region Private methods
        /// <summary>
        /// The BuildArgDictionary.
        /// </summary>
        private void BuildArgDictionary()
        {
            // An empty array leaves ValidArgs unchanged, so it stays empty unless an earlier
            // assignment filled it.
            if (Args.Length == 0)
            {
                Logger.Info("Command line Arguments is empty.");
                return;
            }
            if (Args.Length >= 1)
            {
                // Each argument is split at its first '=' only, and keys are upper-cased; for
                // duplicate keys the first value wins. Example: "action=Install" gives
                // ACTION→Install, "Factory=1=x" gives FACTORY→"1=x", and a bare "debug" gives
                // DEBUG→null.
                ValidArgs =
                    Args.Select(a => a.Split(new[] { '=' }, 2))
                        .GroupBy(a => a[0].ToUpper(), a => a.Length == 2 ? a[1] : null)
                        .ToDictionary(g => g.Key, g => g.FirstOrDefault());
                // Removes any entry named after this executable plus ".EXE", so the program's own
                // path in the argument list is not treated as an option.
                ValidArgs.Remove(Process.GetCurrentProcess().ProcessName.ToUpper() + ".EXE");
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the arguments.
        /// </summary>
        public bool InitializeArguments()
        {
            Logger.Info("Initializing arguments ... ");
            // Both values are read before validation; the indexer returns null for keys that are
            // absent.
            var ourAction = this[CommandLineArgsName.ACTION];
            var ourFactory = this[CommandLineArgsName.FACTORY];

            var actions = Enum.GetNames(typeof(CommandLineArgsName)).ToList();

            // Fails on any key that is not a CommandLineArgsName name, and on any known key with a
            // null or empty value, such as "ACTION=" or a bare "ACTION".
            if (Args.Length >= 1)
            {
                // Check validity of arguments
                if (ValidArgs.Any(x => !actions.Contains(x.Key.ToUpper())) || (ValidArgs.Any(x => actions.Contains(x.Key.ToUpper())
                && string.IsNullOrEmpty(x.Value))))
                {
                    Logger.Error("Invalid arguments passed :" + string.Join(",", Args));
                    // ExitCode keeps its first non-None value, so the earliest failure decides the
                    // exit code.
                    ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.InvalidCommandLineArguments;
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(ourAction))
            {
                // DeploymentAction is stored before the check below, so it holds the upper-cased
                // text even when the action is rejected.
                ApplicationInfo.DeploymentAction = ourAction.ToUpper();
                var actionList = Enum.GetNames(typeof(ActionValue)).ToList();
                // Check action validity
                if (!actionList.Contains(ApplicationInfo.DeploymentAction.ToUpper()))
                {
                    Logger.Error("Invalid argument value for ACTION : " + ourAction);
                    ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.InvalidActionArgValue;
                    return false;
                }
            }
            // If factory is not specified then default value will be used.
            if (string.IsNullOrEmpty(ourFactory))
            {
                ApplicationInfo.Factory = DefaultFactoryValue;
                return true;
            }
            // Only the exact strings "0" and "1" are accepted; " 1" or "01" fall through to the
            // error.
            if (ourFactory == "0" || ourFactory == "1")
            {
                ApplicationInfo.Factory = Convert.ToInt32(ourFactory);
                return true;
            }
            Logger.Error("Invalid argument value for Factory : " + ourFactory);
            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.InvalidFactoryArgValue;
            return false;
        }

        #endregion
    }
}
