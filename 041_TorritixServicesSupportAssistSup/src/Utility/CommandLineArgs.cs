using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Defines a class which accepts command-line arguments and
    /// provides key-value pair dictionary style access.
    /// </summary>
    public class CommandLineArgs
    {
        #region Fields
        /// <summary>
        /// Defines the process argument
        /// </summary>
        private string _processArgument = string.Empty;

        /// <summary>
        /// Dictionary to store the command-line arguments
        /// </summary>
        private Dictionary<string, string> _args = new Dictionary<string, string>();

        /// <summary>
        /// Gets the default action.
        /// </summary>
        /// <value>
        /// The default action.
        /// </value>
        public readonly string DefaultAction = "Home";
        #endregion

        /// <summary>
        /// Gets the name of the default mode.
        /// </summary>
        /// <value>
        /// The name of the default mode.
        /// </value>
        public readonly string DefaultMode = "Normal";

        public CommandLineArgs()
        {
            BuildArgDictionary();
        }

        /// <summary>
        /// Provides access to individual command line arg values
        /// </summary>
        /// <param name="key">command line switch</param>
        /// <returns>Inderxer to command line arg values</returns>
        public string this[CommandLineArgsName key]
        {
            get
            {
                // The enum name is lower-cased to match the stored keys. A missing switch and a
                // switch given without "=" both return null.
                if (!this._args.ContainsKey(key.ToString().ToLower()))
                {
                    return null;
                }
                return this._args[key.ToString().ToLower()];
            }
        }

        /// <summary>
        /// Key present or not
        /// </summary>
        /// <param name="key">Key to be searched</param>
        public bool ContainsKey(string key)
        {
            // Keys are stored lower-case, so the caller must pass a lower-case key for a match.
            return this._args.ContainsKey(key);
        }

        /// <summary>
        /// This method will build the private properties to hold parsed 
        /// Arguments
        /// </summary>
        private void BuildArgDictionary()
        {
            // The first element is the executable path. It becomes a key with a null value, just
            // like any switch without "=".
            string[] argsList = Environment.GetCommandLineArgs();
            
            // Each argument splits at its first "=" only, so "/Mode=a=b" gives key "/mode" and
            // value "a=b". Any leading "/" or "-" stays in the key. Keys are lower-cased, and if a
            // key repeats, its first value wins.
            this._args = (from a in argsList
                          select a.Split(new[] { '=' }, 2))
                          .GroupBy(a => a[0].ToLower(), a => a.Length == 2 ? a[1] : null)
                          .ToDictionary(g => g.Key, g => g.FirstOrDefault());
        }
    }
}
