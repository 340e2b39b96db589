using System;
using System.Threading;

namespace SurfaceDTX.Utility
{
    /// <summary>
    /// Tells the first copy of the application in the session from later ones (such as the elevated copy started
    /// with "kill:" ids): the first holds a named mutex, and a later one signals it and learns it is not the first.
    /// </summary>
    public static class SingletonArgProcessor
    {
        private const string g_name = @"Local\SurfaceDTX";

        // Held for the life of the first process, so that later copies find them.
        private static Mutex s_instance;
        private static EventWaitHandle s_launched;

        /// <summary>
        /// False for the first copy, whose callback then runs each time a later copy starts; true for a later copy.
        /// </summary>
        public static bool IsSecondProcessToStart(Action onSecondInstanceLaunched)
        {
            bool createdNew;
            var instance = new Mutex(false, g_name, out createdNew);
            var launched = new EventWaitHandle(false, EventResetMode.AutoReset, g_name + ".Launched");
            if (!createdNew)
            {
                launched.Set();
                launched.Dispose();
                instance.Dispose();
                return true;
            }

            s_instance = instance;
            s_launched = launched;
            ThreadPool.RegisterWaitForSingleObject(launched, (state, timedOut) => onSecondInstanceLaunched(), null, Timeout.Infinite, false);
            return false;
        }
    }
}
