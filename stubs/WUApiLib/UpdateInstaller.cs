// Stand-in for WUApiLib.UpdateInstaller (Windows Update Agent): IsBusy tells whether an update
// installation or removal is running. Without the Windows Update Agent nothing installs updates, unless
// the file WUA_BUSY_FILE names exists (a try or test marks a running installation with it).
using System;
using System.IO;

namespace WUApiLib
{
    public class UpdateInstaller
    {
        public bool IsBusy
        {
            get
            {
                string busyFile = Environment.GetEnvironmentVariable("WUA_BUSY_FILE");
                return !string.IsNullOrEmpty(busyFile) && File.Exists(busyFile);
            }
        }
    }
}
