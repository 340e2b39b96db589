namespace Torritix.Services.SupportAssist.SupportAssistDeployment.Utility
{
    /// <summary>
    /// Process-wide setup state. Every read and write goes through SyncObject so that threads see
    /// one consistent value.
    /// </summary>
    public class ApplicationInfo
    {
        #region Private Members

        /// <summary>
        /// Represents the object used to lock the operations
        /// </summary>
        private static readonly object SyncObject = new object();

        /// <summary>
        /// The _command line args
        /// </summary>
        private static CommandLineArgs _commandLineArgs;

        /// <summary>
        /// The _deployment action
        /// </summary>
        private static string _deploymentAction;

        /// <summary>
        /// The _factory
        /// </summary>
        private static int _factory;

        /// <summary>
        /// The _exit code
        /// </summary>
        private static ApplicationConstant.ExitCode _exitCode = ApplicationConstant.ExitCode.None;

        /// <summary>
        /// Maintains the client version
        /// </summary>
        private static string _installedSAVersionValue = "";

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the ExitCode
        /// </summary>
        public static ApplicationConstant.ExitCode ExitCode
        {
            get
            {
                lock (SyncObject)
                {
                    return _exitCode;
                }
            }

            set
            {
                // The first non-None code wins and later assignments are silently dropped, so the
                // earliest failure reason is the one kept.
                if (_exitCode != ApplicationConstant.ExitCode.None)
                {
                    return;
                }

                lock (SyncObject)
                {
                    _exitCode = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the deployment action.
        /// </summary>
        public static string DeploymentAction
        {
            get
            {
                lock (SyncObject)
                {
                    return _deploymentAction;
                }
            }

            set
            {
                lock (SyncObject)
                {
                    _deploymentAction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the command line args.
        /// </summary>
        /// <value>The command line args.</value>
        public static CommandLineArgs CommandLineArgs
        {
            get
            {
                lock (SyncObject)
                {
                    // Created lazily under the lock, so every caller shares one instance and this
                    // getter never returns null.
                    return _commandLineArgs ?? (_commandLineArgs = new CommandLineArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the factory.
        /// </summary>
        public static int Factory
        {
            get
            {
                lock (SyncObject)
                {
                    return _factory;
                }
            }

            set
            {
                lock (SyncObject)
                {
                    _factory = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the client version
        /// </summary>
        public static string InstalledSAVersionValue
        {
            get
            {
                lock (SyncObject)
                {
                    return _installedSAVersionValue;
                }
            }

            set
            {
                lock (SyncObject)
                {
                    _installedSAVersionValue = value;
                }
            }
        }

        #endregion
    }
}
