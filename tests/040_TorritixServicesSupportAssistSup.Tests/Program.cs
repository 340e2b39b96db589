/*
 * Runs one installer job, chosen by the first argument, and prints what it leaves, one value per
 * line. The settings job prints the privacy setting, the proxy type and the manual proxy read back
 * from the database. The invoke job prints the reply to a named-pipe call, with an optional second
 * argument. The prerequisites job prints the check's result and the exit code it set. Any other
 * job prints nothing, and the process returns 0 in every case.
 */
using System;
using Torritix.Services.SupportAssist.SupportAssistInstaller;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;

namespace SupportAssistInstaller.Tests
{
    /// <summary>
    /// Child run of one installer job that talks to the agent's pipe (started by Machine.RunChild); prints
    /// what the job leaves, one value a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "settings":
                    InstallerUtility.GetExistingSettingsFromDB();
                    Proxy proxy = ApplicationInfo.ManualProxy;
                    Console.WriteLine(ApplicationInfo.PrivacySettings);
                    Console.WriteLine(ApplicationInfo.ProxyType);
                    Console.WriteLine(proxy == null ? "no proxy" : proxy.ProxyAddress + ":" + proxy.ProxyPort + " " + proxy.ProxyDomain + "\\" + proxy.ProxyUserName);
                    break;
                case "invoke":
                    Console.WriteLine(InstallerUtility.InvokeNamePipeClient(args[1], args.Length > 2 ? args[2] : null));
                    break;
                case "prerequisites":
                    Console.WriteLine(new InstallSupportAssist().PrerequisiteCheck());
                    Console.WriteLine(ApplicationConstant.ExitCodeReturned);
                    break;
            }
            return 0;
        }
    }
}
