namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    using System;
    using System.Threading;
    using log4net;

    /// <summary>
    /// Name mutex helper.
    /// </summary>
    public abstract class NameMutexHelper : IDisposable
    {
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(NameMutexHelper));
        #pragma warning disable 649
        /// <summary>
        /// This handle is held for as long as the object lives; dropping it lets the named mutex
        /// vanish once no other handle exists.
        /// </summary>
        private Mutex mGlobalInstanceMutex;
        #pragma warning restore 649

        /// <summary>
        /// The name
        /// </summary>
        public readonly string Name = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="NameMutexHelper"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public NameMutexHelper(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets method or callername.
        /// </summary>
        /// <value>
        /// The name of the caller.
        /// </value>
        public abstract string CallerName { get; }

        /// <summary>
        /// Gets the instance mutex open existing.
        /// </summary>
        /// <returns>true if open existing mutex else return false.</returns>
        public virtual bool GetInstanceMutexOpenExisting()
        {
            bool bRet = true;
            try
            {
                // A true result means another holder already created the mutex under this name.
                // The caller's handle keeps the mutex alive either way.
                if (!Mutex.TryOpenExisting(Name, out mGlobalInstanceMutex))
                {
                    Log.Info("Creating new Global Mutex for '" + CallerName + "'");
                    mGlobalInstanceMutex = new Mutex(false, Name);
                    bRet = false;
                }

                // This is also logged after the mutex was just created, so the log line alone does
                // not show which case occurred.
                Log.Info("Global mutex already exist for '" + CallerName + "'");
            }
            catch
            {
                // Opening can fail, for example on access rights. A fresh Mutex with the same name
                // may still attach to an existing one, yet this path always reports false.
                mGlobalInstanceMutex = new Mutex(false, Name);
                bRet = false;
                Log.Info("Global new mutex created");
            }

            return bRet;
        }

        /// <summary>
        /// Releases the instance mutex.
        /// </summary>
        public virtual void ReleaseInstanceMutex()
        {
            try
            {
                if (mGlobalInstanceMutex != null)
                {
                    // Only the handle is closed; the mutex is never acquired here, so there is no
                    // ReleaseMutex call.
                    mGlobalInstanceMutex.Dispose();
                    mGlobalInstanceMutex = null;
                }
            }
            catch (Exception ex)
            {
                Log.Info("Global mutex for '" + CallerName + "' release failed " + ex.Message);
            }
        }

        /// <summary>
        /// Dispose the objects.
        /// </summary>
        public void Dispose()
        {
            ReleaseInstanceMutex();
        }
    }
}
